/*
 * Holds the signed-in user's login, password, social tokens, language, session id and settings as
 * one shared instance, and the private constructor leaves its creation to SingletonBase.
 */
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using Almelio.Desktop.BackgroundApp.WebApi;
using NLog;
using System.Windows;
using System.Net.Http;
using GalaSoft.MvvmLight;

namespace Almelio.Desktop.BackgroundApp.Providers
{
    public class UserInfoService : SingletonBase<UserInfoService>
    {
        public string Login { get; private set; }
        public string Password { get; private set; }
        public string FbUid { get; private set; }
        public string FbToken { get; private set; }
        public string GoogleToken { get; private set; }

        public UserSettings UserSettings { get; set; }

        public string Lang { get; private set; }

        public string sessionId { get; set; }

        /// <summary>
        /// True only when settings are loaded and carry an active_package; a null UserSettings
        /// counts as not premium.
        /// </summary>
        public bool IsUserPremium
        {
            get { return  UserSettings != null && UserSettings.active_package != null; }
        }


        private UserInfoService()
        {

        }

    }
    /// <summary>
    /// Declares no members of its own and derives from SingletonBase of UserInfoService rather than
    /// of itself.
    /// </summary>
    public class UserInfoServiceSingle : SingletonBase<UserInfoService>
    { }

}
