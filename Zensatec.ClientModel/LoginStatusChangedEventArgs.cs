/*
 * Carries the new status to LoginStatusChanged handlers; it is fixed once constructed.
 */
using System;

namespace Zensatec.ClientModel
{
    public class LoginStatusChangedEventArgs : EventArgs
    {
        public LoginStatusChangedEventArgs(LoginStatus newLoginStatus)
        {
            NewLoginStatus = newLoginStatus;
        }

        public LoginStatus NewLoginStatus { get; private set; }
    }
}
