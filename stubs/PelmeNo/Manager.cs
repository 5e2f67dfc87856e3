// Stand-in for PelmeNo.Manager, the analytics service client that both GoogleAnalyticsManagers
// call. An analytics service is not rebuilt here: init succeeds and every event is dropped; nothing
// is sent anywhere.
namespace PelmeNo
{
    public class Manager
    {
        /// <summary>
        /// Takes the event database, platform, application, version and CA bundle the real client
        /// would use and returns 0 (no error); nothing is opened.
        /// </summary>
        public int init(string database, string platform, string application, string version, string caBundle)
        {
            return 0;
        }

        public void reportEvent(Event analyticsEvent, string label)
        {
        }
    }
}
