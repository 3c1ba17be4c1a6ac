/*
 * Manages one camera's HTTP session and the operations built on it: sending CGI commands,
 * resetting the camera to factory defaults, storing connection and language data in the registry,
 * and building the URLs of the camera's web pages. Connect creates the shared
 * HttpProtocolForCameraMgr in HttpProt only when none exists, SendURL sends commands through it
 * and turns failures into ReturnCode values, and Disconnect closes it and clears it. Callers must
 * call Connect before SendURL, because SendURL reports HttpNoAnswer when HttpProt is null. The
 * native FTP and reboot functions are declared as static externs that use the Cdecl convention and
 * pass strings as BSTRs.
 */
namespace Selnevel.CameraMgrProc.Camera.Base
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Threading;
    using Selnevel.CameraMgrProc.Camera.Data;
    using Selnevel.CameraMgrProc.Camera.Network;
    using Selnevel.CameraMgrProc.Camera.TaskManagement;
    using Selnevel.CameraMgrProc.Maintenance.Tools;
    using Selnevel.CameraMgrProc.Utilities.Log;
    using Selnevel.Common.NetWork;
    using Selnevel.Common.Tools;
    using Microsoft.Win32;

    public partial class CameraBase
    {
        /// <summary>
        /// Name of the registry value under the connection-data key that WriteLangModeToRegistory
        /// writes and ClearLangModeFromRegistory deletes.
        /// </summary>
        private const string REGISTRY_LANGMODE_NAME = "LangMode";
        /// <summary>
        /// Path appended by GetSettingPageUri after the scheme, host and port.
        /// </summary>
        private const string SETTING_PAGE_PATH = "/admin/index.html";
        protected const string APPLICATION_PATH = "/application/";
        protected const string XBAP_SUFFIX = ".xbap";
        protected const string XBAP40_SUFFIX = "40.xbap";
        protected const string LANGUAGE_PARAM = "?lang=";
        /// <summary>
        /// The three admin pages below are picked by GetJavascriptAdminToolsUri according to the
        /// requested SettingStatusType.
        /// </summary>
        private const string SETTING_PAGE_PATH_MASK = "/admin/video.html";
        private const string SETTING_PAGE_PATH_INTELLI = "/admin/event.html";
        private const string SETTING_PAGE_PATH_OTHER = "/admin/camera.html";
        public CameraUsedTools CamUsedTools;
        public RestorePassUseDelegate RestorePassUserDel;
        public StartRebootDelegate StartRebootDel;
        public GetSleepTimeDelegate GetSleepTimeDel;

        private CameraData _camData;
        //Modify for CCMT Task162(2015-2-12) Start
        protected System.Action<CameraBase> ModifyCameraToList;

        protected List<string> optionalList;
        public MobileBuidNoNoticeDelegate MobileBuidNoNotice;
        public GetMobileBuidNoNoticeDelegate GetMobileBuidNoNotice;
        //Modify for CCMT Task162(2015-2-12) End

        //-------------------------------------------------//
        public AdminSetManagerForCameraConfiguration CamConfig;
        protected string firmPath;      // ファーム更新 カメラ側で Enc・Dec の変更を行うため
        public InitializeSettingCompletedDelegate InitializeSettingCompleted;

        public bool IsCGIbkrs;

        protected const int BK_FILE_HEAD_SIZE = 8;
        //Add for CCMT Task161(2015-2-9) Start
        protected FirmUpType fwupType;
        //Modify for CCMT Task161(2015-2-9) End

        protected bool isDirEntirely;

        public string[] BKRSfileList;
        public BackupDataInfo[] BkConf;
        // 除外ファイル一覧
        protected BackupFileInfo[] excludeList;

        // FWダウン用コンパチ設定取得の際のファイル先頭から
        // データ本体の開始位置
        protected const int FILEDATASTARTPOS = 1536;
        /// <summary>
        /// バックアップファイルが、全部揃っているときに残す最終除外リストのファイル数
        /// </summary>
        protected int EXCLUDE_FILE_COUNT;
        /// <summary>
        /// バックアップファイルが、全部揃っていないときに残す最終除外リストのファイル数
        /// </summary>
        protected int EXCLUDE_FILE_COUNT_NOT_FULL;

        //Add for CCMT Task249(2015-3-10) Start
        public ArrayList AbnormalDetectList;
        //Add for CCMT Task249(2015-3-10) End
        //Add for CCMT Task292(2015-8-28) Start
        [DllImport("SendReboot.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SendReboot(int mode, [MarshalAs(UnmanagedType.BStr)] string srv_addr, int port, [MarshalAs(UnmanagedType.BStr)] string userId, [MarshalAs(UnmanagedType.BStr)] string passWd, bool useSSL);
        //Add for CCMT Task292(2015-8-28) End
        //Add for CCMT Task218(2015-2-20) Start
        public TaskList Tasks;
        public TaskData CurrentTask;
        //Add for CCMT Task218(2015-2-20) End

        [DllImport("FtpCommon.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int FtpConnect([MarshalAs(UnmanagedType.BStr)] string srv_addr, [MarshalAs(UnmanagedType.BStr)] string userId, [MarshalAs(UnmanagedType.BStr)] string passWd);

        /// <summary>
        /// The FTP externs below have no connection argument, so they rely on the connection opened
        /// by FtpConnect and released by FtpClose.
        /// </summary>
        [DllImport("FtpCommon.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int FtpClose();

        [DllImport("FtpCommon.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int FtpPut([MarshalAs(UnmanagedType.BStr)] string filePath, IntPtr fileData, long fileSize);

        /// <summary>
        /// fileData and fileSize are passed by reference so the native side can fill them in;
        /// fileSize is marshaled as an unsigned 64-bit value.
        /// </summary>
        [DllImport("FtpCommon.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int FtpGet([MarshalAs(UnmanagedType.BStr)] string filePath, [MarshalAs(UnmanagedType.Struct)] ref byte fileData, [MarshalAs(UnmanagedType.U8)] ref long fileSize);

        [DllImport("FtpCommon.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int FtpCreateDir([MarshalAs(UnmanagedType.BStr)] string filePath);

        [DllImport("FtpCommon.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int FtpIsDir([MarshalAs(UnmanagedType.BStr)] string dirPath);

        [DllImport("FtpCommon.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int FtpRemoveDirALL([MarshalAs(UnmanagedType.BStr)] string dirPath);

        /// <summary>
        /// カメラのCGIにアクセスする
        /// </summary>
        protected void Connect()
        {
            lock (this.connectLock)
            {
            }
            // プロトコルで用いる接続情報を生成する
            ConnectionData connData = null;     // アドレス情報
            string ip;

            // Starts from the address chosen by CamData, and a non-empty TempIPaddr below replaces
            // it for this connection.
            ip = this.CamData.GetValidIPAddress(false, false);
            if (!string.IsNullOrEmpty(this.TempIPaddr))
            {
                ip = this.TempIPaddr;
            }
            
            // An existing HttpProt is reused unchanged, so changes to the address, port or
            // credentials only take effect after Disconnect has cleared it.
            if (this.HttpProt == null)
            {
                connData = new ConnectionData();
                // The port is appended only when it is non-zero: with host "cam" and PortNum 8080
                // the result is "cam:8080", and with PortNum 0 it is just "cam".
                connData.HostName = ip + (this.CamData.PortNum == 0 ? string.Empty : ":" + this.CamData.PortNum.ToString());
                // IsUseSSL selects between the SSL and Nomal connection types.
                connData.ConnectType = (this.CamData.IsUseSSL ? ConnectionData.ConnectionType.SSL : ConnectionData.ConnectionType.Nomal);
                connData.UserName = this.CamData.User;
                connData.Password = this.CamData.Password;
                // Proxy credentials are always blank here.
                connData.ProxyUserName = string.Empty;
                connData.ProxyPassword = string.Empty;

                // すべての情報が揃ったところで、HTTP通信
                this.HttpProt = new HttpProtocolForCameraMgr(connData, this);
            }
        }
        /// <summary>
        /// カメラとの接続を解除する
        /// </summary>
        public void Disconnect()
        {
            lock (this.connectLock)
            {
            }
            // Add for CCMT Task220(2015-2-20) Start
            if (this.HttpProt != null)
            {
                // HttpProt is set to null after closing so the next Connect builds a new protocol
                // object from the current camera data.
                this.HttpProt.Disconnect();
                this.HttpProt = null;
            }
            // Add for CCMT Task220(2015-2-20) End
        }

        // All modify for CCMT Task92(2014-12-26) Start
        // Modify for CCMT Task185(2015-2-16) Start
        // Modify for CCMT Task229(2015-2-23) Start
        // Modify for CCMT Task268(2015-4-30) Start
        /// <summary>
        /// [API-72584] 指定したCGIにアクセスする
        /// </summary>
        /// <param name="command">取得するパラメータ名</param>
        /// <returns>結果(なしで正常終了)(エラーの場合はエラー番号を返す)</returns>
        /// <param name="reqSettingsData">HTTPリクエスト設定情報クラス</param>
       public int SendURL(string command, RequestSettings reqSettingsData = null)
        {
            // The result stays Sucessful unless one of the branches below replaces it.
            int result = (int)ReturnCode.Sucessful;
            // Without an open HttpProt nothing is sent, and the else branch returns HttpNoAnswer.
            if (this.HttpProt != null)
            {
                // A null argument is replaced with default request settings.
                if (reqSettingsData == null)
                {
                    reqSettingsData = new RequestSettings();
                }
                try
                {
                    // A false return from the protocol, with no exception, is treated as no
                    // answer.
                    if (!this.HttpProt.Connect(command, reqSettingsData))
                    {
                        result = (int)ReturnCode.HttpNoAnswer;
                    }
                }
                catch (WebException e)
                {
                    // When the camera sent an HTTP reply, its status code decides the result code.
                    if (e.Response != null)
                    {
                        if (((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.NotFound)
                        {
                            // A 404 reply means the CGI does not exist on this camera, so it is
                            // reported as UnknownModel.
                            result = (int)ReturnCode.UnknownModel;
                        }
                        else if (((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.Unauthorized)
                        {
                            // A 401 reply means the stored user or password was rejected.
                            result = (int)ReturnCode.NoAuthentication;
                        }
                        else if (((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.Forbidden)
                        {
                            result = (int)ReturnCode.Sucessful;
                        }
                        else
                        {
                            result = (int)ReturnCode.HttpNoAnswer;
                        }
                    }
                    else
                    {
                        // Without a reply there is no status code; a timeout is logged at INFO,
                        // and every case without a reply ends as HttpNoAnswer.
                        if (e.Status == WebExceptionStatus.Timeout)
                        {
                            Log.PutLog(Log.LogLevel.INFO, LogResource.COM_200, "COM", this.CamData.GetValidIPAddress(false, false), "Timeout occurs in SendURL");
                        }
                        result = (int)ReturnCode.HttpNoAnswer;            // CGIが存在していない
                    }
                }
            }
            else
            {
                result = (int)ReturnCode.HttpNoAnswer;
            }

            return result;
        }
        /// <summary>
        /// カメラを工場出荷状態に戻すに戻す
        /// </summary>
        /// <returns>結果(なしで正常終了)(エラーの場合はエラー番号を返す)</returns>
        public int RestoreCameraToFactoryDefaultSetting()
        {
            int result = (int)ReturnCode.Sucessful;

            try
            {
                // Connect must run first so that SendURL and ReadAllString below have an HttpProt
                // to use.
                Connect();
                //HTTPリクエスト設定情報クラスのインスタンスを生成
                RequestSettings reqSettingsData = new RequestSettings();
                if (reqSettingsData == null)
                {
                    return (int)ReturnCode.HttpNoAnswer;
                }

                //乱数生成
                // All modify for CCMT Task192(2015-2-18) Start
                // Modify for CCMT Task192(2015-2-19) Start
                byte[] randomByte = new byte[4];
                // Four bytes from a cryptographic random generator become the seq value sent with
                // the request.
                new System.Security.Cryptography.RNGCryptoServiceProvider().GetBytes(randomByte);
                // The bytes become a signed int, so seq may be negative, for example "&seq=-52".
                int seq = BitConverter.ToInt32(randomByte, 0);
                // Modify for CCMT Task192(2015-2-19) End
                // All modify for CCMT Task192(2015-2-18) End

                //パラメータ設定[リクエスト生成]
                string reqStr = "cgi-bin/params_init.cgi" + "?level=2" + "&seq=" + seq;

                // API-72584を呼び出し、処理結果を返す。
                // カメラのCGIによる初期化制御
                // Modify for CCMT Task229(2015-2-23) Start
                result = SendURL(reqStr,reqSettingsData);
                // Modify for CCMT Task229(2015-2-23) End
                string ret = this.HttpProt.ReadAllString();
                // Split(null) splits on whitespace, and the first token must end in "000" for the
                // reset to count as done; for example "...000" passes and "...001" becomes
                // HttpNoAnswer, while an empty reply is still treated as success.
                if (result == (int)ReturnCode.Sucessful && !string.IsNullOrEmpty(ret) && !ret.Split(null)[0].EndsWith("000"))
                {
                    result = (int)ReturnCode.HttpNoAnswer;
                }
                if (result == (int)ReturnCode.Sucessful)
                {
                    // After a successful reset the local copy is set to the camera's default name,
                    // an empty multi-language name and HTTP and HTTPS ports 80 and 443.
                    this.CamData.CameraName = this.DefaultCameraName;
                    this.CamData.CameraNameMulti = string.Empty;
                    this.CamData.HttpPortNum = 80;
                    this.CamData.HttpsPortNum = 443;
                }
            }
            catch
            {
                // Any exception, including one that SendURL does not catch, is reported as
                // HttpNoAnswer.
                result = (int)ReturnCode.HttpNoAnswer;
            }
            finally
            {
                // Runs on every path, including the early return, so HttpProt is always closed and
                // cleared when this method ends.
                this.Disconnect();
            }

            return result;
        }
        /// <summary>
        /// アクセス情報のレジストリを保存する
        /// </summary>
        public void WriteConnectionDataToRegistory()
        {
            ArrayList registoryDataList = new ArrayList();
            string uri = (this.CamData.IsUseSSL ? "https://" : "http://") + this.CamData.GetValidIPAddress(true, false)
                + (this.CamData.PortNum != 80 && this.CamData.PortNum != 443 ? ":" + this.CamData.PortNum.ToString() : string.Empty);

            // ログインをおこない、認証タイプを確定する必要がある。
            // 引数のconnectが必要だが、マルチライセンスの場合はenableにして決定してしまう。
            ChkAuth();

            // The value holds three strings in this order: user name, password as Base64 of its
            // UTF-8 bytes, and camera type.
            registoryDataList.Add(this.CamData.User);
            registoryDataList.Add(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(this.CamData.Password)));
            registoryDataList.Add(this.CamType.ToString());
            if (registoryDataList.Count > 0)
            {
                // Stored as a REG_MULTI_SZ value under the connection-data key.
                RegistryControlForVBAdminTools.WriteRegistryValue(GetRegistryConnectionDataPath(), uri, registoryDataList.ToArray(typeof(string)), RegistryValueKind.MultiString);
            }
        }
        /// <summary>
        /// アクセス情報のレジストリを削除する
        /// </summary>
        public void ClearConnectionDataFromRegistory()
        {
            // The IPv4 and AutoIP entries are deleted separately, each with the same scheme and
            // port rule as WriteConnectionDataToRegistory.
            string uriV4 = (this.CamData.IsUseSSL ? "https://" : "http://") + this.CamData.IPv4Address
                + (this.CamData.PortNum != 80 && this.CamData.PortNum != 443 ? ":" + this.CamData.PortNum.ToString() : string.Empty);
            try
            {
                // Each delete has its own try block, so a failure on the IPv4 entry does not stop
                // removal of the AutoIP entry.
                RegistryControlForVBAdminTools.DeleteRegistryValue(GetRegistryConnectionDataPath(), uriV4);
            }
            catch
            {
                //レジストリを操作できない場合ここにくる
            }
            string uriV6 = (this.CamData.IsUseSSL ? "https://" : "http://") + this.CamData.AutoIP
                + (this.CamData.PortNum != 80 && this.CamData.PortNum != 443 ? ":" + this.CamData.PortNum.ToString() : string.Empty);
            try
            {
                RegistryControlForVBAdminTools.DeleteRegistryValue(GetRegistryConnectionDataPath(), uriV6);
            }
            catch
            {
                //レジストリを操作できない場合ここにくる
            }
        }
        /// <summary>
        /// 言語モードのレジストリを保存する
        /// </summary>
        public void WriteLangModeToRegistory()
        {
            // The two-letter code of the current thread's UI culture, for example "ja" or "en", is
            // what gets stored.
            string langmode = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
            if (!string.IsNullOrEmpty(langmode))
            {
                // Nothing is written when the code is empty.
                RegistryControlForVBAdminTools.WriteRegistryValue(GetRegistryConnectionDataPath(), REGISTRY_LANGMODE_NAME, langmode, RegistryValueKind.String);
            }
        }
        /// <summary>
        /// 言語モードのレジストリを削除する
        /// </summary>
        public void ClearLangModeFromRegistory()
        {
            try
            {
                // Failures are ignored so that callers continue without handling registry errors.
                RegistryControlForVBAdminTools.DeleteRegistryValue(GetRegistryConnectionDataPath(), REGISTRY_LANGMODE_NAME);
            }
            catch
            {
                // レジストリの削除がうまく動かなかった時は、通常処理を続ける。
            }
        }
        // Modify for CCMT Task268(2015-4-30) End
        // Modify for CCMT Task185(2015-2-16) End
        // All modify for CCMT Task92(2014-12-26) End
        //==============================================//
        /// <summary>
        /// [API-72741] カメラの設定画面Uriを返す
        /// </summary>
        /// <returns>カメラの設定画面Uri</returns>
        public string GetSettingPageUri()
        {
            // 表示が遅い原因が ipv4のUriにすると なぜか遅くなる現象を避けるため
            // 表示されるUriはipv6固定にする。
            string camUri = this.CamData.GetValidIPAddress(false, true);
            return ((this.CamData.IsUseSSL ? "https://" : "http://") + camUri + ":" + this.CamData.PortNum.ToString()) + SETTING_PAGE_PATH;
        }

        /// <summary>
        /// [API-72742] カメラの指定画面Uriを返す
        /// </summary>
        /// <param name="toolType">カメラの設定画面の種類</param>
        /// <returns>URI</returns>
        public virtual string GetJavascriptAdminToolsUri(SettingStatusType toolType)
        {
            // Modify for CCMT Task177(2015-2-10) Start
            // 表示が遅い原因が ipv4のUriにすると なぜか遅くなる現象を避けるため
            // 表示されるUriはipv6固定にする。
            string camUri = this.CamData.GetValidIPAddress(false, true);
            // Base URI with scheme, host and an explicit port, to which the page path is appended.
            string uri = (this.CamData.IsUseSSL ? "https://" : "http://") + camUri + ":" + this.CamData.PortNum.ToString();
            // Modify for CCMT Task177(2015-2-10) End
            string param = LANGUAGE_PARAM + Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
            // Stays empty for any toolType not handled below, so the method then returns only the
            // base URI with no page or language parameter.
            string path = string.Empty;

            try
            {
                switch (toolType)
                {
                    case SettingStatusType.Mask:            // プライバシーゾーン
                        // For example, with a Japanese UI culture Mask yields base URI +
                        // "/admin/video.html?lang=ja&sub=mask".
                        path = SETTING_PAGE_PATH_MASK + param + "&sub=mask";
                        break;
                    case SettingStatusType.ViewRestrict:    // 表示制限エリア
                        path = SETTING_PAGE_PATH_OTHER + param + "&sub=view_restrict";
                        break;
                    case SettingStatusType.Preset:          // プリセットポジション
                        path = SETTING_PAGE_PATH_OTHER + param + "&sub=preset";
                        break;
                    case SettingStatusType.Intelligent:     // アクティブトラッキング
                        // Intelligent is the only case that uses the event page; Mask uses the
                        // video page and the others use the camera page.
                        path = SETTING_PAGE_PATH_INTELLI + param + "&sub=intelligent";
                        break;
                    case SettingStatusType.Panorama:        // パノラマ合成
                        path = SETTING_PAGE_PATH_OTHER + param + "&sub=panorama";
                        break;
                    case SettingStatusType.Angle:           // 台座角度補正値
                        path = SETTING_PAGE_PATH_OTHER + param + "&sub=angle";
                        break;
                }
            }
            catch
            {
                // なにもしない
            }
            return uri + path;
        }

        /// <summary>
        /// [API-72783] JS_AdminViewer画面のURLを作成して返す
        /// </summary>
        /// <returns></returns> 
        public virtual string GetJSAdminViewerUri()
        {
            // 表示が遅い原因が ipv4のUriにすると なぜか遅くなる現象を避けるため
            // 表示されるUriはipv6固定にする。
            string camUri = this.CamData.GetValidIPAddress(false, true);
            // Fixed viewer page path; the port is always included, as in the other page URIs.
            string uri = (this.CamData.IsUseSSL ? "https://" : "http://") + camUri + ":" + this.CamData.PortNum.ToString() + "/viewer/index.html";
            string param = LANGUAGE_PARAM + Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

            // The language parameter follows the current UI culture, for example
            // "...:80/viewer/index.html?lang=en".
            return uri + param;
        }
    }
}
