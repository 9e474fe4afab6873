/*
 * Per-user settings saved with the others: the account id and token, comment sharing, credentials
 * for other sites and the default search provider's name.
 */
using System;
using Torlatro.Configuration;

namespace Zensatec.Configuration
{
    [Serializable]
    public class UserSettings : ConfigurationBase
    {
        /// <summary>
        /// 0 with Token 0 means not signed in.
        /// </summary>
        public int UserId;
        public int Token;
        public bool IsSharingComment = true;
        public string BiliBiliAccessToken = "";
        public string AcfunUsername = "";
        public string AcfunPassword = "";
        public string DefaultSearchProvider = "快速搜索";
    }
}
