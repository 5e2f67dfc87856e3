// Stand-in for the native GPSDKJakarta sign-in SDK that GPSDKJakartaNet wraps.
// A sign-in service is not rebuilt here: every login is refused.
namespace GPSDKJakarta
{
    public struct Settings
    {
        public void release()
        {
        }
    }

    public struct UserAccount
    {
        /// <summary>The sign-in service is not available, so a refresh always fails.</summary>
        public static unsafe int loginRefresh(Settings* settings)
        {
            return -1;
        }

        public void release()
        {
        }
    }
}
