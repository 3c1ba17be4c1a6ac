using System;


namespace Selnevel.Common.NetWork.WVHttp
{
    public class VideoType
    {
        /// <summary>
        /// 画質（Type）
        /// </summary>
        public enum RecvVideoType
        {
            /// <summary>
            /// JPEG
            /// </summary>
            jpg = 0,
            /// <summary>
            /// H264
            /// </summary>
            h264
        }

        /// <summary>
        /// Type ※V100では不要
        /// </summary>
        public RecvVideoType Type { get; set; }

        /// <summary>
        /// Width ※V100では不要
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Height ※V100では不要
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Quality ※V100では不要
        /// </summary>
        public int Q { get; set; }

        /// <summary>
        /// FrameRate ※FPS
        /// </summary>
        public int FrameRate { get; set; }

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoType"/> class.
        /// </summary>
        public VideoType()
        {
            Type = RecvVideoType.jpg;
            Width = 0;
            Height = 0;
            Q = 0;
            FrameRate = 0;
        }
        #endregion
    }
}
