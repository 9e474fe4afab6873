namespace Torlatro.Acplay.Client
{
    /// <summary>
    /// The channel the player's windows send their internal events on.
    /// </summary>
    public static class CommonDefinition
    {
        public const string InternalEventChannel = "InternalEventChannel";
    }
}
