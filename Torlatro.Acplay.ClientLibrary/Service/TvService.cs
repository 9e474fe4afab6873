/*
 * Client for live TV channels: the channel list, a private channel's details, ad display logs, and
 * channels that users add or delete. Each method is one ServiceClient call. Channel info comes
 * back still encrypted, for the caller to unpack. The write calls are typed as plain Task, so the
 * service's bool answer is parsed but not passed on.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Torlatro.Acplay.ClientLibrary.Service.Entity;

namespace Torlatro.Acplay.ClientLibrary.Service
{
    public interface ITvService
    {
        /// <summary>
        /// A private channel, whose Body the caller decrypts.
        /// </summary>
        Task<PrivateChannelResponse> GetChannelInfo(string channelId, string token);

        Task<TvChannelList> GetChannelList();

        /// <summary>
        /// Records that the ad texts were shown on the channel.
        /// </summary>
        Task AddAdLog(string channelId, string token, IEnumerable<string> adTexts);

        /// <summary>
        /// Adds the user's channel for <paramref name="hours"/> hours.
        /// </summary>
        Task AddUserChannel(string name, string url, int hours, int userId, int token);

        Task DeleteUserChannel(string channelId, int userId, int token);
    }

    internal class TvService : ITvService
    {
        public Task<PrivateChannelResponse> GetChannelInfo(string channelId, string token)
        {
            // Both the channel id and the caller's token travel in the query string, escaped by
            // GetUri.
            return ServiceClient.Get<PrivateChannelResponse>("tv/channel", "channelId", channelId, "token", token);
        }

        public Task<TvChannelList> GetChannelList()
        {
            return ServiceClient.Get<TvChannelList>("tv/channels");
        }

        public Task AddAdLog(string channelId, string token, IEnumerable<string> adTexts)
        {
            return ServiceClient.Post<bool>("tv/adlog", new { ChannelId = channelId, Token = token, AdTexts = adTexts });
        }

        public Task AddUserChannel(string name, string url, int hours, int userId, int token)
        {
            // Adding uses POST on the same tv/channels path that GetChannelList reads with GET and
            // DeleteUserChannel uses with DELETE.
            return ServiceClient.Post<bool>("tv/channels", new { Name = name, Url = url, Hours = hours, UserId = userId, Token = token });
        }

        public Task DeleteUserChannel(string channelId, int userId, int token)
        {
            // DELETE carries no body, so the user id and token go in the query, as in a GET.
            return ServiceClient.Delete<bool>("tv/channels", "channelId", channelId, "userId", userId, "token", token);
        }
    }
}
