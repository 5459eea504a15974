/// <summary>
/// A character and the look chosen for it: texture, colour, accessory, trail and animations.
/// </summary>
public class PlayerSkin
{
    public PlayerCharacterTemplate Template;
    public int TextureIndex;
    public int ColorIndex;
    public int AccessoryIndex;
    public int TrailIndex;
    public IdleAnimation IdleAnimation;
    public JumpAnimation JumpAnimation;
    public WinAnimation WinAnimation;

    /// <summary>
    /// Stores the values as given, without checking any index against the template.
    /// </summary>
    public PlayerSkin(PlayerCharacterTemplate template, int textureIndex, int colorIndex, int accessoryIndex, int trailIndex,
        IdleAnimation idleAnimation, JumpAnimation jumpAnimation, WinAnimation winAnimation)
    {
        Template = template;
        TextureIndex = textureIndex;
        ColorIndex = colorIndex;
        AccessoryIndex = accessoryIndex;
        TrailIndex = trailIndex;
        IdleAnimation = idleAnimation;
        JumpAnimation = jumpAnimation;
        WinAnimation = winAnimation;
    }

    /// <summary>
    /// Builds a new skin with the same values, so editing the copy leaves this one unchanged. The
    /// template is shared rather than copied, and the animations are enum values that need no deep
    /// copy.
    /// </summary>
    public PlayerSkin Clone()
    {
        return new PlayerSkin(Template, TextureIndex, ColorIndex, AccessoryIndex, TrailIndex, IdleAnimation, JumpAnimation, WinAnimation);
    }
}
