/*
 * Groups RecFileInformation entries under a time zone string and a summer time offset, which
 * together form the key it is compared by.
 */
using System.Collections.Generic;

namespace Selnevel.RecordedVideoUtility.Tool
{
    public class TimeUnitObject
    {
        private string timeUnitZoneLocal;

        public int SummerTimeOffset
        {
            get;
            private set;
        }

        public List<RecFileInformation> ImageInfoList
        {
            get;
            set;
        }

        public TimeUnitObject(string timeUnitZone, int summerTimeOffset)
        {
            this.timeUnitZoneLocal = timeUnitZone;
            this.SummerTimeOffset = summerTimeOffset;
            ImageInfoList = new List<RecFileInformation>();
        }

        /// <summary>
        /// Compares the zone text with the offset appended; for example, zone "X" with offset 60
        /// forms "X60". The result follows string.CompareTo, which is culture-sensitive, and a null
        /// argument returns 1.
        /// </summary>
        public int CompareTo(string timeUnitZoneStr)
        {
            return (this.timeUnitZoneLocal + this.SummerTimeOffset.ToString()).CompareTo(timeUnitZoneStr);
        }
    }
}
