/// <summary>
/// Parts of a character's look that the customization tabs configure.
/// </summary>
public enum CustomizationSlotType
{
    Skin,
    Accessory,
    JumpAnim,
    WinAnim,
    Trail
}
