/*
 * Shows a dialog that collects a camera address range, port, SSL options and credentials, then
 * finds and classifies cameras in that range. The OK handler validates the inputs and stores them.
 * Initialize then builds the target store from StoredHostname and creates the result lists.
 * SearchCameraForAdd needs both steps done first. It runs a bounded-concurrency HTTP sweep of
 * every target on a delegate thread, while the calling thread takes each host the sweep accepts,
 * requests its HWID and files it as new, existing, updated or failed. The two threads share the
 * locked candidate list, the Interlocked counters CompletedCount and _threads, and _cvList, which
 * the process-wide certificate validation callback fills.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Selnevel.CameraMgrProc.Camera;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Camera.Data;
using Selnevel.CameraMgrProc.Camera.Network;
using Selnevel.CameraMgrProc.Data;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.CheckData;
using Selnevel.CameraMgrProc.Utilities.ExceptionHandling;
using Selnevel.CameraMgrProc.Utilities.Log;
using Selnevel.CameraMgrProc.Utilities.Msg;
using Selnevel.Common.Control;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.AdminSet;
using static Selnevel.CameraMgrProc.Data.AppData;

namespace Selnevel.CameraMgrProc.CameraList.View
{
    /// <summary>
    /// AddCameraSettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class AddCameraSettingWindow : System.Windows.Window
    {
        /// <summary>
        /// カメラサーチのスレッドタイプ
        /// </summary>
        private delegate void DelegateSearchCamera();

        /// <summary>
        /// 接続スレッドの中断
        /// </summary>
        /// <param name="req">WebRequest</param>
        private delegate void DelegateAbortMethod(HttpWebRequest req);

        /// <summary>
        /// Read by the sweep loop, the HWID loop and the wait in Initialize, each of which stops
        /// early when it is true. Probe callbacks also read it: they skip protocol-error handling
        /// and leave their request for CleanUpHttpWebRequest to abort.
        /// </summary>
        public bool IsAbort { get; set; }
        /// <summary>
        /// Camera instance built for the current candidate. The init-completion handler sets it
        /// back to null once the camera has been filed.
        /// </summary>
        public CameraBase NewCamera = null;
        /// <summary>
        /// Incremented once in every probe's finally block, whatever the outcome, including a
        /// timeout abort. The sweep stops when it reaches AddressListSize, and the HWID loop waits
        /// for it to equal TargetIPInfo.Count().
        /// </summary>
        public int CompletedCount = 0;               // スレッド（HTTPConnection作成イベント）のカウント
        /// <summary>
        /// Number of probes in flight. Each top-up batch raises it and each finished probe lowers
        /// it, so CONNECTION_MAX minus this value gives the free slots.
        /// </summary>
        private int _threads = 0;                    // 同時接続数
        /// <summary>
        /// Upper bound on simultaneous probes. For example, a 3000-address range starts with 1024
        /// requests and refills as they finish.
        /// </summary>
        private int CONNECTION_MAX = 1024;           // 同時接続数の最大値
        /// <summary>
        /// Per-probe wait in milliseconds: after 30000 ms without a response, HttpTimeoutCallback
        /// aborts the request.
        /// </summary>
        private int HTTP_TIMEOUT = 30000;            // タイムアウト値
        /// <summary>
        /// Copied from TargetIPInfo.Count() in InitializeObjects. It is the completion count the
        /// sweep loop waits for.
        /// </summary>
        public int AddressListSize = 0;              // 生成したアドレスリストのサイズ
        /// <summary>
        /// The OK handler rejects a range that IPCalc.IsInRange reports as larger than this and
        /// shows the address count instead.
        /// </summary>
        private int IP_RANGE_MAX = 65536;            // 検索範囲最大値
        /// <summary>
        /// Ranges beyond this size still pass, but only after the user answers yes to a warning.
        /// </summary>
        private int WARNING_THRESHOLD = 256;         // 警告表示を行う範囲を指定
        /// <summary>
        /// Polling interval in milliseconds for both the sweep supervisor and the HWID consumer
        /// loop.
        /// </summary>
        private int THREAD_SLEEP = 100;                  // スレッドの状態監視間隔（msec）
        /// <summary>
        /// Cameras whose UUID matches no managed camera. Each HWID pass replaces it with a new
        /// ArrayList.
        /// </summary>
        public ArrayList NewCameraList = new ArrayList();
        //AdditionalCandidateList 変更時対象
        private volatile List<string> _additionalCandidateList = null;
        /// <summary>
        /// Guards every access to the candidate list through the Safely helpers. Probe callbacks
        /// append from thread-pool threads while the HWID loop counts and reads.
        /// </summary>
        private object _additionalCandidateListLock = new object();
	
        // 初期ページ解析によって得られたアドレスリスト
        public List<string> UnsupportedHostList = null;
        /// <summary>
        /// Each entry pairs an address with the message code that explains its failure.
        /// IsExistAuthenticationFailedCamera scans these codes.
        /// </summary>
        public List<CameraInfo> FailedCameraList = null;
        /// <summary>
        /// Addresses whose certificate the validation callback rejected. Writers lock on the list
        /// itself.
        /// </summary>
        public List<string> CertFailedHostList = null;
        /// <summary>
        /// Addresses that matched an already managed camera while IsUpdateInfo was off.
        /// </summary>
        public List<string> ExistingCameraList = null;
        /// <summary>
        /// Per-address probe state (request, alive and done flags). It is indexed by the same
        /// integer SearchRequest receives.
        /// </summary>
        public TargetIPInfoStore TargetIPInfo = null; // 指定のIPv4アドレス範囲を管理

        /// <summary>
        /// Set once CameraFound has been raised for a camera that was already managed.
        /// </summary>
        public bool IsUpdated { get; set; }
        /// <summary>
        /// Timeout passed to RegisterWaitForSingleObject for each probe. InitializeValue copies it
        /// from HTTP_TIMEOUT.
        /// </summary>
        private int _searchSessionTimeout { get; set; }
        /// <summary>
        /// Handshake flag between GetHWIDByAddressList and the completion handlers. The loop clears
        /// it before each request and spins until a handler sets it. Retry paths return without
        /// setting it, so the loop keeps waiting through the retry.
        /// </summary>
        private bool isGetHWID_Completed = false;
        /// <summary>
        /// Candidate currently being queried. The completion handlers receive no address, so they
        /// label results and cert lookups with this value.
        /// </summary>
        private string _currentIPV4Address { get; set; }
        /// <summary>
        /// True from construction until SearchCameraForAdd finishes or the dialog is cancelled.
        /// </summary>
        public bool IsProcessing { get; set; }

        // 各ステータス
        private CommonUserID _userID { get; set; }
        /// <summary>
        /// Credentials used for HWID connections. In common-user mode, SetFirstCommonUser and the
        /// authentication retry path overwrite them for each attempt.
        /// </summary>
        private string _username { get; set; }
        private string _password { get; set; }
        /// <summary>
        /// Port parsed from the text box after validation. It is used in both the probe URLs and
        /// the HWID host strings.
        /// </summary>
        private int _portNum { get; set; }
        /// <summary>
        /// When true, the typed credentials are blanked and each camera is tried with the AppData
        /// common users in priority order.
        /// </summary>
        public bool IsUseCommonUser { get; set; }
        public bool IsUseSSL { get; set; }
        /// <summary>
        /// Inverse of the "no update" checkbox. When true, matches to managed cameras are reported
        /// through CameraFound instead of being listed as existing.
        /// </summary>
        public bool IsUpdateInfo { get; set; }
        /// <summary>
        /// When true, the validation callback accepts certificates that have policy errors.
        /// </summary>
        public bool IsUseUnsafeCert { get; set; }
        /// <summary>
        /// Raw text of the inputs, kept after the dialog closes. Initialize builds the target store
        /// from StoredHostname.
        /// </summary>
        public string StoredHostname = null;
        public string StoredUsername = null;
        public string StoredPassword = null;
        public string StoredPortNo = null;
        /// <summary>
        /// The validation callback appends one record per handshake, so an address can appear
        /// several times. Lookups in this file take the first match. Cleared at the start of each
        /// search.
        /// </summary>
        public List<CertificateValidation> _cvList = null;
        /// <summary>
        /// Taken only around lazy creation of _cvList and appends to it.
        /// </summary>
        private object _cvListLock = new object();
        /// <summary>
        /// Path and query appended to every probe URL after host and port.
        /// </summary>
        private string ADMIN_AUTH_PAGE = "/admin/-set-?el=hwid,ra02,ra00,aa05,ra01,ra13,ra12&em=2";

        // デリゲート
        public Action<CameraBase, bool> CameraFound = null;
        /// <summary>
        /// Handed to updated cameras through SetModifyCameraToList before AbnDetectStart is called.
        /// </summary>
        public Action<CameraBase> ModifyCameraToList = null;
        private object syncObject = null;

        /// <summary>
        /// Snapshot of the managed cameras, copied at sweep start. UUID matches against it decide
        /// whether a found camera is new or existing.
        /// </summary>
        private Dictionary<string, CameraBase> _managedCamList = null;

        /// <summary>
        /// Fills the controls from the caller's previous values. The "no update" box takes the
        /// inverse of update. The target store is only referenced here; Initialize fills it later.
        /// </summary>
        public AddCameraSettingWindow(string hostname, string user, string pass, bool common_user, string port, bool ssl, bool update, bool ignore, ref TargetIPInfoStore target)
        {
            InitializeComponent();

            InitializeValue();

            TargetIPInfo = target;

            Control_TextBox_AddCameraHostName.Text = hostname;
            Control_TextBox_AddCameraUserName.Text = user;
            Control_PasswordBox_AdminPassword.Password = pass;
            Control_CheckBox_UseCommonUsers.IsChecked = common_user;
            Control_TextBox_AddCameraPortNumber.Text = port;
            Control_CheckBox_AddCameraUseSSL.IsChecked = ssl;
            Control_CheckBox_AddCameraNoUpdateInfo.IsChecked = !update;
            Control_CheckBox_AddCameraIgnoreCertificationError.IsChecked = ignore;

            // Same rule as Control_CheckBox_UseCommonUsers_Click, so typed credentials start
            // disabled when common users are preselected.
            bool check = (Control_CheckBox_UseCommonUsers.IsChecked.HasValue && Control_CheckBox_UseCommonUsers.IsChecked.Value) ? true : false;
            Control_TextBox_AddCameraUserName.IsEnabled = Control_PasswordBox_AdminPassword.IsEnabled = !check;

        }
		
        /// <summary>
        /// 初期値セットアップ
        /// </summary>
        private void InitializeValue()
        {
            // Sets the label text first. IsProcessing starts true so the search reads as pending
            // until SearchCameraForAdd or CancelClose clears it.
            LabelTextChange();
            IsAbort = false;
            IsProcessing = true;
            IsUpdated = false;
            // Every probe registered after this point waits 30000 ms before its timeout abort.
            _searchSessionTimeout = HTTP_TIMEOUT;
        }

        /// <summary>
        /// オブジェクトの初期化
        /// </summary>
        private void InitializeObjects()
        {
            // Creates the lists only when the store reports itself initialized; otherwise they
            // keep their previous values. The candidate list is presized to
            // CameraMgrProc.CAMERA_LIST_COUNT_MAX.
            if (this.TargetIPInfo.IsInitialized())
            {
                //候補抽出リストを初期化
                _additionalCandidateList = new List<string>(CameraMgrProc.CAMERA_LIST_COUNT_MAX);
                UnsupportedHostList = new List<string>();
                FailedCameraList = new List<CameraInfo>();
                ExistingCameraList = new List<string>();
                CertFailedHostList = new List<string>();

                AddressListSize = this.TargetIPInfo.Count();
            }
        }

        /// <summary>
        ///  Add the lable/title showing the range if IPv4 input method is "Range".
        /// </summary>
        private void LabelTextChange()
        {
            try
            {
                // Any failure while loading resource strings goes to ExceptionHandling.OnException
                // instead of escaping from the constructor.
                Control_Label_PortNumberRange.Content = Utils.GetResourceString("Other_HttpPortRange");
                // The resource text is a format string; "\n" is passed as its first argument so
                // the explanation wraps at the marked place.
                Control_Label_AddCameraHostName_IPv4Method_Explain.Text = string.Format(Utils.GetResourceString("Control_TextBlock_IPSpecfiedFormat"), "\n");
            }
            catch (Exception ex)
            {
                ExceptionHandling.OnException(ex);
            }
        }

        /// <summary>
        /// Event handling when "Connect to camera with SSL (https)" checkbox status change.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_CheckBox_AddCameraUseSSL_Click(object sender, RoutedEventArgs e)
        {
            // Toggling SSL overwrites any typed port with the scheme default (443 when checked, 80
            // when not) and swaps the range hint to match.
            if ((Control_CheckBox_AddCameraUseSSL.IsChecked.HasValue) && (Control_CheckBox_AddCameraUseSSL.IsChecked.Value))
            {
                Control_TextBox_AddCameraPortNumber.Text = 443.ToString();
                Control_Label_PortNumberRange.Content = Utils.GetResourceString("Other_HttpsPortRange");
            }
            else
            {
                Control_TextBox_AddCameraPortNumber.Text = 80.ToString();
                Control_Label_PortNumberRange.Content = Utils.GetResourceString("Other_HttpPortRange");
            }
        }

        private void SetFirstCommonUser()
        {
            // Starts the common-user sequence at the first priority entry. Each entry holds the
            // user name at index 0 and the password at index 1, and GetNextCommonUserID later
            // advances from _userID.
            _userID = AppData.CommonUserPriority.First();
            List<string> userPass = AppData.CommonUserList[(int)_userID];
            _username = userPass[0];
            _password = userPass[1];
        }

        /// <summary>
        /// Event handling when the window "AddCameraSettingWindow.xaml" has been closed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_AddCameraOK_Click(object sender, RoutedEventArgs e)
        {
            // Validation runs first. Any non-None code shows a message and leaves the dialog open
            // without storing anything.
            CameraMgrMessageBox.MessageCode code = IsValidSettings();
            if (code != CameraMgrMessageBox.MessageCode.None)
            {
                // #16
                // Add hint about port number when inputting invalid value.
                // ----
                if (code == CameraMgrMessageBox.MessageCode.Warning_InvalidPort)
                {
                    // The invalid-port message gets the default port of the chosen scheme as its
                    // argument: 443 with SSL, 80 without.
                    string defaultPort;
                    if (Control_CheckBox_AddCameraUseSSL.IsChecked.HasValue && Control_CheckBox_AddCameraUseSSL.IsChecked.Value)
                    {
                        defaultPort = 443.ToString();
                    }
                    else
                    {
                        defaultPort = 80.ToString();
                    }
                    CameraMgrProc.MessageBox.Show(code, defaultPort, false);
                }
                else
                {
                    CameraMgrProc.MessageBox.Show(code, false);
                }
                return;
            }

            // Values are stored only after validation, so Convert.ToInt32 below reads text that
            // int.TryParse has already accepted.
            StoredHostname = Control_TextBox_AddCameraHostName.Text;
            StoredUsername = Control_TextBox_AddCameraUserName.Text;
            StoredPassword = Control_PasswordBox_AdminPassword.Password;
            StoredPortNo = Control_TextBox_AddCameraPortNumber.Text;
            // Resets the common-user cursor so a later SetFirstCommonUser starts the sequence
            // afresh.
            _userID = CommonUserID.None;
            this.IsUseCommonUser = (Control_CheckBox_UseCommonUsers.IsChecked.Value) ? true : false;
            // In common-user mode the typed credentials are dropped. SetFirstCommonUser fills them
            // separately for each camera.
            this._username = (Control_CheckBox_UseCommonUsers.IsChecked.Value) ? string.Empty : Control_TextBox_AddCameraUserName.Text;
            this._password = (Control_CheckBox_UseCommonUsers.IsChecked.Value) ? string.Empty : Control_PasswordBox_AdminPassword.Password;
            this._portNum = Convert.ToInt32(Control_TextBox_AddCameraPortNumber.Text);
            this.IsUseSSL = (Control_CheckBox_AddCameraUseSSL.IsChecked.HasValue && Control_CheckBox_AddCameraUseSSL.IsChecked.Value) ? true : false;
            this.IsUpdateInfo = !(Control_CheckBox_AddCameraNoUpdateInfo.IsChecked.HasValue && Control_CheckBox_AddCameraNoUpdateInfo.IsChecked.Value);
            this.IsUseUnsafeCert = (Control_CheckBox_AddCameraIgnoreCertificationError.IsChecked.HasValue && Control_CheckBox_AddCameraIgnoreCertificationError.IsChecked.Value) ? true : false;

            // Hard limit: a range wider than IP_RANGE_MAX is refused, and the message shows the
            // count from IPCalc.DistanceCount.
            if (!IPCalc.IsInRange(StoredHostname, IP_RANGE_MAX))
            {
                CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Information_MaxNumberOfIPaddresses, IPCalc.DistanceCount(StoredHostname).ToString(), false);
                return;
            }

            // Soft limit: a range wider than WARNING_THRESHOLD but within the hard limit closes
            // only if the warning is not answered No.
            if (!IPCalc.IsInRange(StoredHostname, WARNING_THRESHOLD))
            {
                if (CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_IpRangeTooWide, false) == MessageBoxResult.No)
                {
                    return;
                }
            }

            // DialogResult true tells the caller the settings were accepted and stored.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// 初期化メソッド
        /// </summary>
        public void Initialize()
        {
            /*1．初期化が終わってない可能性があるとき処理中断。
             *2．グローバル変数である"アドレスリスト"のインスタンスを生成。*/
            if (this.TargetIPInfo.IsInitialized())
            {
                // If the store still holds a previous run, this waits, yielding, until
                // GetAliveCount reports zero. Setting IsAbort during the wait returns without
                // rebuilding anything.
                while (TargetIPInfo.GetAliveCount() > 0)
                {
                    Thread.Sleep(0);
                    if (IsAbort)
                    {
                        return;
                    }
                }
            }
            // Rebuilds the targets from StoredHostname, so the OK handler must have stored it
            // first.
            this.TargetIPInfo.Initialize(StoredHostname);
            // Creates the result lists and AddressListSize from the freshly initialized store.
            InitializeObjects();

        }
        //スタート
        /// <summary>
        /// カメラ検索開始
        /// </summary>
        public void SearchCameraForAdd()
        {
            // Drops certificate records from an earlier search, so lookups only see handshakes
            // from this run.
            clearCvList();
            DelegateSearchCamera searchCamerasThread = new DelegateSearchCamera(SearchCameraByRange);
            // The sweep runs asynchronously on the delegate thread. The calling thread meanwhile
            // consumes the candidates it produces in GetHWIDByAddressList.
            IAsyncResult result = searchCamerasThread.BeginInvoke(null, null);

            // 初回アドレスリスト検索
            GetHWIDByAddressList();

            // Blocks until the sweep, including CleanUpHttpWebRequest, has returned. Only then is
            // IsProcessing cleared.
            searchCamerasThread.EndInvoke(result);
            IsProcessing = false;
        }

        /// <summary>
        /// IP範囲検索方法。
        /// </summary>
        private void SearchCameraByRange()
        {
            // Installed on ServicePointManager, so it applies to every HttpWebRequest in the
            // application domain that has no callback of its own, not only to these probes.
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(OnRemoteCertificateValidationCallback);

            syncObject = new Object();

            // Each managed camera goes through the CameraBase copy constructor, so the UUID checks
            // compare against this snapshot rather than the live list.
            Dictionary<string, CameraBase> managedCamList = CameraMgrProc.GetCameraListCopy();

            _managedCamList = new Dictionary<string, CameraBase>();
            foreach (var kvp in managedCamList)
            {
                _managedCamList.Add(kvp.Key.ToString(), new CameraBase(kvp.Value));
            }

            CompletedCount = 0;
            // The first batch is the smaller of the cap and the range size. For example, 300
            // addresses give 300 and 5000 addresses give 1024.
            _threads = ((CONNECTION_MAX < AddressListSize) ? CONNECTION_MAX : AddressListSize);

            int limit = _threads;
            int i = 0;
            // Starts targets 0 to limit-1. i then holds the next index to start.
            for (; i < limit; ++i)
            {
                SearchRequest(i);
            }

            int copyOfCompletedCount = 0;      //ｽﾚｯﾄﾞ（HTTPConnection作成イベント）のｶｳﾝﾄの準備

            // Supervisor loop that wakes every THREAD_SLEEP ms until every target has completed.
            // It tops up only when CompletedCount has moved since the last look.
            while (AddressListSize > CompletedCount)
            {
                if (copyOfCompletedCount != CompletedCount)
                {
                    if (i < AddressListSize)
                    {
                        // Free slots, capped by the targets not yet started. Example: 3000
                        // targets, i = 1024, 10 finished so _threads = 1014. That gives lack =
                        // min(1024 - 1014, 3000 - 1024) = 10, and i advances to 1034.
                        int lack = (((CONNECTION_MAX - _threads) >= ((AddressListSize - i))) ? (AddressListSize - i) : (CONNECTION_MAX - _threads));
                        // Slots are reserved before the requests start, so the in-flight count
                        // already includes the new batch.
                        Interlocked.Add(ref _threads, lack);
                        for (int j = 0; j < lack; ++j)
                        {
                            SearchRequest(i);   // スレッド生成
                            i++;
                        }
                    }
                    // Remembers the count seen, so the next top-up waits for further completions.
                    copyOfCompletedCount = CompletedCount;
                }

                // On abort the loop exits at once, and the cleanup below aborts probes still
                // pending.
                if (IsAbort)
                {
                    break;
                }
                Thread.Sleep(THREAD_SLEEP);
            }
            // Aborts the requests that have not finished and releases those that have.
            CleanUpHttpWebRequest();
        }

        private void SearchRequest(int index)
        {
            // An index past the end of TargetList starts nothing.
            if (TargetIPInfo.TargetList.Count > index)
            {
                // Marks the entry alive and records its start ticks. The request is stored in the
                // entry so CleanUpHttpWebRequest can abort it later.
                TargetIPInfo.TargetList[index].IsAlive = true;
                TargetIPInfo.TargetList[index].StartTime = System.DateTime.Now.Ticks;
                string dstAddress = TargetIPInfo.TargetList[index].IPAddress.ToString();
                TargetIPInfo.TargetList[index].Webreq = CreateHttpWebRequest(dstAddress);
                SearchRequest(dstAddress, TargetIPInfo.TargetList[index].Webreq, index);
            }
        }

        /// <summary>
        /// Create HttpWebRequest object from target address and use SSL or not.
        /// </summary>
        /// <param name="dstAddress"></param>
        /// <returns></returns>
        private HttpWebRequest CreateHttpWebRequest(string dstAddress)
        {
            string url = string.Empty;

            if (IsUseSSL)
            {
                url = "https://" + dstAddress + ":" + _portNum.ToString() + ADMIN_AUTH_PAGE;
            }
            else
            {
                url = "http://" + dstAddress + ":" + _portNum.ToString() + ADMIN_AUTH_PAGE;
            }

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            return request;
        }


        /// <summary>
        /// Send HTTP request to target host
        /// </summary>
        /// <param name="dstAddress"></param>
        /// <param name="webreq"></param>
        /// <param name="index"></param>
        private void SearchRequest(string dstAddress, HttpWebRequest webreq, int index)
        {
            // Starts an async GET and registers a one-shot wait on its AsyncWaitHandle for
            // _searchSessionTimeout. If the handle is not signalled in time, HttpTimeoutCallback
            // aborts the request. EndGetResponse then throws, and the finally block still counts
            // the probe.
            ThreadPool.RegisterWaitForSingleObject(
                webreq.BeginGetResponse(new AsyncCallback(
                    ar =>
                    {
                        Stream stream = null;
                        byte[] receive = null;
                        HttpWebResponse responce = null;
                        try
                        {
                            // Only replies without an HTTP error status get here. Any such reply
                            // that carries headers puts the host on the candidate list.
                            responce = (HttpWebResponse)webreq.EndGetResponse(ar);
                            if (responce.Headers != null)
                            {
                                SafelyAddAdditionalAddress(webreq.Address.Host.ToString());
                            }

                            stream = webreq.GetRequestStream();
                            receive = new byte[512];
                            stream.BeginRead(receive, 0, receive.Length, new AsyncCallback(
                                iar =>
                                {
                                    if (stream.EndRead(iar) < 0)
                                    {
                                        stream.Close();
                                    }
                                }), null);
                            responce.Close();
                        }
                        catch (WebException wex)
                        {
                            // 4xx and 5xx replies arrive as ProtocolError. They are ignored once
                            // an abort has been requested.
                            if (wex.Status == WebExceptionStatus.ProtocolError && !IsAbort)
                            {
                                HttpWebResponse respErr = (HttpWebResponse)wex.Response;
                                if (respErr.StatusCode.Equals(HttpStatusCode.Unauthorized) || respErr.StatusCode.Equals(HttpStatusCode.RequestTimeout))
                                {
                                    if (respErr.Server != null)
                                    {
                                        if (string.Compare(respErr.Server, "VB", true) == 0)
                                        {
                                            SafelyAddAdditionalAddress(webreq.Address.Host.ToString());
                                        }
                                        else
                                        {
                                            // Many callbacks append at the same time, so the
                                            // append locks on the list itself.
                                            lock (UnsupportedHostList)
                                            {
                                                UnsupportedHostList.Add(respErr.Server + ":" + dstAddress);
                                            }
                                        }
                                    }
                                }
                                respErr.Close();
                            }
                            if (responce != null)
                            {
                                responce.Close();
                            }
                        }
                        catch (ProtocolViolationException)
                        {
                            if (responce != null)
                            {
                                responce.Close();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any other exception is logged at INFO with its stack trace and not
                            // rethrown, so the finally block still runs.
                            Log.PutLog(Log.LogLevel.INFO, 0, "FOUND", dstAddress, "**AddCameraSettingWindow.SearchRequest - " + ex.StackTrace);
                        }
                        finally
                        {
                            // Runs for every outcome. It marks the entry done, then aborts the
                            // request unless an overall abort is under way (CleanUpHttpWebRequest
                            // handles that case). It then counts the completion and frees the
                            // slot.
                            TargetIPInfo.SetDone(index);
                            
                            if (!IsAbort)
                            {
                                webreq.Abort(); // リクエストを中断する
                                webreq = null;
                            }
                            receive = null;
                            stream = null;
                            responce = null;
                            // Interlocked because these counters are updated from many thread-pool
                            // callbacks while the supervisor reads them.
                            Interlocked.Increment(ref CompletedCount);    // スレッド管理用のｶｳﾝﾄ操作
                            Interlocked.Decrement(ref _threads);
                        }
                    }), null).AsyncWaitHandle, new WaitOrTimerCallback(HttpTimeoutCallback), webreq, _searchSessionTimeout, true);
        }

        /// <summary>
        /// Executed when HTTP connecion been created to target host.
        /// </summary>
        /// <param name="state"></param>
        /// <param name="timeout"></param>
        private static void HttpTimeoutCallback(object state, bool timeout)
        {
            // The registered wait calls this once. timeout is true when the probe ran past
            // _searchSessionTimeout. It is false when the response completed first, and then
            // nothing is done.
            if (timeout)
            {
                HttpWebRequest reqObj = state as HttpWebRequest;
                if (reqObj != null)
                {
                    reqObj.Abort();
                    reqObj = null;
                }
            }
        }

        /// <summary>
        /// Event handling when some validatio proccess for certificate of https end.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        private bool OnRemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            string ipAddr = "";

            // The sender is the HttpWebRequest whose handshake is being validated; null means the
            // certificate is rejected.
            HttpWebRequest requestadd = (HttpWebRequest)sender;
            if (requestadd == null)
            {
                return false;
            }

            if (requestadd.Address.HostNameType == UriHostNameType.IPv6)
            {
                ipAddr = requestadd.Address.OriginalString.ToString();
                //[XXXX::1]:80 のパターンのみとする
                int sIndex = ipAddr.IndexOf('[');
                int eIndex = ipAddr.IndexOf(']', sIndex + 1);
                // A URL without both brackets is rejected.
                if (sIndex < 0 || eIndex <= 0)
                {
                    return false;
                }
                ipAddr = ipAddr.Substring(sIndex, eIndex - sIndex + 1);
                //IPv6アドレスを . 区切り８桁の16進数値に変換
                ipAddr = "[" + IPAddress.Parse(ipAddr).ToString() + "]";
            }
            else
            {
                ipAddr = requestadd.Address.OriginalString.ToString();
                int sIndex = ipAddr.IndexOf("//");
                int eIndex = ipAddr.IndexOf(':', sIndex + 2);

                if (eIndex < 0)
                {
                    eIndex = ipAddr.IndexOf('/', sIndex + 2);   // ポート指定なし用
                }
                if (sIndex < 0 || eIndex <= 0)
                {
                    return false;
                }
                sIndex += 2;
                ipAddr = ipAddr.Substring(sIndex, eIndex - sIndex);
            }
            // An empty host extracted from the URL is rejected.
            if (string.IsNullOrEmpty(ipAddr))
            {
                return false;
            }

            // Scratch object that only carries this handshake's flags through the decision below.
            // It is not stored anywhere.
            CameraBase camera = new CameraBase();
            CertificateValidation cv = new CertificateValidation();

            camera.IsCertificateValidationCallback = true;

            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                camera.CameraCertStatus = CameraBase.CameraCertStatusType.CertError;
            }
            else
            {
                camera.CameraCertStatus = CameraBase.CameraCertStatusType.CertOK;
            }


            // If an earlier handshake recorded the same address, IsSSLChecked is set. That makes
            // the return below accept the certificate whatever its errors.
            if (_cvList != null)
            {
                for (int i = 0; i < _cvList.Count; i++)
                {
                    if (_cvList[i].IPaddr == ipAddr)
                    {
                        if (camera != null)
                        {
                            camera.IsShowCertConfirm = true;
                            camera.IsSSLChecked = true;
                        }
                    }
                }
            }

            // cv is never null here. A record with this handshake's status is appended every time,
            // repeats included.
            if (cv != null)
            {
                //Update CameraList
                cv.CameraCertStatus = camera.CameraCertStatus;
                cv.IPaddr = ipAddr;
                cv.HostNameType = requestadd.Address.HostNameType;
                lock (_cvListLock)
                {
                    // The list is created lazily under the lock if clearCvList has never had one
                    // to clear.
                    if (_cvList == null)
                    {
                        _cvList = new List<CertificateValidation>();
                    }
                    if (_cvList != null)
                    {
                        _cvList.Add(cv);
                    }
                }
            }

            // Order of decisions: a clean certificate or an address seen before is accepted.
            // Otherwise IsUseUnsafeCert decides. Otherwise the host is listed as failed and
            // rejected. Example: with the option off, the first contact with a certificate that
            // has errors is rejected, and a later handshake to the same address is accepted.
            if (sslPolicyErrors == SslPolicyErrors.None || camera.IsSSLChecked == true)
            {
                camera.IsSSLChecked = true;
                return true;
            }

            if (IsUseUnsafeCert)
            {
                return true;
            }

            lock (CertFailedHostList)
            {
                CertFailedHostList.Add(ipAddr.ToString());
            }
            return false;
        }

        /// <summary>
        /// Linear search for the first camera whose IPv4Address, AutoIP or IPv4AddressFirst
        /// matches, or whose IPv6Address matches when isIPv4 is false. Any exception during the
        /// scan is swallowed and reported as no match.
        /// </summary>
        private CameraBase GetCameraBaseFromListByIPaddr(Dictionary<string, CameraBase> cameraList, string ipAddr, bool isIPv4)
        {
            try
            {
                foreach (CameraBase tmpCamera in cameraList.Values)
                {
                    if (isIPv4)
                    {
                        if (tmpCamera.CamData.IPv4Address == ipAddr)
                        {
                            return tmpCamera;
                        }
                        else if (tmpCamera.CamData.AutoIP == ipAddr)
                        {
                            return tmpCamera;
                        }
                        else if (tmpCamera.CamData.IPv4AddressFirst == ipAddr)
                        {
                            return tmpCamera;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (tmpCamera.CamData.IPv6Address == ipAddr)
                        {
                            return tmpCamera;
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        // 未接続のWebrequestを中断
        private void CleanUpHttpWebRequest()
        {
            // Runs after the sweep. Requests not yet done are aborted on delegate threads so this
            // loop does not block. Their pending callbacks then complete with an exception and run
            // their finally blocks. Finished entries only drop their request reference.
            foreach (var target in this.TargetIPInfo.TargetList)
            {
                if (target.Webreq != null)
                {
                    if (!target.IsDone)
                    {
                        new DelegateAbortMethod(AbortMethod).BeginInvoke(target.Webreq, null, null); // 自分のスレッド経由で止めるべし
                    }
                    else
                    {
                        target.Webreq = null;
                    }
                }
            }
        }

        private void AbortMethod(HttpWebRequest req)
        {
            // Aborting a pending request makes its BeginGetResponse callback run with an
            // exception.
            req.Abort();
            req = null;
        }

        /// <summary>
        /// アドレスリストから、HWIDを取得する。
        /// </summary>
        private void GetHWIDByAddressList()
        {
            // Results from an earlier pass are cleared and replaced, so the list holds only this
            // search's finds.
            if (NewCameraList != null)
            {
                NewCameraList.Clear();
            }
            NewCameraList = new ArrayList();

            int index = 0;
            // Consumer loop. Candidates keep arriving while the sweep runs, so the count is read
            // again on every pass, and index walks the list in arrival order, one host at a time.
            while (true)
            {
                // 候補アドレスを順に処理する
                if (index < SafelyCountAdditionalAddress())
                {
                    // The flag is cleared before the request starts, so a completion that sets it
                    // cannot be overwritten afterwards.
                    isGetHWID_Completed = false;
                    _currentIPV4Address = SafelyGetAdditionalAddress(index);

                    // 共通ユーザーの場合は登録順のユーザー名、パスワードを当てる
                    if (IsUseCommonUser)
                    {
                        // Each address restarts from the first priority common user.
                        SetFirstCommonUser();
                    }

                    ConnectionData connectData = new ConnectionData()
                    {
                        HostName = _currentIPV4Address + ":" + _portNum.ToString(),
                        ConnectType = ((IsUseSSL) ? ConnectionData.ConnectionType.SSL : ConnectionData.ConnectionType.Nomal),
                        UserName = _username,
                        Password = _password,
                        ProxyUserName = "",
                        ProxyPassword = "",
                    };
                    HttpConnect http = new HttpConnect(connectData);
                    // GetHWIDCompleted either files the result and sets the flag, or starts a
                    // retry that calls back into it.
                    http.GetHWIDCompleted += new HttpConnect.GetHWIDCompletedDelegate(GetHWIDCompleted);
                    http.StartGetHWID(null, null);

                    // Spins, yielding, until a completion handler sets the flag. This serializes
                    // the HWID requests.
                    while (!isGetHWID_Completed)
                    {
                        Thread.Sleep(0);
                    }
                    index++;
                }

                // 候補アドレスを処理し終え、全スレッドが完了したら終了
                if ((index >= SafelyCountAdditionalAddress() && TargetIPInfo.Count() == CompletedCount) || IsAbort)
                {
                    // Stops only after every candidate has been handled and every probe has
                    // completed, because a late probe can still add a candidate; it also stops on
                    // abort.
                    break;
                }
                // Waits for more candidates or completions before checking again.
                Thread.Sleep(THREAD_SLEEP);
            }
        }

        /// <summary>
        /// Handles one HWID result in three ways: factory default, error code, or normal. Each way
        /// ends by setting isGetHWID_Completed, by starting a retry, or by handing off to
        /// CameraInitilizeSettingCompleted.
        /// </summary>
        private void GetHWIDCompleted(CameraBase targetCamera, CameraData targetCameraData, string hwid, string MACaddr, bool isFactoryDefault, AdminSetManager.Code code = AdminSetManager.Code.RetNrml)
        {
            if (isFactoryDefault)
            {
                // A factory-default camera is recorded with no credentials and status
                // FactoryDefault.
                CameraData cameraData = new CameraData();
                cameraData.IPv4AddressFirst = _currentIPV4Address;
                cameraData.ProfileQStatus = CameraData.ProfileQStatusType.FactoryDefault;
                cameraData.UserID = CommonUserID.None;
                cameraData.User = string.Empty;
                cameraData.Password = string.Empty;
                cameraData.PortNumFirst = _portNum;
                cameraData.IsUseSSL = IsUseSSL;
                // The HWID arrives as hex text. For example, "1A2B" parses to 6699.
                cameraData.HWID = Convert.ToInt32(hwid, 16);
                cameraData.MacAddress = MACaddr;

                // Build number, firmware version and serial number are copied when detailed data
                // came back.
                if (targetCameraData != null)
                {
                    cameraData.BuildNo = targetCameraData.BuildNo;
                    cameraData.FirmVersion = targetCameraData.FirmVersion;
                    cameraData.SerialNumber = targetCameraData.SerialNumber;
                    targetCameraData = null;
                }

                // The factory chooses the camera class from HWID and firmware. When it returns
                // null, an HWID_Unknown placeholder is used instead.
                NewCamera = CameraMgrProc.CamFactory.CreateCameraInstance(cameraData.HWID, cameraData.FirmVersion);

                if (NewCamera == null)
                {
                    NewCamera = new HWID_Unknown();
                    if (IsUseSSL)
                    {
                        NewCamera.IsSSLChecked = true;
                    }
                }

                NewCamera.CamData = cameraData;
                // The certificate status comes from the first _cvList record for this address, if
                // there is one.
                if (IsUseSSL)
                {
                    if (_cvList != null)
                    {
                        if (_cvList.Count > 0)
                        {
                            CertificateValidation cv = _cvList.Find(x => { return x.IPaddr == _currentIPV4Address; });
                            if (cv != null)
                            {
                                NewCamera.CameraCertStatus = cv.CameraCertStatus;
                            }
                        }
                    }
                }

                // The UUID is computed from the built camera, stored on it, and then matched
                // against the managed snapshot.
                string uuid = NewCamera.GetUuid();
                NewCamera.CamData.Uuid = uuid;

                NewCamera.CameraStatus = CameraBase.CameraStatusType.FactoryDefault;
                if (_managedCamList == null)
                {
                    return;
                }

                CameraBase cb = _managedCamList.Values.FirstOrDefault(x => { return x.CamData.Uuid == uuid; });

                // A managed match is reported through CameraFound when IsUpdateInfo is set, or
                // listed in ExistingCameraList when it is not. Either way the consumer loop is
                // released.
                if (cb != null && _managedCamList.Values.Contains(cb))
                {
                    if (IsUpdateInfo)
                    {
                        if (CameraFound != null)
                        {
                            CameraFound(NewCamera, true);
                            IsUpdated = true;
                        }
                    }
                    else
                    {
                        ExistingCameraList.Add(_currentIPV4Address.ToString());
                    }

                    isGetHWID_Completed = true;
                }
                else
                {
                    // An unmatched factory-default camera is added as new with no settings.
                    NewCamera.SettingStatus = CameraBase.SettingStatusType.NoSettings;
                    NewCameraList.Add(NewCamera);
                    isGetHWID_Completed = true;
                }
            }
            else if (code != AdminSetManager.Code.RetNrml)
            {
                // The generic connection-failure message is the default. SSL runs use its simpler
                // variant.
                CameraMgrMessageBox.MessageCode msgcode = CameraMgrMessageBox.MessageCode.Warning_ConnectCameraFailed;
                if (IsUseSSL)
                {
                    msgcode = CameraMgrMessageBox.MessageCode.Warning_ConnectCameraFailedSimple;
                }
                if (code == AdminSetManager.Code.ErrAuth)
                {
                    if (IsUseCommonUser)
                    {
                        // With common users, an authentication failure moves to the next priority
                        // user and retries, returning without releasing the loop. Example:
                        // priorities A, B and C. If A fails, B is tried, then C. When the next ID
                        // is None, the credentials are cleared and the authentication failure is
                        // recorded.
                        _userID = AppData.GetNextCommonUserID(_userID);
                        if (_userID != CommonUserID.None)
                        {
                            List<string> userPass = AppData.CommonUserList[(int)_userID];
                            _username = userPass[0];
                            _password = userPass[1];
                            ConnectionData connectData = new ConnectionData()
                            {
                                HostName = _currentIPV4Address + ":" + _portNum.ToString(),
                                ConnectType = ((IsUseSSL) ? ConnectionData.ConnectionType.SSL : ConnectionData.ConnectionType.Nomal),
                                UserName = _username,
                                Password = _password,
                                ProxyUserName = "",
                                ProxyPassword = "",
                            };
                            HttpConnect http = new HttpConnect(connectData);
                            http.GetHWIDCompleted += new HttpConnect.GetHWIDCompletedDelegate(GetHWIDCompleted);
                            http.StartGetHWID(null, null);
                            return;
                        }
                        else
                        {
                            _userID = CommonUserID.None;
                            _username = string.Empty;
                            _password = string.Empty;
                        }
                    }
                    msgcode = CameraMgrMessageBox.MessageCode.Warning_CameraAuthentication;
                }
                else if (code == AdminSetManager.Code.NotFound)
                {
                    // A NotFound result marks the host as unsupported.
                    msgcode = CameraMgrMessageBox.MessageCode.Warning_NotSupport;
                }
                else if (IsUseSSL && code == AdminSetManager.Code.ErrCertificate)
                {
                    // On an SSL certificate error, the request is repeated with the same
                    // credentials when the address's first recorded status is not CertOK and
                    // CameraMgrProc.notDiplayConfirm is false. Otherwise it falls through and
                    // fails with the message chosen above.
                    CertificateValidation cv = getCvList(_currentIPV4Address);
                    if (cv != null && cv.CameraCertStatus != CameraBase.CameraCertStatusType.CertOK && !CameraMgrProc.notDiplayConfirm)
                    {
                        ConnectionData connectData = new ConnectionData()
                        {
                            HostName = _currentIPV4Address + ":" + _portNum.ToString(),
                            ConnectType = ((IsUseSSL) ? ConnectionData.ConnectionType.SSL : ConnectionData.ConnectionType.Nomal),
                            UserName = _username,
                            Password = _password,
                            ProxyUserName = "",
                            ProxyPassword = "",
                        };
                        HttpConnect http = new HttpConnect(connectData);
                        http.GetHWIDCompleted += new HttpConnect.GetHWIDCompletedDelegate(GetHWIDCompleted);
                        http.StartGetHWID(null, null);
                        return;
                    }
                }

                // Records the failure with the chosen message and releases the consumer loop.
                FailedCameraList.Add(new CameraInfo(_currentIPV4Address, msgcode));
                isGetHWID_Completed = true;
            }
            else
            {
                // A successful reply with no HWID is treated as an unsupported device.
                if (string.IsNullOrEmpty(hwid))
                {
                    FailedCameraList.Add(new CameraInfo(_currentIPV4Address, CameraMgrMessageBox.MessageCode.Warning_NotSupport));
                    isGetHWID_Completed = true;
                    return;
                }

                CameraData cameraData = new CameraData();
                cameraData.IPv4AddressFirst = _currentIPV4Address;
                // In common-user mode these fields hold whichever priority user succeeded.
                cameraData.UserID = _userID;
                cameraData.User = _username;
                cameraData.Password = _password;
                cameraData.PortNumFirst = _portNum;
                cameraData.IsUseSSL = IsUseSSL;
                cameraData.HWID = Convert.ToInt32(hwid, 16);
                cameraData.MacAddress = MACaddr;
                cameraData.FirmVersion = (targetCameraData != null) ? targetCameraData.FirmVersion : null;

                // When the factory cannot resolve the HWID, the host is recorded as unsupported.
                NewCamera = CameraMgrProc.CamFactory.CreateCameraInstance(cameraData.HWID, cameraData.FirmVersion);
                if (NewCamera == null)
                {
                    FailedCameraList.Add(new CameraInfo(_currentIPV4Address, CameraMgrMessageBox.MessageCode.Warning_NotSupport));
                    isGetHWID_Completed = true;
                    return;
                }

                // Certificate status comes from this search's first record for the address. When
                // there is none, it falls back to CameraMgrProc._prevCvList through
                // setPrevCertStatus.
                if (IsUseSSL)
                {
                    if (_cvList != null)
                    {
                        if (_cvList.Count > 0)
                        {
                            CertificateValidation cv = _cvList.Find(x => { return x.IPaddr == _currentIPV4Address; });
                            if (cv != null)
                            {
                                NewCamera.CameraCertStatus = cv.CameraCertStatus;
                            }
                            else
                            {
                                setPrevCertStatus(NewCamera);
                            }
                        }
                        else
                        {
                            setPrevCertStatus(NewCamera);
                        }
                    }
                    else
                    {
                        setPrevCertStatus(NewCamera);
                    }
                    NewCamera.IsSSLChecked = true;
                }


                // Further work continues in CameraInitilizeSettingCompleted, which files the
                // camera and releases the consumer loop.
                NewCamera.InitializeSettingCompleted += new CameraBase.InitializeSettingCompletedDelegate(CameraInitilizeSettingCompleted);
                NewCamera.InitializeSetting(cameraData);
            }
        }

        private void setPrevCertStatus(CameraBase camera)
        {
            // When no earlier record exists for the current address, the camera's status is left
            // unchanged.
            CertificateValidation cv = CameraMgrProc._prevCvList.Find(x => { return x.IPaddr == _currentIPV4Address; });
            if (cv != null)
            {
                camera.CameraCertStatus = cv.CameraCertStatus;
            }
        }

        /// <summary>
        /// Check inputted vaule is valid or not.
        /// </summary>
        /// <returns></returns>
        private CameraMgrMessageBox.MessageCode IsValidSettings()
        {
            // Checks run in order (host empty, host format, port, credentials), and the first
            // failure returns its code.
            CameraMgrMessageBox.MessageCode code = CameraMgrMessageBox.MessageCode.None;

            #region IPアドレスの入力チェック
            //IPアドレス入力エラー
            if (string.IsNullOrEmpty(Control_TextBox_AddCameraHostName.Text))
            {
                code = CameraMgrMessageBox.MessageCode.Warning_InvalidSettingValues;
                return code;
            }

            //IPアドレスが正しく入力されているか
            if (!CheckIPAddress.IsCorrectInputIPString(Control_TextBox_AddCameraHostName.Text))
            {
                code = CameraMgrMessageBox.MessageCode.Warning_InvalidSettingValues;
                return code;
            }
            #endregion

            #region ポート番号の入力チェック
            //Port No.エラー
            string portNumber = Control_TextBox_AddCameraPortNumber.Text;
            // An empty port and, below, any port text starting with "0", such as "0" or "080", are
            // invalid.
            if (string.IsNullOrEmpty(portNumber))
            {
                code = CameraMgrMessageBox.MessageCode.Warning_InvalidPort;
                return code;
            }
            // #116 - 前方0の表記
            if (portNumber.StartsWith("0"))
            {
                code = CameraMgrMessageBox.MessageCode.Warning_InvalidPort;
                return code;
            }

            int intPortNumber = 0;
            // Text that int.TryParse rejects, such as letters or values beyond int range, is also
            // an invalid port.
            if (int.TryParse(portNumber, out intPortNumber))
            {
                bool useSsl = (Control_CheckBox_AddCameraUseSSL.IsChecked.HasValue && Control_CheckBox_AddCameraUseSSL.IsChecked.Value);
                // Allowed ports are 80 without SSL or 443 with SSL, otherwise 1024 to 65535. For
                // example, 8080 passes, 500 fails, and 80 fails when SSL is on.
                if ((!useSsl && intPortNumber != 80 && (intPortNumber < 1024 || intPortNumber > 65535)) ||
                    (useSsl && intPortNumber != 443 && (intPortNumber < 1024 || intPortNumber > 65535)))
                {
                    code = CameraMgrMessageBox.MessageCode.Warning_InvalidPort;
                    return code;
                }
            }
            else
            {
                code = CameraMgrMessageBox.MessageCode.Warning_InvalidPort;
                return code;
            }

            #endregion

            #region ユーザ名とパスワードチェック
            string username = Control_TextBox_AddCameraUserName.Text;
            string password = Control_PasswordBox_AdminPassword.Password;

            // Credential checks apply only when common users are off.
            if (!Control_CheckBox_UseCommonUsers.IsChecked.Value)
            {
                //ユーザー名エラー
                if (username == "root")
                {
                    // For "root" only the password length is checked, and it must be 1 to 32
                    // characters.
                    if (password.Length == 0 || password.Length > 32)
                    {
                        return CameraMgrMessageBox.MessageCode.Warning_InvalidPassword_From8to31;
                    }
                }
                else
                {
                    // Other user names must be 4 to 15 characters, so "adm" fails. Their passwords
                    // must be 1 to 32 characters.
                    if (username.Length < 4 || username.Length > 15)
                    {
                        return CameraMgrMessageBox.MessageCode.Warning_InvalidUser;
                    }
                    //パスワードエラー
                    if (password.Length < 1 || password.Length > 32)
                    {
                        return CameraMgrMessageBox.MessageCode.Warning_InvalidPassword_From8to31;
                    }
                }
            }
            #endregion

            // None means every check passed.
            return code;
        }

        /// <summary>
        /// 初期設定完了処理
        /// </summary>
        /// <param name="camera"></param>
        private void CameraInitilizeSettingCompleted(CameraBase camera, AdminSetManager.Code code = AdminSetManager.Code.RetNrml)
        {
            // Detaching means a later initialization of the same camera does not route back into
            // this handler. A new delegate instance removes the subscription because delegates
            // compare by target and method.
            camera.InitializeSettingCompleted -= new CameraBase.InitializeSettingCompletedDelegate(CameraInitilizeSettingCompleted);
            if (code != AdminSetManager.Code.RetNrml)
            {
                // An initialization failure is mapped to a message like the HWID errors. The
                // camera is dropped, recorded as failed, and the loop is released.
                CameraMgrMessageBox.MessageCode msgcode = CameraMgrMessageBox.MessageCode.Warning_ConnectCameraFailed;
                if (code == AdminSetManager.Code.ErrAuth)
                {
                    msgcode = CameraMgrMessageBox.MessageCode.Warning_CameraAuthentication;
                }
                else if (code == AdminSetManager.Code.NotFound)
                {
                    msgcode = CameraMgrMessageBox.MessageCode.Warning_NotSupport;
                }

                NewCamera = null;
                FailedCameraList.Add(new CameraInfo(_currentIPV4Address, msgcode));
                isGetHWID_Completed = true;
                return;
            }

            // The UUID is known only after initialization. It is matched against the managed
            // snapshot.
            string uuid = camera.GetUuid();

            if (_managedCamList == null)
            {
                return;
            }

            CameraBase cb = _managedCamList.Values.FirstOrDefault(x => { return x.CamData.Uuid == uuid; });
            // For a managed match, the update path marks the camera Online. If it was reached with
            // a common user, its stored user and password are blanked. It then wires
            // ModifyCameraToList, calls AbnDetectStart, records the update result and raises
            // CameraFound.
            if (cb != null && _managedCamList.Values.Contains(cb))
            {
                NewCamera = null;
                if (IsUpdateInfo)
                {
                    if (CameraFound != null)
                    {
                        camera.CamData.Uuid = uuid;
                        camera.CameraStatus = CameraBase.CameraStatusType.Online;
                        // 共通ユーザーに変更されている場合は、初期値に戻す
                        if (!camera.CamData.UserID.Equals(CommonUserID.None))
                        {
                            camera.CamData.User = string.Empty;
                            camera.CamData.Password = string.Empty;
                        }
                        if (ModifyCameraToList != null)
                        {
                            camera.SetModifyCameraToList(ModifyCameraToList);
                            camera.AbnDetectStart();

                        }
                        camera.SetExecAppResult(Utils.GetResourceString("Other_UpdateCamera"), true);
                        CameraFound(camera, true);
                        IsUpdated = true;
                    }
                }
                else
                {
                    // With updates off, a managed match is only listed as existing.
                    ExistingCameraList.Add(_currentIPV4Address.ToString());
                }

                isGetHWID_Completed = true;
                return;
            }

            // A new camera is marked Online with no settings and added to NewCameraList.
            camera.CamData.Uuid = uuid;
            camera.CameraStatus = CameraBase.CameraStatusType.Online;
            camera.SettingStatus = CameraBase.SettingStatusType.NoSettings;
            NewCameraList.Add(camera);
            isGetHWID_Completed = true;

            NewCamera = null;
        }


        /// <summary>
        /// インスタンス生成後の認証失敗IPアドレス保持があるかどうか
        /// </summary>
        /// <returns></returns>
        public bool IsExistAuthenticationFailedCamera()
        {
            // True as soon as any failure carries the camera-authentication message.
            foreach (CameraInfo info in FailedCameraList)
            {
                if (info.ErrCode == CameraMgrMessageBox.MessageCode.Warning_CameraAuthentication)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// インスタンス生成後の更新対象スキップアドレスリスト保持があるかどうか
        /// </summary>
        /// <returns></returns>
        public bool IsExistSkipUpdatedCamera()
        {
            // A null list, meaning Initialize never created it, counts as no skipped cameras.
            if (this.ExistingCameraList != null && this.ExistingCameraList.Count > 0)
            {
                return true;
            }
            return false;
        }

        public bool IsExistCertificationFailedCamera()
        {
            // True when at least one host's certificate was rejected during the search.
            if (CertFailedHostList.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first record for the address, which is the first handshake's status when
        /// repeats exist.
        /// </summary>
        private CertificateValidation getCvList(string ipAddr)
        {
            if (_cvList != null)
            {
                for (int i = 0; i < _cvList.Count; i++)
                {
                    if (ipAddr == _cvList[i].IPaddr)
                    {
                        return _cvList[i];
                    }
                }
            }
            return null;
        }

        public void clearCvList()
        {
            // Empties the list in place; a list that was never created stays null.
            if (_cvList != null)
            {
                _cvList.Clear();
            }
        }

        /// <summary>
        /// キャンセル時の処理
        /// </summary>
        private void CancelClose()
        {
            // DialogResult false closes the dialog as cancelled and marks processing as finished.
            this.DialogResult = false;
            IsProcessing = false;
            this.Close();
        }

        /// <summary>
        /// Event handling when the window "AddCameraSettingWindow.xaml" has been canceled.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_AddCameraCancel_Click(object sender, RoutedEventArgs e)
        {
            CancelClose();
        }

        private void Control_CheckBox_UseCommonUsers_Click(object sender, RoutedEventArgs e)
        {
            bool check = (Control_CheckBox_UseCommonUsers.IsChecked.HasValue && Control_CheckBox_UseCommonUsers.IsChecked.Value) ? true : false;
            Control_TextBox_AddCameraUserName.IsEnabled = Control_PasswordBox_AdminPassword.IsEnabled = !check;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // Called once the window has its native handle, which RemoveIcon works on.
            IconHelper.RemoveIcon(this, true);
        }

        private void Control_Window_AddCameraSetting_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown tunnels, so this runs before the focused control handles Return.
            if (e.Key == Key.Return)
            {
                //２回続けて[Enter]が押されると連続でawsEndAddCameraSettingWindow.btn_orkClickが呼び出されるため
                //再チェック防止を短絡する。
                CameraMgrProc.IsCancelPushEnter = true;
            }
        }

        private void Control_Window_AddCameraSetting_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape cancels the dialog the same way as the Cancel button.
            if (e.Key == Key.Escape)
            {
                CancelClose();
            }
        }

        private int SafelyCountAdditionalAddress()
        {
            // All three Safely helpers share one lock, so probe callbacks appending and the HWID
            // loop reading never overlap.
            lock (_additionalCandidateListLock)
            {
                return _additionalCandidateList.Count;
            }
        }

        private string SafelyGetAdditionalAddress(int index)
        {
            lock (_additionalCandidateListLock)
            {
                // The HWID loop passes only indices below a count it read earlier, and the list
                // only grows during a search.
                return _additionalCandidateList[index];
            }
        }

        private void SafelyAddAdditionalAddress(string src)
        {
            lock (_additionalCandidateListLock)
            {
                _additionalCandidateList.Add(src);
            }
        }

        /// <summary>
        /// One failed address together with the message code that explains the failure.
        /// </summary>
        public class CameraInfo
        {
            public string Address;
            public CameraMgrMessageBox.MessageCode ErrCode;
            public CameraInfo(string address, CameraMgrMessageBox.MessageCode msgcode)
            {
                this.Address = address.ToString();
                this.ErrCode = msgcode;
            }
        }
    }
}
