/*
 * Holds the session ID, video type, duration and stream info for a video stream request. The
 * constructor starts these as empty, null, -1 and null.
 */
using System.Net.Sockets;


namespace Selnevel.Common.NetWork.WVHttp
{
    public class VideoStreamParameter
    {
        public string SessionID { get; set; }
        public VideoType VidType { get; set; }
        public int Duration { get; set; }
        public VideoStreamInfoParameter VideoStreamInfoParam { get; set; }

        #region constructors
        public VideoStreamParameter()
        {
            this.SessionID = string.Empty;
            this.VidType = null;
            this.Duration = -1;
            this.VideoStreamInfoParam = null;
        }
        #endregion
    }
}
