namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// セッション情報クラス
    /// </summary>
    public class SessionInformation
    {
        /// <summary> セッションID取得、設定 </summary>
        public string SessionID { get; set; }
        /// <summary> ホスト取得、設定 </summary>
        public string Host { get; set; }
        /// <summary> タイム取得、設定 </summary>
        public int Duration { get; set; }
        /// <summary> 優先度取得、設定 </summary>
        public int Priority { get; set; }
        /// <summary> ビデオストリーム情報クラス取得、設定 </summary>
        public VideoStreamInfoParameter VideoStreamInfoParam { get; set; }

        /// <summary> 受信ストリーム情報取得、設定 </summary>
        public string VideoStream = string.Empty;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SessionInformation()
        {
            this.SessionID = string.Empty;
            this.Host = string.Empty;
            this.Duration = 0;
            this.Priority = 0;
            this.VideoStreamInfoParam = null;
        }
    }
}
