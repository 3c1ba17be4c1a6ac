/*
 * Collects the numeric result codes returned by camera operations as nested enums and constant
 * classes inside CameraBase. Each group serves a different operation or hardware family. The same
 * number often recurs across groups with a related meaning, for example 302 for authentication,
 * 304 for a missing target, 405 for file errors and 410 for internal errors. A number does not
 * always mean the same thing in every group, though. ErrorType uses 403 for a write error, while
 * the ReturnCode summary counts an HTTP 403 response as Sucessful. Always read a code against the
 * type it came from.
 */
namespace Selnevel.CameraMgrProc.Camera.Base
{
    /// <summary>
    /// カメラクラスの処理結果コード
    /// 値は Utilities.Code.Code の番号体系(カメラのErrorCodeとして各画面で表示・ログ出力される)に合わせる
    /// </summary>
    public partial class CameraBase
    {
        /// <summary>SendURLの結果</summary>
        public enum ReturnCode
        {
            /// <summary>正常終了(403も含む)</summary>
            Sucessful = 0,
            /// <summary>応答なし</summary>
            HttpNoAnswer = 301,
            /// <summary>認証エラー(401)</summary>
            NoAuthentication = 302,
            /// <summary>CGI・ファイルなし(404)</summary>
            UnknownModel = 304,
        }

        /// <summary>コマンド実行・ファイルアップロードの結果</summary>
        public enum ErrorType
        {
            /// <summary>正常終了</summary>
            SUCCESS = 0,
            /// <summary>通信エラー</summary>
            NETWORK_ERROR = 301,
            /// <summary>CGI・ファイルなし</summary>
            WVHTTP_ERRNO_CGI_UNAVAILABLE = 304,
            /// <summary>ファイル作成・書き込みエラー</summary>
            WRITEBUFFER_ERROR = 403,
            /// <summary>ファイル読み込みエラー</summary>
            FILE_READ_ERROR = 405,
        }

        /// <summary>ファームウェアアップデート・バックアップ・リストアの結果</summary>
        public static class ErrorDefine
        {
            /// <summary>正常終了</summary>
            public const int NO_ERROR = 0;
            /// <summary>中断</summary>
            public const int FIMRWA_PROCESS_CANCEL = 3;
            /// <summary>その他エラー</summary>
            public const int FIMRWA_OTHER_ERROR = -1;
            /// <summary>ファイル形式エラー</summary>
            public const int FIMRWA_INVALID_FILE_NG = 202;
            /// <summary>同じ(または古い)バージョン</summary>
            public const int FIMRWA_SAME_VERSION = 204;
            /// <summary>バックアップファイルエラー</summary>
            public const int FIMRWA_BKUP_INVALID = 205;
            /// <summary>機種不一致</summary>
            public const int FIMRWA_NOTMATCH_MODEL = 206;
            /// <summary>バックアップファイルの機種・ファームウェア不一致</summary>
            public const int FIMRWA_BKUP_FILE_INVALID = 209;
            /// <summary>バックアップファイルのバージョンエラー</summary>
            public const int FIMWRA_BKUP_VER_INVALID = 212;
            /// <summary>認証エラー</summary>
            public const int FIMRWA_AUTHENC_NG = 302;
            /// <summary>送信エラー</summary>
            public const int FIMRWA_UPLOAD_NG = 303;
            /// <summary>対象なし(SendURLが404で返す値と同じ)</summary>
            public const int FIMRWA_NONEXISTENT_OBJECT = 304;
            /// <summary>内部エラー</summary>
            public const int FIMRWA_INTERNAL_ERROR = 410;
        }

        /// <summary>ファームウェアアップデート・モバイル連携データ転送の結果</summary>
        public class ErrorMessage
        {
            /// <summary>
            /// This enum is nested inside the ErrorMessage class, so callers write
            /// CameraBase.ErrorMessage.errEnum. Only four values are named. An int result cast to
            /// this enum can still hold any other number.
            /// </summary>
            public enum errEnum
            {
                /// <summary>中断済み</summary>
                eaAlreadyCancelled = 3,
                /// <summary>ダウングレード成功</summary>
                eaDownGradeSucceed = 4,
                /// <summary>認証エラー</summary>
                eaAuthCheckError = 302,
                /// <summary>バックアップファイル作成エラー</summary>
                eaBackupFileOpenError = 405,
            }
        }

        /// <summary>バックアップ・リストアの結果(HWID_11)</summary>
        public static class RTN
        {
            /// <summary>
            /// Zero means success here, as it does in ErrorDefine.NO_ERROR, ErrorType.SUCCESS and
            /// BackupRestore.ERR_OK. In ErrHandling, by contrast, the only non-error-looking value
            /// is absent and -1 means failure.
            /// </summary>
            public const int OK = 0;
            /// <summary>バックアップファイルのデータエラー</summary>
            public const int BK_DATAERR = 205;
            /// <summary>バックアップファイルのバージョンエラー</summary>
            public const int BK_VERSIONERR = 212;
            /// <summary>送信エラー</summary>
            public const int NG_SENDURL = 301;
            /// <summary>カメラ上にフォルダ・ファイルなし</summary>
            public const int AD_SRVERR = 304;
            /// <summary>ファイルアクセスエラー</summary>
            public const int E_ACCESS_FILE = 405;
            /// <summary>書き込み権限がない</summary>
            public const int NG_PRE = 420;
        }

        /// <summary>バックアップ・リストアの結果(HWID_15)</summary>
        public enum BackupRestore
        {
            /// <summary>
            /// BackupRestore shares 205 and 212 with RTN and ErrorDefine. It reuses 405 for a
            /// backup processing error where RTN uses 405 for file access.
            /// </summary>
            ERR_OK = 0,
            /// <summary>バックアップファイルが不正</summary>
            ERR_Invalid = 205,
            /// <summary>バックアップファイルのバージョンエラー</summary>
            ERR_FILEVERSION = 212,
            /// <summary>バックアップ処理エラー</summary>
            ERR_Backup = 405,
            /// <summary>内部エラー</summary>
            ERR_InternalError = 410,
        }

        /// <summary>バックアップ・リストアの結果(HWID_25)</summary>
        public enum ErrHandling
        {
            /// <summary>失敗</summary>
            CP_E_FAIL = -1,
            /// <summary>バックアップファイルが不正</summary>
            CP_E_FILE_ERROR = 205,
            /// <summary>バックアップファイルの種類・バージョンが不正</summary>
            CP_E_BAD_TYPE_BACKUPFILE = 212,
        }

        /// <summary>ログ出力コード</summary>
        public static class LogResource
        {
            /// <summary>共通処理</summary>
            public const int COM_200 = 200;
        }
    }
}
