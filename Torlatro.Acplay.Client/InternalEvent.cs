namespace Torlatro.Acplay.Client
{
    /// <summary>
    /// What is sent on CommonDefinition.InternalEventChannel.
    /// </summary>
    public enum InternalEvent
    {
        ShowDanmaku,
        HideDanmaku
    }
}
