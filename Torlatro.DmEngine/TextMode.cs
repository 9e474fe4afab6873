namespace Torlatro.DmEngine
{
    /// <summary>
    /// How a comment is shown. The numbers are the ones the comment files and the cache carry
    /// (1 scrolling, 4 bottom, 5 top).
    /// </summary>
    public enum TextMode
    {
        Normal = 1,
        Bottom = 4,
        Top = 5,
        Ad = 9
    }
}
