/*
 * Writes the tool's tab-separated log file under the common application data folder and turns
 * camera setup results into log entries. PutLog drops entries below CurrentLogLevel. On first use
 * it creates the folder and the file, with an Everyone full-control rule and a header row. It then
 * appends one timestamped line and swallows its own failures. ManagementLogFile moves a file
 * larger than 1 MB to a single .bak copy. SendAdminErrorForLog decodes a camera's log text and
 * either reports success through SetCameraLog or logs its ServerError and SettingError lines,
 * while SetCameraLog maps a result code to a fixed message.
 */
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Utilities.ExceptionHandling;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Selnevel.CameraMgrProc.Utilities.Log
{
    public class
    // CM-41
    Log
    {
        /// <summary>ログファイル名</summary>
        public const string LOG_FILE_NAME = "CameraManagementTool.log";

        /// <summary>
        /// Public and mutable, so changing it affects every later PutLog call; with the default
        /// INFO, DEBUG and VERBOSE entries are dropped.
        /// </summary>
        public static LogLevel CurrentLogLevel = LogLevel.INFO;  //NVD-85

        /// <summary>ファンクションファイルアップロード機能</summary>
        public const string FUNC_FILE_UPLOAD = "FUPL";
        /// <summary>メモリーカードアンマウント機能</summary>
        public const string FUNC_MEMORYCARD_UNMOUNT = "MU";
        /// <summary>設定バックアップ機能</summary>
        public const string FUNC_BACKUP = "BK";
        /// <summary>設定リストア機能</summary>
        public const string FUNC_RESTORE = "RS";
        /// <summary>ファームウェアアップデート機能</summary>
        public const string FUNC_FIRM_UP = "FWUP";
        /// <summary>モバイル機能セットアップアプリアップロード機能</summary>
        public const string FUNC_MOBILE_UP = "MOB";
        /// <summary>パッチファイル転送・解凍・処理開始</summary>
        public const string FUNC_EXECUTE_COMMAND = "EXEC";
        /// <summary>信頼されたサイトリスト登録機能</summary>
        public const string FUNC_ADD_TRUSTSITE = "TRST";
        /// <summary>カメラ管理ツールの初期起動</summary>
        public const string FUNC_TOP_PAGE = "TOP";
        /// <summary>カメラ削除機能</summary>
        public const string FUNC_REMOVE_CAMERA = "RMC";
        /// <summary>カメラを見つける</summary>
        public const string FUNC_CAMERA_FOUND = "FOUND";

        /// <summary>設定画面表示</summary>
        public const string FUNC_SETTING_PAGE = "SETP";
        /// <summary>管理画面(Admin Viewer)表示 </summary>
        public const string FUNC_ADMIN_VIEWER = "ADV";
        /// <summary>管理画面(Admin Tool)表示 </summary>
        public const string FUNC_ADMIN_TOOL = "ADT";
        /// <summary>カメラ方向設定機能</summary>
        public const string FUNC_ANGLE = "ANGL";
        /// <summary>初期設定機能</summary>
        public const string FUNC_DEFAULT_SETTING = "DSET";
        /// <summary>再起動機能</summary>
        public const string FUNC_REBOOT_CAMERA = "REBT";
        /// <summary>ログ機能</summary>
        public const string FUNC_LOG = "LOG";
        /// <summary>共通</summary>
        public const string FUNC_COMMON = "COM";

        /// <summary>
        /// Written to the Func column by SetCameraLog for every setup result.
        /// </summary>
        public static string LOG_SET = "Set";

        /// <summary>
        /// ログ出力コード(開始・中断は1、結果は2)
        /// </summary>
        public static class msgMasks
        {
            public const int NON_PARAM = 1;
            public const int OMIT_PARAM_2 = 2;
        }

        /// <summary>
        /// ログレベル
        /// </summary>
        public enum LogLevel : int
        {
            /// <summary>
            /// The numeric order matters: PutLog filters by comparing these values, a higher value
            /// meaning more severe.
            /// </summary>
            DEBUG = 0,
            VERBOSE = 1,
            INFO = 2,
            WARN = 3,
            ERROR = 4,
        }

        /// <summary>
        /// ログファイルを管理する
        /// </summary>
        public static void ManagementLogFile()
        {
            // Declared outside the try so the finally block can close it if reading the size
            // fails.
            System.IO.FileStream fs = null;
            try
            {
                // If the log file does not exist, opening it with FileMode.Open throws and the
                // empty catch ends the method without rotating.
                string strFile = GetLogFilePath();
                // 処理開始時に、既にログファイルが存在するか確認する
                // 存在していた場合はファイルサイズを確認し、1MB以上の場合は.bakに置き換える

                fs = new System.IO.FileStream(strFile, System.IO.FileMode.Open, System.IO.FileAccess.Read);    //CM-464
                if (fs == null)
                {
                    // なかった場合はここで終了する
                    return;
                }

                // サイズ取得
                long intFileSize = fs.Length;
                // The stream is closed and set to null before the copy and delete so the file is
                // not held open and the finally block does not close it again.
                fs.Close();

                fs = null;

                // The limit is 1,048,576 bytes; a file of exactly that size is kept as it is.
                if (intFileSize > (1024 * 1024))
                {
                    // ファイルサイズが1MB(1024 * 1024)以上の場合
                    // ログファイル名を変更する
                    string strBackUpFile = GetLogFilePath();
                    // The backup is the log path plus ".bak", and copying with overwrite means
                    // only one earlier log is kept.
                    strBackUpFile += ".bak";

                    // バックアップのファイルが既に存在する場合は上書きでコピー
                    System.IO.File.Copy(strFile, strBackUpFile, true);

                    // バックアップのコピーができたら元のファイルを削除する
                    System.IO.File.Delete(strFile);
                }

            }
            catch
            {
                // 今のところ何もしない
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }

            return;

        }

        //CM-41 US集約
        /// <summary>
        /// ログ出力を行う
        /// </summary>
        /// <param name="mode">ログの種類</param>
        /// <param name="code">エラーコード</param>
        /// <param name="func">機能名または画面名</param>
        /// <param name="hostName">ホスト名またはMACアドレス</param>
        /// <param name="msgStr">エラー内容</param>
        public static void PutLog(LogLevel mode, int code, string func, string hostName, string msgStr)
        {
            // ファイル出力のモード
            System.IO.FileMode fileMode;

            try
            {
                // For example, with CurrentLogLevel at INFO (2), a DEBUG (0) entry returns here
                // while an ERROR (4) entry is written.
                if (CurrentLogLevel > mode)
                {  //指定したレベルより低いログは出力しない。
                    return;
                }

                // ログファイルのパスをテキストファイル名とアプリケーションのパスの結合を行い作成する
                StringBuilder AppDataFilePath = new StringBuilder();
                Utils.SHGetFolderPath((IntPtr)0, Utils.CSIDL_COMMON_APPDATA, (IntPtr)0, Utils.SHGFP_TYPE_CURRENT, AppDataFilePath);

                // Must name the same folder as the directory part of GetLogFilePath, since the
                // file is created there right after.
                String LogDirpath = AppDataFilePath.ToString() + @"\" + "Selnevel" + @"\WebView\CameraManagementTool\";
                String LogFilepath = GetLogFilePath();  //CM-464

                //パスが存在しない場合は、フォルダを作成する
                if (!System.IO.Directory.Exists(LogDirpath))
                {
                    // フォルダーがなかったので作成
                    System.IO.Directory.CreateDirectory(LogDirpath);
                }

                // 現在日時の取得
                DateTime dt = DateTime.Now;

                // WorldSid is the Everyone group; the rule is applied only when the file is first
                // created below, not to an existing file.
                FileSystemAccessRule rule = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                                                                     FileSystemRights.FullControl,
                                                                     AccessControlType.Allow);

                // セキュリティ設定作成
                FileSecurity security = new FileSecurity();
                security.AddAccessRule(rule);

                // ファイルが存在していない場合
                if (!(System.IO.File.Exists(LogFilepath)))
                {
                    //  モードをAppendに
                    fileMode = FileMode.Append;

                    // Opening with WriteData, no sharing and a small buffer inside an empty using
                    // block only creates the file with the security rule and closes it at once;
                    // WriteAllText then writes the header row naming the four tab-separated
                    // columns each entry uses.
                    FileSystemRights fileRights = FileSystemRights.WriteData;
                    FileShare fileShare = FileShare.None;
                    const int FILE_BUFFER_SIZE = 8;

                    // アクセス許可：Everybodyフルコントロール
                    using (new System.IO.FileStream(LogFilepath, fileMode, fileRights, fileShare, FILE_BUFFER_SIZE, FileOptions.None, security))
                    {
                    }

                    // ログの項目名
                    string strItemName = "Time\t" + "Func\t" + "Host\t" + "Message" + Environment.NewLine;
                    // ファイルの新規作成
                    System.IO.File.WriteAllText(LogFilepath, strItemName);
                }

                // エラー情報を文字列に変換する
                string strErrorInfo = string.Format("{0}\t{1}\t{2}\t{3}({4}).\r\n", dt.ToString("yyyy/MM/dd HH:mm:ss.fff"), func, hostName, msgStr, code);

                // ファイルに出力する
                System.IO.File.AppendAllText(LogFilepath, strErrorInfo);
            }
            catch
            {
                // ログ出力に失敗しても起因例外に影響を与えないようにする
            }
        }

        /// <summary>
        /// ログファイルのパスを返します
        /// </summary>
        /// <returns>ログファイルパス</returns>
        public static string GetLogFilePath()
        {
            // ログファイルのパスをテキストファイル名とアプリケーションのパスの結合を行い作成する
            StringBuilder AppDataFilePath = new StringBuilder();
            // Built from the same pieces as the folder in PutLog: the common application data
            // path, then Selnevel\WebView\CameraManagementTool\, then LOG_FILE_NAME.
            Utils.SHGetFolderPath((IntPtr)0, Utils.CSIDL_COMMON_APPDATA, (IntPtr)0, Utils.SHGFP_TYPE_CURRENT, AppDataFilePath);
            String LogFilepath = AppDataFilePath.ToString() + @"\" + "Selnevel" + @"\WebView\CameraManagementTool\" + LOG_FILE_NAME;

            return LogFilepath;
        }

        #region

        /// <summary>
        /// カメラ固有の情報入力不足、設定誤り、サーバーエラーの検出
        /// </summary>
        /// <param name="camera">カメラ器差の情報を含むオブジェクト</param>
        /// <param name="strlog">カメラから取得したログ</param>
        public static void SendAdminErrorForLog(CameraBase camera, string strlog)
        {
            try
            {
                // CM-101
                string missingLog = "Set";

                string NotCompleted = "Status=0";
                string sError1 = "ServerError";
                string sError2 = "SettingError";
                // Markers are searched in the decoded text, so an encoded "Status%3D0" is still
                // seen as "Status=0".
                string strlog_Decode = HttpUtility.UrlDecode(strlog); // CM-55 解析データをデコード

                // Any occurrence of "Status=0" counts as success: it is logged through
                // SetCameraLog with code 0 and the error markers are not examined.
                if (strlog_Decode.Contains(NotCompleted))
                {
                    //設定が問題なく終了
                    Log.SetCameraLog(camera, 0);
                    return;
                }

                IList<string> arrLog = strlog_Decode.Split(new string[] { "\n" }, StringSplitOptions.None).ToList<string>();

                if (strlog_Decode.Contains(sError1))
                {
                    // サーバーエラー用のログ
                    int startIndex1 = strlog_Decode.IndexOf(sError1);
                    // This is a length, not an index: for "A\nServerError=x\nB" the marker starts
                    // at 2 and the next newline is at 15, giving 13, so "ServerError=x" is logged.
                    int endIndex1 = strlog_Decode.IndexOf("\n", strlog_Decode.IndexOf(sError1)) - startIndex1;
                    // With no newline after the marker IndexOf gives -1, making the value
                    // negative, so the rest of the text from the marker is taken instead.
                    if (endIndex1 <= -1)
                    {
                        endIndex1 = strlog_Decode.Length - startIndex1;
                    }

                    // Server errors are logged with code 301; a text holding both markers produces
                    // two entries.
                    Log.PutLog(LogLevel.ERROR, 301, missingLog, camera.CamData.MacAddress, strlog_Decode.Substring(startIndex1, endIndex1));
                }

                if (strlog_Decode.Contains(sError2))
                {
                    // 必須情報未設定用のログ
                    int startIndex2 = strlog_Decode.IndexOf(sError2);
                    int endIndex2 = strlog_Decode.IndexOf("\n", strlog_Decode.IndexOf(sError2)) - startIndex2;
                    if (endIndex2 <= -1)
                    {
                        endIndex2 = strlog_Decode.Length - startIndex2;
                    }

                    // Missing-setting errors use code 0, and only the first occurrence of each
                    // marker is logged.
                    Log.PutLog(LogLevel.ERROR, 0, missingLog, camera.CamData.MacAddress, strlog_Decode.Substring(startIndex2, endIndex2));
                }

                return;

            }
            catch (Exception ex)
            {
                // Exceptions raised here go to the general handler instead of reaching the caller.
                ExceptionHandling.ExceptionHandling.OnException(ex);
            }
        }

        /// <summary>
        /// カメラをセットアップ後のログ登録
        /// </summary>
        /// <param name="camera">カメラ器差の情報を含むオブジェクト</param>
        /// <param name="intRet">値の取得の成否(最後の管理ツールの処理の成否の結果)</param>
        /// <param name="str">出力するメッセージ</param>
        public static void SetCameraLog(CameraBase camera, int intRet, string str = "")
        {
            try
            {
                // Codes not listed below log nothing.
                switch (intRet)
                {
                    case 0:
                        PutLog(LogLevel.INFO, 0, LOG_SET, camera.CamData.MacAddress, "Setup has been completed.");
                        break;

                    case 1:
                        // 警告のある場合(UpdateComplete=1の場合)
                        PutLog(LogLevel.INFO, 0, LOG_SET, camera.CamData.MacAddress, str);
                        break;

                    case 102:
                        // IP変更が一致
                        PutLog(LogLevel.ERROR, 0, LOG_SET, camera.CamData.MacAddress, "IP address cannot be set because it is the same as an existing IP address");
                        break;

                    // Codes 103 and 104 write the same message, so the log does not tell them
                    // apart.
                    case 103:
                        // DHCP取得失敗;
                        PutLog(LogLevel.ERROR, 0, LOG_SET, camera.CamData.MacAddress, "Please check the IPv4 address assignment settings.");
                        break;

                    case 104:
                        // IP変更プロセス中にタイムアウト;
                        PutLog(LogLevel.ERROR, 0, LOG_SET, camera.CamData.MacAddress, "Please check the IPv4 address assignment settings.");
                        break;

                    // The HTTP status appears in the message, while the code column gets 301 for
                    // 401 and 304 for 404.
                    case 401:
                        // 401(認証エラー);
                        PutLog(LogLevel.ERROR, 301, LOG_SET, camera.CamData.MacAddress, "User authentication failed.(401)");
                        break;

                    case 404:
                        // 404(URLが見つかりません)
                        PutLog(LogLevel.ERROR, 304, LOG_SET, camera.CamData.MacAddress, "Could not connect to the camera.(404)");
                        break;

                    default:
                        // 何もしない
                        break;
                }

            }
            catch (Exception ex)
            {
                // Exceptions, such as a null camera when its MacAddress is read, go to the camera
                // handler together with the camera.
                ExceptionHandling.ExceptionHandling.OnExceptionCamera(ex, camera);
            }
        }
        #endregion
    }
}
