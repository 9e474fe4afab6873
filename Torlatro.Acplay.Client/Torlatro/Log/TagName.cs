namespace Torlatro.Log
{
    /// <summary>
    /// Tags that callers pass to Logger beside their message.
    /// </summary>
    public static class TagName
    {
        public const string Provider = "Provider";
    }
}
