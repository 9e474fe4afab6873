using System;
using System.Threading.Tasks;
using Torlatro.Acplay.ClientLibrary.Service.Entity;

namespace Torlatro.Acplay.ClientLibrary.Service
{
    public interface IUserService
    {
        /// <summary>
        /// Who the user id and token belong to.
        /// </summary>
        Task<LoginResponse> GetLoginResult(int userId, int token);

        /// <summary>
        /// The page the user signs in on; once signed in, it shows the user id and the token as
        /// hidden fields named acplay_userId and acplay_token.
        /// </summary>
        Uri GetLoginPageUri(string userType);
    }

    internal class UserService : IUserService
    {
        public Task<LoginResponse> GetLoginResult(int userId, int token)
        {
            return ServiceClient.Get<LoginResponse>("user", "userId", userId, "token", token);
        }

        public Uri GetLoginPageUri(string userType)
        {
            return ServiceClient.GetUri("login", "type", userType);
        }
    }

    public interface IPlayHistoryService
    {
        Task<PlayHistoryResponse> GetPlayHistory(PlayHistoryRequest request);

        Task<bool> AddPlayHistory(AddPlayHistoryRequest request);
    }

    internal class PlayHistoryService : IPlayHistoryService
    {
        public Task<PlayHistoryResponse> GetPlayHistory(PlayHistoryRequest request)
        {
            return ServiceClient.Post<PlayHistoryResponse>("playhistory", request);
        }

        public Task<bool> AddPlayHistory(AddPlayHistoryRequest request)
        {
            return ServiceClient.Post<bool>("playhistory/add", request);
        }
    }
}
