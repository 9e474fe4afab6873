/*
 * Declares the async calls for TV channels: the channel list, one private channel read with a
 * token, a log of ad texts shown, and adding or deleting a user's own channel.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Torlatro.Acplay.ClientLibrary.Service.Entity;

namespace Zensatec.ClientModel
{
    public interface ITvManager
    {
        Task<PrivateChannelInfo> GetChannelInfo(string channelId, string token);

        Task<TvChannelList> GetChannelList();

        Task AddAdLog(string channelId, string token, IEnumerable<string> adText);

        Task AddUserChannel(string name, string url, int hours, int userId, int token);

        Task DeleteUserChannel(string channelId, int userId, int token);
    }
}
