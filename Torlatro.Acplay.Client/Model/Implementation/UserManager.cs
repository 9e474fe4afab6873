/*
 * Tracks the current user's session in one LoginResult object and wraps the user and play-history
 * services around it. TryLogin asks the user service to validate an id and token pair, copies the
 * reply into Status and saves the id and token to the user config; LogOff zeroes them and returns
 * to Guest. The play-history methods call the service only while Status is LoggedIn, and they pass
 * along the id and token that login stored. The profile image is downloaded to a temp file, and
 * that path is reused until LogOff clears it.
 */
using Zensatec.ClientModel;
using Zensatec.Configuration;
using Torlatro.Acplay.ClientLibrary.Service;
using Torlatro.Acplay.ClientLibrary.Service.Entity;
using Torlatro.Log;
using Torlatro.Acplay.ClientLibrary.Tool;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Zensatec.Cache;
using StringResources;

namespace Torlatro.Acplay.Client.Model.Implementation
{
    public class UserManager : IUserManager
    {
        private readonly IUserService userService;
        private readonly IPlayHistoryService playHistoryService;
        /// <summary>
        /// Path of the downloaded profile image; an empty or whitespace value means it has not been
        /// fetched yet.
        /// </summary>
        private String profileImageFile;

        /// <summary>
        /// The same instance is kept and mutated in place by login and logoff, since the setter is
        /// private and only the constructor assigns it.
        /// </summary>
        private LoginResult status;
        public LoginResult Status
        {
            get => status;
            private set => status = value;
        }



        public UserManager()
        {
            userService = ServiceFactory.UserService;
            playHistoryService = ServiceFactory.PlayHistoryService;
            profileImageFile = "";
            // Starting as Guest makes the play-history methods return early until a login
            // succeeds.
            Status = new LoginResult { LoginStatus = LoginStatus.Guest };
        }
        /// <summary>
        /// Uses the pair that the last successful login saved; after LogOff both values are 0.
        /// </summary>
        public async Task<bool> TryLogin()
        {
            return await TryLogin(
                GlobalConfig.User.Config.UserId,
                GlobalConfig.User.Config.Token);
        }
        public async Task<bool> TryLogin(int userId, int token)
        {
            Logger.Info("Logging in with userId: " + userId);
            //Update Login Status
            Status.LoginStatus = LoginStatus.Logging;
            LoginResponse response;
            try
            {
                response =
                    await userService.GetLoginResult(userId, token);
            }
            catch (Exception ex)
            {
                // Any exception from the service resets the state to Guest and returns false
                // instead of propagating. The explicit extra arguments fill the caller-info
                // parameters, so they replace the values the compiler would supply.
                Logger.Error(ex, "Failed to get login result", "LoginAsync", 50);
                Status.LoginStatus = LoginStatus.Guest;
                return false;
            }
            //Check Server Response First

            //If Guest, Return
            if (response.NeedLogin)
            {
                // Only LoginStatus is reset here; identity fields set by an earlier login keep
                // their values.
                Logger.Info("TryLogin done. Not logged in.");
                Status.LoginStatus = LoginStatus.Guest;
                return false;
            }

            Status.UserId = response.UserId;
            Status.Token = response.Token;
            // Any UserType that does not match the looked-up string maps to SinaWeibo.
            Status.UserType =
                response.UserType == StringLookup.GetString(12124) ?
                OAuthType.Local : OAuthType.SinaWeibo;
            Status.ExternalId = response.ExternalId;
            Status.AccessToken = response.AccessToken;
            Status.ScreenName = response.ScreenName;
            Status.ProfileImageUrl = response.ProfileImage;
            Status.LoginStatus = LoginStatus.LoggedIn;
            //Save Configuration
            GlobalConfig.User.Config.UserId = Status.UserId;
            GlobalConfig.User.Config.Token = Status.Token;
            // Saving the pair returned by the server means the next parameterless TryLogin uses
            // it, even if it differs from the pair passed in.
            GlobalConfig.User.Save();

            return true;
        }
        /// <summary>
        /// Maps each supported provider to its provider key and returns the service's login page
        /// URI as a string; any other enum value throws ArgumentException.
        /// </summary>
        public String GetAuthenticationUrl(OAuthType oAuthType)
        {
            switch (oAuthType)
            {
                case OAuthType.Local:
                    return (userService.GetLoginPageUri(StringLookup.GetString(12124))).ToString();
                case OAuthType.SinaWeibo:
                    return (userService.GetLoginPageUri(StringLookup.GetString(12138))).ToString();
                default:
                    throw new ArgumentException(StringLookup.GetString(12146));
            }
        }
        /// <summary>
        /// Does not check LoginStatus, so it downloads from whatever ProfileImageUrl currently
        /// holds; download failures propagate to the caller.
        /// </summary>
        public async Task<string> GetProfileImageFile()
        {
            Logger.Info(StringLookup.GetString(29290));
            if (!string.IsNullOrWhiteSpace(profileImageFile))
            {
                return profileImageFile;
            }
            //Download Iamge From Internet
            byte[] data =
                await
                    HttpClientFactory.Default.GetHttpClient().GetByteArrayAsync(Status.ProfileImageUrl);

            Logger.Info(StringLookup.GetString(29340) + Status.ProfileImageUrl);
            // GetTempFileName creates a new, uniquely named empty file, and the next line
            // overwrites it with the image bytes.
            profileImageFile = Path.GetTempFileName();
            File.WriteAllBytes(profileImageFile, data);
            return profileImageFile;
        }
        public void LogOff()
        {
            Logger.Info(StringLookup.GetString(12204));
            //Write Config
            GlobalConfig.User.Config.UserId = 0;
            GlobalConfig.User.Config.Token = 0;
            GlobalConfig.User.Save();
            // Clearing the cached path forces a fresh download on the next GetProfileImageFile
            // call.
            profileImageFile = "";
            Status.LoginStatus = LoginStatus.Guest;
        }


        public async Task<List<PlayHistoryAnimeItem>> RefreshPlayHistory(DateTime fromDate, DateTime toDate)
        {
            // Guest and Logging both get an empty list without a request.
            if (Status.LoginStatus != LoginStatus.LoggedIn)
            {
                return new List<PlayHistoryAnimeItem>();
            }
            var request = new PlayHistoryRequest()
            {
                UserId = Status.UserId,
                Token = Status.Token,
                FromDate = fromDate,
                ToDate = toDate
            };
            var response = await playHistoryService.GetPlayHistory(request);
            return response.PlayHistories.ToList();
        }
        public async Task<bool> AddPlayHistory(int episodeId)
        {
            // A zero or negative episodeId is rejected without contacting the service, as is any
            // call made while not logged in.
            if (Status.LoginStatus != LoginStatus.LoggedIn ||
                episodeId <= 0)
            {
                return false;
            }
            var request = new AddPlayHistoryRequest()
            {
                UserId = Status.UserId,
                Token = Status.Token,
                EpisodeId = episodeId
            };
            return await playHistoryService.AddPlayHistory(request);
        }

    }
}
