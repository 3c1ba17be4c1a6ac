/*
 * Keeps one process-wide registry of network cameras in a static dictionary keyed by UUID, or by
 * MAC address when the UUID is empty, and guards writes with cameraListLock. Cameras enter the
 * registry in three ways: WS-Discovery callbacks from CameraSearcher, the manual add dialog loop,
 * and file import. Most of these paths hand each camera to CameraFound, which either moves an
 * existing entry to its preferred key or adds a new one while CAMERA_LIST_COUNT_MAX allows. User
 * commands read the current selection through SelectedCamerasFromListBySort, act on those cameras,
 * and report each change back through ModifyCameraToList. A TLS certificate callback for the whole
 * process records per-address results in the static cvList and can ask the user what to do.
 * Trusted-site helpers write per-user registry zone entries before browser pages or tools are
 * launched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.ComponentModel;
using System.Threading;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Microsoft.Win32;

using Selnevel.Common.Tools;
using Selnevel.CameraMgrProc.Data;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.Log;
using Selnevel.CameraMgrProc.Utilities.Msg;
using Selnevel.CameraMgrProc.Utilities.WindowBase;
using Selnevel.CameraMgrProc.Utilities.ExceptionHandling;
using Selnevel.CameraMgrProc.Camera.Data;
using Selnevel.CameraMgrProc.Search;
using Selnevel.CameraMgrProc.Camera;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Camera.Network;
using Selnevel.CameraMgrProc.Camera.TaskManagement;
using Selnevel.CameraMgrProc.CameraList.View;
using Selnevel.CameraMgrProc.CameraConfiguration;
using Selnevel.CameraMgrProc.CameraConfiguration.View;
using Selnevel.CameraMgrProc.CameraConfiguration.Tools;
using Selnevel.CameraMgrProc.Maintenance.View;
using Selnevel.CameraMgrProc.LaunchTools.Tools;

namespace Selnevel.CameraMgrProc
{
    /// <summary>
    /// 处理过程类
    /// </summary>
    public class CameraMgrProc
    {
        #region Static parameter

        /// <summary>
        /// 注册摄像装置列表(key = UUID)
        /// </summary>
        private static Dictionary<string, CameraBase> cameraList = new Dictionary<string, CameraBase>();

        /// <summary>
        /// 应用程序数据
        /// </summary>
        public static AppData ProcData = new AppData();

        /// <summary>
        /// 摄像装置工厂
        /// </summary>
        public static CameraFactory CamFactory = new CameraFactory();

        /// <summary>
        /// 摄像装置列表lock
        /// </summary>
        protected static object cameraListLock = new object();

        /// <summary>
        /// 摄像装置搜索lock
        /// </summary>
        public static object DiscoverySearchLock = new object();

        /// <summary>
        /// 摄像装置初始化lock
        /// </summary>
        public static object CameraInitilizeLock = new object();

        /// <summary>
        /// 显示登录摄像装置IP地址列表的最大数
        /// </summary>
        public static int CAMERA_LIST_COUNT_MAX { get; set; }

        /// <summary>
        /// 摄像装置搜索状态 ※ true=搜索中
        /// </summary>
        public static bool IsCameraSearching = false;

        /// <summary>
        /// Messages 
        /// </summary>
        public static CameraMgrMessageBox MessageBox = new CameraMgrMessageBox();

        /// <summary>
        /// 摄像装置搜索状态 ※ true=由于摄像装置搜索的中止
        /// </summary>
        public static bool IsCanceledCameraSearching = false;

        /// <summary>
        /// 是否可注册摄像装置数量【搜索路径所设置的IP数】的搜索路径发现
        /// </summary>
        public static bool IsFoundInvalidAddressCamera = false;

        /// <summary>
        /// True：摄像装置信息更新中
        /// </summary>
        public static bool IsUpdateCommonUsers = false;

        /// <summary>
        /// True：从文件注册摄像装置的数据中
        /// </summary>
        public static bool IsUpdatingFromFile = false;

        /// <summary>
        /// True：有无法注册到摄像装置列表的摄像装置
        /// </summary>
        public static bool IsAddCameraFromFileFailed = false;

        /// <summary>
        /// True：摄像装置注册中
        /// </summary>
        public static bool IsAddingCameras = false;

        /// <summary>
        /// 按下Enter键的状态 ※ true=未按下（初始值）
        /// </summary>
        public static bool IsCancelPushEnter = true;

        /// <summary>
        /// 当前开启的全部子窗体
        /// </summary>
        public static List<Window> CurrentChildWindowList = new List<Window>();

        /// <summary>
        /// 追加時に取得した証明書検証結果の保管
        /// </summary>
        public static List<CertificateValidation> _prevCvList = new List<CertificateValidation>();

        /// <summary>
        /// True：証明書確認ダイアログを表示しない
        /// </summary>
        public static bool notDiplayConfirm = false;

        /// <summary>
        /// True：信頼済みサイトへの追加を行う
        /// </summary>
        public static bool CanAddTrustSite { get; set; }

        /// <summary>
        /// Raised by CameraFound after a camera with an unknown key has been stored, so the view
        /// can add a row for it; replacements of known keys go through ModifyCameraToList instead.
        /// </summary>
        public delegate void AddCameraToListHandler(CameraBase newCamera);

        /// <summary>
        /// Raised by RemoveCamera before any dictionary entry is removed and cleaned up, so the
        /// view drops its rows while the camera objects are still intact.
        /// </summary>
        public delegate void RemoveCameraFromListHandler();

        /// <summary>
        /// Returns the keys of the selected cameras. Almost every command here calls it first and
        /// returns early when it is unset, returns null or returns an empty list.
        /// </summary>
        public delegate List<string> SelectedCamerasFromListHandler();

        /// <summary>
        /// Receives camSearcher.ProbeMatchCameraCount when the auto-IP background worker that
        /// follows a WS-Discovery search has completed.
        /// </summary>
        public delegate void SearchCameraComplatedHandler(int cameraCount);

        /// <summary>
        /// Carries the running count of candidate cameras, passed through unchanged by
        /// AddCandidateCameraFoundNotify.
        /// </summary>
        public delegate void AddCandidateCameraFoundHandler(int foundTotalCount);

        /// <summary>
        /// Raised from UpdateCameraDataCompleted after the UUID tracking list has been released and
        /// before the import flags are reset.
        /// </summary>
        public delegate void UpdateCameraComplatedHandler();

        /// <summary>
        /// Raised just before background re-initialisation starts, both in file import and in
        /// SetConnectionData, so the view can show progress.
        /// </summary>
        public delegate void UpdateCameraProgressInitializeSettingHandler();

        /// <summary>
        /// Raised by RemoveAllCameras, and also when a specified-list import empties the registry
        /// before it loads the file.
        /// </summary>
        public delegate void RemoveAllCamerasFromListHandler();

        /// <summary>
        /// Wraps AddCameraSettingWindow.Initialize so that AddCameraManually can run it through
        /// BeginInvoke on a pool thread while the UI thread keeps pumping messages.
        /// </summary>
        private delegate void DelegateInitializeTargetIPInfo();

        /// <summary>
        /// Wraps SearchCameraForAdd in the same way, so the window can probe addresses in the
        /// background while AddCameraManually drains NewCameraList.
        /// </summary>
        private delegate void DelegateSearchCamera();

        /// <summary>
        /// IPアドレスを登録するためのprgressbarの表示
        /// </summary>
        public Action AddCameraProgressShow;

        /// <summary>
        /// Add Camera IPアドレスを登録するためのprgressbarの最大値を設定
        /// </summary>
        public Action<double> AddCameraProgressSetInit;

        /// <summary>
        /// progressbarの最大値を登録
        /// </summary>
        public Action AddCameraProgressSetMaximum;

        /// <summary>
        /// progressbarのvalueを登録
        /// </summary> 
        public Action<double> AddCameraProgressSetValue;

        /// <summary>
        /// progressbarの廃棄
        /// </summary>
        public Action AddCameraProgressClose;

        /// <summary>
        /// CameraList編集windowからAdminDataDictionaryを受け取る変数
        /// </summary>
        private SettingAtSearch settingAtSearchData = null;

        #endregion

        /// <summary>
        /// 追加処理中断フラグ
        /// </summary>
        public bool IsAddCameraAbort = false;

        /// <summary>
        /// 追加カメラIP情報の保管
        /// </summary>
        private TargetIPInfoStore _targetIPInfo = null;

        /// <summary>
        /// 摄像装置数量超过最大的消息显示済み
        /// </summary>
        private bool _isOverMaxCameraCount;

        /// <summary>
        /// 搜索后自动IP设置的执行有无
        /// </summary>
        private bool _isAutoSettingIPAddressCurrent;

        /// <summary>
        /// 摄像装置列表（进程特有的信息之外）
        /// </summary>
        public Action<CameraBase> ModifyCameraToList = null;

        /// <summary>
        /// 添加摄像装置的事件
        /// </summary>
        public event AddCameraToListHandler AddCameraToList;

        /// <summary>
        /// 移除摄像装置的事件
        /// </summary>
        public event RemoveCameraFromListHandler RemoveCameraFromList;

        /// <summary>
        /// 摄像装置选择事件
        /// </summary>
        public event SelectedCamerasFromListHandler SelectedCamerasFromListBySort;

        /// <summary>
        /// 摄像装置搜索完成事件
        /// </summary>
        public event SearchCameraComplatedHandler SearchCameraComplated;

        /// <summary>
        /// 摄像装置搜索完成事件
        /// </summary>
        public event AddCandidateCameraFoundHandler AddCandidateCameraFound;

        /// <summary>
        /// 型号区分获取摄像装置Critical信息完毕
        /// </summary>
        public event UpdateCameraComplatedHandler UpdateCameraComplated;

        /// <summary>
        /// 型号区分获取摄像装置Critical信息中
        /// </summary>
        public event UpdateCameraProgressInitializeSettingHandler UpdateCameraProgressInitializeSetting;

        /// <summary>
        /// Complatedイベント
        /// </summary>
        public event RemoveAllCamerasFromListHandler RemoveAllCamerasFromList;

        /// <summary>
        /// 摄像装置的搜索类
        /// </summary>
        protected CameraSearcher camSearcher = new CameraSearcher();

        /// <summary>
        /// 窗口关闭处理BackgroundWorker
        /// </summary>
        public BackgroundWorker BackgroundWorkerAutoIPSetting = null;

        /// <summary>
        /// 完了时发生的事件从主窗体任务
        /// </summary>
        public RunWorkerCompletedEventHandler RunWorkerCompletedFromMainWindow = null;

        /// <summary>
        /// 通过CameraImport画面UIの登録ボタン注册摄像装置方法失败的数量。
        /// </summary>
        public List<string> AddFailedCameraFromIPv4File = new List<string>();

        /// <summary>
        /// wProductType from GetVersionEx is compared with this value. Any other product type is
        /// treated as a server OS by IsServerOS and GetOSVersion.
        /// </summary>
        private const int VER_NT_WORKSTATION = 1;
        private const int VER_NT_DOMAIN_CONTROLLER = 2;
        private const int VER_NT_SERVER = 3;
        /// <summary>
        /// These suite-mask and metric-index values mirror the Windows SDK names for
        /// OSVERSIONINFOEX.wSuiteMask and GetSystemMetrics.
        /// </summary>
        private const int VER_SUITE_SMALLBUSINESS = 1;
        private const int VER_SUITE_ENTERPRISE = 2;
        private const int VER_SUITE_TERMINAL = 16;
        private const int VER_SUITE_DATACENTER = 128;
        private const int VER_SUITE_SINGLEUSERTS = 256;
        private const int VER_SUITE_PERSONAL = 512;
        private const int VER_SUITE_BLADE = 1024;
        private const int VER_SUITE_STORAGE_SERVER = 8192;
        private const int VER_SUITE_WH_SERVER = 32768;
        private const int SM_SERVERR2 = 89;

        /// <summary>
        /// Indicates if the trust site is added for IPv6 Address
        /// </summary>
        protected bool isIPv6atAddTrust = false;

        /// <summary>
        /// Indicates if it is server OS
        /// </summary>
        protected bool isServer = false;

        /// <summary>
        /// 证书共同身份验证时的ip地址证书状态列表
        /// </summary>
        protected static List<CertificateValidation> cvList = null;

        /// <summary>
        /// cvList lock
        /// </summary>
        private static readonly object cvListLock = new object();

        /// <summary>
        /// Managed copy of the Win32 OSVERSIONINFOEX. A C# struct has sequential layout by default,
        /// so the fields must keep this order and these sizes to line up with the native structure
        /// passed by reference. Callers must set dwOSVersionInfoSize to Marshal.SizeOf of this type
        /// before calling GetVersionEx.
        /// </summary>
        private struct OSVERSIONINFOEX
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            /// <summary>
            /// Marshalled as an inline fixed buffer of 128 characters, which matches the native
            /// szCSDVersion array. Changing SizeConst would shift every field after it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public short wServicePackMajor;
            public short wServicePackMinor;
            public short wSuiteMask;
            /// <summary>
            /// Single byte compared against VER_NT_WORKSTATION to tell client editions from server
            /// or domain-controller editions.
            /// </summary>
            public byte wProductType;
            public byte wReserved;
        }

        /// <summary>
        /// Fills the structure passed by ref and returns false on failure. IsServerOS then leaves
        /// isServer unchanged, and GetOSVersion falls back to reading the file version of
        /// ntdll.dll.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetVersionEx")]
        private static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

        [DllImport("user32.dll", EntryPoint = "GetSystemMetrics")]
        private static extern int GetSystemMetrics(int nIndex);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CameraMgrProc()
        {
            //  Search get parameter from when a camera is found with a delegate function.
            camSearcher.CameraFound += CameraFound;
            // A camera that goes offline is reported by key. ChangeCameraStatus updates it only
            // when that key is already registered.
            camSearcher.CameraOffline += ChangeCameraStatus;
            // When a search ends, the auto-IP background worker starts. Its completion handler
            // then raises SearchCameraComplated with the probe count.
            camSearcher.SearchCompleted += SearchCameraByWsDiscoveryComplated;
            camSearcher.AddCandidateCameraFound += AddCandidateCameraFoundNotify;
            camSearcher.UpdateCameraDataComplated += UpdateCameraDataCompleted;

            // These flags are static and shared by every instance, so constructing another
            // CameraMgrProc also resets the search and add state seen by any existing instance.
            IsCameraSearching = false;
            _isOverMaxCameraCount = false;
            IsCanceledCameraSearching = false;
            _isAutoSettingIPAddressCurrent = false;
            IsFoundInvalidAddressCamera = false;
            IsAddingCameras = false;
            CanAddTrustSite = true;

            // Idle pooled HTTP connections close after 10000 ms. AddCameraManually lowers this to
            // 100 ms while probing and sets it back to 10000 afterwards.
            ServicePointManager.MaxServicePointIdleTime = 10000;
            // Installs this instance's handler for TLS certificate checks of every HttpWebRequest
            // in the AppDomain. The handler reads cameraList, cvList and CurrentChildWindowList,
            // and AddCameraManually reassigns it when it finishes.
            ServicePointManager.ServerCertificateValidationCallback = OnRemoteCertificateValidationCallback;

            // A null cvList means no certificate result has been recorded yet. The validation
            // callback creates the list lazily under cvListLock.
            cvList = null;

            // 2021年証明書発行元変更対応
            // モダンブラウザさんがTLS1.2以上しか搜索語合わない仕様のため、.net4.5over以外判断付加。
            if(CLRInfo.GetRuntimeMajorVersion() > 2)
            {
                // Allows TLS 1.0 through 1.2 for outgoing requests, but only when the runtime
                // reports a major version above 2, so older runtimes keep their default protocol
                // set.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }
        }

        /// <summary>
        /// 注册摄像装置列表clear
        /// </summary>
        public void ClearCameraList()
        {
            // Cleanup runs on the UI dispatcher through Invoke, which blocks the caller until
            // every camera has been cleaned up.
            if (cameraList != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // The keys are copied first because assigning through the indexer changes the
                    // dictionary, and that would break enumeration of the live Keys collection.
                    var camlist = cameraList.Keys.ToList();
                    foreach (var cam_key in camlist)
                    {
                        cameraList[cam_key].Cleanup();
                        // Each value is nulled after its Cleanup and before Clear, so no
                        // dictionary slot keeps a cleaned-up camera.
                        cameraList[cam_key] = null;
                    }
                    cameraList.Clear();
                }));
            }
            // After this the registry reference is null. CameraFound, AddCandidateCameras,
            // GetCameraListCopy and GetAllCmaeraIPList test for that case, and other members
            // assume the list exists.
            cameraList = null;
        }

        /// <summary>
        /// 所有摄像装置搜索
        /// Search by WS-Discovery methods
        /// </summary>  
        public void SearchCameraByWsDiscovery(bool isSetAutoIP)
        {
            // CameraFound accepts unknown cameras only while this flag, IsAddingCameras or the
            // camera's own IsAddingCameras is set. Setting it here is what lets discovery results
            // add new rows.
            IsCameraSearching = true;

            // Cleared so the capacity warning in CameraFound can appear once during this search.
            _isOverMaxCameraCount = false;

            IsCanceledCameraSearching = false;

            // Remembered for BackgroundWorkerAutoIPSettingStart. It starts auto IP setting after
            // completion only when this is true, a search is active and the search was not
            // cancelled.
            _isAutoSettingIPAddressCurrent = isSetAutoIP;

            IsFoundInvalidAddressCamera = false;
            // settingAtSearchData exists only after ShowSettingAtSearchWindow or
            // AutoIPSettingStart has created it, so the first search may skip this reset.
            if (settingAtSearchData != null)
            {
                settingAtSearchData.InitAtSearchIsEditCancel();
            }

            // Cleared so that during a search only IsCameraSearching, or a camera flagged
            // individually, admits unknown cameras.
            IsAddingCameras = false;

            //  Begin a search for camera.
            camSearcher.SearchByWsDiscovery();
        }

        /// <summary>
        /// Waits for cameras to reappear after a restore or firmware reset without acting as a
        /// search. IsCameraSearching is cleared, so CameraFound replaces entries for known keys and
        /// drops unknown cameras unless a camera arrives with its own IsAddingCameras flag set.
        /// </summary>
        public void WaitingCameraByWsDiscovery()
        {
            IsCameraSearching = false;

            _isOverMaxCameraCount = false;

            IsCanceledCameraSearching = false;

            IsFoundInvalidAddressCamera = false;

            // The searcher is asked to wait only after all flags are reset, so callbacks raised
            // during the wait already see the non-search state.
            camSearcher.WaitingByWsDiscovery();

            IsAddingCameras = false;
        }

        /// <summary>
        /// Cancel the camera search. 
        /// </summary>
        public void SearchCameraByWsDiscoveryCanceled()
        {
            // The cancel flag is set before the searcher is told to stop. CameraFound checks the
            // flag so it does not issue a second cancel when the list fills up.
            IsCanceledCameraSearching = true;

            // CameraFound can also reach this method through the UI dispatcher when capacity is
            // hit during a search.
            camSearcher.SearchByWsDiscoveryCanceled();

            IsAddingCameras = false;
        }

        /// <summary>
        /// プロセスの强制終了による摄像装置の検索阻止
        /// </summary>
        public void SearchCameraByWsDiscoveryStopped()
        {
            // Used when the process is closing. Clearing IsCameraSearching first makes CameraFound
            // refuse unknown cameras from callbacks that are still in flight.
            IsCameraSearching = false;
            IsCanceledCameraSearching = false;

            IsFoundInvalidAddressCamera = false;

            // The close-specific stop is requested before the general stop, and both go to the
            // same searcher.
            camSearcher.SearchByWsDiscoveryStoppedFromClose();

            camSearcher.SearchByWsDiscoveryStopped();

            IsAddingCameras = false;
        }


        /// <summary>
        /// 所有摄像装置搜索completed
        /// Search by WS-Discovery methods
        /// </summary>        
        public void SearchCameraByWsDiscoveryComplated()
        {
            // The worker is created lazily the first time a search completes and reused for later
            // searches.
            if (BackgroundWorkerAutoIPSetting == null)
                InitializeEditCameraProcAutoIPSettingBackgroundWorker();

            // If the previous run is still busy, this completion starts nothing, so
            // SearchCameraComplated is raised only once that run finishes.
            if (!BackgroundWorkerAutoIPSetting.IsBusy)
                BackgroundWorkerAutoIPSetting.RunWorkerAsync();
        }

        /// <summary>
        /// Notification of a new candidate camera found
        /// </summary>
        /// <param name="foundTotalCount"></param>
        public void AddCandidateCameraFoundNotify(int foundTotalCount)
        {
            // Passes the searcher's count through to subscribers. With no subscriber the
            // notification is dropped.
            if (AddCandidateCameraFound != null)
                AddCandidateCameraFound(foundTotalCount);
        }

        /// <summary>
        /// Add New Cameras discovered in search as list. 
        /// </summary> 
        public int AddCandidateCameras()
        {
            // Reset so that CameraFound may warn about capacity again while the candidates are
            // added.
            _isOverMaxCameraCount = false;

            //  Addition of the camera is available up to the number camera list count upper limit can be defined.
            int addCount = 0;
            if (cameraList != null)
            {
                // Remaining capacity, clamped at zero. With a maximum of 100 and 97 cameras
                // registered, 3 more may be added; with 102 registered, 0. When the registry is
                // null, addCount stays 0.
                addCount = (CAMERA_LIST_COUNT_MAX - cameraList.Count) >= 0 ? (CAMERA_LIST_COUNT_MAX - cameraList.Count) : 0;
            }

            //  Add the camera discovered in search to the camera list.
            return camSearcher.AddCandidateCameras(addCount);
        }

        /// <summary>
        /// Add New Camera manually input.
        /// </summary>
        public void AddCameraManually()
        {
            // The registry must exist before this is called. A full list stops the whole flow
            // before any dialog opens.
            if (cameraList.Count >= CAMERA_LIST_COUNT_MAX)
            {
                MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_CameraCountLimit, false);
                return;
            }

            // These dialog inputs start empty, with port 80, common user on and SSL off. They are
            // overwritten after each OK, so a retried dialog opens with the values last entered.
            string targetHostOrIP = string.Empty;
            string targetCommonUser = string.Empty;
            string targetCommonPass = string.Empty;
            string targetPortNum = 80.ToString();
            bool beUseCommonUser = true;
            bool beUseUnsafeCert = false;
            bool beUseUpdateInfo = true;
            bool beUseSSL = false;
            bool beMaxCameraSelected = false;    //摄像装置数量超过最大表示場合→true 
            bool beExecAdded = false;    //追加実行場合→true
            bool beExecEdited = false;    //更新実行場合→true
            bool beUpdateFailed = false;    //closedボタン押下場合→true 
            // Counts the NewCameraList entries consumed during the last pass. After the outer
            // loop, a value of 0 is one of the conditions for the "no camera found" message.
            int i = 0;

            // Passed by ref into every dialog so the address information persists across retries.
            // It is dropped at the end of the method.
            if(_targetIPInfo == null)
            {
                _targetIPInfo = new TargetIPInfoStore();
            }

            // Set from IsExistSkipUpdatedCamera. When true, the final "no camera found" message is
            // suppressed.
            bool beDisplayFailMessageFlag = false;

            // Reopens the add dialog until it ends. An abort during initialisation, or any
            // certificate or authentication failure, leads to another round. Closing the dialog,
            // or finishing a pass that was not aborted or that added or edited something, leaves
            // the loop.
            while(true)
            {
                // Per-round results are reset. beMaxCameraSelected is deliberately not reset here
                // and carries over between rounds.
                IsAddCameraAbort = false;
                beExecEdited = false;
                beExecAdded = false;
                IsCancelPushEnter = false;    //Enter鍵一发防止処理

                // The constructor receives the previous round's values, so the user edits rather
                // than retypes them.
                AddCameraSettingWindow addCameraSettingWindow = new AddCameraSettingWindow(targetHostOrIP, targetCommonUser, targetCommonPass, beUseCommonUser, targetPortNum, beUseSSL, beUseUpdateInfo, beUseUnsafeCert, ref _targetIPInfo)
                { Owner = Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                addCameraSettingWindow.ShowInTaskbar = false;

                // A short idle time makes each probe open a fresh connection instead of reusing
                // pooled ones. The drain below sets the idle time back to 10000 ms.
                ServicePointManager.MaxServicePointIdleTime = 100;  // コネクションプーリングを停止する

                // 子画面管理リストへの格納
                CurrentChildWindowList.Add(addCameraSettingWindow);

                // Any result other than true, such as a closed window, ends the loop.
                // beUpdateFailed then suppresses the final message.
                if (addCameraSettingWindow.ShowDialog() != true)
                {
                    // 注册設定画面をクローズした場合はループ中断
                    beDisplayFailMessageFlag = addCameraSettingWindow.IsExistSkipUpdatedCamera();
                    CurrentChildWindowList.Remove(addCameraSettingWindow);
                    addCameraSettingWindow = null;
                    beUpdateFailed = true;
                    break;
                }

                // Once the inner loop has hit capacity, this flag stays true for the rest of the
                // call. Every later OK press then shows the limit warning and reopens the dialog.
                if (beMaxCameraSelected)
                {
                    CurrentChildWindowList.Remove(addCameraSettingWindow);
                    MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_CameraCountLimit, false);
                    continue;
                }

                // Wait cursor for the probing phase. It is restored on abort, before each failure
                // dialog and after the loop.
                SetWaitMouseCursor();

                // 一時変数に入力された値を格納する
                targetHostOrIP = addCameraSettingWindow.StoredHostname.ToString();
                // The entered values are copied out of the window so the next round's constructor
                // can prefill them.
                targetCommonPass = addCameraSettingWindow.StoredPassword.ToString();
                targetCommonUser = addCameraSettingWindow.StoredUsername.ToString();
                beUseCommonUser = addCameraSettingWindow.IsUseCommonUser;
                beUseSSL = addCameraSettingWindow.IsUseSSL;
                targetPortNum = addCameraSettingWindow.StoredPortNo.ToString();
                beUseUpdateInfo = addCameraSettingWindow.IsUpdateInfo;
                beUseUnsafeCert = addCameraSettingWindow.IsUseUnsafeCert;

                // The five progress actions are invoked without null checks, so the owner must
                // assign all of them before calling AddCameraManually.
                AddCameraProgressShow();
                // 摄像装置搜索結果画面の表示　HTTP通信横取得
                DelegateInitializeTargetIPInfo di = addCameraSettingWindow.Initialize;
                // Initialize runs on a pool thread through BeginInvoke. This thread waits in 100
                // ms slices and pumps Windows Forms messages so the progress window stays
                // responsive, and it forwards any abort to the window's IsAbort flag.
                IAsyncResult ia = di.BeginInvoke(null, null);
                while(!ia.IsCompleted)
                {
                    ia.AsyncWaitHandle.WaitOne(100);

                    System.Windows.Forms.Application.DoEvents();

                    if (IsAddCameraAbort)
                    {
                        addCameraSettingWindow.IsAbort = true;
                    }
                }
                // EndInvoke completes the asynchronous call and rethrows any exception raised
                // inside Initialize.
                di.EndInvoke(ia);

                // An abort during initialisation closes the progress display, discards the window
                // and reopens the dialog with the same values.
                if (IsAddCameraAbort)
                {
                    AddCameraProgressSetMaximum();
                    AddCameraProgressClose();
                    CurrentChildWindowList.Remove(addCameraSettingWindow);
                    addCameraSettingWindow = null;
                    SetDefaultMouseCursor();
                    continue;
                }

                // Cameras the window reports itself go through the same CameraFound path. The
                // handler is detached after the drain so the window can be released.
                addCameraSettingWindow.CameraFound += CameraFound;

                if (ModifyCameraToList != null)
                {
                    addCameraSettingWindow.ModifyCameraToList += ModifyCameraToList;
                }

                //  ウインドウで入力された情報から{新規}の摄像装置を探索して摄像装置一覧に登録する.
                IAsyncResult ar = new DelegateSearchCamera(addCameraSettingWindow.SearchCameraForAdd).BeginInvoke(null, null);

                // ナンバリング増加比率がわかるように増加量を2倍にする
                long number = addCameraSettingWindow.AddressListSize < (CAMERA_LIST_COUNT_MAX - cameraList.Count) ?
                                addCameraSettingWindow.AddressListSize * 2 :
                                addCameraSettingWindow.AddressListSize + (CAMERA_LIST_COUNT_MAX - cameraList.Count);
                // Progress maximum. When the address count fits in the free capacity it is
                // doubled, because the value shown later is CompletedCount plus consumed cameras.
                // For example, 10 addresses with 50 free gives 20; 10 addresses with only 4 free
                // gives 10 + 4 = 14.
                AddCameraProgressSetInit(number);

                // SearchCameraForAdd now runs on a pool thread, filling NewCameraList and
                // CompletedCount. The loop below consumes new cameras by index i as they appear.
                i = 0;
                int lastCompletedCount = 0;
                // Leaves on abort, on reaching capacity, or once the window has stopped processing
                // and every created camera has been consumed.
                while (true)
                {
                    // Reaching capacity aborts the rest of the search. It also marks the state so
                    // that later OK presses show the limit warning.
                    if (cameraList.Count >= CAMERA_LIST_COUNT_MAX)
                    {
                        beMaxCameraSelected = true;
                        IsAddCameraAbort = true;
                    }

                    if (IsAddCameraAbort)
                    {
                        // The abort is passed to the window so SearchCameraForAdd stops probing.
                        addCameraSettingWindow.IsAbort = true;
                        break;
                    }

                    // 作成段階で摄像装置一覧に追加が必要な条件は組み込まれているので作成したものは追加して良い
                    if (i < addCameraSettingWindow.NewCameraList.Count)
                    {
                        // Checked again because the abort can come from the progress window
                        // between iterations.
                        if (!IsAddCameraAbort)
                        {
                            // While set, CameraFound accepts unknown cameras even though no
                            // WS-Discovery search is running.
                            IsAddingCameras = true;

                            // The found entry is copied, then a model-specific instance is created
                            // from its HWID and firmware version. The copy supplies status, data
                            // and certificate state.
                            CameraBase addCamera = new CameraBase((CameraBase)addCameraSettingWindow.NewCameraList[i]);
                            CameraBase createCamera = CamFactory.CreateCameraInstance(addCamera.CamData.HWID, addCamera.CamData.FirmVersion);


                            // A factory-default camera keeps that status. Any other camera is
                            // treated as online and operational.
                            if (addCamera.CameraStatus == CameraBase.CameraStatusType.FactoryDefault)
                                createCamera.CameraStatus = CameraBase.CameraStatusType.FactoryDefault;
                            else
                            {
                                createCamera.CameraStatus = CameraBase.CameraStatusType.Online;
                                createCamera.CamData.ProfileQStatus = CameraData.ProfileQStatusType.Operational;
                            }

                            //  Camera情報の初期化処理
                            createCamera.InitializeSetting(addCamera.CamData);
                            // The certificate status is copied after InitializeSetting has taken
                            // over the camera data, so it reflects the state recorded during the
                            // add probe.
                            createCamera.CameraCertStatus = addCamera.CameraCertStatus;

                            //Common User 使用場合
                            if (!createCamera.CamData.UserID.Equals(AppData.CommonUserID.None))
                            {
                                // When a common user is selected, that is, UserID is not None, the
                                // per-camera user and password are cleared.
                                createCamera.CamData.User = string.Empty;
                                createCamera.CamData.Password = string.Empty;
                            }

                            //  摄像装置の検出処理
                            CameraFound(createCamera, true);

                            //  摄像装置一覧の変更
                            createCamera.SetModifyCameraToList(ModifyCameraToList);

                            // Abnormality detection starts only after the camera is registered and
                            // its change callback is attached.
                            createCamera.AbnDetectStart();

                            Log.PutLog(Log.LogLevel.INFO, 0, "FOUND", createCamera.CamData.IPv4Address, "**AddCameraManually - ");

                            IsAddingCameras = false;

                            // Any added camera counts as a result, which lets the outer loop end
                            // instead of reopening the dialog.
                            beExecAdded = true;
                        }

                        // i advances for each consumed entry, so the same camera is never
                        // processed twice.
                        i++;
                    }

                    // Completion requires both conditions; the window may still be processing
                    // after the list has been drained.
                    if (!addCameraSettingWindow.IsProcessing && i == addCameraSettingWindow.NewCameraList.Count)
                        break;

                    // The progress value is pushed only when it changes. For example,
                    // CompletedCount 3 and i 2 give 5, and the same 5 on the next pass is skipped.
                    if (lastCompletedCount != (addCameraSettingWindow.CompletedCount + i) && !IsAddCameraAbort)
                    {
                        AddCameraProgressSetValue(addCameraSettingWindow.CompletedCount + i);
                        lastCompletedCount = addCameraSettingWindow.CompletedCount + i;
                    }

                    // Messages are pumped, then the loop waits up to 100 ms. Once the search has
                    // finished the wait returns at once, so the loop keeps spinning until the list
                    // is drained.
                    System.Windows.Forms.Application.DoEvents();

                    ar.AsyncWaitHandle.WaitOne(100);
                }

                // The created instances were copied into new objects above, so the window's list
                // can be emptied. The window object itself stays in use for the result checks
                // below.
                addCameraSettingWindow.NewCameraList.Clear();

                // Connection pooling is back to its normal idle time once the probing is over.
                ServicePointManager.MaxServicePointIdleTime = 10000;  // コネクションプーリングを再開する

                AddCameraProgressSetMaximum();

                AddCameraProgressClose();

                // Detached so the window no longer routes cameras into the registry after it is
                // gone.
                addCameraSettingWindow.CameraFound -= CameraFound;

                if (ModifyCameraToList != null)
                {
                    addCameraSettingWindow.ModifyCameraToList -= ModifyCameraToList;
                }

                // The validation callback treats the add window as active while it is the first
                // child. Removing it here stops that callback from logging every certificate
                // check.
                CurrentChildWindowList.Remove(addCameraSettingWindow);

                // 見つけたけど重複等で失敗したもの
                if(addCameraSettingWindow._cvList != null)
                {
                    List<CertificateValidation> cvListTmp = addCameraSettingWindow._cvList.Distinct().ToList();

                    foreach (CertificateValidation cert in cvListTmp)
                    {
                        CertificateValidation cvTmp = _prevCvList.Find(x => x.IPaddr == cert.IPaddr);
                        if (cvTmp != null)
                        {
                            cvTmp.CameraCertStatus = cert.CameraCertStatus;
                        }
                        else
                        {
                            _prevCvList.Add(cert);
                        }
                    }
                }

                // Hosts that failed certificate validation are listed in one dialog, with the
                // count formatted into the resource text.
                if (addCameraSettingWindow.IsExistCertificationFailedCamera())
                {
                    SetDefaultMouseCursor();
                    // 发见了这之中绕过证书共同身份验证路径列表集中阐明
                    string message = (string)System.Windows.Application.Current.FindResource("Information_ProblemsWithSecurityCertificate");
                    // CertFailedHostList is passed directly, so it is sorted and gains the header
                    // as its first entry.
                    SearchCameraInformationDiaglogShow(string.Format(message, addCameraSettingWindow.CertFailedHostList.Count, ""), addCameraSettingWindow.CertFailedHostList);
                }

                // Cameras that failed authentication are listed separately.
                if (addCameraSettingWindow.IsExistAuthenticationFailedCamera())
                {
                    SetDefaultMouseCursor();
                    // 追加した摄像装置で不正になったもの表示
                    CertificationFailedListShow(addCameraSettingWindow.FailedCameraList);
                }

                // いずれかの原因で追加失敗した摄像装置があった場合、再度注册設定画面を立ち上げるループ
                if (addCameraSettingWindow.IsExistCertificationFailedCamera() || addCameraSettingWindow.IsExistAuthenticationFailedCamera())
                {
                    // Either kind of failure reopens the dialog so the user can correct the input.
                    addCameraSettingWindow = null;
                    continue;
                }

                // Edits made to existing cameras count as a result, just like additions.
                beExecEdited = addCameraSettingWindow.IsUpdated;
                // CameraImport窗体の巡回Closesでも「没有新しく替えたカメラがありません。」画面を出さないため
                beDisplayFailMessageFlag = addCameraSettingWindow.IsExistSkipUpdatedCamera();
                // The loop ends unless the pass was aborted with nothing added and nothing edited.
                // For example, hitting capacity after one addition still ends it, because
                // beExecAdded is true.
                addCameraSettingWindow = null;
                // 中断されていない場合、または1台以上追加・更新に成功した場合はループ中断
                if (IsAddCameraAbort != true || beExecAdded == true || beExecEdited == true)
                {
                    break;
                }
                // The cursor is restored before the dialog reopens.
                SetDefaultMouseCursor();
            }
            // Control returns to the main window after the modal rounds.
            System.Windows.Application.Current.MainWindow.Activate();
            // The "no camera found" message follows only when the last pass was not aborted,
            // consumed no camera, edited none, skipped none and did not end with the dialog being
            // closed.
            SetDefaultMouseCursor();

            // キャンセルされず、追加も更新もされなかった時
            if (!IsAddCameraAbort && i == 0 && beExecEdited == false && beDisplayFailMessageFlag == false && beUpdateFailed == false)
            {
                // 没有新しく替えたカメラがありません。」画面
                MessageBox.Show(CameraMgrMessageBox.MessageCode.Information_NoCameraFound, false);
            }
            // The stored address information is dropped, so the next call starts with a fresh
            // TargetIPInfoStore.
            _targetIPInfo = null;
            // The process-wide validation callback is pointed back at this instance's handler.
            ServicePointManager.ServerCertificateValidationCallback = OnRemoteCertificateValidationCallback;
        }

        /// <summary>
        /// IPアドレス登録画面用マウスカーソルデフォルト値セット
        /// </summary>
        private void SetDefaultMouseCursor()
        {
            // Both the window cursor and the global override are cleared, because
            // SetWaitMouseCursor set both.
            System.Windows.Application.Current.MainWindow.Cursor = null;
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// IPアドレス登録画面用マウスカーソル砂時計セット
        /// </summary>
        private void SetWaitMouseCursor()
        {
            // Setting the override as well shows the wait cursor over every element, not only the
            // main window.
            System.Windows.Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
        }

        /// <summary>
        /// 证书共同身份验证失败路径一览表示
        /// </summary>
        /// <param name="FailedList"></param>
        public void CertificationFailedListShow(List<AddCameraSettingWindow.CameraInfo> FailedList)
        {
            // Only entries whose error code is the authentication warning are listed. Null entries
            // and other failure codes are skipped.
            List<String> FailedIpList = new List<string>();
            // 見つけたけど変更しなかったもの
            foreach (AddCameraSettingWindow.CameraInfo camera in FailedList)
            {
                if (camera != null && camera.ErrCode == CameraMgrMessageBox.MessageCode.Warning_CameraAuthentication)
                {
                    FailedIpList.Add(camera.Address);
                }
            }

            // With no matching entry, no dialog is shown.
            if (FailedIpList.Count() > 0)
            {
                try
                {
                    // List message set
                    string messageHeader = string.Format((string)System.Windows.Application.Current.FindResource("Information_AuthenticationFailed"), FailedIpList.Count(), "");
                    FailedIpList.Sort();
                    FailedIpList.Insert(0, messageHeader);

                    // List message view
                    CertificationFailedResultWindow selectFailedResultWindow = new CertificationFailedResultWindow()
                    { Owner = System.Windows.Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                    selectFailedResultWindow.SetList(FailedIpList);
                    selectFailedResultWindow.ShowInTaskbar = false;
                    // Errors while building or showing the dialog are logged and then discarded.
                    selectFailedResultWindow.ShowDialog();
                }
                catch (Exception e)
                {
                    //call static void method
                    Log.PutLog(Log.LogLevel.INFO, 0, "FOUND", "", "**CertificationFailedListShow Exception!! " + e.Message);
                }
            }
        }


        /// <summary>
        /// 検索時の情報ダイアログ表示共通化
        /// </summary>
        /// <param name="message">标题+path路径用message</param>
        /// <param name="info_table">証明書検証失敗path路径</param>
        public void SearchCameraInformationDiaglogShow(string message, List<string> info_table)
        {
            // The caller's list is changed in place: it is sorted and the message is inserted as
            // its first entry. An empty list shows nothing.
            if (info_table.Count() > 0)
            {
                try
                {
                    // List message set
                    info_table.Sort();
                    // The inserted message becomes the dialog's first line, above the sorted
                    // hosts.
                    info_table.Insert(0, message);

                    // List message view
                    CertificationFailedResultWindow selectFailedResultWindow = new CertificationFailedResultWindow()
                    { Owner = System.Windows.Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                    selectFailedResultWindow.SetList(info_table);
                    selectFailedResultWindow.ShowInTaskbar = false;

                    selectFailedResultWindow.ShowDialog();
                }
                catch (Exception e)
                {
                    //call static void method
                    Log.PutLog(Log.LogLevel.INFO, 0, "FOUND", "", "**SearchCameraInformationDiaglogShow Exception!! " + e.Message);
                }
            }
        }

        /// <summary>
        /// Delete the selected Camera from camera list. 
        /// </summary>
        public void RemoveCamera()
        {
            // Any failure, including an unknown key, is logged and stops processing of the
            // remaining keys. Keys handled before the failure stay removed.
            try
            {
                // The view supplies the keys in its sort order, and that order sets the removal
                // order.
                List<string> cameraKeyList = null;
                if (SelectedCamerasFromListBySort != null)
                    cameraKeyList = SelectedCamerasFromListBySort();

                if (cameraKeyList == null ||
                    cameraKeyList.Count == 0)
                    return;

                // The view is told before the entries change, so it can drop its rows while the
                // camera objects still exist.
                if (RemoveCameraFromList != null)
                    RemoveCameraFromList();

                // Removal and cleanup happen under the registry lock, so CameraFound cannot add
                // the same key again between these two steps.
                lock (cameraListLock)
                {
                    foreach (string cameraKey in cameraKeyList)
                    {
                        // The index access throws KeyNotFoundException for a key that is not
                        // registered, before anything is removed for that key.
                        Log.PutLog(Log.LogLevel.INFO, 0, "RMC", cameraList[cameraKey].CamData.IPv4Address,
                                             "**RemoveCamera - " + cameraKey);

                        Camera.Base.CameraBase targetCamera = cameraList[cameraKey];

                        // The entry is removed before Cleanup, so discovery callbacks no longer
                        // find a camera whose threads are being stopped.
                        cameraList.Remove(cameraKey);

                        // スレッド停止・通知OUT登録クリア・イベント削除原則ここのみ実行
                        targetCamera.Cleanup();
                    }
                }
            }
            catch (Exception e)
            {
                //call static void method
                Log.PutLog(Log.LogLevel.INFO, 0, "RMC", "", "**RemoveCamera Exception!! " + e.Message);
            }
        }

        /// <summary>
        /// Delete All Camera from camera list.
        /// </summary>
        public void RemoveAllCameras()
        {
            // An empty registry returns at once, without logging and without raising
            // RemoveAllCamerasFromList.
            try
            {
                if( cameraList.Count == 0)
                    return;

                Log.PutLog(Log.LogLevel.INFO, 0, "RMC", "",
                                     "**RemoveAllCameras");

                // The view is cleared first, in the same way as in RemoveCamera.
                if (RemoveAllCamerasFromList != null)
                    RemoveAllCamerasFromList();

                lock (cameraListLock)
                {
                    // Keys are copied because Remove inside the loop would break enumeration of
                    // the live Keys collection.
                    List<string> camKeyList = cameraList.Keys.ToList();
                    foreach (string cameraKey in camKeyList)
                    {
                        Camera.Base.CameraBase targetCamera = cameraList[cameraKey];

                        cameraList.Remove(cameraKey);

                        // スレッド停止・通知OUT登録クリア・イベント削除原則ここのみ実行
                        targetCamera.Cleanup();
                    }
                }
            }
            catch (Exception e)
            {
                //call static void method
                Log.PutLog(Log.LogLevel.INFO, 0, "RMC", "", "**RemoveAllCameras Exception!! " + e.Message);
            }
        }

        /// <summary>
        /// すでに注册されているカメラか確認する
        /// </summary>
        /// <param name="cameraKey"></param>
        public static bool IsExistingCamera(string cameraKey)
        {
            // A null or empty key is always reported as absent, without taking the lock. This is
            // how an empty Uuid falls through to the MAC check in CameraFound.
            bool ret = false;

            if (!string.IsNullOrEmpty(cameraKey))
            {
                //スレッドセーフ
                lock (cameraListLock)
                {
                    //既に注册済み(アップデート)
                    if (cameraList != null && cameraList.ContainsKey(cameraKey))
                    {
                        // True only when the registry exists and contains the key at the moment
                        // the lock is held.
                        ret = true;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// 添加摄像装置到摄像装置列表
        /// </summary>
        /// <param name="newCamera"></param>
        private void CameraFound(CameraBase newCamera, bool isOverWrite = true)
        {
            // 一覧が作成前は何もしない
            if (cameraList == null)
                return;

            // Two paths. If either the Uuid or the MAC address is already a key, the entry is
            // replaced; otherwise the camera is added, subject to the search flags and capacity.
            // Exceptions are logged and swallowed.
            try
            {
                // UUID is the key actually stored; Key is the preferred key, the Uuid, or the MAC
                // when the Uuid is empty. For example, a camera stored under MAC M1 that now
                // reports Uuid U1 is removed from M1 and stored again under U1.
                string UUID, Key;
                //既に注册済み(アップデート)or新規登録 
                if (IsExistingCamera(newCamera.CamData.Uuid) || IsExistingCamera(newCamera.CamData.MacAddress))
                {
                    //Uuidキーで登録されていた場合 Uuidが空文字の場合はMacAddressでチェック
                    UUID = IsExistingCamera(newCamera.CamData.Uuid) ? newCamera.CamData.Uuid : newCamera.CamData.MacAddress;

                    //Uuidが空文字ならMacAddress
                    Key = string.IsNullOrEmpty(newCamera.CamData.Uuid) ? newCamera.CamData.MacAddress : newCamera.CamData.Uuid;

                    //IP搜索場合で編集済み時も上書きしない
                    if (!isOverWrite)
                        return;

                    //スレッドセーフ
                    lock (cameraListLock)
                    {
                        //Uuidによる登録しか出来ていないので、Uuidキーでだけ返してくる
                        var trg = cameraList[UUID];

                        //一覧から消して同じKeyで追加しなおす
                        cameraList.Remove(UUID);
                        // The new object replaces the old one under the preferred key. The old
                        // instance is not cleaned up here. File import passes isOverWrite false,
                        // so entries that already exist are kept as they are.
                        cameraList.Add(Key, newCamera);
                    }

                    //登録済みのものに対して更新する
                    if (ModifyCameraToList != null)
                    {
                        // A replacement is reported as a modification, not as a new row.
                        ModifyCameraToList(newCamera);
                    }

                    // The log records the preferred key after the move.
                    Log.PutLog(Log.LogLevel.INFO, 0, "FOUND", newCamera.CamData.IPv4Address, "**ModifyCamera - " + Key);
                }
                else
                {
                    //～搜索中、以外は何もしない
                    if (!IsCameraSearching && !IsAddingCameras && !newCamera.IsAddingCameras)
                        return;

                    // Getting here means one of the three add flags was set. The camera's own flag
                    // is consumed so it admits this camera only once.
                    newCamera.IsAddingCameras = false;

                    //タイミング的に追加された数と[一覧上限数]の数が合わない場合がある為NGにしている(カメラ搜索中を抜ける场合があり下から抜けてくる事がある)
                    if (cameraList.Count >= CAMERA_LIST_COUNT_MAX)
                    {
                        //搜索で来ている場合のみ中止処理
                        if (IsCameraSearching && !IsCanceledCameraSearching)
                        {
                            // At capacity during an active search, the search is cancelled only
                            // once. The flag is set before the dispatcher call so parallel
                            // callbacks skip this step. Invoke runs the cancel on the UI thread
                            // and waits for it.
                            IsCanceledCameraSearching = true;

                            // The searcher is stopped from the UI thread, because this callback
                            // may arrive on a searcher thread.
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                SearchCameraByWsDiscoveryCanceled();
                            }));
                        }

                        //最大数出たメッセージ
                        if (!_isOverMaxCameraCount)
                        {
                            // The warning appears once until _isOverMaxCameraCount is reset, which
                            // happens at search start, in AddCandidateCameras and at file import.
                            _isOverMaxCameraCount = true;
                            MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_CameraCountLimit, true);
                        }

                        // A camera over capacity is dropped. No row and no log entry are created
                        // for it.
                        return;
                    }

                    //登録不可
                    //Macアドレスが読み込めなかった場合(コンストラクタ内設定済み)対応
                    Key = string.IsNullOrEmpty(newCamera.CamData.Uuid) ? newCamera.CamData.MacAddress : newCamera.CamData.Uuid;
                    // A camera without Uuid or MAC cannot be keyed. During file import this is
                    // recorded so the import can report a failed row.
                    if (string.IsNullOrEmpty(Key))
                    {
                        if (IsUpdatingFromFile)
                            IsAddCameraFromFileFailed = true;

                        return;
                    }

                    //スレッドセーフ
                    lock (cameraListLock)
                    {
                        //新規地検出
                        cameraList.Add(Key, newCamera);
                    }

                    //新規にを登録
                    if (AddCameraToList != null)
                    {
                        // The dictionary already contains the camera when the view is told, so a
                        // handler can look it up by key.
                        AddCameraToList(newCamera);
                    }

                    Log.PutLog(Log.LogLevel.INFO, 0, "FOUND",
                                         newCamera.CamData.IPv4Address, "**AddCamera - " + Key);
                }
            }
            catch (Exception e)
            {
                //call static void method
                Log.PutLog(Log.LogLevel.INFO, 0, "FOUND", "", "**CameraFound Exception!! " + e.Message);
            }
        }

        /// <summary>
        /// 切换摄像装置状态
        /// </summary>
        /// <param name="cameraKey"></param>
        private void ChangeCameraStatus(string cameraKey, CameraBase.CameraStatusType camStatus)
        {
            // Status changes apply only to keys that are already registered; anything else returns
            // silently.
            try
            {
                //さっきUUIDが空文字だったら手動のmacアドレス入り押し込みもTRYする様にしたので入ってこないと思う
                if (!IsExistingCamera(cameraKey))
                    return;

                //対応しすぎて壊れないように素直にスレッドセーフ
                lock (cameraListLock)
                {
                    // Only the status field is written under the lock. The list refresh below
                    // reads the entry outside it.
                    cameraList[cameraKey].CameraStatus = camStatus;
                }

                //一覧へ反映
                if (ModifyCameraToList != null)
                {
                    // The view receives the registered instance, not a copy, so it shows the new
                    // status at once.
                    ModifyCameraToList(cameraList[cameraKey]);
                }

                Log.PutLog(Log.LogLevel.INFO, 0, "wsd", cameraKey,
                                     "**ChangeCameraStatus" + " - " + camStatus.ToString() + " " + cameraKey);
            }
            catch (Exception e)
            {
                //call static void method
                Log.PutLog(Log.LogLevel.INFO, 0, "wsd", cameraKey, "**ChangeCameraStatus Exception!! " + e.Message);
            }
        }

        /// <summary>
        /// change the state of the WS-Discovery camera
        /// </summary>
        /// <param name="camera">ws-discovery camera</param>
        public static void ChangeCameraParam(CameraBase camera)
        {
            // The key comes from the Uuid, or from GetUuid when the stored Uuid is empty.
            string key = camera.CamData.Uuid;

            if (string.IsNullOrEmpty(key))
                key = camera.GetUuid();

            //一覧にない場合は変更を反映することが出来ないので何もしない
            if (!IsExistingCamera(key))
                return;

            //対応しすぎて壊れないように素直にスレッドセーフ
            lock (cameraListLock)
            {
                // The registered object is replaced by the one passed in. References to the old
                // instance held elsewhere no longer point at the registered camera.
                cameraList[key] = camera;
            }

            // The refresh is requested from the new instance.
            cameraList[key].AbnModifyCameraToList();
        }

        /// <summary>
        /// Create Camera Setting List from the file.
        /// </summary>
        public bool UpdateCameraListFromFile(List<string[]> cameraStrList, int containsPassword, List<List<string>> userList, string fileVersion)
        {
            // Import starts from a clean state: the capacity warning can show again, and the
            // common-user decision is made anew below.
            _isOverMaxCameraCount = false;

            IsUpdateCommonUsers = false;

            // While set, CameraFound records unkeyable cameras as import failures.
            // UpdateCameraDataCompleted clears the flag on every exit.
            IsUpdatingFromFile = true;

            // The file's common users are adopted only into an empty registry whose top-priority
            // common user has an empty second field and whose next two priority users are
            // completely empty. The file must also contain some entry other than ("root", empty)
            // or (empty, empty).
            IsAddCameraFromFileFailed = false;

            // 空のcameraListに対してファイルインポートしてくる場合
            if (cameraList.Count == 0 &&
                string.IsNullOrEmpty(AppData.CommonUserList[(int)AppData.CommonUserPriority[0]][1]))
            {
                // No.4-2　PrivilegeユーザID未入力
                if (AppData.CommonUserList[(int)AppData.CommonUserPriority[1]].All(x => string.IsNullOrEmpty(x)))
                {
                    // No.4-3　一般操作ユーザID未入力
                    if (AppData.CommonUserList[(int)AppData.CommonUserPriority[2]].All(x => string.IsNullOrEmpty(x)))
                    {
                        // For example, file users [["root",""],["",""]] leave the settings alone,
                        // while [["admin","pw"]] turns IsUpdateCommonUsers on.
                        if (userList.All(x => (x[0] == "root" && string.IsNullOrEmpty(x[1])) || (string.IsNullOrEmpty(x[0]) && string.IsNullOrEmpty(x[1]))))
                        { }
                        else // root&パス空欄or空欄&空欄は行わないので、それ以外を設定する
                        {
                            // This only takes effect later, when the import applies the users.
                            IsUpdateCommonUsers = true;
                        }
                    }
                }
            }

            //共通ユーザ設定ファイル (SpecifiedCameraList.xml) が存在する場合のみ True
            if (AppData.IsSpecifiedCameraByList && userList.Count > 0)
            {
                // In specified-list mode, any user entries in the file take over the common users,
                // whatever the current registry holds.
                IsUpdateCommonUsers = true;
            }

            // An empty camera list ends the import right away, unless it carries common users for
            // an empty registry. For example, zero rows with users and an empty registry go on;
            // zero rows with 3 cameras registered stop here.
            if (cameraStrList.Count == 0)
            {
                if (!IsUpdateCommonUsers || cameraList.Count != 0)
                {
                    IsAddCameraFromFileFailed = true;

                    // UpdateCameraDataCompleted resets the import flags, including the one set
                    // just before, and raises UpdateCameraComplated.
                    UpdateCameraDataCompleted();

                    return true;
                }
            }

            // All rows are parsed into instances first. Nothing is registered until every row has
            // parsed.
            List<CameraBase> pendingAddCameraList = new List<CameraBase>();

            try
            {
                // 取込対象のすべてのパラメータを含む行
                foreach (string[] rowData in cameraStrList)
                {
                    int HWID = 0;
                    // Column 18 is read as a hexadecimal HWID, so "1A" becomes 26. A row whose
                    // HWID does not parse, with column 5 set and columns 0 and 11 empty, switches
                    // the whole import to the address-only format.
                    if (int.TryParse(rowData[18], NumberStyles.HexNumber, Utils.CultureInfoUS, out HWID) == false && !string.IsNullOrEmpty(rowData[5]) && string.IsNullOrEmpty(rowData[0]) && string.IsNullOrEmpty(rowData[11]))
                    {
                        // Instances already parsed are discarded. The address-file path reads
                        // every row again and runs asynchronously, so this method returns before
                        // those cameras arrive.
                        pendingAddCameraList.Clear();
                        pendingAddCameraList = null;
                        UpdateCameraListFromIPv4AddressFile(cameraStrList, containsPassword, userList, fileVersion);
                        return true;
                    }
                    // The model-specific class is chosen from the HWID and column 9. When no class
                    // matches, an HWID_Unknown placeholder keeps the row.
                    CameraBase newCamera = CamFactory.CreateCameraInstance(HWID, rowData[9]);
                    if (newCamera == null)
                        newCamera = new HWID_Unknown();
                    // A row too short for the columns read above throws, and the catch below turns
                    // that into a file-open error for the whole import.
                    newCamera.SetCameraInfoFromString(rowData, containsPassword, fileVersion);
                    pendingAddCameraList.Add(newCamera);
                }
            }
            catch
            {
                // Nothing from the file is registered on failure, and the completion event still
                // fires.
                IsAddCameraFromFileFailed = true;
                pendingAddCameraList.Clear();
                pendingAddCameraList = null;

                CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Error_OpenCameraListFileFailed, true);

                UpdateCameraDataCompleted();

                return false;
            }

            // The users are padded to three entries with empty pairs and stored as User1 to User3.
            // The padding changes the caller's list; SetCommonUsers gets a new outer list that
            // shares the inner lists.
            if (IsUpdateCommonUsers)
            {
                List<AppData.CommonUserID> userIDList = new List<AppData.CommonUserID>()
                    {AppData.CommonUserID.User1,
                     AppData.CommonUserID.User2,
                     AppData.CommonUserID.User3};

                // For example, a file with one user gets two ("", "") entries added, so User2 and
                // User3 become empty.
                if (userList.Count < 3)
                {
                    for (int i = userList.Count; i < 3; i++)
                    {
                        userList.Add(new List<string>() { string.Empty, string.Empty });
                    }
                }

                AppData.SetCommonUsers(userIDList, new List<List<string>>(userList));
            }

            //一覧に登録済みの対象が発見した場合は表示しない処理
            if (AppData.IsSpecifiedCameraByList && cameraList.Count > 0)
            {
                // Specified-list mode replaces the whole registry: every camera is cleaned up and
                // removed under the lock before any file camera is added.
                lock (cameraListLock)
                {
                    foreach (CameraBase removeCamera in cameraList.Values.ToList())
                        removeCamera.Cleanup();
                    cameraList.Clear();
                }

                // The view clears its rows to match the emptied registry.
                if (RemoveAllCamerasFromList != null)
                    RemoveAllCamerasFromList();
            }

            // The count is recorded as a baseline for detecting "nothing added". IsAddingCameras
            // lets CameraFound accept unknown keys outside a search.
            int nowCameraListCount = cameraList.Count;
            IsAddingCameras = true;
            foreach (CameraBase addCamera in pendingAddCameraList)
            {
                // Each camera gets the change callback before registration, so later status
                // updates reach the view.
                addCamera.SetModifyCameraToList(ModifyCameraToList);

                // isOverWrite is false, so cameras already registered are left untouched and only
                // new keys are added.
                CameraFound(addCamera, false);
            }

            //共通ユーザー切り替え、取込対象の摄像装置が追加できない場合は、次の処理に進む
            if (cameraList.Count == nowCameraListCount && IsUpdateCommonUsers != true && IsAddCameraFromFileFailed == true)
            {
                // Nothing was added, the common users did not change and some row failed. The
                // warning is skipped when the registry is at capacity, because CameraFound has
                // already warned about that.
                if (nowCameraListCount < CAMERA_LIST_COUNT_MAX)
                {
                    // No.4-4　追加できなかったすべてのカメラ
                    MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_EditCamera_Setting_File_Fail, true);
                }

                UpdateCameraDataCompleted();

                return true;
            }

            //摄像装置一覧に処理対象が0件の場合
            if (cameraList.Count == 0)
            {
                // With an empty registry there is nothing to refresh.
                UpdateCameraDataCompleted();
                return true;
            }

            // 摄像装置情報の获取有无质问
            if (MessageBox.Show(CameraMgrMessageBox.MessageCode.Information_ConfirmInfoUpdate, true) != MessageBoxResult.Yes)
            {
                // When the user declines the information update, the import ends with the cameras
                // registered as read from the file.
                UpdateCameraDataCompleted();
                return true;
            }

            if (UpdateCameraProgressInitializeSetting != null)
            {
                // The view prepares its progress display before the workers start.
                UpdateCameraProgressInitializeSetting();
            }

            // The refresh runs on a pool thread. It snapshots the registry, records every key in
            // the searcher's tracking list, marks each camera offline and starts one worker per
            // camera.
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = false;
            backgroundWorker.DoWork += (sender, ev) =>
            {
                // The label is empty, so this refresh is not attributed to a named action.
                camSearcher.ExecAppString = string.Empty;

                Dictionary<string, CameraBase> tmpCameraList = null;
                try
                {
                    // Any tracking list left from an earlier refresh is released before a new one
                    // is built.
                    if (camSearcher.UpdateCameraDataUuidList != null)
                    {
                        camSearcher.UpdateCameraDataUuidList.Clear();
                        camSearcher.UpdateCameraDataUuidList = null;
                    }

                    // A shallow copy, so the loop does not hold the lock or see keys added during
                    // the refresh. The camera objects themselves are shared.
                    tmpCameraList = GetCameraListCopy();
                    // The tracking list is seeded with every key in the snapshot.
                    camSearcher.UpdateCameraDataUuidList = new List<string>(tmpCameraList.Keys);

                    foreach (var camKey in tmpCameraList.Keys)
                    {
                        IsAddingCameras = true;
                        CameraBase targetCamera = tmpCameraList[camKey];
                        // Cameras show as offline until their re-initialisation finishes.
                        targetCamera.CameraStatus = CameraBase.CameraStatusType.Offline;
                        try
                        {
                            BackgroundWorker backgroundCameraData = new BackgroundWorker();
                            backgroundCameraData.WorkerSupportsCancellation = true;
                            backgroundCameraData.DoWork += BgWorker_DoWorkInitilizeSetting;
                            backgroundCameraData.RunWorkerCompleted += BgWorker_RunWorkerInitilizeSettingCompleted;
                            // These workers are started from a pool thread with no synchronization
                            // context, so their completion handlers also run on pool threads, not
                            // on the UI thread.
                            backgroundCameraData.RunWorkerAsync(targetCamera);
                        }
                        catch (Exception)
                        { }
                    }
                }
                catch (Exception)
                { }
                finally
                {
                    tmpCameraList.Clear();
                    tmpCameraList = null;
                }
            };
            // The outer worker has no completion handler. Errors inside it are swallowed by its
            // own try blocks.
            backgroundWorker.RunWorkerAsync();

            // Returns true once the refresh has started; the refresh itself finishes in the
            // background.
            return true;
        }

        /// <summary>
        /// Returns a shallow copy taken under the lock, or null when the registry has been
        /// released. Callers can iterate the copy freely, but they share the camera objects.
        /// </summary>
        internal static Dictionary<string, CameraBase> GetCameraListCopy()
        {
            Dictionary<string, CameraBase> tmp = null;

            //スレッドセーフ
            lock (cameraListLock)
            {
                if (cameraList != null)
                {
                   // The dictionary copy constructor copies keys and references, not the cameras.
                   tmp = new Dictionary<string, CameraBase>(cameraList);
                }
            }

            return tmp;
        }

        /// <summary>
        /// Resolves a usable address on the worker thread. Errors are ignored, and the camera is
        /// still returned as the result so the completion handler always re-initialises it.
        /// </summary>
        private void BgWorker_DoWorkInitilizeSetting(object sender, DoWorkEventArgs e)
        {
            if (e.Argument != null)
            {
                CameraBase targetCamera = e.Argument as CameraBase;

                try
                {
                    // Both arguments are false for this lookup during re-initialisation.
                    targetCamera.CamData.GetValidIPAddress(false, false);
                }
                catch(Exception)
                {
                }

                // Setting the same camera as the result hands it to
                // BgWorker_RunWorkerInitilizeSettingCompleted.
                e.Result = targetCamera;
            }
        }

        /// <summary>
        /// Re-initialises the camera through the searcher and then refreshes its row.
        /// ModifyCameraToList is called without a null check, so it must be set before any refresh
        /// starts.
        /// </summary>
        private void BgWorker_RunWorkerInitilizeSettingCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result != null)
            {
                CameraBase targetCamera = e.Result as CameraBase;
                // The camera's own data is passed back in, with false as the final argument.
                camSearcher.CameraInitilizeSetting(targetCamera, targetCamera.CamData, false);
                // The row shows whatever status the initialisation left.
                ModifyCameraToList(targetCamera);
            }
        }

        /// <summary>
        /// Ends any refresh or import. The tracking list is released before UpdateCameraComplated,
        /// so handlers see no pending keys, and the add and import flags are cleared afterwards.
        /// </summary>
        private void UpdateCameraDataCompleted()
        {
            if (camSearcher.UpdateCameraDataUuidList != null)
            {
                camSearcher.UpdateCameraDataUuidList.Clear();
                camSearcher.UpdateCameraDataUuidList = null;
            }

            // Raised on whichever thread finished the refresh, which may be a worker thread.
            if (UpdateCameraComplated != null)
            {
                UpdateCameraComplated();
            }

            camSearcher.ExecAppString = string.Empty;

            // Clearing these flags stops CameraFound from treating later callbacks as part of the
            // import.
            IsUpdatingFromFile = false;
            IsAddCameraFromFileFailed = false;
            IsAddingCameras = false;
        }

        /// <summary>
        /// リストに表示するカメラ情報の取得
        /// </summary>
        /// <param name="containsPassword"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public List<string[]> GetCameraListInfoForList(int containsPassword = 0, List<string> keys = null)
        {
            // UUIDをキーにユーザーインターフェースに直接バインドしているので
            // HWIDを取得してからのインスタンス変更は出来ない為
            List<string[]> retStrList = new List<string[]>();

            // Without explicit keys every registered camera is listed, in dictionary order.
            if (keys == null)
            {
                keys = new List<string>(cameraList.Keys);
            }

            try
            {
                foreach (string key in keys)
                {
                    // Any unknown key makes the whole result null, not a partial list.
                    CameraBase targetCamera = cameraList[key];
                    retStrList.Add(targetCamera.GetCameraInfoForList(containsPassword).ToArray());
                }
            }
            catch
            {
                // Callers must handle null as a failure.
                retStrList = null;
            }

            return retStrList;
        }

        /// <summary>
        /// In Memory変更マニュアル入力応答
        /// </summary>
        /// <param name="key"></param>
        /// <param name="notes"></param>
        /// <param name="group"></param>
        public void UpdateCameraListManuallyInput(string key, string notes, string group)
        {
            // Notes and group are written under the lock. A key that is not registered is ignored.
            lock (cameraListLock)
            {
                // An unknown key returns without any notification.
                if (!cameraList.ContainsKey(key))
                    return;

                cameraList[key].Notes = notes;
                cameraList[key].GroupName = group;
            }
        }

        /// <summary>
        /// ユーザー名とパスワードを設定する
        /// </summary>
        public void SetConnectionData(bool isUpdate = false)
        {
            // The dialog prefill shows a value only when every selected camera shares it.
            List<string> cameraKeyList = null;
            if (SelectedCamerasFromListBySort != null)
                cameraKeyList = SelectedCamerasFromListBySort();

            if (cameraKeyList == null || cameraKeyList.Count == 0)
                return;

            ConnectionInfoSettingWindow _connectionInfoSettingWindow = new ConnectionInfoSettingWindow()
            { Owner = Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner };

            // The first selected camera is the reference for each field compared below.
            var tmpUserID = cameraList[cameraKeyList[0]].CamData.UserID;
            string tmpUser = cameraList[cameraKeyList[0]].CamData.UserOriginal;
            string tmpPass = cameraList[cameraKeyList[0]].CamData.PasswordOriginal;
            int tmpPort = cameraList[cameraKeyList[0]].CamData.PortNum;
            bool tmpSsl = cameraList[cameraKeyList[0]].CamData.IsUseSSL;

            // A user ID that differs across the selection is passed as -1 cast to the enum, which
            // the window treats as mixed.
            AppData.CommonUserID userID = (AppData.CommonUserID)(cameraKeyList.All(x => cameraList[x].CamData.UserID.Equals(tmpUserID)) ? (int)tmpUserID : -1);
            string user = cameraKeyList.All(x => cameraList[x].CamData.UserOriginal.Equals(tmpUser)) ? tmpUser : string.Empty;
            string pass = cameraKeyList.All(x => cameraList[x].CamData.PasswordOriginal.Equals(tmpPass)) ? tmpPass : string.Empty;
            int port = cameraKeyList.All(x => cameraList[x].CamData.PortNum.Equals(tmpPort)) ? tmpPort : -1;
            // For example, two cameras on ports 80 and 8080 give port -1 and an empty port box;
            // both on 443 give 443.
            bool? ssl = null;
            if (cameraKeyList.All(x => cameraList[x].CamData.IsUseSSL.Equals(tmpSsl)))
                ssl = tmpSsl;

            _connectionInfoSettingWindow.UserID = userID;
            _connectionInfoSettingWindow.Control_TextBox_ConnectionInfoSettingUserName.Text = user;
            _connectionInfoSettingWindow.Control_PasswordBox_Password.Password = pass;
            // Mixed SSL settings make the checkbox three-state, disable the port box and force the
            // port to -1, so no port is shown.
            if (ssl == null)
            {
                _connectionInfoSettingWindow.Control_CheckBox_ConnectionInfoSettingUseSSL.IsThreeState = true;
                _connectionInfoSettingWindow.Control_TextBox_ConnectionInfoSettingPortNumber.IsEnabled = false;
                // Forcing -1 also skips the per-protocol original ports below.
                port = -1;
            }
            else
                _connectionInfoSettingWindow.Control_CheckBox_ConnectionInfoSettingUseSSL.IsThreeState = false;

            _connectionInfoSettingWindow.Control_CheckBox_ConnectionInfoSettingUseSSL.IsChecked = ssl;
            _connectionInfoSettingWindow.Control_TextBox_ConnectionInfoSettingPortNumber.Text = port > 0 ? port.ToString() : string.Empty;
            // Original HTTP and HTTPS ports are passed only when the selection shares one port.
            // Each is blank when it differs across the cameras.
            if (port > 0)
            {
                var tmpPortN = cameraList[cameraKeyList[0]].CamData.HttpPortNum;
                var tmpPortS = cameraList[cameraKeyList[0]].CamData.HttpsPortNum;

                // Compared in the same all-or-nothing way as the fields above.
                int portn = cameraKeyList.All(x => cameraList[x].CamData.HttpPortNum.Equals(tmpPortN)) ? tmpPortN : -1;
                int ports = cameraKeyList.All(x => cameraList[x].CamData.HttpsPortNum.Equals(tmpPortS)) ? tmpPortS : -1;

                _connectionInfoSettingWindow.PortOriginal = portn > 0 ? portn.ToString() : string.Empty;
                _connectionInfoSettingWindow.PortSSLOriginal = ports > 0 ? ports.ToString() : string.Empty;
            }

            // The window gets its own copy of the keys, so changes it makes do not affect the list
            // used below.
            _connectionInfoSettingWindow.CameraKeyList = new List<string>(cameraKeyList);

            try
            {
                // 子画面管理リストへの格納
                CurrentChildWindowList.Add(_connectionInfoSettingWindow);
                // Only an OK result applies anything. Cancelling just removes the window in
                // finally.
                if (_connectionInfoSettingWindow.ShowDialog() == true)
                {
                    CloseCtrl closeCtrl = new CloseCtrl();
                    if (closeCtrl != null)
                        closeCtrl.CtrlWindow(Application.Current.MainWindow, false);

                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                    // The user ID chosen in the dialog replaces the prefilled one.
                    userID = _connectionInfoSettingWindow.UserID;

                    // With common users checked, the per-camera user and password are blanked.
                    if (_connectionInfoSettingWindow.Control_CheckBox_UseCommonUsers.IsChecked.Value)
                    {
                        user = string.Empty;
                        pass = string.Empty;
                    }
                    else
                    {
                        user = _connectionInfoSettingWindow.Control_TextBox_ConnectionInfoSettingUserName.Text;
                        pass = _connectionInfoSettingWindow.ChangedPassword;
                    }

                    // An indeterminate checkbox leaves each camera's SSL setting and ports
                    // untouched.
                    if (_connectionInfoSettingWindow.Control_CheckBox_ConnectionInfoSettingUseSSL.IsChecked == null)
                        ssl = null;
                    else
                        ssl = _connectionInfoSettingWindow.Control_CheckBox_ConnectionInfoSettingUseSSL.IsChecked.Value;

                    // An empty port box becomes 0. Non-numeric text makes the conversion throw,
                    // and the catch below then skips every change.
                    port = string.IsNullOrEmpty(_connectionInfoSettingWindow.Control_TextBox_ConnectionInfoSettingPortNumber.Text) ? 0 :
                        Convert.ToInt32(_connectionInfoSettingWindow.Control_TextBox_ConnectionInfoSettingPortNumber.Text);

                    // The tracking list now holds exactly the selected keys, and the searcher's
                    // label names this dialog for its status messages.
                    if (camSearcher.UpdateCameraDataUuidList != null)
                    {
                        camSearcher.UpdateCameraDataUuidList.Clear();
                        camSearcher.UpdateCameraDataUuidList = null;
                    }

                    // A new list is made, so later changes to cameraKeyList do not alter what the
                    // searcher tracks.
                    camSearcher.UpdateCameraDataUuidList = new List<string>(cameraKeyList);
                    camSearcher.ExecAppString = Utils.GetResourceString("Control_Window_ConnectionInfoSetting");

                    if (UpdateCameraProgressInitializeSetting != null)
                    {
                        UpdateCameraProgressInitializeSetting();
                    }

                    // The values are applied on a pool thread so the dialog can close without
                    // waiting for camera I/O.
                    BackgroundWorker backgroundWorker = new BackgroundWorker();
                    backgroundWorker.WorkerSupportsCancellation = false;
                    backgroundWorker.DoWork += (sender, e) =>
                    {
                        foreach (var key in cameraKeyList)
                        {
                            // User ID and credentials are written to every selected camera, even
                            // when the dialog showed them as mixed.
                            cameraList[key].CamData.UserID = userID;
                            cameraList[key].CamData.User = user;
                            cameraList[key].CamData.Password = pass;
                            if (ssl != null)
                            {
                                cameraList[key].CamData.IsUseSSL = ssl.Value;
                                // Cameras with IPv4AddressFirst set, as the address-file import
                                // sets it, store the port in PortNumFirst. Others store it in the
                                // HTTPS or HTTP port depending on SSL.
                                if (!string.IsNullOrEmpty(cameraList[key].CamData.IPv4AddressFirst))
                                    cameraList[key].CamData.PortNumFirst = port;
                                else if (ssl.Value)
                                    cameraList[key].CamData.HttpsPortNum = port;
                                else
                                    cameraList[key].CamData.HttpPortNum = port;
                            }

                            // With isUpdate each camera is taken offline and re-initialised with
                            // the new data; otherwise only its row is refreshed.
                            if (isUpdate)
                            {
                                // The offline status stays until the re-initialisation completion
                                // handler refreshes the row.
                                cameraList[key].CameraStatus = CameraBase.CameraStatusType.Offline;

                                IsAddingCameras = true;

                                BackgroundWorker backgroundCameraData = new BackgroundWorker();
                                backgroundCameraData.WorkerSupportsCancellation = true;
                                backgroundCameraData.DoWork += BgWorker_DoWorkInitilizeSetting;
                                backgroundCameraData.RunWorkerCompleted += BgWorker_RunWorkerInitilizeSettingCompleted;
                                backgroundCameraData.RunWorkerAsync(cameraList[key]);
                            }
                            else
                            {
                                // Without isUpdate the change is stored only locally and shown at
                                // once.
                                if (ModifyCameraToList != null)
                                {
                                    ModifyCameraToList(cameraList[key]);
                                }
                            }
                        }
                    };
                    backgroundWorker.RunWorkerAsync();
                }
            }
            catch
            {
            }
            finally
            {
                // The window leaves the child-window list whether the dialog succeeded, was
                // cancelled or failed.
                CurrentChildWindowList.Remove(_connectionInfoSettingWindow);
                _connectionInfoSettingWindow = null;
            }
        }

        /// <summary>
        /// 注册されているカメラの一覧を返す
        /// </summary>
        /// <returns>注册カメラ名联表字母</returns>
        public static List<string> GetAllCmaeraIPList()
        {
            // Returns the registered IPv4 addresses in dictionary order, or null when the registry
            // is absent or enumeration fails.
            try
            {
                List<string> strList = new List<string>();
                // A released registry gives null, not an empty list.
                if (cameraList == null)
                    return null;

                // The dictionary is enumerated without the lock, so a concurrent change makes
                // enumeration throw, which is reported through ExceptionHandling.
                foreach (KeyValuePair<string, CameraBase> pair in cameraList)
                {
                    strList.Add(pair.Value.CamData.IPv4Address);
                }
                return strList;
            }
            catch (Exception e)
            {
                ExceptionHandling.OnException(e);
                return null;
            }
        }

        /// <summary>
        /// Show Basic Setting Window
        /// </summary>
        public void ShowBasicSettingWindow()
        {
            try
            {
                // The previous cursor is saved and put back on every normal exit, including the
                // empty-selection return.
                Cursor crs = System.Windows.Application.Current.MainWindow.Cursor;
                System.Windows.Application.Current.MainWindow.Cursor = Cursors.Wait;

                List<string> cameraKeyList = null;
                if (SelectedCamerasFromListBySort != null)
                    cameraKeyList = SelectedCamerasFromListBySort();

                if (cameraKeyList == null ||
                    cameraKeyList.Count == 0)
                {
                    System.Windows.Application.Current.MainWindow.Cursor = crs;
                    return;
                }

                //ビューの作成と表示
                var basicSettingWindow = new BasicSettingWindow
                { Owner = System.Windows.Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                basicSettingWindow.ShowInTaskbar = false;
                // The window receives the whole registry plus the selected keys and decides from
                // them whether it can open. When it cannot, it is closed without being shown.
                if (basicSettingWindow.GetCameraList(cameraList, cameraKeyList))
                {
                    // 子画面管理リストへの格納
                    CurrentChildWindowList.Add(basicSettingWindow);
                    basicSettingWindow.ShowDialog();
                    CurrentChildWindowList.Remove(basicSettingWindow);
                }
                else
                {
                    // Closing a window that was never shown releases it without user interaction.
                    basicSettingWindow.Close();
                }
                //Cursor
                System.Windows.Application.Current.MainWindow.Cursor = crs;
                basicSettingWindow = null;
            }
            catch (Exception e)
            {
                ExceptionHandling.OnException(e);
            }
        }

        /// <summary>
        ///Display details setting Source selection window
        /// </summary>
        public void ShowDetailSettingSelectSrcWindow()
        {
            try
            {
                // The finally block sets both cursors to null on every exit, so the cursor saved
                // here is used only on the tree-build failure path.
                Cursor crs = System.Windows.Application.Current.MainWindow.Cursor;
                System.Windows.Application.Current.MainWindow.Cursor = Cursors.Wait;

                //Get the selected camera
                List<string> cameraKeyList = null;
                if (SelectedCamerasFromListBySort != null)
                    cameraKeyList = SelectedCamerasFromListBySort();

                //If you do not have a camera, do nothing.
                if (cameraKeyList == null ||
                    cameraKeyList.Count == 0)
                    return;

                //Get HWID and FirmVersion from camera information
                int nHWID = cameraList[cameraKeyList[0]].CamData.HWID;
                // Only the first selected camera's HWID and firmware version are given to the
                // source window to pick its templates.
                string strFirmVersion = cameraList[cameraKeyList[0]].CamData.FirmVersion;

                //Create source file selection screen
                var DetailSettingSelectSrcWindow = new DetailSettingSelectSrcWindow
                { Owner = System.Windows.Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                DetailSettingSelectSrcWindow.ShowInTaskbar = false;
                // The source window is shown modally. Cancelling it returns through finally, which
                // also runs the memory cleanup.
                DetailSettingSelectSrcWindow.SetCameraList(nHWID, strFirmVersion);
                CurrentChildWindowList.Add(DetailSettingSelectSrcWindow);
                // Anything other than OK ends the command.
                if (DetailSettingSelectSrcWindow.ShowDialog() != true)
                {
                    CurrentChildWindowList.Remove(DetailSettingSelectSrcWindow);
                    return;
                }
                CurrentChildWindowList.Remove(DetailSettingSelectSrcWindow);


                //Switch to hourglass cursor.
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
                // The template document and file keys chosen in the source window drive the tree
                // built below.
                XmlDocument templateXml = DetailSettingSelectSrcWindow.XmlDoc;
                List<string> fileID = DetailSettingSelectSrcWindow.FileKey;

                //Cleanup of memory use debris
                Thread.Sleep(0);
                // A full collection, a wait for finalizers and a second collection release objects
                // left by the source window before the larger tree is built. The same sequence
                // runs again in finally.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();
                Thread.Sleep(0);


                //Create view
                var DetailSettingTreeViewWindow = new DetailSettingTreeViewWindow
                { Owner = System.Windows.Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                DetailSettingTreeViewWindow.ShowInTaskbar = false;
                //Convert from ListCameraID of selected camera to CameraBase
                List<CameraBase> selectCameraList = new List<CameraBase>();
                foreach (var key in cameraKeyList)
                {
                    selectCameraList.Add(cameraList[key]);
                }
                DetailSettingTreeViewWindow.CameraList = selectCameraList;

                //Restoration of the mouse pointer
                DetailSettingTreeViewWindow.Cursor = crs;
                // The template is passed by ref and may be changed by the tree builder. A false
                // result closes the window and restores both cursors.
                if (DetailSettingTreeViewWindow.MakeTreeViewForWindow(ref templateXml, fileID) == false)
                {
                    DetailSettingTreeViewWindow.Close();
                    System.Windows.Input.Mouse.OverrideCursor = crs;
                    System.Windows.Application.Current.MainWindow.Cursor = crs;
                    return;
                }

                //Display information
                DetailSettingTreeViewWindow.Control_Label_IPAddress.Content = DetailSettingSelectSrcWindow.Ipv4Address;
                // The header labels are copied from the source window before the reference to it
                // is dropped.
                DetailSettingTreeViewWindow.Control_Label_MACAddress.Content = DetailSettingSelectSrcWindow.MacAddress;
                DetailSettingTreeViewWindow.Control_Label_ModelName.Content = DetailSettingSelectSrcWindow.ModelName;
                // The tree items are produced by the window from the template it just processed.
                DetailSettingTreeViewWindow.Control_TreeView_EditCameraWindowSettingTreeView.ItemsSource = DetailSettingTreeViewWindow.GetTreeViewItems();
                DetailSettingSelectSrcWindow = null;
                CurrentChildWindowList.Add(DetailSettingTreeViewWindow);
                // The override cursor is cleared before the modal dialog so the user gets a normal
                // pointer while editing.
                System.Windows.Input.Mouse.OverrideCursor = null;
                DetailSettingTreeViewWindow.ShowDialog();
                CurrentChildWindowList.Remove(DetailSettingTreeViewWindow);
            }
            catch (Exception e)
            {
                ExceptionHandling.OnException(e);
            }
            finally
            {
                //Cursor
                System.Windows.Application.Current.MainWindow.Cursor = null;
                // Both cursors are reset here too, covering the early returns and the exception
                // path.
                System.Windows.Input.Mouse.OverrideCursor = null;

                //Cleanup of memory use debris
                Thread.Sleep(0);
                // The forced collection after the dialog releases the large tree once the window
                // is gone.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();
                Thread.Sleep(0);
            }
        }

        /// <summary>
        ///Show settings file batch writing window
        /// </summary>
        public void ShowSettingFromFileWindow()
        {
            // The cursor is put back in finally, which also covers the early returns below.
            Cursor crs = System.Windows.Application.Current.MainWindow.Cursor;
            System.Windows.Application.Current.MainWindow.Cursor = Cursors.Wait;
            try
            {
                Dictionary<string, CameraBase> SelectedCameraList = new Dictionary<string, CameraBase>();

                //Do nothing if list is unavailable.
                if (cameraList == null)
                    return;

                //If the number of cameras is 0, processing is not executed.
                if (cameraList.Count <= 0)
                    return;

                //Use duplicate mac address for monitoring detection, it copys camera list and creates dictionary with the key of mac address.
                foreach (var key in cameraList.Keys)
                {
                    // Re-keyed by MAC address. The first camera with a given MAC wins and later
                    // ones are skipped; for example, two entries sharing MAC M1 leave one. The
                    // camera objects are shared with the registry.
                    if (!SelectedCameraList.ContainsKey(cameraList[key].CamData.MacAddress))
                        SelectedCameraList.Add(cameraList[key].CamData.MacAddress, cameraList[key]);
                }

                //Create a view
                var SettingFromFileWindow = new SettingFromFileWindow
                { Owner = System.Windows.Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner };

                SettingFromFileWindow.ShowInTaskbar = false;

                //Pass the camera dictionary to another screen and instantiate it on the assumption that it will be accessed only by reference.
                SettingFromFileWindow.selectCameraList = SelectedCameraList;

                CurrentChildWindowList.Add(SettingFromFileWindow);
                SettingFromFileWindow.ShowDialog();
                CurrentChildWindowList.Remove(SettingFromFileWindow);
                SettingFromFileWindow = null;
            }
            catch (Exception e)
            {
                ExceptionHandling.OnException(e);
            }
            finally
            {
                //cursor
                System.Windows.Application.Current.MainWindow.Cursor = crs;
            }

        }

        /// <summary>
        /// 摄像装置HWIDの比较
        /// </summary>
        /// <param name="cameraKeys">钥匙路径列表</param>
        /// <returns>相同HWID:true,不一致时:false</returns>
        public bool IsAllSelectedCameraSameHWID(List<string> cameraKeys)
        {
            // Requires a non-empty list of registered keys; the first key is the reference HWID.
            bool ret = false;

            lock (cameraListLock)
            {
                // An empty key list throws here rather than returning false.
                int tmpHWID = cameraList[cameraKeys[0]].CamData.HWID;
                // True when every selected camera has the reference HWID.
                ret = cameraKeys.All(x => cameraList[x].CamData.HWID == tmpHWID);
            }

            return ret;
        }

        /// <summary>
        /// 全摄像装置HWID的比较
        /// </summary>
        /// <param name="cameraKeys">钥匙路径列表</param>
        /// <returns>有変更HWID:true,全摄像装置HWID相同:false</returns>
        public bool IsAllSelectedCameraRestoreDefaultAll(List<string> cameraKeys)
        {
            // True when none of the selected cameras reports IsWPF. An empty key list gives true.
            bool ret = false;

            lock (cameraListLock)
            {
                // All stops at the first camera that reports IsWPF.
                ret = cameraKeys.All(x => !cameraList[x].IsWPF());
            }

            return ret;
        }

        /// <summary>
        /// 摄像装置キャンセラベースバージョンの比较
        /// </summary>
        /// <param name="cameraKeys">钥匙路径列表</param>
        /// <returns></returns>
        public bool IsAllSelectedCameraUpMobile(List<string> cameraKeys)
        {
            // True when every selected camera reports CanUpdateMobile. An empty key list gives
            // true.
            bool ret = false;

            lock (cameraListLock)
            {
                // All stops at the first camera that cannot update.
                ret = cameraKeys.All(x => cameraList[x].CanUpdateMobile());
            }

            return ret;
        }

        /// <summary>
        /// 供测试用，敲开的出力墙
        /// </summary>
        /// <param name="tItem"></param>
        /// <param name="xDoc"></param>
        /// <param name="fName"></param>
        public void TestDetaileSettingSaveFile(TreeViewItemNode<TreeViewItemValues> tItem, XmlDocument xDoc, String fName)
        {
            //For testing output the file
            try
            {
                // The tree's settings are gathered into a dictionary by name and then written to
                // the named file against the given document.
                Dictionary<string, AdminDataSet> setData = new Dictionary<string, AdminDataSet>();
                //Dictionary generated from tree
                DetailSettingTreeViewWindow.GetDataSetDictionary(tItem, ref setData);
                // The document passed in serves as the template for the saved file.
                DetailSetting.SaveSettingsFromTreeToFile(setData, xDoc, fName);
            }
            catch (Exception e)
            {
                ExceptionHandling.OnException(e);
            }

        }

        /// <summary>
        /// 供测试用，敲开的出力墙
        /// </summary>
        /// <param name="cameraList"></param>
        /// <param name="fileName"></param>
        public void TestDetaileSetting(List<CameraBase> cameraList, String fileName = "testfile")
        {
            try
            {
                // The parameter cameraList hides the static registry, so only the cameras passed
                // in are used.
                XmlDocument xDoc = new XmlDocument();
                TreeViewItemNode<TreeViewItemValues> tNode = new TreeViewItemNode<TreeViewItemValues>();
                // The file name defaults to "testfile". The tree is then built from the loaded
                // document.
                XmlFileCtrl.XmlDocumentLoad(ref xDoc, fileName, null);
                DetailSetting.MakeTree(ref xDoc, ref tNode, null);
                // Every node is checked, so every setting in the file takes part in the test.
                DetailSetting.SetCheckMarkForChild(tNode, true);
                Dictionary<string, AdminDataSet> setData = new Dictionary<string, AdminDataSet>();
                //Dictionary generation from tree
                DetailSettingTreeViewWindow.GetDataSetDictionary(tNode, ref setData);
                List<TreeViewItemValues> valueList = new List<TreeViewItemValues>();

                //input value check
                DetailSetting.IsSettingValuesValid(tNode, ref valueList, setData);
                // Any invalid value ends the test silently; the invalid values are collected in
                // valueList only.
                if (valueList.Count > 0)
                    return;

                //Dictionary generation excluding unused content from camera list
                Dictionary<string, CameraBase> listCamera = new Dictionary<string, CameraBase>();
                foreach (var cam in cameraList)
                {
                    // Keyed by MAC address with the first camera winning, the same way
                    // ShowSettingFromFileWindow builds its dictionary.
                    if (!listCamera.ContainsKey(cam.CamData.MacAddress))
                        listCamera.Add(cam.CamData.MacAddress, cam);
                }

                //AutoIPSetting
                BasicSetting basicSetting = new BasicSetting();
                // Auto IP setting runs on a separate thread that is not awaited. Exceptions raised
                // on it are not caught by this method.
                Thread thread = new Thread(() => { basicSetting.StartAutoIPSetting(setData, ref listCamera, null); });
                thread.Start();
            }
            catch (Exception e)
            {
                ExceptionHandling.OnException(e);
            }
        }

        /// <summary>
        /// SettingAtSearch窗口的展现
        /// </summary>
        /// <param name="users">深度WS-Discovery集中登録摄像装置的薪水mouth</param>
        public void ShowSettingAtSearchWindow(List<List<string>> users)
        {
            try
            {
                //ビューの作成と表示
                var settingAtSearchWindow = new SettingAtSearchWindow
                { Owner = System.Windows.Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                settingAtSearchWindow.ShowInTaskbar = false;
                // Created on first use. The same instance keeps its admin dictionary for later
                // searches and for AutoIPSettingStart.
                if (settingAtSearchData == null)
                {
                    settingAtSearchData = new SettingAtSearch();
                }
                // The stored dictionary prefills the window.
                settingAtSearchWindow.InitializeSetting(users, settingAtSearchData.adminDataDictionary);
                settingAtSearchWindow.ShowDialog();
                // A clone of the window's dictionary is stored after the dialog closes, whatever
                // the dialog result was.
                settingAtSearchData.adminDataDictionary = settingAtSearchWindow.CurrentAdminDataDictionary.Clone(AdminDataDictionary.AdminDataInitCode.AdminSetting, null);
                settingAtSearchWindow = null;
            }
            catch (Exception e)
            {
                ExceptionHandling.OnException(e);
            }
        }

        /// <summary>
        /// 摄像装置永远搜索并且设置变为推介
        /// </summary>
        public void AutoIPSettingStart()
        {
            try
            {
                // A copy of the registry taken without the lock. Later additions do not join this
                // round of setting.
                Dictionary<string, CameraBase> cameraListCopy = new Dictionary<string, CameraBase>();
                foreach (string key in (new List<string>(cameraList.Keys)))
                {
                    CameraBase camera = cameraList[key];
                    cameraListCopy.Add(key, camera);
                }

                // A task entry is registered for every camera in the copy before setting starts.
                TaskList.SetTaskForCameraList(TaskData.EnumTaskName.SettingAtSearchWindow, cameraListCopy.Values.ToList<CameraBase>());

                // Created lazily if no settings window has been opened yet, so the default admin
                // data is used.
                if (settingAtSearchData == null)
                {
                    settingAtSearchData = new SettingAtSearch();
                }
                // Uses the admin data stored by the last settings window.
                settingAtSearchData.StartIPSetting(cameraListCopy);
            }
            catch (Exception e)
            {
                ExceptionHandling.OnException(e);
            }
        }

        /// <summary>
        /// 摄像装置永远搜索并且设置停止
        /// </summary>
        public void AutoIPSettingCanceled()
        {
            try
            {
                // With no settings object there is no running setting to cancel.
                if (settingAtSearchData != null)
                {
                    settingAtSearchData.CancelSetting();
                }
            }
            catch (Exception e)
            {
                ExceptionHandling.OnException(e);
            }
        }

        /// <summary>
        /// 关闭窗口处理BackgroundWorker初始化
        /// </summary>
        private void InitializeEditCameraProcAutoIPSettingBackgroundWorker()
        {
            try
            {
                // Created once and reused for every search completion. Cancellation is enabled on
                // the worker.
                BackgroundWorkerAutoIPSetting = new BackgroundWorker();
                BackgroundWorkerAutoIPSetting.WorkerSupportsCancellation = true;
                // The work step decides on auto IP setting, and the completion step notifies the
                // view.
                BackgroundWorkerAutoIPSetting.DoWork += new DoWorkEventHandler(BackgroundWorkerAutoIPSettingStart);
                BackgroundWorkerAutoIPSetting.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorkerAutoIPSettingCompleted);
            }
            catch (Exception e)
            {
                ExceptionHandling.OnException(e);
            }
        }

        /// <summary>
        /// 关闭窗口处理BackgroundWorker开始
        /// </summary>
        private void BackgroundWorkerAutoIPSettingStart(object sender, DoWorkEventArgs e)
        {
            try
            {
                // DoWork always receives arguments, so this guard only protects direct calls.
                if (e != null)
                {
                    // An invalid address found during the search cancels auto setting and shows an
                    // error instead.
                    if (IsFoundInvalidAddressCamera)
                    {
                        IsFoundInvalidAddressCamera = false;
                        _isAutoSettingIPAddressCurrent = false;

                        // Shown from the worker thread through the application's message wrapper.
                        MessageBox.Show(CameraMgrMessageBox.MessageCode.Error_InvalidNetworkSetting, true);

                        return;
                    }

                    // Auto setting runs only when it was requested at search start, a search is
                    // active and it was not cancelled.
                    if (_isAutoSettingIPAddressCurrent && IsCameraSearching && !IsCanceledCameraSearching)
                    {
                        // Cleared before setting starts, so the factory-default warning in the
                        // completion step is skipped unless the searcher raises it again.
                        camSearcher.IsFoundFactoryDefault = false;
                        //自动的IP设置开始
                        AutoIPSettingStart();
                        // Consumed, so a later completion of the same search does not repeat the
                        // setting.
                        _isAutoSettingIPAddressCurrent = false;

                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.OnException(ex);
            }
        }

        /// <summary>
        /// BackgroundWorkerAutoIPSettingCompleted                 
        /// </summary>
        private void BackgroundWorkerAutoIPSettingCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // The count is reported only when someone subscribes, and the log line depends on
                // that as well.
                if (SearchCameraComplated != null)
                {
                    // ProbeMatchCameraCount is the searcher's count, not the registry size that is
                    // logged below.
                    SearchCameraComplated(camSearcher.ProbeMatchCameraCount);
                    if (cameraList != null)
                    {
                        Log.PutLog(Log.LogLevel.INFO, 0, "wsd", "",
                                             "**Found Camera Count - " + cameraList.Count().ToString());
                    }
                }

                // The flag is consumed so the admin-user warning appears once per detection.
                if (camSearcher.IsFoundFactoryDefault)
                {
                    camSearcher.IsFoundFactoryDefault = false;

                    MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_SetAdminUser, true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.OnException(ex);
            }
        }

        /// <summary>
        /// 设置管理员ID和密码
        /// </summary>
        public void SetAdminUser()
        {
            List<string> cameraKeyList = null;
            if (SelectedCamerasFromListBySort != null)
                cameraKeyList = SelectedCamerasFromListBySort();

            //If you do not have a camera, do nothing.
            if (cameraKeyList == null ||
                cameraKeyList.Count == 0)
                return;

            // The selected cameras are passed by key in a new dictionary that shares the camera
            // objects.
            Dictionary<string, CameraBase> newCameraList = new Dictionary<string, CameraBase>();

            foreach (var key in cameraKeyList)
            {
                //HWID is necessary to refer to the basic setting file. 
                //Take over the information of the camera list once to the other screen
                CameraBase camera = cameraList[key];
                // An unknown key throws here, before the window is created.
                newCameraList.Add(key, camera);
            }

            //Create view
            var setAdminUserWindow = new SetAdminUserWindow(newCameraList)
            { Owner = System.Windows.Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner };

            // Tracked in the child list for the duration of the modal dialog.
            CurrentChildWindowList.Add(setAdminUserWindow);

            setAdminUserWindow.ShowDialog();

            CurrentChildWindowList.Remove(setAdminUserWindow);

        }


        /// <summary>
        /// 将某个文件flop到摄像装置列表
        /// </summary>
        /// <param name="cameraStrList"></param>
        /// <param name="containsPassword"></param>
        /// <param name="userList"></param>
        /// <param name="fileVersion"></param>
        /// <returns></returns>
        public bool UpdateCameraListFromIPv4AddressFile(List<string[]> cameraStrList, int containsPassword, List<List<string>> userList, string fileVersion)
        {
            // Common users are adopted the same way as in UpdateCameraListFromFile, based on the
            // flag that the caller has already decided.
            if (IsUpdateCommonUsers)
            {
                List<AppData.CommonUserID> userIDList = new List<AppData.CommonUserID>()
                    {AppData.CommonUserID.User1,
                     AppData.CommonUserID.User2,
                     AppData.CommonUserID.User3};

                // Padded to three entries with empty pairs. The caller's list is extended in
                // place.
                if (userList.Count < 3)
                {
                    for (int i = userList.Count; i < 3; i++)
                    {
                        userList.Add(new List<string>() { string.Empty, string.Empty });
                    }
                }

                // SetCommonUsers receives a new outer list.
                AppData.SetCommonUsers(userIDList, new List<List<string>>(userList));
            }

            // Specified-list mode empties the registry before this import, as in the main import
            // path.
            if (AppData.IsSpecifiedCameraByList && cameraList.Count > 0)
            {
                lock (cameraListLock)
                {
                    foreach (CameraBase removeCamera in cameraList.Values.ToList())
                        removeCamera.Cleanup();
                    cameraList.Clear();
                }

                if (RemoveAllCamerasFromList != null)
                    RemoveAllCamerasFromList();
            }

            // Any earlier tracking list is released first.
            if (camSearcher.UpdateCameraDataUuidList != null)
            {
                camSearcher.UpdateCameraDataUuidList.Clear();
                camSearcher.UpdateCameraDataUuidList = null;
            }

            // In this path the tracking list holds IPv4 addresses of probes that are still
            // pending. GetHWIDCompleted removes each one, and the import completes when the list
            // is empty.
            var nowCameraKeyList = new List<string>();
            camSearcher.UpdateCameraDataUuidList = nowCameraKeyList;
            // Lets CameraFound register the cameras that these probes produce.
            IsAddingCameras = true;

            // Failed addresses from an earlier import are discarded.
            AddFailedCameraFromIPv4File.Clear();

            // 取込対象のすべてのパラメータを含む行
            foreach (string[] rowData in cameraStrList)
            {
                int HWID = 0;
                // A non-hexadecimal HWID leaves 0 and the result is ignored. The camera type is
                // settled later from the probe.
                int.TryParse(rowData[18], NumberStyles.HexNumber, Utils.CultureInfoUS, out HWID);
                // With HWID 0 the factory may return null, in which case the placeholder class
                // keeps the row.
                CameraBase newCamera = CamFactory.CreateCameraInstance(HWID, rowData[9]);
                if (newCamera == null)
                    newCamera = new HWID_Unknown();
                newCamera.SetCameraInfoFromString(rowData, containsPassword, fileVersion);
                // The file's port and address are remembered as the first values.
                // SetConnectionData later writes port changes to PortNumFirst for such cameras.
                newCamera.CamData.PortNumFirst = newCamera.CamData.PortNum;
                newCamera.CamData.IPv4AddressFirst = newCamera.CamData.IPv4Address;
                // The address is tracked before its probe starts, so the list cannot become empty
                // while that probe is still pending.
                camSearcher.UpdateCameraDataUuidList.Add(newCamera.CamData.IPv4Address);

                try
                {
                    //ユーザー名・パスワードが存在しない場合、ユーザータイプは「共通ユーザー一」で定義する。
                    string beforeUser = newCamera.CamData.UserOriginal;
                    string beforePass = newCamera.CamData.PasswordOriginal;
                    bool beforeSSL = newCamera.CamData.IsUseSSL;

                    // With no port in the file, PortNumFirst falls back to 443 for SSL or 80
                    // otherwise.
                    if (newCamera.CamData.PortNumFirst <= 0)
                    {
                        if (beforeSSL)
                            newCamera.CamData.PortNumFirst = 443;
                        else
                            newCamera.CamData.PortNumFirst = 80;
                    }

                    //ユーザー名・パスワードが存在しない場合、ユーザータイプは「共通ユーザー一」で定義する。
                    if (string.IsNullOrEmpty(beforeUser) && string.IsNullOrEmpty(beforePass) )
                    {
                        // With no user and password in the file, an empty resolved user selects
                        // the top-priority common user; a non-empty one selects None.
                        if(string.IsNullOrEmpty(newCamera.CamData.User))
                            newCamera.CamData.UserID = AppData.CommonUserPriority[0];
                        else
                            newCamera.CamData.UserID = AppData.CommonUserID.None;
                    }

                    // The probe connects to address:PortNum over SSL or plain HTTP according to
                    // the file, with empty proxy credentials.
                    HttpConnect httpConnect = new HttpConnect(new Selnevel.Common.NetWork.ConnectionData
                    {
                        HostName = newCamera.CamData.IPv4Address + ":" + newCamera.CamData.PortNum.ToString(),
                        ConnectType = beforeSSL == true ? Selnevel.Common.NetWork.ConnectionData.ConnectionType.SSL : Selnevel.Common.NetWork.ConnectionData.ConnectionType.Nomal,
                        UserName = newCamera.CamData.User,
                        Password = newCamera.CamData.Password,
                        ProxyUserName = "",
                        ProxyPassword = ""
                    });

                    // Every probe reports to GetHWIDCompleted, which also starts any retries.
                    httpConnect.GetHWIDCompleted += new HttpConnect.GetHWIDCompletedDelegate(GetHWIDCompleted);
                    // The camera data travels with the request and comes back in the callback; no
                    // camera instance is passed.
                    httpConnect.StartGetHWID(null, newCamera.CamData);


                }
                catch (Exception)
                {
                }
            }

            // Always true. Failed addresses are collected in AddFailedCameraFromIPv4File as the
            // probes finish.
            return true;
        }
        /// <summary>
        /// 将文件数据注册摄像装置
        /// </summary>
        /// <param name="targetCameraData"></param>
        /// <param name="hwid"></param>
        /// <param name="MACaddr"></param>
        private void GetHWIDCompleted(CameraBase targetCamera, CameraData targetCameraData, string hwid, string MACaddr, bool isFactoryDefault, Selnevel.Common.NetWork.AdminSet.AdminSetManager.Code code = 0)
        {
            // Handles each HWID probe result. A factory-default camera is registered at once; an
            // authentication error is retried with the next common user when the file gave no
            // password; other errors and a missing HWID record a failure; otherwise a model
            // instance is built and initialised. Each return inside the try passes through
            // finally, which ends the import once no address is pending.
            try
            {
                // Factory-default cameras skip authentication and are registered immediately.
                if (isFactoryDefault)
                {
                    // The probe's hexadecimal HWID replaces the stored one; for example, "1A2B"
                    // becomes 6699.
                    int tmpSavedHWID = targetCameraData.HWID;
                    targetCameraData.HWID = Convert.ToInt32(hwid, 16);
                    // A new instance is created when none was given, the saved HWID was 0 or the
                    // current class is the unknown placeholder.
                    if (targetCamera == null || tmpSavedHWID == 0 || targetCamera.IsUnknownHWID)
                    {
                        targetCamera = CamFactory.CreateCameraInstance(targetCameraData.HWID, targetCameraData.FirmVersion);
                        if (targetCamera == null)
                            targetCamera = new HWID_Unknown();
                    }

                    // Credentials are cleared because a factory-default camera has no user to log
                    // in with.
                    targetCamera.CameraStatus = CameraBase.CameraStatusType.FactoryDefault;

                    // The MAC reported by the probe becomes part of the camera data before it is
                    // keyed.
                    targetCameraData.MacAddress = MACaddr;
                    targetCameraData.ProfileQStatus = CameraData.ProfileQStatusType.FactoryDefault;
                    targetCameraData.UserID = AppData.CommonUserID.None;
                    targetCameraData.User = string.Empty;
                    targetCameraData.Password = string.Empty;
                    targetCamera.CamData = targetCameraData;

                    // The address is removed before CameraFound runs. If this was the last pending
                    // probe, finally completes the import.
                    camSearcher.UpdateCameraDataUuidList.Remove(targetCameraData.IPv4Address);

                    // The Uuid comes from the camera instance. An empty one makes CameraFound key
                    // the camera by MAC instead.
                    string strUuid = targetCamera.GetUuid();
                    targetCamera.CamData.Uuid = strUuid;

                    //工場出荷状態カメラ
                    CameraFound(targetCamera, true);

                    // The finally block still runs on this return.
                    return;
                }

                //カメラにより401が返ってきた場合で、File利用で Common Users 
                if (code != Selnevel.Common.NetWork.AdminSet.AdminSetManager.Code.RetNrml)
                {
                    // パスワード認証エラーの場合
                    if (code == Selnevel.Common.NetWork.AdminSet.AdminSetManager.Code.ErrAuth)
                    {
                        //パスワードがある場合はエラー また次のIDでのパスワード認証を行わない。
                        if (string.IsNullOrEmpty(targetCameraData.PasswordOriginal))
                        {
                            //次にファイルからの値がいた場合最後のcommonUserを使用する
                            AppData.CommonUserID nextCommonUserID = AppData.GetNextCommonUserID(targetCameraData.UserID);
                            //commonUserがまだいた場合次のユーザーidでトライする
                            if (nextCommonUserID != AppData.CommonUserID.None)
                            {
                                //次のCommonUsersでトライする
                                targetCameraData.UserID = nextCommonUserID;

                                // Retries with the next common user, for example User1, then
                                // User2, then User3, then None. Each retry builds a new connection
                                // that reports back to this method, and the address stays tracked
                                // so the import does not complete in between.
                                Selnevel.Common.NetWork.ConnectionData connectionData = new Selnevel.Common.NetWork.ConnectionData();
                                connectionData.HostName = targetCameraData.GetValidIPAddress() + (targetCameraData.PortNum == 0 ? string.Empty : ":" + targetCameraData.PortNum.ToString());
                                connectionData.ConnectType = targetCameraData.IsUseSSL == true ? Selnevel.Common.NetWork.ConnectionData.ConnectionType.SSL : Selnevel.Common.NetWork.ConnectionData.ConnectionType.Nomal;
                                connectionData.UserName = targetCameraData.User;
                                connectionData.Password = targetCameraData.Password;
                                connectionData.ProxyUserName = "";
                                connectionData.ProxyPassword = "";

                                // A fresh connection object per attempt, carrying the next user's
                                // credentials.
                                HttpConnect getHWIDHttpConnect = new HttpConnect(connectionData);

                                getHWIDHttpConnect.GetHWIDCompleted += new HttpConnect.GetHWIDCompletedDelegate(GetHWIDCompleted);
                                getHWIDHttpConnect.StartGetHWID(null, targetCameraData);

                                // Returning here leaves the address pending until the retry
                                // reports.
                                return;
                            }
                            else
                            {
                                //最後まで行ったら初期化
                                targetCameraData.UserID = AppData.CommonUserID.None;
                                // With all common users tried, the user is reset and the camera is
                                // recorded as failed below.
                                targetCameraData.User = string.Empty;
                            }
                        }

                        // Authentication failures, with or without a file password, stop tracking
                        // the address and record it as failed.
                        camSearcher.UpdateCameraDataUuidList.Remove(targetCameraData.IPv4Address);
                        AddFailedCameraFromIPv4File.Add(targetCameraData.IPv4Address);

                        // Clearing the locals drops this callback's references; nothing is
                        // registered.
                        targetCameraData = null;
                        targetCamera = null;

                        return;
                    }
                    else if (code == Selnevel.Common.NetWork.AdminSet.AdminSetManager.Code.Error)
                    {

                        // Generic errors are treated like authentication failures, without a
                        // retry.
                        camSearcher.UpdateCameraDataUuidList.Remove(targetCameraData.IPv4Address);
                        AddFailedCameraFromIPv4File.Add(targetCameraData.IPv4Address);

                        targetCameraData = null;
                        targetCamera = null;

                        return;
                    }
                    //Common.NetWork.AdminSet.AdminSetManager.Code.Success以外でも続行可能な為処理繋げておく
                }

                // Codes other than success, authentication error and generic error reach this
                // point and proceed as if the probe had succeeded.
                if (targetCamera != null)
                    targetCamera.SetModifyCameraToList(ModifyCameraToList);

                //HWIDが取得できなかった場合は登録しない
                if (string.IsNullOrEmpty(hwid))
                {
                    //Hashに見えなくするだけで残ってるので消しておく
                    camSearcher.UpdateCameraDataUuidList.Remove(targetCameraData.IPv4Address);
                    // Without an HWID the camera cannot be typed, so it is recorded as failed.
                    AddFailedCameraFromIPv4File.Add(targetCameraData.IPv4Address);

                    targetCameraData = null;
                    targetCamera = null;
                    return;
                }

            }
            catch
            {
                // Exceptions drop this result silently; finally still checks for completion.
                return;
            }
            finally
            {
                // Completion fires only when no address is left. On the success path the address
                // is still tracked at this point, so the import does not end before this camera is
                // initialised.
                if (camSearcher.UpdateCameraDataUuidList != null && camSearcher.UpdateCameraDataUuidList.Count == 0)
                    UpdateCameraDataCompleted();
            }
        
        
        
            // The lock serialises concurrent probe callbacks, so instance creation and
            // tracking-list edits do not interleave.
            lock (CameraInitilizeLock)
            {
                // Same rule as the factory-default path: a new instance is built when the camera
                // is missing, the saved HWID was 0 or the class is the placeholder.
                int tmpSavedHWID = targetCameraData.HWID;
                targetCameraData.HWID = Convert.ToInt32(hwid, 16);
                // A newly created instance gets the change callback right away, since no earlier
                // step attached it.
                if (targetCamera == null || tmpSavedHWID == 0 || targetCamera.IsUnknownHWID)
                {
                    targetCamera = CamFactory.CreateCameraInstance(targetCameraData.HWID, targetCameraData.FirmVersion);
                    if (targetCamera == null)
                        targetCamera = new HWID_Unknown();
                    targetCamera.SetModifyCameraToList(ModifyCameraToList);
                }

                // The probed MAC and the data are attached before the Uuid is derived from them.
                targetCameraData.MacAddress = MACaddr;
                targetCamera.CamData = targetCameraData;

                // An empty Uuid falls back to the MAC for keying.
                string strUuid = targetCamera.GetUuid();
                targetCamera.CamData.Uuid = strUuid;

                string camKey;
                // Uuid first, MAC as the fallback, matching the key rule in CameraFound.
                if (!string.IsNullOrEmpty(strUuid))
                    camKey = targetCamera.CamData.Uuid;
                else
                    camKey = targetCamera.CamData.MacAddress;

                //AddTask Search Eneble Camera Number 
                camSearcher.UpdateCameraDataUuidList.Remove(targetCameraData.IPv4Address);
                // The address entry is swapped for the Uuid, so from here the searcher tracks this
                // camera by the key it will register.
                camSearcher.UpdateCameraDataUuidList.Add(targetCameraData.Uuid);

                //Camera Information Setting
                targetCamera.InitializeSettingCompleted += new CameraBase.InitializeSettingCompletedDelegate(camSearcher.CameraInitilizeSettingCompleted);
                // The completion handler is subscribed before InitializeSetting starts, so a fast
                // completion is not missed.
                targetCamera.InitializeSetting(targetCameraData);
            }
        }
        
        /// <summary>
        /// 摄像装置使用Tool获得
        /// </summary>
        /// <param name="cameraKey">摄像装置钥匙路径</param>
        /// <returns>摄像装置使用Tool</returns>
        public CameraBase.CameraUsedTools GetCameraUsedTools(string cameraKey)
        {
            // An unregistered key throws KeyNotFoundException.
            return cameraList[cameraKey].CamUsedTools;

        }

        /// <summary>
        /// 全选择摄像装置HWID是既知分解
        /// </summary>
        /// <param name="cameraKeys">钥匙路径列表</param>
        /// <returns>既知:true，未知时:false</returns>
        public bool IsAllSelectedCameraKnownHWID(List<string> cameraKeys)
        {
            // An empty key list returns true.
            bool ret = true;

            foreach (var key in cameraKeys)
            {
                // Stops at the first camera whose HWID is unknown.
                if (cameraList[key].IsUnknownHWID)
                    return false;
            }

            return ret;
        }

        /// <summary>
        /// TOPPage再生
        /// </summary>
        /// <param name="ipAddr">摄像装置IP地址</param>
        /// <param name="uuidOrMac">摄像装置钥匙路径</param>
        public void LaunchTopPage(string ipAddr, string uuidOrMac)
        {
            //処理登録
            CameraBase camInstance = cameraList[uuidOrMac];
            // Trusted-site registration is requested only on a server OS for cameras that do not
            // report IsWPF.
            bool isAdminTool = false;
            if (!camInstance.IsWPF() && isServer == true)
                isAdminTool = true;

            // The trust-site check and dialog use this address instead of the camera's own valid
            // address. It is cleared immediately after.
            camInstance.TempIPaddr = ipAddr;
            bool ret = AddIndividuallyTrustSite(camInstance, isAdminTool);
            // Cleared even when registration fails, so later trust checks use the camera's own
            // address.
            camInstance.TempIPaddr = "";
            //信頼済みサイト追加して同一セッションということではせめてきするため
            if (ret != true)
                return;

            // A declined or failed registration stops the launch without any message.
            try
            {
                string Uri = ( camInstance.CamData.IsUseSSL ? "https://" : "http://" ) + ipAddr + ":" + camInstance.CamData.PortNum.ToString();

                // The executable at IEXPLORE_PATH is used when it exists and the camera does not
                // prefer the standard browser; otherwise the URL is shell-opened with the default
                // handler.
                if (File.Exists(LaunchTools.Tools.LaunchTools.IEXPLORE_PATH) && !camInstance.IsStandardBrowserPriority())
                {
                    // The URL is passed as the only argument.
                    Process.Start(new ProcessStartInfo(LaunchTools.Tools.LaunchTools.IEXPLORE_PATH) { Arguments = Uri });
                }
                else
                {
                    // Process.Start with a URL uses the shell association for its scheme.
                    Process.Start(Uri);
                }

                Log.PutLog(Log.LogLevel.INFO, 0, "TOP", ipAddr, "TopPage Start : " + Uri);
            }
            catch (Exception)
            {
                // Launch failures are logged only; the user sees no message.
                Log.PutLog(Log.LogLevel.ERROR, 0, "TOP", ipAddr, "TopPage Start Falied.");
            }
        }

        /// <summary>
        /// 設定ページ再生
        /// </summary>
        public void LaunchSettingPages()
        {
            //管理情報取得

            List<string> cameraKeyList = null;
            // Setting pages open for exactly one selected camera; any other count returns
            // silently.
            if (SelectedCamerasFromListBySort != null)
                cameraKeyList = SelectedCamerasFromListBySort();

            if (cameraKeyList == null ||
                cameraKeyList.Count != 1 )
                return;

            CameraBase camInstance = cameraList[cameraKeyList[0]];
            bool isAdminTool = false;
            // Same rule as the top page: registration only on servers for cameras that do not
            // report IsWPF.
            if (isServer == true && !camInstance.IsWPF() )
                isAdminTool = true;

            // A declined or failed registration ends the command.
            if (AddIndividuallyTrustSite(camInstance, isAdminTool) != true)
                return;

            try
            {
                // The URI comes from the camera class, so each model decides its own settings
                // page.
                string Uri = camInstance.GetSettingPageUri();

                if (File.Exists(LaunchTools.Tools.LaunchTools.IEXPLORE_PATH) && !camInstance.IsStandardBrowserPriority())
                {
                    Process.Start(new ProcessStartInfo(LaunchTools.Tools.LaunchTools.IEXPLORE_PATH) { Arguments = Uri });
                }
                else
                {
                    Process.Start(Uri);
                }

                Log.PutLog(Log.LogLevel.INFO, 0, "SETP", camInstance.CamData.IPv4Address, "SettingPage Start : " + Uri);

                // The status is set under the lock, then the row is marked successful.
                lock (cameraListLock)
                {//使用状態
                    cameraList[cameraKeyList[0]].SettingStatus = CameraBase.SettingStatusType.SettingPage;
                }

                if (ModifyCameraToList != null)
                {//変更通知
                    // The result label is set only when someone listens for changes.
                    cameraList[cameraKeyList[0]].SetExecAppResult(Utils.GetResourceString("Other_SettingPage"), true);
                    ModifyCameraToList(cameraList[cameraKeyList[0]]);
                }
            }
            catch (Exception)
            {
                // A launch failure shows an error naming the settings page and marks the row as
                // failed.
                MessageBox.Show(CameraMgrMessageBox.MessageCode.Error_ApplicationStartFailed, Utils.GetResourceString("Other_SettingPage"), false);
                Log.PutLog(Log.LogLevel.ERROR, 0, "SETP", camInstance.CamData.IPv4Address, "SettingPage Start Falied.");

                if (ModifyCameraToList != null && cameraKeyList[0] != null)
                {//変更通知
                    cameraList[cameraKeyList[0]].SetExecAppResult(Utils.GetResourceString("Other_SettingPage"), false);
                    ModifyCameraToList(cameraList[cameraKeyList[0]]);
                }
            }
        }

        /// <summary>
        /// Boot AdminViewer
        /// </summary>
        public void LaunchAdminViewer()
        {
            //管理情報取得

            List<string> cameraKeyList = null;
            if (SelectedCamerasFromListBySort != null)
                cameraKeyList = SelectedCamerasFromListBySort();

            if (cameraKeyList == null ||
                cameraKeyList.Count != 1)
                return;

            CameraBase camInstance = cameraList[cameraKeyList[0]];
            // Registration defaults to on and is turned off only for cameras that do not report
            // IsWPF on a client OS. Cameras that report IsWPF always go through it, unlike the
            // settings page rule.
            bool isAdminTool = true;
            if (isServer == false && !camInstance.IsWPF())
                isAdminTool = false;

            // A declined registration cancels the viewer launch.
            if (AddIndividuallyTrustSite(camInstance, isAdminTool) != true)
                return;

            // The status and row are updated only when the launcher reports success.
            if (LaunchTools.Tools.LaunchTools.LaunchAdminViewer(camInstance))
            {
                lock (cameraListLock)
                {//使用状態
                    // Written under the lock like the other status changes.
                    cameraList[cameraKeyList[0]].SettingStatus = CameraBase.SettingStatusType.AdminViewer;
                }

                if (ModifyCameraToList != null)
                {//変更通知
                    cameraList[cameraKeyList[0]].SetExecAppResult(Utils.GetResourceString("Other_AdminViewer"), true);
                    ModifyCameraToList(cameraList[cameraKeyList[0]]);
                }
            }
        }

        /// <summary>
        /// Boot AdminTool(Mask,ViewRestrict,Preset)
        /// </summary>
        /// <param name="toolType"></param>
        public void LaunchAdminTools(CameraBase.SettingStatusType toolType)
        {
            List<string> cameraKeyList = null;
            if (SelectedCamerasFromListBySort != null)
                cameraKeyList = SelectedCamerasFromListBySort();

            if (cameraKeyList == null ||
                cameraKeyList.Count != 1)
                return;

            CameraBase camInstance = cameraList[cameraKeyList[0]];
            // Same registration rule as the admin viewer.
            bool isAdminTool = true;
            if (isServer == false && !camInstance.IsWPF())
                isAdminTool = false;
            // The Record tool on a camera that does not report IsWPF never registers a trusted
            // site.
            if (toolType == CameraBase.SettingStatusType.Record && !camInstance.IsWPF())
                isAdminTool = false;

            // A declined registration cancels the tool launch.
            if (AddIndividuallyTrustSite(camInstance, isAdminTool) != true)
                return;

            bool isLaunch = false;
            // Three launch paths: Record on a camera that does not report IsWPF uses the RV
            // utility, cameras that report IsWPF use the admin tools, and the rest use the
            // script-based tools.
            if (toolType == CameraBase.SettingStatusType.Record && !camInstance.IsWPF())
            {
                isLaunch = LaunchTools.Tools.LaunchTools.LaunchRVUtility(camInstance);
            }
            else if (camInstance.IsWPF())
            {
                isLaunch = LaunchTools.Tools.LaunchTools.LaunchAdminTools(camInstance, toolType);
            }
            else
            {
                isLaunch = LaunchTools.Tools.LaunchTools.LaunchJavascriptAdminTools(camInstance, toolType);
            }

            if (isLaunch)
            {
                // Status, tool name and row update all happen inside the lock, including the
                // ModifyCameraToList call.
                lock (cameraListLock)
                {//使用状態
                    cameraList[cameraKeyList[0]].SettingStatus = toolType;

                    CameraBase selectedCam = cameraList[cameraKeyList[0]];
                    var toolName = string.Empty;
                    try
                    {
                        // A type without a case leaves an empty name. A missing resource throws,
                        // is caught, and also leaves the name empty.
                        switch (toolType)
                        {
                            case CameraBase.SettingStatusType.Mask:
                                toolName = (string)System.Windows.Application.Current.FindResource("Other_Mask");
                                break;
                            case CameraBase.SettingStatusType.ViewRestrict:
                                toolName = (string)System.Windows.Application.Current.FindResource("Other_ViewRestrict");
                                break;
                            case CameraBase.SettingStatusType.Preset:
                                toolName = (string)System.Windows.Application.Current.FindResource("Other_Preset");
                                break;
                            case CameraBase.SettingStatusType.Intelligent:
                                toolName = (string)System.Windows.Application.Current.FindResource("Other_Intelligent");
                                break;
                            case CameraBase.SettingStatusType.Panorama:
                                toolName = (string)System.Windows.Application.Current.FindResource("Other_Panorama");
                                break;
                            case CameraBase.SettingStatusType.Log:
                                toolName = (string)System.Windows.Application.Current.FindResource("Other_Log");
                                break;
                            case CameraBase.SettingStatusType.Record:
                                toolName = (string)System.Windows.Application.Current.FindResource("Other_Record");
                                break;
                        }
                    }
                    catch
                    {
                    }

                    // The row is marked successful with whatever name was resolved.
                    selectedCam.SetExecAppResult(toolName, true);
                    if (ModifyCameraToList != null)
                    {//変更通知
                        ModifyCameraToList(selectedCam);
                    }
                }
            }
        }

        /// <summary>
        /// ログファイル ダウンロード
        /// </summary>
        public void DownLog()
        {

            //摄像装置情報获取
            try
            {
                // Downloads logs from each selected camera into one new timestamped folder.
                List<string> cameraKeyList = null;
                if (SelectedCamerasFromListBySort != null)
                    cameraKeyList = SelectedCamerasFromListBySort();

                if (cameraKeyList == null ||
                    cameraKeyList.Count <= 0)
                    return;

                //桌面文件名称作成
                Utilities.FileDlg.CameraMgrFolderBrowserDialog folderDialog
                = new Utilities.FileDlg.CameraMgrFolderBrowserDialog();

                // The description comes from the resource string for the dialog.
                folderDialog.Description = Utils.GetResourceString("Other_SelectWorkFolder");

                // The preservation directory is the starting folder; when it is empty, a default
                // directory is used and no root folder is set.
                string defFolder = AppData.PreservationDirPath;

                // Only a configured preservation path also sets the desktop as the root folder.
                if (string.IsNullOrEmpty(defFolder))
                {
                    defFolder = Utils.GetDefaultDirPath("" ,false);
                    folderDialog.SelectedPath = defFolder;
                }
                else
                {
                    folderDialog.SelectedPath = defFolder;
                    folderDialog.RootFolder = Environment.SpecialFolder.Desktop;
                }

                string selectedFolder = string.Empty;
                // A cancelled dialog, or an empty selection within it, ends the command.
                if (folderDialog.OpenFolderBrowserDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (string.IsNullOrEmpty(folderDialog.SelectedPath))
                        return;

                    selectedFolder = folderDialog.SelectedPath;
                }
                else
                {
                    return;
                }

                DateTime dateNow = DateTime.Now;
                // A 14-digit year-to-second timestamp forms the last folder level, under "log" in
                // the chosen folder.
                string nowTime = dateNow.ToString("yyyyMMddHHmmss", CultureInfo.CurrentCulture);
                // Each run gets its own folder, and every camera writes into it.
                string assumedDir = selectedFolder + "\\log\\" + nowTime;

                // 260 - 保存ファイル名長さ規定数（"ProcTimeSetting_" + agent_no + ".xml"）
                if ((assumedDir.Length + 26) >= 260)
                {
                    // 260 is the classic Windows path limit, and 26 characters are reserved for
                    // the saved file name. For example, a folder path of 234 characters reaches
                    // 260 and is refused.
                    MessageBox.Show(CameraMgrMessageBox.MessageCode.Error_Save_Path_TooLong, assumedDir, false);
                    Log.PutLog(Log.LogLevel.ERROR, (assumedDir.Length + 26), "LOG", "", "Path length too long at DownLog.");
                    return;
                }

                // Create also makes the "log" level and does nothing if the folder already exists.
                var directory = new DirectoryInfo(assumedDir);
                directory.Create();

                List<string> failedCameraIPList = new List<string>();
                if (failedCameraIPList == null)
                    return;

                // Each camera is processed in turn. Its row shows its own result, and failures are
                // collected by valid address.
                foreach (string cameraKey in cameraKeyList)
                {
                    CameraBase camInfo = cameraList[cameraKey];
                    // The camera writes into the shared folder.
                    bool ret = camInfo.DownLog(assumedDir);
                    camInfo.SetExecAppResult(Utils.GetResourceString("Other_DownLog"), ret);

                    if (ModifyCameraToList != null)
                        ModifyCameraToList(camInfo);

                    // The address recorded is the one the camera currently resolves to.
                    if (ret == false)
                        failedCameraIPList.Add(camInfo.CamData.GetValidIPAddress());
                }

                // Any failure replaces the completion message with an error.
                if (failedCameraIPList.Count > 0)
                {
                    String errAddress = "";
                    foreach (string address in failedCameraIPList)
                    {
                        errAddress = errAddress + "\n" + address;
                    }

                    // The error message is shown without the collected addresses.
                    MessageBox.Show(CameraMgrMessageBox.MessageCode.Error_Save_File_Fail_TargetCamera, false);
                    Log.PutLog(Log.LogLevel.ERROR, failedCameraIPList.Count, "LOG", "", "Some camera Failed DownLog.");
                }
                else
                {
                    MessageBoxResult msgRet;
                    msgRet = MessageBox.Show(CameraMgrMessageBox.MessageCode.Information_DownLog_Complete, false);
                    Log.PutLog(Log.LogLevel.INFO, 0, "LOG", "", "DownLog complete.");
                    // Answering Yes opens the parent "log" folder through the shell.
                    if (msgRet == MessageBoxResult.Yes)
                    {
                        Process.Start(selectedFolder + "\\log\\");
                    }
                }
            }
            catch
            {
                // Any exception, including a failure to create the folder, shows a save error.
                MessageBox.Show(CameraMgrMessageBox.MessageCode.Error_EditCamera_Setting_Complete_Save_File_Fail, false);
                Log.PutLog(Log.LogLevel.ERROR, 0, "LOG", "", "Exception occured at DownLog(Proc).");
            }
        }

        /// <summary>
        /// アングル設定ツールの起動
        /// </summary>
        public void LaunchAngleSettingTools()
        {
            List<string> cameraKeyList = null;
            if (SelectedCamerasFromListBySort != null)
                cameraKeyList = SelectedCamerasFromListBySort();

            if (cameraKeyList == null ||
                cameraKeyList.Count != 1 )
                return;

            // Angle settings open for exactly one selected camera.
            CameraBase camInstance = cameraList[cameraKeyList[0]];
            bool isLaunch = false;
            // Cameras that report IsWPF launch their angle tool directly, without the trusted-site
            // step.
            if (camInstance.IsWPF() )
            {
                isLaunch = LaunchTools.Tools.LaunchTools.LaunchAngleSettingTools(camInstance);
            }
            else
            {
                bool needAdd = false;
                // In this branch the camera never reports IsWPF, so needAdd simply equals
                // isServer.
                if (isServer == true && !camInstance.IsWPF())
                    needAdd = true;

                if (AddIndividuallyTrustSite(camInstance, needAdd) != true)
                    return;

                // The script tools open in Angle mode.
                isLaunch = LaunchTools.Tools.LaunchTools.LaunchJavascriptAdminTools(camInstance, CameraBase.SettingStatusType.Angle);
            }

            if (isLaunch)
            {
                lock (cameraListLock)
                {//使用状態
                    // The status changes only after a successful launch.
                    cameraList[cameraKeyList[0]].SettingStatus = CameraBase.SettingStatusType.Angle;
                }

                if (ModifyCameraToList != null)
                {//変更通知
                    cameraList[cameraKeyList[0]].SetExecAppResult(Utils.GetResourceString("Other_Angle"), true);
                    ModifyCameraToList(cameraList[cameraKeyList[0]]);
                }
            }
        }

        /// <summary>
        /// カメラを初期値+HWIDごとの基本設定の状態に戻す
        /// カメラの夹で管理情報として持っている管理用ユーザー名、パスワードが変更されます
        /// </summary>
        public void RestoreCameraToDefaultSetting()
        {
            List<string> cameraKeyList = null;
            if (SelectedCamerasFromListBySort != null)
                cameraKeyList = SelectedCamerasFromListBySort();

            if (cameraKeyList == null ||
                cameraKeyList.Count == 0)
                return;

            bool isRestored = false;

            // Cameras are restored one after another on the calling thread. Each is checked for
            // authentication, restored and marked offline, whether or not the restore succeeded.
            foreach (var key in cameraKeyList)
            {
                CameraBase camera = cameraList[key];

                Log.PutLog(Log.LogLevel.INFO, 0, "DSET", camera.CamData.IPv4Address, "**RestoreCameraToDefaultSetting Camera - " + key);

                // The result of the authentication check is not used here.
                camera.ChkAuth();

                // A return value of 0 means the restore succeeded.
                if (camera.RestoreCameraToDefaultSetting() == 0)
                {
                    camera.SetExecAppResult(Utils.GetResourceString("Other_RestoreDefaultSettings"), true);
                    isRestored = true;
                }
                else
                {
                    camera.SetExecAppResult(Utils.GetResourceString("Other_RestoreDefaultSettings"), false);
                }

                //Applying offline because registered setting value is cleared
                camera.CameraStatus = CameraBase.CameraStatusType.Offline;

                // Called without a null check, so the change callback must be set.
                ModifyCameraToList(camera);
            }

            if (isRestored)
            {
                // After at least one successful restore the thread sleeps 5 seconds before
                // rediscovery, so restored cameras have time to come back.
                Thread.Sleep(5000);
            }

            // Rediscovery without search mode, so restored cameras replace their existing entries
            // instead of being added as new ones.
            WaitingCameraByWsDiscovery();
        }
        
        /// <summary>
        /// カメラを初期值+HWIDごとの基本設定の状態に戻す
        /// 工厂出荷状態になる
        /// </summary>
        public void RestoreCameraToFactoryDefaultSetting()
        {
            List<string> cameraKeyList = null;
            if (SelectedCamerasFromListBySort != null)
                cameraKeyList = SelectedCamerasFromListBySort();

            if (cameraKeyList == null || cameraKeyList.Count == 0)
                return;

            bool isRestored = false;

            // Same sequence as RestoreCameraToDefaultSetting, but each camera is returned to its
            // factory state.
            foreach (var key in cameraKeyList)
            {
                CameraBase camera = cameraList[key];

                Log.PutLog(Log.LogLevel.INFO, 0, "DSET", camera.CamData.IPv4Address, "**RestoreCameraToFactoryDefaultSetting Camera - " + key);

                camera.ChkAuth();

                // A return value of 0 means the factory restore succeeded. The row uses the same
                // result label as the ordinary restore.
                if (camera.RestoreCameraToFactoryDefaultSetting() == 0)
                {
                    camera.SetExecAppResult(Utils.GetResourceString("Other_RestoreDefaultSettings"), true);
                    isRestored = true;
                }
                else
                {
                    camera.SetExecAppResult(Utils.GetResourceString("Other_RestoreDefaultSettings"), false);
                }

                //Applying offline because registered setting value is cleared
                camera.CameraStatus = CameraBase.CameraStatusType.Offline;

                // Called without a null check.
                ModifyCameraToList(camera);
            }

            if (isRestored)
            {
                // The same 5-second pause applies after any success.
                Thread.Sleep(5000);
            }

            // Rediscovery picks the cameras up again in their factory state.
            WaitingCameraByWsDiscovery();
        }

        /// <summary>
        /// Reboots the specified camera
        /// </summary>
        public void RebootCamera()
        {
            List<string> cameraKeyList = null;
            if (SelectedCamerasFromListBySort != null)
                cameraKeyList = SelectedCamerasFromListBySort();

            if (cameraKeyList == null ||
                cameraKeyList.Count == 0)
                return;

            // One worker per camera, so reboots run in parallel and this method returns right
            // away.
            foreach (var key in cameraKeyList)
            {
                CameraBase camera = cameraList[key];

                Log.PutLog(Log.LogLevel.INFO, 0, "REBT", camera.CamData.IPv4Address, "**RebootCamera - " + key);

                // Each camera gets its own worker.
                BackgroundWorker backgrand = new BackgroundWorker();
                backgrand.WorkerSupportsCancellation = true;
                backgrand.DoWork += new DoWorkEventHandler(BgWorker_DoWork); //Monitor monitor
                // RunWorkerCompletedFromMainWindow must be assigned before calling; every reboot
                // worker reports its camera to that handler.
                backgrand.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompletedFromMainWindow);
                backgrand.RunWorkerAsync(camera);
            }
        }

        /// <summary>
        /// Reboots one camera. Factory-default cameras are rebooted with false, all others with
        /// true.
        /// </summary>
        private void BgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (e.Argument != null)
            {
                CameraBase targetCamera = e.Argument as CameraBase;

                try
                {
                    // The flag passed to Reboot follows the camera's current status.
                    if (targetCamera.CameraStatus == CameraBase.CameraStatusType.FactoryDefault)
                    {
                        targetCamera.Reboot(false);
                    }
                    else
                    {
                        targetCamera.Reboot(true);
                    }
                }
                catch
                {
                    // Any exception is recorded on the camera as a network error, not thrown.
                    targetCamera.ErrorCode = Utilities.Code.Code.CODE_NETWORKERROR;
                }

                // The camera is always returned as the result, so the completion handler can read
                // ErrorCode.
                e.Result = targetCamera;

                // A short pause, then messages are pumped on the worker thread before it finishes.
                Thread.Sleep(200);
                System.Windows.Forms.Application.DoEvents();
            }
        }

        /// <summary>
        /// Update the camera's Attribute.
        /// </summary>
        public void UpdateCameraData()
        {
            // Refreshes the selected cameras in the background. Errors while starting the refresh
            // are swallowed.
            List<string> selectList = null;
            try
            {
                selectList = null;
                if (SelectedCamerasFromListBySort != null)
                    selectList = SelectedCamerasFromListBySort();

                if (selectList == null ||
                    selectList.Count == 0)
                    return;

                // The outer worker starts one inner worker per camera and returns.
                BackgroundWorker backgroundWorker = new BackgroundWorker();
                backgroundWorker.WorkerSupportsCancellation = false;
                backgroundWorker.DoWork += (sender, e) =>
                {
                    // Recorded certificate results are cleared, so the validation callback judges
                    // these cameras again.
                    clearCvList();
                    // The tracking list becomes the selection and the label names the update
                    // action.
                    camSearcher.UpdateCameraDataUuidList = new List<string>(selectList);
                    camSearcher.ExecAppString = Utils.GetResourceString("Other_UpdateCamera");

                    foreach (var key in selectList)
                    {
                        CameraBase targetCamera = cameraList[key];
                        // Each camera shows as offline until its re-initialisation completes.
                        targetCamera.CameraStatus = CameraBase.CameraStatusType.Offline;
                        IsAddingCameras = true;

                        BackgroundWorker backgroundCameraData = new BackgroundWorker();
                        backgroundCameraData.WorkerSupportsCancellation = true;
                        backgroundCameraData.DoWork += BgWorker_DoWorkInitilizeSetting;
                        backgroundCameraData.RunWorkerCompleted += BgWorker_RunWorkerInitilizeSettingCompleted;
                        // Completion handlers run on pool threads, since this worker was started
                        // from one.
                        backgroundCameraData.RunWorkerAsync(targetCamera);
                    }
                };
                backgroundWorker.RunWorkerAsync();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 永远窗上Subky获得神秘领域通过WS-Discovery得出入登録情報
        /// </summary>
        /// <returns>永远窗上Subky路径</returns>
        protected string GetSubkeyBase()
        {
            // Picks the per-user ZoneMap subkey. isIPv6atAddTrust must already be set, because it
            // decides between the numbered Ranges entries and the address-named Domains entries.
            string strSubkeyStr = "";

            // Client OS: Ranges for IPv4 and Domains for IPv6, with no further checks.
            if (!isServer)
            {
                if (!isIPv6atAddTrust)
                    strSubkeyStr = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Ranges";
                else
                    strSubkeyStr = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains";
            }
            else
            {
                //unexpectedなエラー回字を防止するtry-catch
                string strLocalRegSubkeyStr = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\EscDomains\localhost";
                RegistryKey regLocalSubKey = null;
                try
                {
                    // Failure to open the localhost entry leaves it null, which selects the
                    // ordinary keys below.
                    regLocalSubKey = Registry.CurrentUser.OpenSubKey(strLocalRegSubkeyStr, false);
                }
                catch { }

                int ret = 0;
                // The http value of the localhost entry decides which key set is used on a server.
                if (regLocalSubKey != null)
                {
                    // The value is cast straight to int and is expected to be a DWORD.
                    ret = (int)regLocalSubKey.GetValue("http");
                    regLocalSubKey.Close();
                }

                // A value of 1 selects the Esc keys; anything else, or no entry at all, selects
                // the ordinary keys.
                if (ret == 1)
                {
                    //強化ビュー窗アウトオフ状態
                    if (!isIPv6atAddTrust)
                        strSubkeyStr = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\EscRanges";
                    else
                        strSubkeyStr = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\EscDomains";
                }
                else
                {
                    //強化ビュー窗オフ状態
                    if (!isIPv6atAddTrust)
                    strSubkeyStr = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Ranges";
                    else
                    strSubkeyStr = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains";
                }
            }
            return strSubkeyStr;
        }

        /// <summary>
        /// 信頼するサイトに登録されている情報を取り出す
        /// </summary>
        /// <param name="iMaxRange">轭寸法登録摄像装置数量:Out</param>
        /// <returns>信頼サイトに登録されているカメラのIPアドレス:通信设计书Sub Protocol Schema/or SSL情報</returns>
        protected ArrayList GetTrustSiteList(ref int iMaxRange)
        {
            ArrayList strRegSubKeyList = new ArrayList();
            try
            {
                // Reset first, so a failed read reports 0 and numbering starts from Range1.
                iMaxRange = 0;
                string strSubkeyStr = GetSubkeyBase();
                // A missing subkey gives null, the access below throws, and the catch returns an
                // empty list.
                RegistryKey regSubKey = Registry.CurrentUser.OpenSubKey(strSubkeyStr, false);

                // A key without subkeys yields no entries.
                if (regSubKey.SubKeyCount > 0)
                {
                    if (!isIPv6atAddTrust)
                    {
                        // For IPv4, each RangeN subkey holds the address in ":Range" and an http
                        // and/or https DWORD.
                        foreach (string strRegSubKey in regSubKey.GetSubKeyNames())
                        {
                            string strRegSubKeyStr = strSubkeyStr + @"\" + strRegSubKey;
                            RegistryKey regInSubKey = Registry.CurrentUser.OpenSubKey(strRegSubKeyStr, false);

                            // Try httpSetting", "if there is no value in "http", it will be cut out
                            string strReg = "";
                            string addtrustsite_tmp = "";
                            try
                            {
                                // The address is read from the ":Range" value of the subkey.
                                strReg = (string)regInSubKey.GetValue(":Range");
                                // A missing http value throws on the cast, so no http entry is
                                // added for that range.
                                int nValHttp = (int)regInSubKey.GetValue("http");
                                addtrustsite_tmp = "http://" + strReg;
                                strRegSubKeyList.Add(addtrustsite_tmp);
                            }
                            catch
                            {
                            }

                            // Try https", "if there is no value in "http", it will be cut out
                            try
                            {
                                // Read again, so the https entry does not depend on the http
                                // attempt above.
                                strReg = (string)regInSubKey.GetValue(":Range");
                                int nValHttps = (int)regInSubKey.GetValue("https");
                                addtrustsite_tmp = "https://" + strReg;
                                strRegSubKeyList.Add(addtrustsite_tmp);
                            }
                            catch
                            {
                            }

                            //すでに登録されたRange轭寸法取得
                            string strRange = "Range";
                            // The text after "Range" is parsed as the index; for example, subkeys
                            // Range1 and Range7 give 7.
                            int strLenMax = strRegSubKey.Length;
                            // A subkey not named RangeN throws here. The outer catch then ends the
                            // scan and returns the entries gathered so far.
                            string strAfterRangeShortStr = strRegSubKey.Substring(strRange.Length, (strLenMax - strRange.Length));
                            // Keeps the largest index seen.
                            iMaxRange = (iMaxRange >= int.Parse(strAfterRangeShortStr)) ? iMaxRange : int.Parse(strAfterRangeShortStr);

                            regInSubKey.Close();
                        }
                    }
                    else
                    {
                        // For IPv6, the subkey name itself is the address, and no range index is
                        // tracked.
                        foreach (string strRegSubKey in regSubKey.GetSubKeyNames())
                        {
                            string strRegSubKeyStr = strSubkeyStr + @"\" + strRegSubKey;
                            RegistryKey regInSubKey = Registry.CurrentUser.OpenSubKey(strRegSubKeyStr, false);

                            // Try httpSetting", "if there is no value in "http", it will be cut out
                            string strReg = "";
                            string addtrustsite_tmp = "";
                            try
                            {
                                // The subkey name is used as the address.
                                strReg = strRegSubKey;
                                int nValHttp = (int)regInSubKey.GetValue("http");
                                addtrustsite_tmp = "http://" + strReg;
                                strRegSubKeyList.Add(addtrustsite_tmp);
                            }
                            catch
                            {
                            }

                            // Try https", "if there is no value in "http", it will be cut out
                            try
                            {
                                strReg = strRegSubKey;
                                int nValHttps = (int)regInSubKey.GetValue("https");
                                addtrustsite_tmp = "https://" + strReg;
                                strRegSubKeyList.Add(addtrustsite_tmp);
                            }
                            catch
                            {
                            }
                            regInSubKey.Close();
                        }
                    }
                }
                // Closed only when nothing above has thrown.
                regSubKey.Close();
            }
            catch { };

            return strRegSubKeyList;
        }

        /// <summary>
        /// 对象摄像装置是否已经登记与信赖site
        /// </summary>
        /// <param name="camera">对象摄像装置情報</param>
        /// <returns>登録済の:true,未登录时:false</returns>
        protected bool IsAlreadyTrusted(CameraBase camera)
        {
            // Compares the camera's URL against every trusted entry. Only the scheme that matches
            // IsUseSSL counts.
            bool bRet = false;

            //MaxRange値はいらないけど、一応信頼するサイトの情報を取得する
            int iMaxRange = 0;
            // The list is read from the key chosen by isIPv6atAddTrust, which the caller sets
            // first.
            ArrayList arrayList = GetTrustSiteList(ref iMaxRange);
            string ipadr = camera.CamData.GetValidIPAddress(true);

            // A temporary address set by LaunchTopPage overrides the camera's own address.
            if (string.IsNullOrEmpty(camera.TempIPaddr) != true)
                ipadr = camera.TempIPaddr;

            for (int i = 0; i < arrayList.Count; i++)
            {
                string strSiteUrl = "";

                if (camera.CamData.IsUseSSL)
                    strSiteUrl = "https://" + ipadr;
                else
                    strSiteUrl = "http://" + ipadr;

                //対象と同一IPアドレスの摄像装置が信頼するサイトに登録されているのか
                if (strSiteUrl.Equals(arrayList[i]))
                {
                    //Found same ipaddress camera from trust site
                    bRet = true;
                }
            }

            return bRet;
        }

        /// <summary>
        /// 信頼するサイトにトップページ展開に必要なセキュリティ設定を登録する
        /// </summary>
        /// <param name="iMaxRange">轭寸法登録摄像装置数量:入力</param>
        /// <param name="camera">摄像装置情報</param>
        /// <returns>轭寸法登録摄像装置数量</returns>
        public bool RegWriteTrustSite(int iMaxRange, CameraBase camera)
        {
            // Writes one trusted entry for the camera and returns false on any exception.
            bool bRet = false;

            try
            {
                //対象のIPアドレス取得
                string ipadr = camera.CamData.GetValidIPAddress(true);

                // A temporary address overrides the camera's own, as in IsAlreadyTrusted.
                if (string.IsNullOrEmpty(camera.TempIPaddr) != true)
                    ipadr = camera.TempIPaddr;

                // The key set matches the one read by GetTrustSiteList, since both use the same
                // flags.
                string strSubkeyStr = GetSubkeyBase();

                //SubKey作成(HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Ranges\Range)
                string strSubKey = "";
                // IPv4 entries go into RangeN, using the index the caller passes; IPv6 entries use
                // the address as the subkey name.
                if (!isIPv6atAddTrust)
                    strSubKey = strSubkeyStr + @"\" + "Range" + iMaxRange.ToString();
                else
                    strSubKey = strSubkeyStr + @"\" + ipadr;

                // CreateSubKey opens the subkey if it already exists, so an index that is already
                // in use is overwritten.
                RegistryKey regSubKey = Registry.CurrentUser.CreateSubKey(strSubKey);

                //登録
                if(!isIPv6atAddTrust)
                    regSubKey.SetValue(":Range", ipadr);

                //Authenticationが必要な場合はRange内では無く個別のサイトを信頼するサイトで追加しないと有効にならない
                if (camera.CamData.IsUseSSL)
                    regSubKey.SetValue("https", 2);
                else
                    regSubKey.SetValue("http", 2);

                // Reaching this point means the entry was written.
                regSubKey.Close();
                bRet = true;
            }
            catch { }

            return bRet;
        }


        /// <summary>
        /// InternetExplorerのバージョンを获取信赖的web应用程序 ※alphablend
        /// </summary>
        public static string InternetExplorerVersion
        {
            // Returns svcVersion or, failing that, Version from the machine-wide browser key. It
            // returns null when the key or both values are missing.
            get
            {
                try
                {
                    using (RegistryKey regkey = Registry.LocalMachine
                                          .OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer"))
                    {
                        // A missing key gives null, the access throws, and the catch returns null.
                        return (string)(regkey.GetValue("svcVersion")
                                ?? regkey.GetValue("Version"));
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// トップページを信頼するサイトに登録する
        /// </summary>
        /// <param name="camera">对象摄像装置情報</param>
        /// <returns>true:添加成功or既に登録済 или 15バージョン以下 falseIf added failed. </returns>
        public bool AddIndividuallyTrustSite(CameraBase camera, bool needAdd)
        {
            // Gates in order: the global switch, then the needAdd flag, then the browser version.
            // Then the current trust check, and finally the user's confirmation.
            bool addRes = true;

            //【前提】15バージョン以下では安全性に配慮しTopとFirmware微処理等も含め必要なセキュリティ設定をしない様にした

            //App全体制約(服务器类型的OS)での実施有無をcheckし必要場合のみ実施する
            if(CanAddTrustSite != true)
            {
                // A disabled switch reports success without touching the registry.
                return addRes;
            }

            //カメラ管理方針からTopは全业务画面経由のみとする方針の為Topの管理ツールへの必要性は無い メモ
            if (needAdd != true)
            {
                // Callers pass false when no registration is needed; the result is success.
                return addRes;
            }

            //IEバージョン獲得(なかったら終了)
            string ieVersion = InternetExplorerVersion;
            // Without a version string the launch is refused.
            if (string.IsNullOrEmpty(ieVersion))
                return false;

            //must  9ver over over // ユーザのIEバージョン獲得
            int indexfirst = ieVersion.IndexOf('.');
            // The major version is the text before the first dot. For example, "11.0.9600" gives
            // 11 and continues, while "8.0" returns true without writing anything.
            if (int.Parse(ieVersion.Substring(0, indexfirst)) <= 8)   //IEが9以上の場合のみ処理する
                return true;

            try
            {

                //IPアドレスがIPv6かを把握(フラグ保存) 
                string strCamIP = camera.CamData.GetValidIPAddress(true);
                // A temporary address overrides the camera's own, and its form decides IPv4 or
                // IPv6.
                if (camera.TempIPaddr != "")
                    strCamIP = camera.TempIPaddr;

                // A colon marks IPv6, which switches every registry helper to the Domains keys.
                if (strCamIP.Contains(":"))
                    isIPv6atAddTrust = true;
                else
                    isIPv6atAddTrust = false;


                //信頼するサイト情報取得・登録し追加登録作業の実施必要有無をチェック「対象IPが登録されてるか否か」
                if (IsAlreadyTrusted(camera))
                {
                    //処理を終了
                    return addRes;
                }

                //Confirm画面表示 
                TrustConfirm addConfirmAtSearch = new TrustConfirm()
                { Owner = System.Windows.Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                // The dialog shows the same address that would be written.
                addConfirmAtSearch.ShowInTaskbar = false;
                addConfirmAtSearch.TgtIP = camera.CamData.GetValidIPAddress(true);
                if (string.IsNullOrEmpty(camera.TempIPaddr) != true)
                    addConfirmAtSearch.TgtIP = camera.TempIPaddr;

                // The confirmation window prepares its content before it is shown.
                addConfirmAtSearch.InitData();
                var rtConfAtSearch = addConfirmAtSearch.ShowDialog();
                // An explicit cancel makes the result false.
                if (addConfirmAtSearch.isCancel)
                    addRes = false;

                //okボタン押下でPUSHされた場合は登録する
                if (rtConfAtSearch == true)
                    //①信頼済みサイトに登録する(永远窗にある)
                {
                    //信頼するサイト情報取得登録作業を行う。なかったら新規登録で永远窗上ファイル追加。「すでにRange轭寸法取得」
                    int iMaxRange = 0;
                    // The next free index is the highest existing RangeN plus one; with Range1 to
                    // Range3 present, Range4 is written.
                    GetTrustSiteList(ref iMaxRange);
                    // One past the highest index seen.
                    iMaxRange++;

                    //信頼済みサイトに登録する(永远窗上にファイル追加)
                    addRes = RegWriteTrustSite(iMaxRange, camera);
                }
            }
            catch
            {
                addRes = false;
            }

            return addRes;
        }

        /// <summary>
        ///管理用トップページを信赖的站点录当
        /// </summary>
        /// <returns>追加した台数、失敗時:-1</returns>
        public int AddTrustSite()
        {
            // Returns the number of entries written, or -1 after a failure.
            string strAddTopIpParameter = "";
            CameraBase camera = null;
            int nRet = 0;

            // 添加できなかった摄像装置の台数 
            List<string> pathString = new List<string>();

            try
            {
                //how to run > サーバー登録済みカメラより、信頼済みサイトに追加する摄像装置情報の生成
                List<string> camKeyList = null;
                if (SelectedCamerasFromListBySort != null)
                    camKeyList = SelectedCamerasFromListBySort();

                // An empty selection writes nothing and returns 0.
                if (camKeyList == null ||
                    camKeyList.Count == 0)
                    return 0;

                if (pathString == null)
                    return 0;

                //信頼するサイト情報取得永远窗种登録Idx 値の取得
                int iMaxRange = 0;
                // The key base is resolved once from the flags at this point; each camera re-reads
                // the list after setting its own IPv6 flag.
                ArrayList arrayList = GetTrustSiteList(ref iMaxRange);

                // 【レジストリ操作事前確認】システムドライブのシステムディレクトリに配置しているので管理者権限で実行しないと意味が無い
                //すでに登録されたRange轭寸法取得
                string strSubkeyStr = GetSubkeyBase();

                // Each camera is handled in its own try, so one failure does not stop the others.
                foreach (var camKey in camKeyList)
                {
                    try
                    {
                        //処理用引数生成
                        camera = cameraList[camKey];
                        CameraBase tmpCamera = new CameraBase();

                        //対象のIPアドレスの取得
                        strAddTopIpParameter = camera.CamData.GetValidIPAddress(true);
                        // The IPv6 flag is set per camera, so a mixed selection switches between
                        // the Ranges and Domains keys.
                        isIPv6atAddTrust = strAddTopIpParameter.Contains(":");
                        // Re-read for every camera, so numbering continues from the highest RangeN
                        // present, including entries written earlier in this loop.
                        arrayList = GetTrustSiteList(ref iMaxRange);

                        //対象IPが登録されてるか否か(信頼するサイト情報取得)
                        bool isAlreadyTrustedSite = false;
                        // A camera already trusted for its scheme is listed in the warning instead
                        // of being written.
                        for (int i = 0; i < arrayList.Count; i++)
                        {
                            string strSiteUrl = "";
                            if (camera.CamData.IsUseSSL)
                                strSiteUrl = "https://" + strAddTopIpParameter;
                            else
                                strSiteUrl = "http://" + strAddTopIpParameter;

                            //Keyに登録されてたか否か
                            if (strSiteUrl.Equals(arrayList[i]))
                            {
                                //すでに登録されていたので断念
                                pathString.Add(strAddTopIpParameter);
                                // Logged at error level, although the row is marked successful.
                                Log.PutLog(Log.LogLevel.ERROR, 0, "TRST", strAddTopIpParameter, "already added TrustSite .");

                                // The row counts as successful because the entry already exists.
                                camera.SetExecAppResult(Utils.GetResourceString("Other_AddTrustSite"), true);
                                ModifyCameraToList(camera);

                                // Skips writing for this camera.
                                isAlreadyTrustedSite = true;
                            }
                        }

                        //すでに登録されていた場合等々完了しているので何もしない
                        if (isAlreadyTrustedSite)
                        {
                            continue;
                        }

                        //信頼するサイト情報取得永远窗种登録Idx值の计划更新
                        iMaxRange++;

                        //信頼済みサイトに登録する(永远窗上 ※自昔时点で変更する)
                        if (!RegWriteTrustSite(iMaxRange, camera))
                            throw new InvalidOperationException();


                        // Counts only newly written entries.
                        nRet++;
                        if (ModifyCameraToList != null)
                        {
                            camera.SetExecAppResult(Utils.GetResourceString("Other_AddTrustSite"), true);
                            ModifyCameraToList(camera);
                        }
                    }
                    catch
                    {
                        // A failed write sets the result to -1, shows an error naming the address
                        // and marks the row as failed.
                        nRet = -1;

                        //如果有strAddTop值做エラー画面を出力する
                        if (string.IsNullOrEmpty(strAddTopIpParameter) != true)
                        {
                            MessageBox.Show(CameraMgrMessageBox.MessageCode.Error_FailedAddTrustSiteTargetCamera, strAddTopIpParameter, false);
                            if (camera != null)
                            {
                                camera.SetExecAppResult(Utils.GetResourceString("Other_AddTrustSite"), false);
                                ModifyCameraToList(camera);
                            }

                            Log.PutLog(Log.LogLevel.ERROR, 0, "TRST", strAddTopIpParameter, "Add TrustSite Falied.");
                        }
                    }

                }
            }
            catch
            {
                // Failures outside the per-camera block land here. The message names the address
                // when one is known, otherwise a general error is shown.
                nRet = -1;
                //なんらかのプロセスで既にエラー画面を表示していて無い場合のみ表示
                if (string.IsNullOrEmpty(strAddTopIpParameter) != true)
                {
                    MessageBox.Show(CameraMgrMessageBox.MessageCode.Error_FailedAddTrustSiteTargetCamera, strAddTopIpParameter, false);
                    if (camera != null)
                    {
                        camera.SetExecAppResult(Utils.GetResourceString("Other_AddTrustSite"), false);
                        ModifyCameraToList(camera);
                    }
                    Log.PutLog(Log.LogLevel.ERROR, 0, "TRST", strAddTopIpParameter, "Add TrustSite Falied.");
                }
                else
                {//発生元が明快でないエラーなので单纯工事コメント表示場合
                    // Used when the failure happened before any camera address was read.
                    MessageBox.Show(CameraMgrMessageBox.MessageCode.Error_FailedAddTrustSite, false);
                    Log.PutLog(Log.LogLevel.ERROR, 0, "TRST", "", "Add TrustSite Falied.");
                }
            }

            //すでに登録されていた摄像装置があった場合のみ表示
            if (pathString.Count > 0)
            {
                String errAddress = "";
                foreach (string address in pathString)
                {
                    errAddress = errAddress + "\n" + address;
                }
                // The joined addresses are shown as one warning.
                MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_alreadyAddTrustSite, errAddress, false);
            }

            return nRet;
        }

        /// <summary>
        /// Support Proc.
        /// </summary>
        /// <param name="mode">実行する機能</param>
        public void SupportFunc(Utils.SupportFunction mode)
        {
            // Runs the chosen support function on the selected cameras and refreshes their rows
            // afterwards. Any exception ends it silently.
            try
            {
                List<CameraBase> SupportCameraList = new List<CameraBase>();
                List<String> cameraKeyList = null;
                if (SelectedCamerasFromListBySort != null)
                    cameraKeyList = SelectedCamerasFromListBySort();

                if (SupportCameraList == null)
                    return;

                if (cameraKeyList == null ||
                    cameraKeyList.Count == 0)
                    return;


                foreach (var key in cameraKeyList)
                {
                    CameraBase camera = cameraList[key];
                    // The detailed error code is cleared before the function runs, so the rows
                    // show only this run's results.
                    camera.DetailErrorCode = 0;
                    SupportCameraList.Add(camera);
                }

                // Each function uses its own view. Every view gets the selected cameras and,
                // except command execution, the configured thread count.
                switch (mode)
                {
                    case Utils.SupportFunction.FWUP:
                        FWView win = null;
                        // A firmware update runs only after the user confirms it.
                        if (Utils.ConfirmFirmUpdateExecution())
                        {
                            win = new FWView()
                            { Owner = System.Windows.Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                            for (int i = 0; i < SupportCameraList.Count; i++)
                            {
                                // Each camera's current status is saved in tempCameraStatus before
                                // the update window can change it.
                                SupportCameraList[i].tempCameraStatus = SupportCameraList[i].CameraStatus;
                            }

                            win.SupportCameraList = SupportCameraList;
                            win.ParallelCnt = AppData.CameraThreadNum;
                            // The reboot wait is clamped to 30 to 60 before it reaches the window;
                            // for example, 20 becomes 30 and 90 becomes 60.
                            if (AppData.CameraRebootTime < 30)
                                Data.AppData.SetCameraRebootTime(30);
                            if (AppData.CameraRebootTime > 60)
                                Data.AppData.SetCameraRebootTime(60);

                            // The window can change the timeout, and the value is saved back
                            // afterwards.
                            win.TimeoutValue = AppData.CameraRebootTime;
                            win.InitData();
                            win.ShowInTaskbar = false;
                            win.ShowDialog();

                            // If the first selected camera needs a reset, rediscovery starts and
                            // the loop ends. Otherwise the saved statuses are cleared, once per
                            // remaining key.
                            foreach (var key in cameraKeyList)
                            {
                                //再起動が必要な場合は摄像装置一覧再取得
                                if (cameraList[key].CamData.IsFirmReset == true)
                                {
                                    WaitingCameraByWsDiscovery();
                                    break;
                                }
                                // Sets each camera's tempCameraStatus back to None.
                                for (int i = 0; i < SupportCameraList.Count; i++)
                                {
                                    SupportCameraList[i].tempCameraStatus = CameraBase.CameraStatusType.None;
                                }
                            }

                            // The timeout used by the window becomes the stored default.
                            Data.AppData.SetCameraRebootTime(win.TimeoutValue);

                            // The window's results are looked up by each camera's Uuid.
                            SupportCameraList.ForEach(x => x.CamData.FirmPath = win.FwupSucceedPathList[x.CamData.Uuid]);
                            SupportCameraList.ForEach(x => x.CamData.IsFirmReset = win.FwupSucceedIsResetList[x.CamData.Uuid]);
                        }
                        break;
                    case Utils.SupportFunction.BK:
                        // The backup view is shown modally with the selected cameras.
                        BKView bkView = new BKView()
                        { Owner = System.Windows.Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner,SupportCameraList = SupportCameraList, ParallelCnt = AppData.CameraThreadNum };
                        bkView.InitData();
                        bkView.ShowInTaskbar = false;
                        bkView.ShowDialog();
                        break;
                    case Utils.SupportFunction.RS:
                        {
                            MessageBoxButton msgbtn;
                            // The question uses Yes and No buttons, and "{0}" in the resource text
                            // becomes a line break.
                            msgbtn = MessageBoxButton.YesNo;
                            msgbtn = System.Windows.MessageBoxButton.YesNo;

                            MessageBoxImage MsgImg = MessageBoxImage.Asterisk;

                            string caption = Utils.GetResourceString("Other_ApplicationName");
                            // Answering No returns before the restore view opens and before rows
                            // are refreshed.
                            if (System.Windows.MessageBox.Show(Utils.GetResourceString("Information_RestoreExecution_Question").Replace("{0}", "\n"), caption, msgbtn, MsgImg) == MessageBoxResult.No)
                                return;

                            //リストア画面表示
                            RSView rsView = new RSView()
                            { Owner = System.Windows.Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner, SupportCameraList = SupportCameraList, ParallelCnt = AppData.CameraThreadNum };
                            rsView.InitData();
                            rsView.ShowInTaskbar = false;
                            rsView.ShowDialog();
                            break;
                        }
                    case Utils.SupportFunction.MU:
                        MUView muView = new MUView()
                        { Owner = System.Windows.Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner, SupportCameraList = SupportCameraList, ParallelCnt = AppData.CameraThreadNum };
                        muView.InitData();
                        muView.ShowInTaskbar = false;
                        muView.ShowDialog();
                        break;
                    case Utils.SupportFunction.MOB:
                        {
                            // For the mobile update, each camera is authenticated first. An
                            // authentication error marks it AuthError and any other failure marks
                            // it offline.
                            int ret = 0;
                            List<MobileBuildNo> BuildNoList = new List<MobileBuildNo>();
                            for (int i = 0; i < SupportCameraList.Count; i++)
                            {
                                // A non-zero result is either the authentication error code or
                                // treated as offline.
                                ret = SupportCameraList[i].ChkAuth();
                                if (ret != 0)
                                {
                                    if (ret == Utilities.Code.Code.CODE_AUTHERROR)
                                    {
                                        SupportCameraList[i].CameraStatus = CameraBase.CameraStatusType.AuthError;
                                    }
                                    else
                                    {
                                        SupportCameraList[i].CameraStatus = CameraBase.CameraStatusType.Offline;
                                    }
                                }
                                List<string> appVersion = new List<string>();
                                // A build number is recorded only when the call returns 0 and
                                // yields exactly one non-empty version.
                                ret = SupportCameraList[i].GetAppVersion(appVersion);
                                // The build number is stored with the camera's Uuid so the view
                                // can match them.
                                if (ret == 0 && appVersion.Count == 1 && !string.IsNullOrEmpty(appVersion[0]))
                                {
                                    MobileBuildNo buildNo = new MobileBuildNo();
                                    buildNo.BuildNo = appVersion[0];
                                    buildNo.Uuid = SupportCameraList[i].CamData.Uuid;
                                    BuildNoList.Add(buildNo);
                                }
                            }
                            // The view gets every selected camera, together with the build numbers
                            // found.
                            MOBView mobupdateView = new MOBView()
                            { Owner = System.Windows.Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner, SupportCameraList = SupportCameraList, SupportBuildNoList = BuildNoList, ParallelCnt = AppData.CameraThreadNum };
                            mobupdateView.InitData();
                            mobupdateView.ShowInTaskbar = false;
                            mobupdateView.ShowDialog();
                            break;
                        }
                }

                // Rows are refreshed after any function that ran. The change callback is invoked
                // without a null check.
                foreach (var key in cameraKeyList)
                {
                    CameraBase camera = cameraList[key];
                    ModifyCameraToList(camera);
                }
            }
            catch { }
        }

        /// <summary>
        /// 影像maintenance Tool图Process相关处理
        /// </summary>
        /// <returns></returns>
        public static string GetPreservationDirPath()
        {
            // Static, so callers can read the folder without an instance.
            return AppData.PreservationDirPath;
        }

        /// <summary>
        /// 执行命令
        /// </summary>
        /// <param name="filePath">コマンドファイル路径</param>
        public void ExecuteCommand(string filePath)
        {
            try
            {
                // Runs the command file on the selected cameras in a modal view and refreshes
                // their rows. Exceptions are swallowed.
                List<CameraBase> SupportCameraList = new List<CameraBase>();
                List<String> cameraKeyList = null;
                if (SelectedCamerasFromListBySort != null)
                    cameraKeyList = SelectedCamerasFromListBySort();

                if (SupportCameraList == null)
                    return;

                if (cameraKeyList == null ||
                    cameraKeyList.Count == 0)
                    return;


                foreach (var key in cameraKeyList)
                {
                    CameraBase camera = cameraList[key];
                    // Each camera's previous command results are cleared, so the view shows only
                    // this run.
                    camera.CmdExecResultList.Clear();
                    SupportCameraList.Add(camera);
                }


                // Unlike the support functions, no parallel count is passed to this view.
                CmdExecView cmdView = new CmdExecView()
                { Owner = System.Windows.Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner, SupportCameraList = SupportCameraList, CmdFilePath = filePath };
                cmdView.InitData();
                cmdView.ShowInTaskbar = false;
                cmdView.ShowDialog();

                // Called without a null check after the dialog closes.
                for (int i = 0; i < SupportCameraList.Count; i++)
                {
                    ModifyCameraToList(SupportCameraList[i]);
                }
            }
            catch { }
        }

        /// <summary>
        /// ファイルアップロード
        /// </summary>
        public void UploadFiles()
        {

            try
            {
                // Uploads files to the selected cameras through a modal window and then refreshes
                // their rows.
                List<CameraBase> SupportCameraList = new List<CameraBase>();
                List<String> cameraKeyList = null;
                if (SelectedCamerasFromListBySort != null)
                    cameraKeyList = SelectedCamerasFromListBySort();

                if (SupportCameraList == null)
                    return;

                if (cameraKeyList == null ||
                    cameraKeyList.Count == 0)
                    return;


                foreach (var key in cameraKeyList)
                {
                    CameraBase camera = cameraList[key];
                    SupportCameraList.Add(camera);
                }


                // The window is tracked in the child list while it is open.
                FileUpload fileupload = new FileUpload()
                { Owner = System.Windows.Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                fileupload.SupportCameraList = SupportCameraList;
                fileupload.ShowInTaskbar = false;
                CurrentChildWindowList.Add(fileupload);
                fileupload.ShowDialog();
                CurrentChildWindowList.Remove(fileupload);

                foreach (var key in cameraKeyList)
                {
                    CameraBase camera = cameraList[key];
                    // Rows refresh only when a change listener is set.
                    if (ModifyCameraToList != null)
                    {
                        ModifyCameraToList(camera);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// 摄像装置异常对策检测
        /// </summary>
        public void AbnormalDetectShow()
        {
            try
            {
                // Shows the abnormality detection results for exactly one selected camera.
                List<String> cameraKeyList = null;
                if (SelectedCamerasFromListBySort != null)
                    cameraKeyList = SelectedCamerasFromListBySort();

                // Any other selection count returns silently.
                if (cameraKeyList == null ||
                    cameraKeyList.Count != 1)
                    return;

                AbnormalDetectionResultWindow abn = new AbnormalDetectionResultWindow()
                { Owner = System.Windows.Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner };

                foreach (var key in cameraKeyList)
                {
                    // The loop runs once because exactly one key was allowed. The camera also gets
                    // the change callback so the window's actions update its row.
                    abn.Cam = cameraList[key];
                    abn.Cam.SetModifyCameraToList(ModifyCameraToList);
                }

                // The window loads its data before it is shown.
                abn.InitData();
                abn.ShowInTaskbar = false;
                abn.ShowDialog();
            }
            catch { }
        }

        /// <summary>
        /// 変更通知のパス追加
        /// </summary>
        /// <param name="cb"></param>
        public void AbnModifyCameraToList(CameraBase cb)
        {
            // Attaches the change callback only when one is set; otherwise the camera is left
            // alone.
            if (ModifyCameraToList != null)
            {
                cb.SetModifyCameraToList(ModifyCameraToList);
            }
        }

        /// <summary>
        /// 搜索类への変更通知のパス追加
        /// </summary>
        public void AbnModifyCameraToList()
        {
            // Subscribes the callback to the searcher's change event. Each call adds one more
            // subscription, so this should be called once.
            if (ModifyCameraToList != null && camSearcher != null)
            {
                // Uses +=, so existing subscriptions stay in place.
                camSearcher.ModifyCameraToList += ModifyCameraToList;
            }
        }

        /// <summary>
        /// OS对象定向
        /// </summary>
        public void IsServerOS()
        {
            // Sets isServer when GetVersionEx reports any product type other than workstation. It
            // never sets the flag back to false.
            OSVERSIONINFOEX osVersion;
            OperatingSystem OS = Environment.OSVersion;

            osVersion = new OSVERSIONINFOEX();
            // The API requires the size field to be set before the call.
            osVersion.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));

            // A failed call leaves isServer as it was.
            if (!GetVersionEx(ref osVersion))
            {
                return;
            }

            //Check OS whether it is Server Class
            if (osVersion.wProductType != VER_NT_WORKSTATION)
            {
                // Domain controllers and servers both count as server, which enables trusted-site
                // registration for the launch commands.
                isServer = true;
            }
        }

        /// <summary>
        /// 获得操作系统的名称
        /// </summary>
        /// <returns></returns>
        public string GetOSVersion()
        {
            // Builds a display name such as "Windows 7 SP1" from the version numbers, with a
            // file-version fallback for later systems.
            string ret = string.Empty;
            string product = string.Empty;
            // A local flag, separate from the isServer field, so this method does not change the
            // field.
            bool isServer = false;
            bool isSuccessAPI = false;

            OSVERSIONINFOEX osvex;

            osvex = new OSVERSIONINFOEX();
            // The size must be set before the API call.
            osvex.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));

            try
            {
                // A failed call goes straight to the file-version fallback, with isServer still
                // false.
                isSuccessAPI = GetVersionEx(ref osvex);

                if (isSuccessAPI)
                {
                    int majorVer = osvex.dwMajorVersion;
                    int minorVer = osvex.dwMinorVersion;

                    // 「unknown OS, -1」は判定しきれない、Windows8クライアント以上相当は切り替えてエラー処理
                    // 「Windows10, 10」はネットワーク関連処理未確定の為切り替えてエラー処理
                    if (osvex.dwMajorVersion < 6)
                    { return "Not Supported OS."; }

                    // Used only to choose between server and client names.
                    if (osvex.wProductType != VER_NT_WORKSTATION)
                    {
                        isServer = true;
                    }

                    //OSバージョン
                    if (osvex.dwMajorVersion == 6)
                    {
                        // Minor 0 is Vista or Server 2008, and minor 1 is 7 or Server 2008 R2. A
                        // service pack appends " SP" and its number; for example, minor 1 with
                        // pack 1 on a client gives "7 SP1".
                        switch (osvex.dwMinorVersion)
                        {
                            case 0:
                                // The server name is chosen whenever the product type is not
                                // workstation.
                                if (isServer == true)
                                    product = "Server 2008";
                                else
                                    product = "Vista";
                                // set SP version if it exists...
                                if (osvex.wServicePackMajor > 0)
                                    product = product + " SP" + osvex.wServicePackMajor.ToString();
                                break;
                            case 1:
                                if (isServer == true)
                                    product = "Server 2008 R2";
                                else
                                    product = "7";
                                // set SP version if it exists...
                                if (osvex.wServicePackMajor > 0)
                                    product = product + " SP" + osvex.wServicePackMajor.ToString();
                                break;
                            // Minor 2 is not trusted here. The call is treated as failed so the
                            // fallback reads the real version from ntdll.dll.
                            case 2:
                                //オブジェクト意識変更
                                isSuccessAPI = false;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch { }

            //Win8.1/Win10がシステム互換性メッセージで動じないように補正をいれる
            if (!isSuccessAPI)
            {
                // The file version of ntdll.dll in the system folder reflects the installed system
                // even when the API reports a lower version.
                System.Diagnostics.FileVersionInfo verinfo
                = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.IO.Path.Combine(Environment.GetEnvironmentVariable("systemroot"), @"system32\ntdll.dll"));

                // 6.2 is 8 or Server 2012, 6.3 is 8.1 or Server 2012 R2, and any other 6.x or any
                // version above 6 is "10 of later". For example, file version 10.0 gives "Windows
                // 10 of later".
                if (verinfo.FileMajorPart == 6)
                {
                    if (verinfo.FileMinorPart == 2)
                    {
                        // The server name applies only when the API succeeded and reported a
                        // non-workstation product type.
                        product = isServer == true ? "Server 2012" : "8";
                    }
                    else if (verinfo.FileMinorPart == 3)
                    {
                        // Same server and client choice for minor version 3.
                        product = isServer == true ? "Server 2012 R2" : "8.1";
                    }
                    else
                        product = "10 of later";
                }
                else if (verinfo.FileMajorPart > 6)
                {
                    // Any major version above 6 is reported the same way.
                    product = "10 of later";
                }
            }

            // A minor version not handled above leaves product empty, so the result is just
            // "Windows ".
            return "Windows " + product;
        }
        /// <summary>
        /// Finds a camera by address and returns the first match in dictionary order, or null.
        /// Exceptions also give null.
        /// </summary>
        public CameraBase GetCameraBaseFromListByIPaddr(string ipAddr, bool isIPv4)
        {
            try
            {
                foreach (var cam in cameraList.Values)
                {
                    // For IPv4 the current address, AutoIP and the first imported address are all
                    // checked, in that order, for each camera.
                    if (isIPv4)
                    {
                        if (cam.CamData.IPv4Address == ipAddr)
                            return cam;
                        else if (cam.CamData.AutoIP == ipAddr)
                            return cam;
                        else if (cam.CamData.IPv4AddressFirst == ipAddr)
                            return cam;
                    }
                    else
                    {
                        // For IPv6 only the stored IPv6 address is compared, as plain text.
                        if (cam.CamData.IPv6Address == ipAddr)
                            return cam;
                    }
                }
            }
            catch
            {
                // An enumeration failure, for example from a concurrent change, is reported as no
                // match.
                return null;
            }

            return null;
        }

        /// <summary>
        /// 获得PC(主机操作系统的IP地址)的IP地址
        /// </summary>
        public void GetPCInfo()
        {
           // Only triggers the shared helper; nothing is returned or stored here.
           Selnevel.CameraMgrProc.Utilities.Utils.GetPCAddress();
        }

        /// <summary>
        /// Returns the live static list, not a copy. It is null until the validation callback has
        /// recorded a result.
        /// </summary>
        public static List<CertificateValidation> getCvList()
        {
            // Callers share the list with the callback, which adds to it under cvListLock.
            return cvList;
        }

        /// <summary>
        /// Returns the first record for the address, or null. The list is read without the lock.
        /// </summary>
        public static CertificateValidation getCvList(string ipAddr)
        {
            if (cvList != null)
            {
                // Scans in insertion order, so the oldest record for the address is returned.
                for (int i = 0; i < cvList.Count; i++)
                {
                    if (ipAddr == cvList[i].IPaddr)
                    {
                        return cvList[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 複数取得したものがあった場合でも全削除
        /// </summary>
        /// <param name="ipAddr"></param>
        public static void removeCvList(string ipAddr)
        {
            // Removes every record for the address under the lock.
            lock (cvListLock)
            {
                if (cvList != null)
                {
                    for (int i = 0; i < cvList.Count; i++)
                    {
                        // Matches the address text exactly.
                        if (ipAddr == cvList[i].IPaddr)
                        {
                            cvList.RemoveAt(i);
                            // Stepping back re-checks the element that moved into this index; for
                            // example, [A, A, B] with A removed becomes [B].
                            i--;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 指定したIPが存在してるかの確認(複数存在は異常状態だが、存在確認自体をしたい場合はあるので引数を戻り値で分ける)
        /// </summary>
        /// <param name="ipAddr"></param>
        /// <returns></returns>
        public static bool isContainCvList(string ipAddr)
        {
            // True when any record has the address. The list is read without the lock.
            if (cvList != null)
            {
                for (int i = 0; i < cvList.Count; i++)
                {
                    if (ipAddr == cvList[i].IPaddr)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Empties the list but keeps it non-null, so the callback goes on adding to the same
        /// instance.
        /// </summary>
        public static void clearCvList()
        {
            lock (cvListLock)
            {
                if (cvList != null)
                {
                    // Clear runs under cvListLock, the same lock the callback takes when it adds
                    // records.
                    cvList.Clear();
                }
            }
        }

        /// <summary>
        /// SSL証明書有効性検証
        /// </summary>
        private bool OnRemoteCertificateValidationCallback(Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Decides every TLS handshake in the process. It finds the camera for the request
            // address, records the result in cvList when the camera is unknown or the add window
            // is active, and may ask the user whether to accept a certificate with errors.
            MessageBoxResult msgRet;
            string dispStr, caption;
            MessageBoxButton button;
            MessageBoxImage icon;

            //証明書無検証できていない場合があるので対象カメラの特定を実施
            string ipAddr = "";

            // The sender is expected to be the HttpWebRequest being validated; null rejects the
            // handshake.
            HttpWebRequest request = (HttpWebRequest)sender;
            if (request == null)
            {
                return false;
            }

            // URLからカメラのIPアドレスを抽出する
            // IPv6の場合は[]が必要なのでそのまま付与する
            if (request.Address.HostNameType == UriHostNameType.IPv6)
            {
                ipAddr = request.Address.OriginalString.ToString();
                // get the camera host address
                int hostnameStartP = ipAddr.IndexOf('[');
                // The search for "]" starts after "[", so only the host's own brackets are used.
                int hostnameEndP = ipAddr.IndexOf(']', hostnameStartP + 1);
                if (hostnameStartP < 0 || hostnameEndP <= 0)
                    return false; // bad host name, should never happen with request
                ipAddr = ipAddr.Substring(hostnameStartP, hostnameEndP - hostnameStartP + 1);
                // Normalising makes the text match the form used in cvList records.
                ipAddr = '[' + IPAddress.Parse(ipAddr).ToString() + ']';
            }
            else
            {
                // For IPv4 or host names, the host is the text between "//" and the next ":" or
                // "/".
                ipAddr = request.Address.OriginalString.ToString();
                // A URL without "//" leaves -1 here and is rejected below.
                int hostnameStartP = ipAddr.IndexOf("//");
                // The port separator is searched for after the scheme, so the colon in "https:" is
                // skipped.
                int hostnameEndP = ipAddr.IndexOf(':', hostnameStartP + 2);
                if (hostnameEndP < 0) hostnameEndP = ipAddr.IndexOf('/', hostnameStartP + 2);
                if (hostnameStartP < 0 || hostnameEndP <= 0)
                    return false; // bad host name, should never happen with request
                // The start is moved past "//" so the host text excludes it.
                hostnameStartP += 2;
                ipAddr = ipAddr.Substring(hostnameStartP, hostnameEndP - hostnameStartP);
            }

            if (string.IsNullOrEmpty(ipAddr))
                return false;

            // The host type of the request decides which address field is matched.
            bool isIPv4 = true;
            if (request.Address.HostNameType == UriHostNameType.IPv6)
                isIPv4 = false;

            CertificateValidation cvLog = null;

            // Looks the camera up by address among the registered cameras.
            CameraBase cb = GetCameraBaseFromListByIPaddr(ipAddr, isIPv4);
            if (cb == null)
            {
                // camera追加時は 
                cb = new CameraBase();

                // An unknown camera, typically one being added, gets a scratch CameraBase and a
                // record in cvList.
                cvLog = new CertificateValidation();
            }
            else
            {
                // A registered camera also gets a record while the add window is the first child
                // window.
                if (CurrentChildWindowList.Count > 0 && CurrentChildWindowList[0] is AddCameraSettingWindow)
                {
                    cvLog = new CertificateValidation();
                }

                //すでに登録してたTRUE本番() && SSLを拒否してるカメラ
                if (cb.IsChkCertificate == false && cb.CamData.IsUseSSL == false)
                {
                    // A registered camera with certificate checking off and SSL off is accepted
                    // immediately, and nothing is recorded.
                    return true;
                }
            }

            // The flag and the certificate status are written to the camera found, or to the
            // scratch object.
            cb.IsCertificateValidationCallback = true;

            // Any policy error counts as a certificate error; only None counts as OK.
            if(sslPolicyErrors != SslPolicyErrors.None)
            {
                cb.CameraCertStatus = CameraBase.CameraCertStatusType.CertError;
            }
            else
            {
                cb.CameraCertStatus = CameraBase.CameraCertStatusType.CertOK;
            }

            if (cvList != null)
            {
                // An address already in cvList marks the camera as confirmed and accepted, so no
                // prompt is shown for it.
                for (int i = 0; i < cvList.Count; i++)
                {
                    if (cvList[i].IPaddr == ipAddr && cb != null)
                    {
                        // 追加カメラの時はCertification Validation Callbackが使用できないのでCertificationValidationリストを使う
                        cb.IsShowCertConfirm = true;
                        // IsSSLChecked makes the unchecked path below accept without asking.
                        cb.IsSSLChecked = true;
                    }
                }
            }
            


            if (cvLog != null)
            {
                // The record copies the status, address and host type, and is added under the
                // lock. The list is created on first use.
                cvLog.CameraCertStatus = cb.CameraCertStatus;
                cvLog.IPaddr = ipAddr;
                cvLog.HostNameType = request.Address.HostNameType;
                // The same lock as removeCvList and clearCvList.
                lock (cvListLock)
                {
                    if (cvList == null)
                    {
                        cvList = new List<CertificateValidation>();
                    }
                    if (cvList != null)
                    {//リスト追加
                        cvList.Add(cvLog);
                    }
                }
            }

            // 新規取得は証明書共同身份验证していないので最初だけ検証
            if (cb.IsChkCertificate == false)
            {
                // For cameras without certificate checking, the handshake is accepted when there
                // are no errors, when it was accepted before, or when notDiplayConfirm is set.
                if (sslPolicyErrors == SslPolicyErrors.None || cb.IsSSLChecked || notDiplayConfirm)
                {
                    return true;
                }

                // 確認画面ダイアログ「HTTPS受信拒否」時スルー
                if (!cb.IsShowCertConfirm)
                {

                    // The caption carries the address, so the user can tell which camera is
                    // asking.
                    caption = Utils.GetResourceString("Other_ApplicationName");
                    caption = caption + "(" + ipAddr + ")";
                    button = MessageBoxButton.YesNo;
                    icon = MessageBoxImage.Asterisk;
                    dispStr = Utils.GetResourceString("Information_ConnectionDestinationNotSafe");
                    dispStr = dispStr.Replace("{0}", "\n");

                    // None stays the answer if the dispatcher call shows nothing.
                    msgRet = MessageBoxResult.None;

                    // IsChildWindowExists is set while the prompt may be open.
                    AppData.IsChildWindowExists = true;

                    // UIスレッドでダイアログを表示する
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // The flags are checked again on the UI thread, because another handshake
                        // may have prompted or answered while this one waited. In that case the
                        // answer counts as No.
                        if (cb.IsShowCertConfirm)
                        {
                            //No応答
                            msgRet = MessageBoxResult.No;
                        }
                        else if (cb.IsSSLChecked) 
                        {
                            //No応答
                            msgRet = MessageBoxResult.No;
                        }
                        else
                        {
                            // Marked before the dialog opens, so handshakes arriving at the same
                            // time skip their own prompt.
                            cb.IsShowCertConfirm = true;
                            msgRet = System.Windows.MessageBox.Show(dispStr, caption, button, icon);
                        }
                    }));

                    // Cleared once the dispatcher call returns.
                    AppData.IsChildWindowExists = false;

                    // Yes accepts this camera from now on. No marks every record for the address
                    // as a certificate error.
                    if (msgRet == MessageBoxResult.Yes)
                    {
                        // 「はい」
                        cb.IsSSLChecked = true;
                    }
                    else if (cvList != null)
                    {
                        //「いいえ」
                        for (int i = 0; i < cvList.Count; i++)
                        {
                            // Every matching record is updated, not just the newest one.
                            if (cvList[i].IPaddr == ipAddr)
                            {
                                cvList[i].CameraCertStatus = CameraBase.CameraCertStatusType.CertError;
                            }
                        }
                    }

                    // The prompt marker is reset, so a later handshake can ask again if nothing
                    // was accepted.
                    cb.IsShowCertConfirm = false;
                }

                // The result is whatever IsSSLChecked now holds.
                return cb.IsSSLChecked;
            }
            else // 複数Certificとの共同身份验证はSSL証明書の有効性が必要なので送信拒否
            {
                // Cameras with certificate checking on are always refused by this callback. A
                // certificate without errors only sets IsSSLChecked for later use.
                if (sslPolicyErrors == SslPolicyErrors.None)
                {
                    //Connectする時のcheckをOFF
                    cb.IsSSLChecked = true;
                }

                // The handshake is rejected whether or not the certificate had errors.
                return false;
            }
        }
    }
}
