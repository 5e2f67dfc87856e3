namespace WellaRen
{
    /// <summary>
    /// The user's account, asked through the sign-in SDK wrapper (002).
    /// </summary>
    public class UserAccountInfo
    {
        /// <summary>
        /// Signed in when the SDK can refresh the login; it returns -1 when it can't.
        /// </summary>
        public bool IsLoggedIn()
        {
            using (GPSDKJakartaNet.Settings settings = new GPSDKJakartaNet.Settings())
            using (GPSDKJakartaNet.UserAccount userAccount = new GPSDKJakartaNet.UserAccount())
            {
                return userAccount.loginRefresh(settings) >= 0;
            }
        }
    }
}
