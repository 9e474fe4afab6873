/*
 * Holds the user's id, token, account kind, external id, access token and profile fields, next to
 * a status whose setter tells subscribers.
 */
using System;

namespace Zensatec.ClientModel
{
    /// <summary>
    /// The signed-in user as the service answered; every change of LoginStatus is announced.
    /// </summary>
    public class LoginResult
    {
        private LoginStatus loginStatus;

        public LoginStatus LoginStatus
        {
            get { return loginStatus; }
            set
            {
                // Setting the status it already has raises nothing, so handlers run only on a real
                // change, e.g. Guest to Logging, never Logging to Logging.
                if (loginStatus == value)
                    return;
                loginStatus = value;
                // Raised after the field is written and on the setter's thread, so a handler
                // reading sender.LoginStatus sees the new value.
                LoginStatusChanged?.Invoke(this, new LoginStatusChangedEventArgs(value));
            }
        }

        public event EventHandler<LoginStatusChangedEventArgs> LoginStatusChanged;

        public int UserId { get; set; }

        public int Token { get; set; }

        public OAuthType UserType { get; set; }

        public string ExternalId { get; set; }

        public string AccessToken { get; set; }

        public string ScreenName { get; set; }

        public string ProfileImageUrl { get; set; }
    }
}
