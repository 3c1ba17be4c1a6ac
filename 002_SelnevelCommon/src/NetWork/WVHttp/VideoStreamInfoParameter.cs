/*
 * Holds the settings of one video stream as plain properties, each starting at a default that
 * marks it as not yet filled.
 */
using System.Security.Cryptography.X509Certificates;
using System.Windows;

namespace Selnevel.Common.NetWork.WVHttp
{
    public class VideoStreamInfoParameter
    {
        /// <summary>
        /// A separate OnOff with the same values as ControlCameraParameter.OnOff. The two types
        /// need a cast to convert between them.
        /// </summary>
        public enum OnOff
        {
            none = -1,
            on = 0,
            off = 1
        }

        public int StreamNumber { get; set; }
        public string ImageType { get; set; }
        public Size ImageSize { get; set; }
        public int ImageQuality { get; set; }
        public int FrameRate { get; set; }
        public OnOff CropMode { get; set; }
        public Size CropAreaSize { get; set; }

        public VideoStreamInfoParameter()
        {
            StreamNumber = 1;
            ImageType = string.Empty;
            ImageSize = new Size();
            ImageQuality = 0;
            // FrameRate uses -1 as unset, while ImageQuality starts at 0 and both sizes start as a
            // default Size of 0 by 0, not Size.Empty.
            FrameRate = -1;
            CropMode = OnOff.none;
            CropAreaSize = new Size();
        }
    }
}
