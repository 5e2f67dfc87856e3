/*
 * Plain data holder with two string settings and no behaviour.
 */
using System.Xml.Serialization;

namespace GarmeNia
{
    public class AnalyticsDebugSettings
    {
        public string AnalyticsDebugMode { get; set; }
        public string AnalyticsServer { get; set; }
    }
}
