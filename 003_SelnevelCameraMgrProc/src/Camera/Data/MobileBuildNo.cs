namespace Selnevel.CameraMgrProc.Camera.Data
{
    /// <summary>
    /// カメラのモバイル連携アプリのビルド番号
    /// </summary>
    public class MobileBuildNo
    {
        /// <summary>
        /// ビルド番号(x.y.z)
        /// </summary>
        public string BuildNo { get; set; }

        /// <summary>
        /// カメラのUUID
        /// </summary>
        public string Uuid { get; set; }
    }
}
