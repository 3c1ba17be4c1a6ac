/*
 * Holds the integer result codes passed around by camera operations, plus two lookups that turn
 * camera-reported error codes into display text. Small values describe progress: -1 NG, 0 not run,
 * 1 start, 2 end, 3 abort, and 4 and 5 success. The rest are grouped by hundreds: 100s for host,
 * port, account and path settings, and 200s for model, firmware and backup file checks. The 300s
 * cover network, authentication and device restart, the 400s local files and permissions, and the
 * 500s the outcome of applying settings. The class holds no state; every member is a constant or
 * builds a fresh object.
 */
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.CameraMgrProc.Utilities.Code
{
    /// <summary>
    /// CCMTコード情報クラス
    /// </summary>
    public class Code
    {
        /// <summary>
        /// NG
        /// </summary>
        public const int CODE_NG = -1;
        /// <summary>
        /// 未実施
        /// </summary>
        public const int CODE_NON = 0;
        /// <summary>
        /// 開始
        /// </summary>
        public const int CODE_START = 1;
        /// <summary>
        /// 終了
        /// </summary>
        public const int CODE_END = 2;
        /// <summary>
        /// 中断
        /// </summary>
        public const int CODE_ABORT = 3;
        /// <summary>
        /// 成功
        /// </summary>
        public const int CODE_SUCCES = 4;
        /// <summary>
        /// デフォルト設定リストア成功
        /// </summary>
        public const int CODE_SUCCES_DEFSETRESTORE = 5;

        /// <summary>
        /// ホストエラー 103
        /// </summary>
        public const int CODE_HOSTERROR = 103;

        /// <summary>
        /// HTTPポートエラー 104
        /// </summary>
        public const int CODE_HTTPPORTERROR = 104;

        /// <summary>
        /// ユーザ名エラー 105
        /// </summary>
        public const int CODE_USERNAMEERROR = 105;

        /// <summary>
        /// パスワードエラー 106
        /// </summary>
        public const int CODE_PASSWDERROR = 106;

        /// <summary>
        /// FW格納 107
        /// </summary>
        public const int CODE_FIRMFILEPATHNODEFINEDERROR = 107;

        /// <summary>
        /// バックアップ格納エラー 108
        /// </summary>
        public const int CODE_BACKUPFILEPATHNODEFINEDERROR = 108;

        /// <summary>
        /// 上書きエラー 109
        /// </summary>
        public const int CODE_OVERWRITEERROR = 109;

        /// <summary>
        /// FTPポートエラー 110
        /// </summary>
        public const int CODE_FTPPASVERROR = 110;

        /// <summary>
        /// リストアパスエラー 111
        /// </summary>
        public const int CODE_RESTOREPASSWDFILEERROR = 111;

        /// <summary>
        /// デフォルトリストアエラー　112
        /// </summary>
        public const int CODE_DEFAULTSETERROR = 112;

        /// <summary>
        /// 最大上書きエラー 120
        /// </summary>
        public const int CODE_MAXOVERERROR = 120;

        /// <summary>
        /// 非対応製品エラー 201
        /// </summary>
        public const int CODE_NOSUPPORTMODELERROR = 201;

        /// <summary>
        /// ファームファイル形式エラー 202
        /// </summary>
        public const int CODE_FIRMFILEFORMATERROR = 202;

        /// <summary>
        /// ファームファイルバージョンエラー 204
        /// </summary>
        public const int CODE_FIRMFILEVERSIONEERROR = 204;

        /// <summary>
        /// バックアップファイルエラー 205
        /// </summary>
        public const int CODE_BACKUPFILEERROR = 205;

        /// <summary>
        /// 製品情報不一致エラー 206
        /// </summary>
        public const int CODE_DISAGREEMENTMODELERROR = 206;

        /// <summary>
        /// バックアップファイル・FWミスエラー 209
        /// </summary>
        public const int CODE_BACKUPFILEFIRMERROR = 209;

        /// <summary>
        /// 機器温度エラー 210
        /// </summary>
        public const int CODE_TEMPERATUREERROR = 210;

        /// <summary>
        /// バックアップ、リストアファイルバージョンエラー 212
        /// </summary>
        public const int CODE_BACKUPFILEVERSIONERROR = 212;

        /// <summary>
        /// カメラデバッグモード切替エラー 214
        /// </summary>
        public const int CODE_DEBUGMODESWITCHERROR = 214;

        /// <summary>
        /// カメラサービス停止エラー 215
        /// </summary>
        public const int CODE_CAMERASERVICESTOPERROR = 215;

        /// <summary>
        /// ネットワークエラー 301
        /// </summary>
        public const int CODE_NETWORKERROR = 301;

        /// <summary>
        /// 認証エラー 302
        /// </summary>
        public const int CODE_AUTHERROR = 302;

        /// <summary>
        /// ファーム送信エラー 303
        /// </summary>
        public const int CODE_FIRMSENDERROR = 303;

        /// <summary>
        /// 機器接続断／機器再起動エラー 304
        /// </summary>
        public const int CODE_NOT_FOUND = 304;

        /// <summary>
        /// ファーム更新完了エラー 309
        /// </summary>
        public const int CODE_FIRMUPDATEFINISHEDERROR = 309;

        /// <summary>
        /// ファーム更新ロックエラー 310
        /// </summary>
        public const int CODE_FIRMUPDATELOCKEDERROR = 310;

        /// <summary>
        /// デフォルト設定エラー 313
        /// </summary>
        public const int CODE_DEFAULTSETRESTOREERROR = 313;
        
        /// <summary>
        /// ランレベル変更失敗エラー 320
        /// </summary>
        public const int CODE_CHANGERUNLEVELERROR = 320;

        /// <summary>
        /// 再起動タイムアウトエラー 321
        /// </summary>
        public const int CODE_REBOOTTIMEOUT = 321;

        /// <summary>
        /// ファイル未指定エラー 402
        /// </summary>
        public const int CODE_FILENOTINPUTERROR = 402;

        /// <summary>
        /// ファイル作成エラー 403
        /// </summary>
        public const int CODE_FILECREATEERROR = 403;

        /// <summary>
        /// ファイル既存エラー 404
        /// </summary>
        public const int CODE_FILEALREADY = 404;

        /// <summary>
        /// ファイルなしエラー 405
        /// </summary>
        public const int CODE_FILENOTFOUNDERROR = 405;

        /// <summary>
        /// FW格納用ファイルなしエラー 406
        /// </summary>
        public const int CODE_FIRMFILENOTFOUND = 406;

        /// <summary>
        /// バックアップ格納パスエラー 407
        /// </summary>
        public const int CODE_BKFILEPATHERROR = 407;

        /// <summary>
        /// CSVファイル情報エラー 408
        /// </summary>
        public const int CODE_CSVFILEERROR = 408;

        /// <summary>
        /// ファイル情報エラー 409
        /// </summary>
        public const int CODE_FILEFORMATIONERROR = 409;

        /// <summary>
        /// メモリ確保エラー 410
        /// </summary>
        public const int CODE_MEMALLOCERROR = 410;

        /// <summary>
        /// 指定したCSVファイルが見つかりませんでした 412
        /// </summary>
        public const int CODE_CSVFILENOTFOUND = 412;

        /// <summary>
        /// CSVファイルバージョンエラー 413
        /// </summary>
        public const int CODE_CSVFILEVERSIONERROR = 413;

        /// <summary>
        /// バックアップ、リストアファイルビジーエラー 414
        /// </summary>
        public const int CODE_CSVFILEBUSYERROR = 414;

        /// <summary>
        /// 変更処理を行う権限がありません 420
        /// </summary>
        public const int CODE_CHANGEPERMISSIONERROR = 420;

        /// <summary>
        /// FTP ファイルを開くのに失敗しました
        /// </summary>
        public const int CODE_FTP_FILE_NOT_FOUND = 1;

        /// <summary>
        /// 設定完了
        /// </summary>
        public const int CODE_SETTING_COMPLETE = 500;

        /// <summary>
        /// 設定完了（再起動）
        /// </summary>
        public const int CODE_SETTING_COMPLETE_REBOOT = 501;

        /// <summary>
        /// 設定完了（再起動失敗）
        /// </summary>
        public const int CODE_SETTING_COMPLETE_REBOOT_FAIL = 502;

        /// <summary>
        /// 設定完了（一部設定失敗）
        /// </summary>
        public const int CODE_SETTING_COMPLETE_FAIL = 503;

        /// <summary>
        /// 設定失敗
        /// </summary>
        public const int CODE_SETTING_FAIL = 504;

        /// <summary>
        /// 設定失敗（メッセージ付）
        /// </summary>
        public const int CODE_SETTING_FAIL_MSG = 505;

        /// <summary>
        /// 送信コマンド無し
        /// </summary>
        public const int CODE_SETTING_NO_SENDCOMMAND = 506;

        /// <summary>
        /// 機器上にIP情報がない
        /// </summary>
        public const int CODE_SETTING_IP_NOT_EXIST_BASIC = 507;

        /// <summary>
        /// 機器上にIP情報がない
        /// </summary>
        public const int CODE_SETTING_IP_NOT_EXIST_AUTOSET = 508;

        /// <summary>
        /// 機器上にIP情報がない
        /// </summary>
        public const int CODE_SETTING_IP_NOT_EXIST_DETAIL = 509;

        /// <summary>
        /// 設定値が不正
        /// </summary>
        public const int CODE_SETTING_INVALIDSETTINGVALUES = 510;

        #region #4 サーバ応答エラーコード
        /// <summary>
        /// サーバ応答エラーコードの取得(Dictionary)
        /// </summary>
        /// <returns>サーバ応答エラーコード(Dictionary)</returns>
        public static Dictionary<string, string> ServerErrorDictionary()
        {
            // A new dictionary is built on every call, so a caller may change its copy without
            // affecting others. Keys are the server's error code as a string, and each value
            // repeats the code before a colon; for example, "5" gives "5:Conflict CGI access".
            // Lookups use the default ordinal string comparer. There is no entry for "8" or for
            // anything outside 4 to 9, so the indexer throws KeyNotFoundException for those, while
            // TryGetValue avoids the throw.
            return new Dictionary<string, string>() {
                { "4", "4:Unknown CGI parameter" },
                { "5", "5:Conflict CGI access" },
                { "6", "6:Unknown Element" },
                { "7", "7:Can’t allocate memory" },
                { "9", "9:Subscript is over maximumWRITE/WRCHECK" }
            };
        }
        #endregion

        #region #5 設定エラーコード
        /// <summary>
        /// 設定エラーコードの取得(Dictionary)
        /// </summary>
        /// <returns>設定エラーコード(Dictionary)</returns>
        public static Dictionary<string, string> SettingErrorDictionary()
        {
            // This follows the same pattern for setting error codes: a fresh dictionary per call,
            // keyed by C and three digits, with each value being the key, a colon and the text.
            // For example, "C021" gives "C021:string too long". Matching is case-sensitive, so
            // "c021" is not found. Only the listed codes exist, so an unlisted one such as "C010"
            // needs TryGetValue or ContainsKey to avoid KeyNotFoundException.
            return new Dictionary<string, string>() {
                { "C000", "C000:read only" },
                { "C001", "C001:not specified" },
                { "C002", "C002:invalid format" },
                { "C003", "C003:out of range" },
                { "C004", "C004:illegal value" },
                { "C005", "C005:illegal combination" },
                { "C006", "C006:duplicate value" },
                { "C007", "C007:inconsistent value" },
                { "C008", "C008:password unacceptable" },
                { "C009", "C009:system file not found" },
                { "C021", "C021:string too long" },
                { "C022", "C022:illegal characters" },
                { "C201", "C201:too many list entries" },
                { "C601", "C601:too many user entries" },
                { "C602", "C602:invalid user name is found" },
                { "C603", "C603:invalid password is found" },
                { "C611", "C611:access from all hosts is prohibited" },
                { "C612", "C612:too many access control entries" },
                { "C613", "C613:incorrect address is found" },
                { "C616", "C616:duplicate entries are found" },
                { "C617", "C617:contradictory entries are found" },
                { "C618", "C618:redundant entries are found" }
            };
        }
        #endregion

    }
}
