// Part of the stand-in for the online comment service (see OnlineService.cs): an answer to send back.
namespace StandInServer.Service
{
    internal class Reply
    {
        public Reply(int status, string contentType, byte[] body)
        {
            Status = status;
            ContentType = contentType;
            Body = body;
        }

        public int Status { get; }

        public string ContentType { get; }

        public byte[] Body { get; }
    }
}
