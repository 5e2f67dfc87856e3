/*
 * Holds one analytics event as data only: its type and seven loosely typed string parameters, with
 * no behaviour of its own.
 */
using System;

namespace GarmeNia
{
    public class AnalyticsEvent
    {
        public AnalyticsEventType Type;
        public String Param1;
        public String Param2;
        public String Param3;
        public String Param4;
        public String Param5;
        public String Param6;
        public String Param7;
    }
}
