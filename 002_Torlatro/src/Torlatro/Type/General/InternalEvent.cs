namespace Torlatro.Type.General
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
