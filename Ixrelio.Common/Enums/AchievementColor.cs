namespace Ixrelio.Common.Enums
{
    /// <summary>
    /// Colour of an achievement; the brush is looked up as "br_&lt;Name&gt;".
    /// </summary>
    public enum AchievementColor
    {
        Gold,
        LogoGreen,
        LogoBlue,
        LogoRed,
        Gray
    }
}
