namespace Torlatro.Acplay.ClientLibrary.Service.Entity
{
    /// <summary>
    /// The daily episode task the service hands out, sent back to it to be done.
    /// </summary>
    public class EpTaskRequest
    {
        public string TaskId { get; set; }
    }
}
