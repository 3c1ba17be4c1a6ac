/*
 * Holds an image ID together with its save time as text, parses the time whenever it is read, and
 * treats two instances as equal when their IDs match.
 */
using System;

namespace Selnevel.RecordedVideoUtility.Tool
{
    public class RecFileInformation : IEquatable<RecFileInformation>
    {
        public string ImageID
        {
            get;
            private set;
        }

        public string SaveTime
        {
            get;
            private set;
        }

        public RecFileInformation(string imageId, string saveTime)
        {
            this.ImageID = imageId;
            this.SaveTime = saveTime;
        }

        /// <summary>
        /// SaveTime is parsed again on every read, and any parse failure returns new DateTime(0),
        /// which is the same as DateTime.MinValue.
        /// </summary>
        public DateTime SavedDateTime
        {
            get
            {
                try
                {
                    return DateTimeUtility.Parse(SaveTime);
                }
                catch
                {
                    return new DateTime(0);
                }
            }
        }

        #region Equalityプロパティ

        /// <summary>
        /// Only ImageID is compared, so differing save times still compare equal; a null argument
        /// returns false.
        /// </summary>
        public bool Equals(RecFileInformation obj)
        {
            return (obj != null &&
                    this.ImageID == obj.ImageID);
        }

        #endregion
    }
}
