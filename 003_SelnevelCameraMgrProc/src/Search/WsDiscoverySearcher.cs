using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Selnevel.CameraMgrProc.Utilities.Log;
using Selnevel.CameraMgrProc.Camera.Data;

namespace Selnevel.CameraMgrProc.Search
{
    /// <summary>
    /// This class conduct camera search by using WS-Discovery.
    /// </summary>
    public class WsDiscoverySearcher
    {
        #region (Constant)
        /// <summary>
        /// the suffix of XAddr as immutable string.
        /// </summary>
        private const string XADDR_SUFFIX = "/onvif/device_service";

        /// <summary>
        /// the prefix of scope URI. 
        /// </summary>
        private const string SCOPE_PREFIX = "onvif://www.onvif.org/";

        /// <summary>
        /// the prefix of hardware scope URI.
        /// </summary>
        public const string SCOPE_HARDWARE_SUFFIX = SCOPE_PREFIX + "hardware/";
        
        /// <summary>
        /// Network camera type
        /// </summary>
        private const string NETWORK_CAMERA_TYPE = "dn:NetworkVideoTransmitter";

        /// <summary>
        /// The location scope for camera.
        /// </summary>
        private const string LOCATION_SCOPE_FOR_OLDCAMERA = "onvif://www.onvif.org/location/Selnevel";

        /// <summary>
        /// The name scope for camera.
        /// </summary>
        private const string NAME_SCOPE_FOR_OLDCAMERA = "onvif://www.onvif.org/name/Camera";

        /// <summary>
        /// The name scope for camera.
        /// </summary>
        private const string NAME_SCOPE_FOR_CAMERA = "onvif://www.onvif.org/name/Selnevel_";

        /// <summary>
        /// for Hello and Bye discovery system.
        /// (when this system cannot use type and scope setting, use this dummy scope.)
        /// </summary>
        private const string DUMMY_SCOPE_FOR_HELLO_BYE = "xxxxxx";

        //Constant of Profile Q check from scopes.
        private const string SCOPE_PREFIX_FOR_PROFILE_Q = "Profile/Q/";
        private const string PROFILE_Q_SCOPE_FACTORY_DEFAULT = "FactoryDefault";
        private const string PROFILE_Q_SCOPE_OPERATIONAL = "Operational";
        #endregion

        #region (member variable)
        /// <summary>
        /// The number of probes sent since the search was started.
        /// </summary>
        private int sendProbeCount;

        /// <summary>
        /// A limit value of re-search after the change of interface.
        /// </summary>
        private const int SEND_PROBE_TIMES_LIMIT = 1;
        #endregion
        
        #region (delegate)
        #region (Callback method who use CameraDiscoveryDLL)
        /// <summary>
        /// A handler method when receive response of WS-Discovery from camera.
        /// </summary>
        /// <param name="camInfo">Response message information of WS-Discovery from camera.</param>
        public delegate void ProbeMatchAndHelloCallbackDelegate(IntPtr camInfo);

        /// <summary>
        /// A handler method when expiration of WS-Discovery receiving.
        /// </summary>
        public delegate void SearchCompleteCallbackDelegate();

        /// <summary>
        /// A handler method when search error.
        /// </summary>
        /// <param name="resultCode">Error code.</param>
        public delegate void SearchFailedCallbackDelegate(int resultCode);

        /// <summary>
        /// A handler method when receive Bye from camera.
        /// </summary>
        /// <param name="camInfo">Response message information of Bye from camera.</param>
        public delegate void ByeCallbackDelegate(IntPtr camInfo);
        #endregion

        #region (Notify camera status event to UI)
        /// <summary>
        /// A handler method to notify camera detect to UI.
        /// </summary>
        /// <param name="uuid">UUID of the found camera.</param>
        /// <param name="addrList">Addresses of the found camera.</param>
        /// <param name="modelName">Hardware name of the found camera.</param>
        /// <param name="qType">Profile Q status of the found camera.</param>
        public delegate void CameraFoundHandler(string uuid, List<string> addrList, string modelName, CameraData.ProfileQStatusType qType = CameraData.ProfileQStatusType.NotSupported);

        /// <summary>
        /// A handler method to notify camera offline to UI.
        /// </summary>
        /// <param name="uuid">UUID of the camera that went offline.</param>
        /// <param name="addrList">Addresses of the camera that went offline.</param>
        /// <param name="modelName">Hardware name of the camera that went offline.</param>
        public delegate void CameraOfflineHandler(string uuid, List<string> addrList, string modelName);
        #endregion
        
        /// <summary>
        /// A handler method when search is completed again.
        /// </summary>
        public delegate void SearchRepeatedCompletedHandler();
        #endregion

        #region (event)
        /// <summary>
        /// Call back function for camera search.
        /// </summary>
        public event ProbeMatchAndHelloCallbackDelegate ProbeMatchAndHelloCallback;

        /// <summary>
        /// Call back function for search completed.
        /// </summary>
        public event SearchCompleteCallbackDelegate SearchCompleteCallback;

        /// <summary>
        /// Call back function for search error.
        /// </summary>
        public event SearchFailedCallbackDelegate SearchFailedCallback;

        /// <summary>
        /// Call back function for Bye reception.
        /// </summary>
        public event ByeCallbackDelegate ByeCallback;

        /// <summary>
        /// Call back function for camera found.
        /// </summary>
        public event CameraFoundHandler CameraFound;

        /// <summary>
        /// Call back function for camera offline.
        /// </summary>
        public event CameraOfflineHandler CameraOffline;

        /// <summary>
        /// Call back function for re-search.
        /// </summary>
        public event SearchRepeatedCompletedHandler SearchRepeatedCompleted;
        #endregion

        /// <summary>
        /// Subject of camera search.
        /// </summary>
        object callbackLock = new object();
        BackgroundWorker cameraSearchWorkerThread;//for search cameras
        ManualResetEvent waitSearchThreadEvent;
        object searchThreadLock = new object();
        private Stopwatch searchTimeStopwatch;

        public bool IsCloseWindow { get; set; }

        public WsDiscoverySearcher()
        {
            sendProbeCount = 0;
            ProbeMatchAndHelloCallback   = new ProbeMatchAndHelloCallbackDelegate(ProbeMatchAndHelloNotifiedPool);
            SearchCompleteCallback       = new SearchCompleteCallbackDelegate(SearchCompletedPool);
            SearchFailedCallback         = new SearchFailedCallbackDelegate(SearchFailedPool);
            ByeCallback                  = new ByeCallbackDelegate(ByeNotifiedPool);
            cameraSearchWorkerThread = new BackgroundWorker();
            cameraSearchWorkerThread.DoWork += new DoWorkEventHandler(StartSearchWorker);
            cameraSearchWorkerThread.WorkerSupportsCancellation = true;
            cameraSearchWorkerThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SearchWorkerCompleted);
            waitSearchThreadEvent = new ManualResetEvent(false);
            searchTimeStopwatch = new Stopwatch();
            IsCloseWindow = false;
        }

        /// <summary>
        /// Start search (not waiting)
        /// </summary>
        public void SearchStart()
        {
            sendProbeCount = 2;//Don't need re-search after finishing searching.
            //In case of searching, cancel previous searching.
            waitSearchThreadEvent.Set();
            cameraSearchWorkerThread.CancelAsync();
            while(cameraSearchWorkerThread.IsBusy)
            {
                Application.DoEvents();
            }

            //Start searching.
            sendProbeCount = 0;
            searchTimeStopwatch.Reset();
            DateTime time = DateTime.Now;
            Log.PutLog(Log.LogLevel.INFO, 0, "wsd", "", "++++++ Search Start. " + time.ToString() + ":" + time.Millisecond);
            searchTimeStopwatch.Start();
            if (!IsCloseWindow) Start(false);
        }

        /// <summary>
        /// Start search (waiting)
        /// </summary>
        public void WaitingStart()
        {
            sendProbeCount = 2;//Don't need re-search after finishing searching.
            //In case of searching, cancel previous searching.
            waitSearchThreadEvent.Set();
            cameraSearchWorkerThread.CancelAsync();
            while (cameraSearchWorkerThread.IsBusy)
            {
                Application.DoEvents();
            }

            //Start searching.
            DateTime time = DateTime.Now;
            Log.PutLog(Log.LogLevel.INFO, 0, "wsd", "", "++++++ Waiting Start. " + time.ToString() + ":" + time.Millisecond);
            Start(true);
        }

        /// <summary>
        /// Start search
        /// </summary>
        void Start(Boolean isWaiting = false)
        {
            waitSearchThreadEvent.Reset();
            cameraSearchWorkerThread.RunWorkerAsync(isWaiting);
        }

        /// <summary>
        /// Start searcing camera.
        /// </summary>
        void StartSearchWorker(object sender, DoWorkEventArgs e)
        {
            Boolean hello_bye_flag = false;
            if (e != null)
            {
                hello_bye_flag = (Boolean)(e.Argument);
            }

            m_JoinCount = 0;
            m_IsSearchCompleted = false;

            List<String> typeList = new List<String>();
            List<String> scopeList;

            if (hello_bye_flag)
                scopeList = new List<String>() { DUMMY_SCOPE_FOR_HELLO_BYE };

            else
                scopeList = new List<String>();


            Log.PutLog(Log.LogLevel.INFO, 0, "wsd", "", "WSD Probe Type " + String.Join(",", typeList.ToArray()) + " Scope " + String.Join(",", scopeList.ToArray()));


            // Setting for a search.

            var ret = InitializeSetting(true, typeList.Count, typeList.ToArray(), scopeList.Count, scopeList.ToArray());

            // Set the callback function of the ws-discovery search
            SetCallbackMethods(ProbeMatchAndHelloCallback, SearchCompleteCallback, SearchFailedCallback, ByeCallback);

            this.sendProbeCount++;

            //Search start
            StartSearch(Utilities.Utils.IsValidIPv6Current(), hello_bye_flag);
            waitSearchThreadEvent.WaitOne();
        }

        /// <summary>
        /// A event method to notify finish of search.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        void SearchWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Stop();
        }

        /// <summary>
        /// Stop seach.
        /// </summary>
        void Stop()
        {
            StopSearch();

            if (this.sendProbeCount < SEND_PROBE_TIMES_LIMIT)
            {
                Start(false);
                return;
            }
            if (this.sendProbeCount == SEND_PROBE_TIMES_LIMIT)
            {
                Start(true);
                return;
            }
        }

        /// <summary>
        /// Search can not work.(Just after changed of netwoek adapter information.)
        /// </summary>
        public void SearchCanceled()
        {
            searchTimeStopwatch.Stop();
            DateTime time = DateTime.Now;
            Log.PutLog(Log.LogLevel.INFO, 0, "wsd", "", "++++++ Search Canceled. " + time.ToString() + ":" + time.Millisecond + " Time:" + searchTimeStopwatch.ElapsedMilliseconds);
            WaitingStart();
            if (SearchRepeatedCompleted != null)
            {
                SearchRepeatedCompleted();//Repeat completing search.
            }
        }

        /// <summary>
        /// Search can not work.(cancel)
        /// </summary>
        public void SearchStopped()
        {
            //Re-search can recognize that number of probe is 1. (It's not to search after finishing another thread.)
            sendProbeCount = SEND_PROBE_TIMES_LIMIT + 1;

            //In case of searching, cancel previous searching.
            waitSearchThreadEvent.Set();
            if (cameraSearchWorkerThread.IsBusy)
                cameraSearchWorkerThread.CancelAsync();
            while(cameraSearchWorkerThread.IsBusy)
            {
                Application.DoEvents();
            }
        }


        #region (Manage the number of discovery responsed cameras and the number of calling Join)
        private static long m_JoinCount;


        private void Join()
        {
            var count = System.Threading.Interlocked.Decrement(ref m_JoinCount);

            if (count <= 0)
            {
                System.Threading.Interlocked.CompareExchange(ref m_JoinCount, 0, count); // interlokedで丸めた後、意図しない状態になる可能性が有るため、0で初期化

                if (m_IsSearchCompleted)
                {
                    m_IsSearchCompleted = false;
                    SearchTerm();
                }
            }
        }
        #endregion


        #region (Callback method who use CameraDiscoveryDLL for sequencial executing)
        /// <summary>
        /// A handler method when receive response with WS-Discovery from camera.
        /// </summary>
        /// <param name="cameraInfo">Response message information with WS-Discovery from camera.</param>
        void ProbeMatchAndHelloNotifiedPool(IntPtr cameraInfo)
        {
            if (CameraMgrProc.IsCanceledCameraSearching) return;

            var obj = (NotifiedCameraInfo)Marshal.PtrToStructure(cameraInfo, typeof(NotifiedCameraInfo));

            WaitCallback callback = new WaitCallback(ProbeMatchAndHelloNotified);

            System.Threading.Interlocked.Increment(ref m_JoinCount); // Join count (XAddrとScopeによるレスポンスでカウント)

            System.Threading.ThreadPool.QueueUserWorkItem(callback, obj);
        }

        /// <summary>
        /// A handler method when receive Bye from camera.
        /// </summary>
        /// <param name="cameraInfo">Response message information of Bye from camera.</param>
        void ByeNotifiedPool(IntPtr cameraInfo)
        {
            var obj = (NotifiedCameraInfo)Marshal.PtrToStructure(cameraInfo, typeof(NotifiedCameraInfo));

            WaitCallback callback = new WaitCallback(ByeNotified);

            System.Threading.Interlocked.Increment(ref m_JoinCount); // Join count (XAddrとScopeによるレスポンスでカウント)

            System.Threading.ThreadPool.QueueUserWorkItem(callback, obj);
        }

        /// <summary>
        /// A handler method when search error.
        /// </summary>
        /// <param name="resultCode">Error code.</param>
        void SearchFailedPool(Int32 resultCode)
        {
            System.Threading.Interlocked.Add(ref m_JoinCount, 2); // Join count (SearchFailed joins twice: its own and SearchCompleted's).
            SearchFailed((object)resultCode);
        }

        /// <summary>
        /// A handler method when expiration of WS-Discovery receiving.
        /// </summary>
        void SearchCompletedPool()
        {
            WaitCallback callback = new WaitCallback(SearchCompleted);
            System.Threading.Interlocked.Increment(ref m_JoinCount);    // Join count.(回答0コのとき、他でカウントできないので、カウントする。)
            System.Threading.ThreadPool.QueueUserWorkItem(callback);
        }


        /// <summary>
        /// Call back function when a camera
        /// </summary>
        /// <param name="cameraInfo">NotifiedCameraInfo object.</param>
        void ProbeMatchAndHelloNotified(object cameraInfo)
        {
            var notice = (NotifiedCameraInfo)cameraInfo;
            ProbeMatchAndHelloNotified(notice);        
        }

        void ProbeMatchAndHelloNotified(NotifiedCameraInfo camInfo)
        {
            if (CameraMgrProc.IsCanceledCameraSearching) return;

            try
            {
                // Only NetworkVideoTransmitter type camera is acceptable.
                if (!camInfo.TypesList.Contains(NETWORK_CAMERA_TYPE.Split(':')[1])) return;

                // Accept the camera when it has either the location scope or the name scope.
                if (!camInfo.ScopesList.Contains(LOCATION_SCOPE_FOR_OLDCAMERA) && !camInfo.ScopesList.Contains(NAME_SCOPE_FOR_CAMERA)) return;

                // UUID for responded camera.
                var UUID = camInfo.Uuid;

                // XAddr list eigher responded camera.
                var XAddrList = new List<String>(camInfo.XAddrsList.Replace(XADDR_SUFFIX, string.Empty).Split(' '));

                // Scope list eigher responded camera.
                var ScopeList = new List<String>(camInfo.ScopesList.Split(' '));

                // hardware scope for responded camera.
                var hardware_scope = (ScopeList.FirstOrDefault(x => x.StartsWith(SCOPE_HARDWARE_SUFFIX)) ?? string.Empty).Replace(SCOPE_HARDWARE_SUFFIX, string.Empty);

                // Remove empty entries.
                XAddrList.RemoveAll(x => string.IsNullOrEmpty(x));
                ScopeList.RemoveAll(x => string.IsNullOrEmpty(x));

                //Check the status of Profile Q from scopes.
                CameraData.ProfileQStatusType profileQ = CameraData.ProfileQStatusType.NotSupported;
                if (camInfo.ScopesList.Contains(SCOPE_PREFIX + SCOPE_PREFIX_FOR_PROFILE_Q))
                {
                    if (camInfo.ScopesList.Contains( SCOPE_PREFIX + SCOPE_PREFIX_FOR_PROFILE_Q + PROFILE_Q_SCOPE_FACTORY_DEFAULT))
                    {
                        profileQ = CameraData.ProfileQStatusType.FactoryDefault;
                    }
                    else if (camInfo.ScopesList.Contains(SCOPE_PREFIX + SCOPE_PREFIX_FOR_PROFILE_Q + PROFILE_Q_SCOPE_OPERATIONAL))
                    {
                        profileQ = CameraData.ProfileQStatusType.Operational;
                    }
                }
                
                Log.PutLog(Log.LogLevel.INFO, 0, "wsd", "", "   ProbeMatch/Hello : " + UUID);
                if (CameraFound != null)
                {
                    CameraFound(UUID, XAddrList, hardware_scope, profileQ);
                }
            }
            finally
            {
                Join();
            }
        }

        /// <summary>
        /// Call back function when a camera offline.
        /// </summary>
        /// <param name="cameraInfo">NotifiedCameraInfo object.</param>
        void ByeNotified(object cameraInfo)
        {
            var notice = (NotifiedCameraInfo)cameraInfo;
            ByeNotified(notice);
        }

        void ByeNotified(NotifiedCameraInfo camInfo)
        {
            try
            {
                // UUID for responded camera.
                var UUID = camInfo.Uuid;

                // XAddr list eigher responded camera.
                var XAddrList = new List<String>(camInfo.XAddrsList.Replace(XADDR_SUFFIX, string.Empty).Split(' '));

                // Scope list eigher responded camera.
                var ScopeList = new List<String>(camInfo.ScopesList.Split(' '));

                // hardware scope for responded camera.
                string hardware_scope = string.Empty;
                
                Log.PutLog(Log.LogLevel.INFO, 0, "wsd", "", "   Bye : " + UUID);
                if (CameraOffline != null)
                {
                    CameraOffline(UUID, XAddrList, hardware_scope);
                }
            }
            finally
            {
                Join();
            }
        }

        bool m_IsSearchCompleted; // Search completed flag.
        void SearchCompleted(object dummy)
        {
            SearchCompleted();
        }

        void SearchCompleted()
        {
            try
            {
                m_IsSearchCompleted = true;
                System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        GC.Collect();
                    }));
            }
            finally
            {
                Join();
            }
        }

        void SearchFailed(object resultCode)
        {
            try
            {
                Log.PutLog(Log.LogLevel.ERROR, 0, "wsd", "", ">>>>>>>>>>>>>>>SearchFailed. resultCode=" + resultCode);
                SearchCompleted();
            }
            finally
            {
                Join();
            }
        }
        #endregion

        #region (Search)
        void SearchTerm()
        {
            if (CameraMgrProc.IsCameraSearching)
            {
                waitSearchThreadEvent.Set();
                if (cameraSearchWorkerThread.IsBusy)
                    cameraSearchWorkerThread.CancelAsync();
            }

            if (this.sendProbeCount == SEND_PROBE_TIMES_LIMIT)
            {
                searchTimeStopwatch.Stop();
                if (SearchRepeatedCompleted != null)
                {
                    SearchRepeatedCompleted();  //Complete searching.
                }
                DateTime time = DateTime.Now;
                Log.PutLog(Log.LogLevel.INFO, 0, "wsd", "", "++++++ Search Completed. " + time.ToString() + ":" + time.Millisecond + " Time:" + searchTimeStopwatch.ElapsedMilliseconds);
                return;
            }
        }
        #endregion

        #region (callback to CameraDiscoveryDLL)
        /// <summary>
        /// Callback method to notify camera search status by using CameraDiscovery.DLL.
        /// </summary>
        /// <param name="probeMatchCallBack">Callback method to get the information
        /// when receive response of WS-Discovery from camera.</param>
        [DllImport("CameraDiscovery.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetCallbackMethods")]
        public static extern void SetCallbackMethods([MarshalAs(UnmanagedType.FunctionPtr)]ProbeMatchAndHelloCallbackDelegate probeMatchCallBack,
               [MarshalAs(UnmanagedType.FunctionPtr)]SearchCompleteCallbackDelegate searchComplete,
               [MarshalAs(UnmanagedType.FunctionPtr)]SearchFailedCallbackDelegate searchFailed,
               [MarshalAs(UnmanagedType.FunctionPtr)]ByeCallbackDelegate byeCallBack);

        /// <summary>
        /// Start a discovery processing.
        /// </summary>
        /// <returns>true:Success startup / false:Start failure</returns>
        [DllImport("CameraDiscovery.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "StartSearch")]
        public static extern Boolean StartSearch(Boolean isIpv6, Boolean isHelloByeWait);

        /// <summary>
        /// Terminate a discovery processing execution during.
        /// </summary>
        [DllImport("CameraDiscovery.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "StopSearch")]
        public static extern Int32 StopSearch();
        
        /// <summary>
        /// Set for a type , a scope before the discovery processing execution.
        /// </summary>
        /// <param name="typec">The number of types to store in "types".</param>
        /// <param name="types">A type name.</param>
        /// <param name="scopec">The number of scopes to store in "scopes". </param>
        /// <param name="scopes">A scope URL.</param>
        /// <returns>0:normality 1:Argument error</returns>
        [DllImport("CameraDiscovery.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "InitializeSetting")]        
        public static extern Int32 InitializeSetting(Boolean isIpv6, Int32 typec = 0, String[] types = null, Int32 scopec = 0, String[] scopes = null);
        

        /// <summary>
        /// camera search status to the CameraDiscoveryDLL
        /// </summary>
        /// <param name="isSearching">true means search camera.</param>
        [DllImport("CameraDiscovery.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetSearchingFlag")]
        public static extern void SetSearchingFlag(Boolean isSearching);
        #endregion
        #region (structure definision of DLL)
        /// <summary>
        /// Probe結果取得用コールバックメソッドの戻り値を格納するデータ
        /// </summary>
        public struct NotifiedCameraInfo
        {
            /// <summary>  UUID(PyhsicsAddress) </summary>
            [MarshalAs(UnmanagedType.LPStr)] public String Uuid;
            /// <summary>  XAddrのリスト(SpaceSeparetedString) </summary>
            [MarshalAs(UnmanagedType.LPStr)] public String XAddrsList;
            /// <summary>  タイプリスト(SpaceSeparetedString) </summary>
            [MarshalAs(UnmanagedType.LPStr)] public String TypesList;
            /// <summary>  スコープリスト(SpaceSeparetedString) </summary>
            [MarshalAs(UnmanagedType.LPStr)] public String ScopesList;
        }
        #endregion
    }

}
