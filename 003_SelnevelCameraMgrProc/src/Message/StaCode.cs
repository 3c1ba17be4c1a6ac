namespace Selnevel.CameraMgrProc.Message
{
    /// <summary>
    /// カメラ処理(バックアップ・リストア・ファームウェアアップデート)のステータスコード
    /// 値は Utilities.Code.Code の番号体系(300番台:通信/認証、200番台:ファイル/機種、400番台:ローカルファイル)に合わせる
    /// </summary>
    public static class StaCode
    {
        /// <summary>正常終了(SendURLの正常終了と同じ値)</summary>
        public const int OK = 0;
        /// <summary>中断(停止済み)</summary>
        public const int CM_ACCESS_ERROR = 3;
        /// <summary>パスワードエラー</summary>
        public const int CM_RESTOREDLG_PASSERROR_MB = 106;
        /// <summary>ファームファイル形式エラー</summary>
        public const int CM_CAMCHK_FIRMFILE_ERROR_MB = 202;
        /// <summary>バックアップ・リストアエラー</summary>
        public const int CM_BKRS_ERROR = 205;
        /// <summary>異なる機種のバックアップファイル</summary>
        public const int CM_BKRS_HWIDERROR = 206;
        /// <summary>異なるバージョンのファイル</summary>
        public const int CM_BKRS_VERSIONERROR = 212;
        /// <summary>通信エラー</summary>
        public const int CM_SEND_ERROR = 301;
        /// <summary>認証エラー</summary>
        public const int CM_CALIBRATE_PWD_ERROR = 302;
        /// <summary>ファイル・フォルダが見つからない(SendURLが404で返す値と同じ)</summary>
        public const int HTTP_304 = 304;
        /// <summary>ファームウェアアップデート後のカメラ起動待ちタイムアウト</summary>
        public const int CM_FIRMUP_CAMERA_TIMEOUT_ERROR = 309;
        /// <summary>ファイル作成エラー</summary>
        public const int CM_CREATE_ERROR = 403;
        /// <summary>書き込み権限がない</summary>
        public const int CM_WRITE_ERROR = 420;
    }
}
