namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// Open通信時に送信するパラメータ情報クラス
    /// </summary>
    public class ControlSessionParameter
    {
        #region Enumrator
        /// <summary>
        /// Openコマンドタイプの列挙型
        /// </summary>
        public enum OpenType
        {
            /// <summary>
            /// 指定なし
            /// </summary>
            None = 0,
            /// <summary>
            /// パノラマセッションを開く
            /// </summary>
            Panorama,
            /// <summary>
            /// 管理者セッションを開く
            /// </summary>
            Admin,
            /// <summary>
            /// 画面オーバーレイ情報を受け取るセッションを開く
            /// </summary>
            Mask,
            /// <summary>
            /// プリセットエリア情報を受け取るセッションを開く
            /// </summary>
            Preset,
            /// <summary>
            /// モーション検知情報を受け取るセッションを開く
            /// </summary>
            MD,
            /// <summary>
            /// 侵入検知情報を受け取るセッションを開く
            /// </summary>
            IDC
        }
        #endregion



        #region fields
        /// <summary> セッションID取得、設定 </summary>
        public string SessionID { get; set; }
        /// <summary> 優先度取得、設定 </summary>
        public int Priority { get; set; }
        /// <summary> ビデオタイプ取得、設定 </summary>
        public VideoType VidType { get; set; }
        /// <summary> セッションオープン情報取得、設定 </summary>
        public OpenType OpnType { get; set; }
        /// <summary> セッションオープン情報(文字列型)取得、設定 </summary>
        public string OpnTypeString { get; set; }
        /// <summary> ビデオストリーム情報クラス取得、設定 </summary>
        public VideoStreamInfoParameter VideoStreamInfoParam { get; set; }
        #endregion


        #region constructors

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ControlSessionParameter()
        {
            this.SessionID = string.Empty;
            this.Priority = -1;
            this.VidType = null;
            this.OpnType = OpenType.None;
            this.OpnTypeString = string.Empty;
            this.VideoStreamInfoParam = null;
        }
        #endregion
    }
}
