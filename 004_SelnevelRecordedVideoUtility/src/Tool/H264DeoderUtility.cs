using Selnevel.RecordedVideoUtility.Tool.Mov;

namespace Selnevel.RecordedVideoUtility.Tool
{
    /// <summary>
    /// H264 DecoderDLL クラス
    /// </summary>
    public class H264DeoderUtility
    {
        /// <summary>
        /// 変換解放処理
        /// </summary>
        public static void FreeDecLib()
        {
            // 変換解放
            H264McDecControl.NativeMethods.FreeDecLib();
        }
    }
}
