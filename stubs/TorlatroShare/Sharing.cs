// Stand-in for the sharing clients of QQ and Sina Weibo (Torlatro.Share): those services can't be reached
// here. A provider takes the signed-in user's token and id and logs what it would have posted.
using Torlatro.Log;

namespace Torlatro.Share
{
    public enum Providers
    {
        QQ,
        Weibo
    }

    public interface IShareProvider
    {
        string AccessToken { set; }

        string UserId { set; }

        void ShareText(string text);

        void ShareTextAndImage(string text, string imageFile);
    }

    public static class Sharing
    {
        public static IShareProvider GetShareProvider(Providers provider)
        {
            return new LoggedShareProvider(provider);
        }

        private class LoggedShareProvider : IShareProvider
        {
            private readonly Providers provider;

            public LoggedShareProvider(Providers provider)
            {
                this.provider = provider;
            }

            public string AccessToken { private get; set; }

            public string UserId { private get; set; }

            public void ShareText(string text)
            {
                Logger.Info(string.Format("[{0}:{1}] {2}", provider, UserId, text));
            }

            public void ShareTextAndImage(string text, string imageFile)
            {
                Logger.Info(string.Format("[{0}:{1}] {2} ({3})", provider, UserId, text, imageFile));
            }
        }
    }
}
