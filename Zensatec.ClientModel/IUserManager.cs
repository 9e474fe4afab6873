/*
 * Declares the user's sign-in: trying to log in with no arguments or with an id and token, an
 * authentication address per account kind, the profile image, logging off, and play history.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Torlatro.Acplay.ClientLibrary.Service.Entity;

namespace Zensatec.ClientModel
{
    public interface IUserManager
    {
        LoginResult Status { get; }

        Task<bool> TryLogin();

        Task<bool> TryLogin(int userId, int token);

        string GetAuthenticationUrl(OAuthType oAuthType);

        Task<string> GetProfileImageFile();

        void LogOff();

        Task<List<PlayHistoryAnimeItem>> RefreshPlayHistory(DateTime fromDate, DateTime toDate);

        Task<bool> AddPlayHistory(int episodeId);
    }
}
