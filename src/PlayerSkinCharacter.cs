/// <summary>
/// One value per character; its number is the index into PlayerBody.Characters.
/// </summary>
public enum PlayerSkinCharacter
{
    Roller,
    Spiky,
    Cubey
}
