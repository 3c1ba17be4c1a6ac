using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.AdminSet;
using Selnevel.CameraMgrProc.Camera;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Camera.Data;
using Selnevel.CameraMgrProc.Camera.Network;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.Log;
using Selnevel.CameraMgrProc.Utilities.Msg;
using Selnevel.CameraMgrProc.Data;

namespace Selnevel.CameraMgrProc.Search
{
    public class CameraSearcher
    {
        public delegate void CameraFoundHandler(CameraBase newCamera, bool isOverWrite=true);
        public event CameraFoundHandler CameraFound;

        public delegate void CameraOfflineHandler(string uuid, CameraBase.CameraStatusType camStatus);
        public event CameraOfflineHandler CameraOffline;

        public delegate void SearchCompletedHandler();
        public event SearchCompletedHandler SearchCompleted;

        public delegate void AddCandidateCameraFoundHandler(int foundTotalCount);
        public event AddCandidateCameraFoundHandler AddCandidateCameraFound;

        public delegate void UpdateCameraDataComplatedHandler();
        public event UpdateCameraDataComplatedHandler UpdateCameraDataComplated;

        private WsDiscoverySearcher wsdSearcher = new WsDiscoverySearcher();

        private object cameraLockObject = new object();
        private Dictionary<string, CameraBase> cameraListForExistingCheck;

        private List<string> probeMatchCameraUuidList;
        private List<CameraData> addCandidateCameraDataList;

        private int addCount;
        private int finishCount;

        private object UuidListLockObject = new object();
        public List<string> UpdateCameraDataUuidList;
        public string ExecAppString { get; set; }
        public bool IsFoundFactoryDefault;
        public int ProbeMatchCameraCount;

        public Action<CameraBase> ModifyCameraToList;

        /// <summary>
        /// Initializes a new instance of the CameraSearcher class.
        /// </summary>
        /// <remarks>None</remarks>
        /// <example></example>
        public CameraSearcher()
        {
            wsdSearcher.CameraFound += CameraFoundByWsDiscovery;
            wsdSearcher.CameraOffline += CameraOfflineByWsDiscovery;
            wsdSearcher.SearchRepeatedCompleted += SearchByWsDiscoveryCompleted;

            ExecAppString = string.Empty;
            ProbeMatchCameraCount = 0;
        }

        #region SearchCamera by WsDiscovery
        /// <summary>
        /// SearchByWsDiscovery
        /// </summary>
        public void SearchByWsDiscovery()
        {
            if (cameraListForExistingCheck != null)
            {
                cameraListForExistingCheck.Clear();
                cameraListForExistingCheck = null;
                CameraMgrProc.clearCvList();
            }
            cameraListForExistingCheck = CameraMgrProc.GetCameraListCopy();

            if (probeMatchCameraUuidList == null)
            {
                probeMatchCameraUuidList = new List<string>();
            }
            probeMatchCameraUuidList.Clear();
            ProbeMatchCameraCount = 0;

            if (addCandidateCameraDataList == null)
            {
                addCandidateCameraDataList = new List<CameraData>();
            }
            addCandidateCameraDataList.Clear();

            if (UpdateCameraDataUuidList != null)
            {
                UpdateCameraDataUuidList.Clear();
                UpdateCameraDataUuidList = null;
            }
            ExecAppString = string.Empty;

            IsFoundFactoryDefault = false;
            wsdSearcher.SearchStart();
        }

        public void WaitingByWsDiscovery()
        {
            if (cameraListForExistingCheck != null)
            {
                cameraListForExistingCheck.Clear();
                cameraListForExistingCheck = null;
            }
            cameraListForExistingCheck = CameraMgrProc.GetCameraListCopy();

            if (probeMatchCameraUuidList == null)
            {
                probeMatchCameraUuidList = new List<string>();
            }
            if (addCandidateCameraDataList == null)
            {
                addCandidateCameraDataList = new List<CameraData>();
            }
            ExecAppString = string.Empty;

            IsFoundFactoryDefault = false;
            wsdSearcher.WaitingStart();
        }

        /// <summary>
        /// SearchByWsDiscovery Canceled.
        /// </summary>
        public void SearchByWsDiscoveryCanceled()
        {
            wsdSearcher.SearchCanceled();
        }

        /// <summary>
        /// SearchByWsDiscovery Stopped.
        /// </summary>
        public void SearchByWsDiscoveryStopped()
        {
            wsdSearcher.SearchStopped();
        }

        public void SearchByWsDiscoveryStoppedFromClose()
        {
            wsdSearcher.IsCloseWindow = true;
        }

        public void SearchByWsDiscoveryCompleted()
        {
            if (cameraListForExistingCheck != null)
            {
                cameraListForExistingCheck.Clear();
                cameraListForExistingCheck = null;
            }
            cameraListForExistingCheck = CameraMgrProc.GetCameraListCopy();

            if (probeMatchCameraUuidList != null)
            {
                ProbeMatchCameraCount = probeMatchCameraUuidList.Count;
                probeMatchCameraUuidList.Clear();
            }

            if (addCandidateCameraDataList != null)
            { 
                addCandidateCameraDataList.Clear();
            }
            if (SearchCompleted != null)
            {
                SearchCompleted();
            }
        }

        /// <summary>
        /// callback in case camera is founded
        /// </summary>
        /// <param name="uuid">uuid</param>
        /// <param name="addrList">addrList</param>
        /// <param name="modelName">modelName</param>
        /// <param name="qType">profileQstatus</param>
        public void CameraFoundByWsDiscovery(string uuid, List<string> addrList, string modelName, CameraData.ProfileQStatusType qType)
        {
            if (CameraMgrProc.IsCanceledCameraSearching)
            {
                return;
            }
            if ((CameraMgrProc.IsCameraSearching)
             && (probeMatchCameraUuidList.Contains(uuid)))
            {
                return;
            }

            try
            {
                probeMatchCameraUuidList.Add(uuid);

                // HttpsAddress
                bool isHttpsAddress = addrList.All(x => x.StartsWith("https://"));

                // IPv4Address
                string ipv4_url = addrList.FirstOrDefault(x => !x.Contains("[") && !x.Contains("/169.254."));
                string ipv4 = string.Empty;
                int portNum = 0;
                if (!string.IsNullOrEmpty(ipv4_url))
                {
                    ipv4 = ipv4_url.Substring(ipv4_url.LastIndexOf("/") + 1,
                        (ipv4_url.LastIndexOf(":") - ipv4_url.LastIndexOf("/") - 1));
                    portNum = Convert.ToInt32(ipv4_url.Substring(ipv4_url.LastIndexOf(":") + 1));
                }
                // autoIP
                string autoIP_url = addrList.FirstOrDefault(x => !x.Contains("[") && x.Contains("/169.254."));
                string autoIP = string.Empty;
                if (!string.IsNullOrEmpty(autoIP_url))
                {
                    autoIP = autoIP_url.Substring(autoIP_url.LastIndexOf("/") + 1,
                        (autoIP_url.LastIndexOf(":") - autoIP_url.LastIndexOf("/") - 1));
                    if (portNum == 0)
                    {
                        portNum = Convert.ToInt32(autoIP_url.Substring(autoIP_url.LastIndexOf(":") + 1));
                    }
                }

                // IPv6Address
                string ipv6_url = addrList.FirstOrDefault(x => x.Contains("[fe80::"));
                string ipv6 = string.Empty;
                if (!string.IsNullOrEmpty(ipv6_url))
                {
                    ipv6 = ipv6_url.Substring(ipv6_url.IndexOf("["),
                        (ipv6_url.IndexOf("]") - ipv6_url.IndexOf("[") + 1));

                    portNum = Convert.ToInt32(ipv6_url.Substring(ipv6_url.LastIndexOf(":") + 1));
                }

                // HttpsPortNum
                int httpsPortNum = 0;
                string httpsAddr = addrList.FirstOrDefault(x => x.StartsWith("https://"));
                if (!string.IsNullOrEmpty(httpsAddr))
                {
                    httpsPortNum = Convert.ToInt32(httpsAddr.Substring(httpsAddr.LastIndexOf(":") + 1));
                }

                CameraBase existingCamera = null;
                CameraData newCameraData = null;

                if (CameraMgrProc.IsCameraSearching == false)
                {
                    cameraListForExistingCheck = CameraMgrProc.GetCameraListCopy();
                }
                if (cameraListForExistingCheck == null)
                {
                    return;
                }
                if (cameraListForExistingCheck.ContainsKey(uuid))
                {
                    if ((CameraMgrProc.IsCameraSearching)
                     || (CameraMgrProc.IsUpdatingFromFile))
                    {
                        return;
                    }
                    existingCamera = cameraListForExistingCheck[uuid];

                    newCameraData = new CameraData(existingCamera.CamData);
                    if (isHttpsAddress)
                    {
                        newCameraData.IsUseSSL = true;
                        newCameraData.HttpsPortNum = portNum;
                        existingCamera.CamData.IsUseSSL = true;
                        existingCamera.CamData.HttpsPortNum = portNum;
                    }
                    else
                    {
                        if (!newCameraData.IsUseSSL)
                        {
                            newCameraData.HttpPortNum = portNum;
                            existingCamera.CamData.HttpPortNum = portNum;
                        }
                        else
                        {
                            if (httpsPortNum != 0)
                            {
                                newCameraData.HttpsPortNum = httpsPortNum;
                                existingCamera.CamData.HttpsPortNum = httpsPortNum;
                            }
                        }
                    }
                    newCameraData.IPv6Address = ipv6;
                    newCameraData.IPv4Address = ipv4;
                    newCameraData.AutoIP = autoIP;
                    newCameraData.ProfileQStatus = qType;
                    existingCamera.CamData.IPv6Address = ipv6;
                    existingCamera.CamData.IPv4Address = ipv4;
                    existingCamera.CamData.AutoIP = autoIP;
                    existingCamera.CamData.ProfileQStatus = qType;
                }
                else
                {
                    if (AppData.IsSpecifiedCameraByList == true)
                    {
                        return;
                    }
                    newCameraData = new CameraData();
                    newCameraData.Uuid = uuid;
                    newCameraData.ModelName = System.Web.HttpUtility.UrlDecode(modelName);

                    if (isHttpsAddress)
                    {
                        newCameraData.IsUseSSL = true;
                        newCameraData.HttpsPortNum = portNum;
                    }
                    else
                    {
                        if (!newCameraData.IsUseSSL)
                        {
                            newCameraData.HttpPortNum = portNum;
                        }
                        else
                        {
                            if (httpsPortNum != 0)
                            {
                                newCameraData.HttpsPortNum = httpsPortNum;
                            }
                        }
                    }

                    newCameraData.IPv6Address = ipv6;
                    newCameraData.IPv4Address = ipv4;
                    newCameraData.AutoIP = autoIP;
                    newCameraData.ProfileQStatus = qType;

                    if (!CameraMgrProc.IsCameraSearching)
                    {
                        lock (cameraLockObject)
                        {
                            CameraData foundCameraData = addCandidateCameraDataList.FirstOrDefault(x => x.Uuid == uuid);
                            if (foundCameraData != null)
                            {
                                newCameraData = null;
                                return;
                            }

                            addCandidateCameraDataList.Add(newCameraData);
                            if (AddCandidateCameraFound != null)
                            {
                                AddCandidateCameraFound(addCandidateCameraDataList.Count);
                            }
                            string logMsg = string.Format("{0}  {1} {2} {3}", addCandidateCameraDataList.Count,
                              ipv4, ipv6, modelName);
                            Log.PutLog(Log.LogLevel.INFO, 0, "wsd", newCameraData.GetValidIPAddress(false, false), "**New Camera Found : " + logMsg);
                            return;
                        }
                    }
                }

                CameraInitilizeSetting(existingCamera, newCameraData);
            }
            catch (Exception cfex)
            {
                Log.PutLog(Log.LogLevel.INFO, 0, "wsd", "", "**CameraFoundByWsDiscovery Exception!! " + cfex.Message);
            }
        }

        /// <summary>
        /// Gets the HWID of the camera and does the camera settings as required.
        /// </summary>
        /// <param name="targetCamera">Target Camera</param>
        /// <param name="targetCameraData">Target Camera Data</param>
        /// <param name="isUpdateInfo">Check if camera update - default is false</param>
        /// <returns>true:Success/false:Fail</returns>
        public bool CameraInitilizeSetting(CameraBase targetCamera, CameraData targetCameraData, bool isUpdateInfo=false)
        {
            if (CameraMgrProc.IsCanceledCameraSearching)
            {
                return false;
            }
            bool isSend = true;
            lock (CameraMgrProc.CameraInitilizeLock)
            {
                if ((string.IsNullOrEmpty(targetCameraData.UserOriginal))
                 && (string.IsNullOrEmpty(targetCameraData.PasswordOriginal)))
                {
                    // default-first
                    targetCameraData.UserID = AppData.CommonUserPriority.First();
                }
                else
                {
                    targetCameraData.UserID = AppData.CommonUserID.None;
                }

                ConnectionData connectinData = new ConnectionData();
                connectinData.HostName = targetCameraData.GetValidIPAddress(false, false) + ((targetCameraData.PortNum == 0) ? string.Empty : ":" + targetCameraData.PortNum);
                connectinData.ConnectType = targetCameraData.IsUseSSL ? 
                    ConnectionData.ConnectionType.SSL : ConnectionData.ConnectionType.Nomal;
                connectinData.UserName = targetCameraData.User;
                connectinData.Password = targetCameraData.Password;
                connectinData.ProxyUserName = "";
                connectinData.ProxyPassword = "";

                string logMsg = string.Format("CameraInitilizeSetting : {0} {1} {2}", targetCameraData.IPv4Address,
                     targetCameraData.IPv6Address, targetCameraData.ModelName);
                if (targetCamera != null)
                {
                    Log.PutLog(Log.LogLevel.INFO, 0, "wsd", targetCameraData.GetValidIPAddress(false, false), logMsg);
                }
                else
                {
                    Log.PutLog(Log.LogLevel.INFO, 0, "wsd", "", logMsg);
                }

                // not display confirm
                CameraMgrProc.notDiplayConfirm = false;
                // get hwid
                HttpConnect http = new HttpConnect(connectinData);
                http.GetHWIDCompleted += GetHWIDCompleted;
                http.StartGetHWID(targetCamera, targetCameraData);
            }
            return isSend;
        }

        /// <summary>
        /// callback : GetHWIDCompleted
        /// </summary>
        /// <param name="targetCamera">target camera</param>
        /// <param name="targetCameraData">target camera data</param>
        /// <param name="hwid">hwid</param>
        /// <param name="MACaddr">mac address</param>
        /// <param name="isFactoryDefault">factory default</param>
        /// <param name="code">result code</param>
        private void GetHWIDCompleted(CameraBase targetCamera, CameraData targetCameraData,
            string hwid, string MACaddr, bool isFactoryDefault, AdminSetManager.Code code = AdminSetManager.Code.RetNrml)
        {
            if (CameraMgrProc.IsCanceledCameraSearching)
            {
                if (targetCamera == null || (targetCamera != null && targetCamera.IsAddingCameras == false))
                {
                    return;
                }
            }


            if (CameraMgrProc.IsCameraSearching == false && targetCamera == null)
            {
                lock (cameraLockObject)
                {
                    CameraData foundCameraData = addCandidateCameraDataList.FirstOrDefault(x => x.Uuid == targetCameraData.Uuid);
                    if (foundCameraData != null)
                    {
                        Log.PutLog(Log.LogLevel.INFO, 0, "wsd", targetCameraData.IPv4Address, string.Format("----ProbeMatch Camera -> Hello Camera : {0} {1}", targetCameraData.Uuid, targetCameraData.IPv4Address));

                        if (UpdateCameraDataUuidList != null)
                        {
                            string updCamID = string.IsNullOrEmpty(targetCameraData.Uuid) ? targetCameraData.MacAddress : targetCameraData.Uuid;
                            if (UpdateCameraDataUuidList.Contains(updCamID))
                            {
                                UpdateCameraDataUuidList.Remove(updCamID);
                                if (UpdateCameraDataUuidList.Count == 0)
                                {
                                    if (UpdateCameraDataComplated != null)
                                    {
                                        UpdateCameraDataComplated();
                                    }
                                }
                            }
                        }

                        targetCameraData = null;
                        targetCamera = null;
                        return;
                    }
                }
            }

            if (code != AdminSetManager.Code.RetNrml)
            {
                if (UpdateCameraDataUuidList != null && code != AdminSetManager.Code.ErrAuth)
                {
                    string updCamID = string.IsNullOrEmpty(targetCameraData.Uuid) ? targetCameraData.MacAddress : targetCameraData.Uuid;
                    if (UpdateCameraDataUuidList.Contains(updCamID))
                    {
                        string execAppResult = string.IsNullOrEmpty(ExecAppString) ?
                            Utils.GetResourceString("Other_UpdateCamera") : ExecAppString;

                        targetCamera.SetExecAppResult(execAppResult, false);
                        targetCamera.CallModifyCameraToList();
                        UpdateCameraDataUuidList.Remove(updCamID);

                        if (UpdateCameraDataUuidList.Count == 0)
                        {
                            if (UpdateCameraDataComplated != null)
                            {
                                UpdateCameraDataComplated();
                            }

                        }
                    }
                }
                else if (targetCamera == null && CameraFound != null && code != AdminSetManager.Code.ErrAuth)
                {
                    if (targetCamera == null)
                    {
                        targetCamera = new HWID_Unknown();
                    }
                    targetCamera.CameraStatus = CameraBase.CameraStatusType.Offline;
                    string strCode = code.ToString();
                    Log.PutLog(Log.LogLevel.INFO, 0, "wsd", targetCamera.CamData.GetValidIPAddress(false, false), "**targetCamera : AdminSetManager.Code." + strCode);

                    if (targetCameraData != null)
                    {
                        CertificateValidation certValidate = null;
                        if (CameraMgrProc.isContainCvList(targetCameraData.AutoIP))
                        {
                            certValidate = CameraMgrProc.getCvList(targetCameraData.AutoIP);
                        }
                        if (CameraMgrProc.isContainCvList(targetCameraData.IPv4Address))
                        {
                            certValidate = CameraMgrProc.getCvList(targetCameraData.IPv4Address);
                        }
                        if (CameraMgrProc.isContainCvList(targetCameraData.IPv6Address))
                        {
                            certValidate = CameraMgrProc.getCvList(targetCameraData.IPv6Address);
                        }

                        if (targetCamera != null && certValidate != null)
                        {
                            targetCamera.CameraCertStatus = CameraBase.CameraCertStatusType.CertError;
                        }
                    }
                    targetCamera.CamData = targetCameraData;
                    CameraFound(targetCamera, true);
                    RestoreUI();
                }

                if (code == AdminSetManager.Code.ErrAuth)
                {
                    if ((string.IsNullOrEmpty(targetCameraData.UserOriginal))
                     && (string.IsNullOrEmpty(targetCameraData.PasswordOriginal)))
                    {
                        lock (CameraMgrProc.CameraInitilizeLock)
                        {
                            AppData.CommonUserID nextUserID = AppData.GetNextCommonUserID(targetCameraData.UserID);

                            if (nextUserID != AppData.CommonUserID.None)
                            {
                                targetCameraData.UserID = nextUserID;

                                ConnectionData connectinData = new ConnectionData();
                                connectinData.HostName = targetCameraData.GetValidIPAddress(false, false) + ((targetCameraData.PortNum == 0) ? string.Empty : ":" + targetCameraData.PortNum);
                                connectinData.ConnectType = targetCameraData.IsUseSSL ?
                                    ConnectionData.ConnectionType.SSL : ConnectionData.ConnectionType.Nomal;
                                connectinData.UserName = targetCameraData.User;
                                connectinData.Password = targetCameraData.Password;
                                connectinData.ProxyUserName = "";
                                connectinData.ProxyPassword = "";

                                CameraMgrProc.notDiplayConfirm = false;
                                HttpConnect http = new HttpConnect(connectinData);
                                http.GetHWIDCompleted += GetHWIDCompleted;
                                http.StartGetHWID(targetCamera, targetCameraData);
                                return;
                            }
                            else
                            {           
                                targetCameraData.UserID = AppData.CommonUserID.None;
                                targetCameraData.User = string.Empty;
                                targetCameraData.Password = string.Empty;
                            }
                        }
                    }

                    if (CameraFound != null)
                    {
                        bool bExistingCamera = true;
                        if (targetCamera == null)
                        {
                            targetCamera = new HWID_Unknown();
                            bExistingCamera = false;
                        }
                        targetCamera.CameraStatus = CameraBase.CameraStatusType.AuthError;
                        targetCamera.CamData = targetCameraData;
                        if (string.IsNullOrEmpty(targetCamera.CamData.MacAddress))
                        {
                            // not exists MACaddr
                            targetCamera.SetMacAddressForErrAuth();
                        }
                        targetCamera.Disconnect(true);
                        CameraFound(targetCamera, true);

                        if (!CameraMgrProc.IsCameraSearching && !bExistingCamera)
                        {
                            RestoreUI();
                        }
                        Log.PutLog(Log.LogLevel.INFO, 0, "wsd", targetCamera.CamData.GetValidIPAddress(false, false), "**targetCamera : AuthError");
                        lock (UuidListLockObject)
                        {
                            if (UpdateCameraDataUuidList != null)
                            {
                                string updCamID = string.IsNullOrEmpty(targetCameraData.Uuid) ? targetCameraData.MacAddress : targetCameraData.Uuid;
                                if (UpdateCameraDataUuidList.Contains(updCamID))
                                {
                                    string execAppResult = string.IsNullOrEmpty(ExecAppString) ?
                                        Utils.GetResourceString("Other_UpdateCamera") : ExecAppString;

                                    targetCamera.SetExecAppResult(execAppResult, false);
                                    targetCamera.CallModifyCameraToList();
                                    UpdateCameraDataUuidList.Remove(updCamID);

                                    if (UpdateCameraDataUuidList.Count == 0)
                                    {
                                        if (UpdateCameraDataComplated != null)
                                        {
                                            UpdateCameraDataComplated();
                                        }
                                    }
                                }
                            }
                        }
                        return;
                    }
                }
                else if (code == AdminSetManager.Code.ErrDuplicateIP)
                {
                    if (CameraFound != null)
                    {
                        if (targetCamera == null)
                        {
                            targetCamera = new HWID_Unknown();
                        }
                        targetCamera.CameraStatus = CameraBase.CameraStatusType.Offline;
                        targetCamera.CamData = targetCameraData;
                        CameraFound(targetCamera, true);

                        string ipAddress = targetCamera.CamData.GetValidIPAddress(false, false);
                        Log.PutLog(Log.LogLevel.INFO, 0, "wsd", ipAddress, "*****targetCamera : Duplicate IP Address");
                        return;
                    }
                }
                else if (code == AdminSetManager.Code.ErrOther)
                {
                    targetCameraData = null;
                    if (targetCamera != null)
                    {
                        targetCamera.Disconnect(true);
                    }
                    targetCamera = null;
                    return;
                }
                else if ((targetCameraData.IsUseSSL) && (code == AdminSetManager.Code.ErrCertificate))
                {
                    string targetIPAddr = targetCameraData.GetValidIPAddress(false, false);
                    CameraBase.CameraCertStatusType certType = CameraBase.CameraCertStatusType.CertNormal;
                    CertificateValidation certValidate = CameraMgrProc.getCvList(targetIPAddr);
                    if (certValidate != null)
                    {
                        certType = certValidate.CameraCertStatus;
                    }
                    else if (targetCamera != null)
                    {
                        certType = targetCamera.CameraCertStatus;
                    }
                    if ((certType != CameraBase.CameraCertStatusType.CertNormal)
                     && (certType != CameraBase.CameraCertStatusType.None)
                     && !CameraMgrProc.notDiplayConfirm)
                    {
                        ConnectionData connectinData = new ConnectionData(); ;
                        connectinData.HostName = targetCameraData.GetValidIPAddress(false, false) + ((targetCameraData.PortNum == 0) ? 
                                                                                string.Empty : ":" + targetCameraData.PortNum);
                        connectinData.ConnectType = targetCameraData.IsUseSSL ? ConnectionData.ConnectionType.SSL : ConnectionData.ConnectionType.Nomal;
                        connectinData.UserName = targetCameraData.User;
                        connectinData.Password = targetCameraData.Password;
                        connectinData.ProxyUserName = "";
                        connectinData.ProxyPassword = "";

                        if (targetCamera != null)
                        {
                            targetCamera.IsAddingCameras = true;
                            Log.PutLog(Log.LogLevel.INFO, 0, "wsd", targetIPAddr, "-----SSL Certificate - Yes");
                        }
                        else
                        {
                            Log.PutLog(Log.LogLevel.INFO, 0, "wsd", targetIPAddr, "-----SSL Certificate Yes - Retry - targetCamera = null");
                        }
                        CameraMgrProc.removeCvList(targetIPAddr);

                        CameraMgrProc.notDiplayConfirm = true;
                        HttpConnect http = new HttpConnect(connectinData);
                        http.GetHWIDCompleted += GetHWIDCompleted;
                        http.StartGetHWID(targetCamera, targetCameraData);
                        return;
                    }
                }
            }
            if (targetCamera != null)
            {
                targetCamera.SetModifyCameraToList(ModifyCameraToList);
            }

            if (string.IsNullOrEmpty(hwid))
            {
                // Aborted AdminSetManager::GetHWID error.
                if (targetCamera != null)
                {
                    targetCamera.Disconnect(true);
                }
                if (targetCamera != null && !string.IsNullOrEmpty(ExecAppString))
                {
                    targetCamera.SetExecAppResult(ExecAppString, false);
                }
                if (targetCamera != null)
                { 
                    targetCamera.CallModifyCameraToList();
                }

                if (UpdateCameraDataUuidList != null)
                {
                    string updCamID = string.IsNullOrEmpty(targetCameraData.Uuid) ? targetCameraData.MacAddress : targetCameraData.Uuid;
                    lock (UuidListLockObject)
                    {
                        if (UpdateCameraDataUuidList.Contains(updCamID))
                        {
                            UpdateCameraDataUuidList.Remove(updCamID);
                        
                            if (UpdateCameraDataUuidList.Count == 0)
                            {
                                if (UpdateCameraDataComplated != null)
                                {
                                    UpdateCameraDataComplated();
                                }
                            }
                        }
                    }
                }
                
                targetCameraData = null;
                targetCamera = null;
                return;
            }

            lock (CameraMgrProc.CameraInitilizeLock)
            {
                int hwidValueOriginal = targetCameraData.HWID;
                targetCameraData.HWID = Convert.ToInt32(hwid, 16);

                if (targetCamera == null || hwidValueOriginal == 0 || targetCamera.IsUnknownHWID)
                {
                    CameraBase.SettingStatusType settingStatus = CameraBase.SettingStatusType.None;
                    CameraBase.CameraCertStatusType certStatus = CameraBase.CameraCertStatusType.CertNormal;
                    bool isSSLChecked = false;
                    if (targetCamera != null)
                    {
                        settingStatus = targetCamera.SettingStatus;
                        certStatus = targetCamera.CameraCertStatus;
                        isSSLChecked = targetCamera.IsSSLChecked;
                        if (targetCamera.CamData.IsUseSSL && CameraMgrProc.notDiplayConfirm)
                        {
                            isSSLChecked = true;
                        }
                    }
                    targetCamera = CameraMgrProc.CamFactory.CreateCameraInstance(targetCameraData.HWID, targetCameraData.FirmVersion);
                    if (targetCamera == null)
                    {
                        targetCamera = new HWID_Unknown();
                    }
                    if (CameraMgrProc.getCvList(targetCameraData.GetValidIPAddress(false, false)) != null)
                    {
                        targetCamera.IsAddingCameras = true;
                        Log.PutLog(Log.LogLevel.INFO, 0, "wsd", targetCameraData.GetValidIPAddress(false, false), "-----SSL Certificate - Yes");
                    }

                    if (targetCameraData != null && code == AdminSetManager.Code.RetNrml)
                    {
                        if (CameraMgrProc.isContainCvList(targetCameraData.AutoIP))
                        {
                            isSSLChecked = true;
                        }
                        if (CameraMgrProc.isContainCvList(targetCameraData.IPv4Address))
                        {
                            isSSLChecked = true;
                        }
                        if (CameraMgrProc.isContainCvList(targetCameraData.IPv6Address))
                        {
                            isSSLChecked = true;
                        }
                    }
                    // ReSet NotDisplayConfirm
                    CameraMgrProc.notDiplayConfirm = false;
                    //set
                    targetCamera.SettingStatus = settingStatus;
                    targetCamera.CameraCertStatus = certStatus;
                    targetCamera.IsSSLChecked = isSSLChecked;
                    targetCamera.SetModifyCameraToList(ModifyCameraToList);
                }

                if (isFactoryDefault)
                {
                    
                    targetCamera.CameraStatus = CameraBase.CameraStatusType.FactoryDefault;
                    targetCameraData.ProfileQStatus = CameraData.ProfileQStatusType.FactoryDefault;
                    targetCameraData.UserID = AppData.CommonUserID.None;
                    targetCameraData.User = string.Empty;
                    targetCameraData.Password = string.Empty;
                    targetCameraData.MacAddress = MACaddr;
                    targetCamera.CamData = targetCameraData;
                    CameraFound(targetCamera, true);
                    Log.PutLog(Log.LogLevel.INFO, 0, "wsd", targetCamera.CamData.GetValidIPAddress(false, false), "**targetCamera : FactoryDefault");

                    lock (UuidListLockObject)
                    {
                        if (UpdateCameraDataUuidList != null)
                        {
                            string updCamID = string.IsNullOrEmpty(targetCameraData.Uuid) ? targetCameraData.MacAddress : targetCameraData.Uuid;
                            if (UpdateCameraDataUuidList.Contains(updCamID))
                            {
                                if (targetCamera != null && !string.IsNullOrEmpty(ExecAppString))
                                {
                                    targetCamera.SetExecAppResult(ExecAppString, true);
                                }

                                UpdateCameraDataUuidList.Remove(updCamID);

                                if (UpdateCameraDataUuidList.Count == 0)
                                {
                                    if (UpdateCameraDataComplated != null)
                                    {
                                        UpdateCameraDataComplated();
                                    }
                                }
                            }
                            return;
                        }
                    }
                    if (CameraMgrProc.IsCameraSearching == true)
                    {
                        IsFoundFactoryDefault = true;
                    }
                    else
                    {
                        RestoreUI();
                    }
                    return;
                }

                if (targetCameraData.ProfileQStatus == CameraData.ProfileQStatusType.NotSupported)
                {
                    targetCameraData.ProfileQStatus = CameraData.ProfileQStatusType.Operational;
                }
                targetCamera.InitializeSettingCompleted += CameraInitilizeSettingCompleted;
                targetCamera.InitializeSetting(targetCameraData);
            }
        }

        public void CameraInitilizeSettingCompleted(CameraBase camera, AdminSetManager.Code code = AdminSetManager.Code.RetNrml)
        {
            camera.InitializeSettingCompleted -= CameraInitilizeSettingCompleted;

            if (CameraMgrProc.IsCanceledCameraSearching)
            {
                if (camera.IsAddingCameras == false)
                {
                    return;
                }
            }
            bool isSuccess = true;

            if (code == AdminSetManager.Code.ErrAuth)
            {
                camera.CameraStatus = CameraBase.CameraStatusType.AuthError;
                isSuccess = false;
            }
            else if (code == AdminSetManager.Code.ErrDuplicateIP)
            {
                if (CameraFound != null)
                {
                    camera.CameraStatus = CameraBase.CameraStatusType.Offline;
                    string ipAddress = camera.CamData.GetValidIPAddress(false, false);
                    Log.PutLog(Log.LogLevel.INFO, 0, "wsd", ipAddress, "*****targetCamera : Duplicate IP Address");
                    CameraFound(camera, true);
                    isSuccess = false;
                }
            }
            else if (code != AdminSetManager.Code.RetNrml)
            {
                isSuccess = false;
            }

            if (CameraFound != null && code != AdminSetManager.Code.ErrDuplicateIP)
            {
                if ((camera.CameraStatus != CameraBase.CameraStatusType.Online)
                 && (camera.CameraStatus != CameraBase.CameraStatusType.AuthError))
                {
                    camera.CameraStatus = CameraBase.CameraStatusType.Online;
                }

				// get certValidateList
				CameraMgrProc.getCvList(); //getCvList
				bool ipv6Contain = CameraMgrProc.isContainCvList(camera.CamData.IPv6Address);
				bool ipv4Contain = CameraMgrProc.isContainCvList(camera.CamData.IPv4Address);
				bool autoIPContain = CameraMgrProc.isContainCvList(camera.CamData.AutoIP);

				if (ipv6Contain || ipv4Contain || autoIPContain)
				{
					CertificateValidation cv = null;
					if (ipv6Contain)
					{
						cv = CameraMgrProc.getCvList(camera.CamData.IPv6Address);
					}
					if (ipv4Contain)
					{
						cv = CameraMgrProc.getCvList(camera.CamData.IPv4Address);
					}
					if (autoIPContain)
					{
						cv = CameraMgrProc.getCvList(camera.CamData.AutoIP);
					}
					if (cv != null)
					{
						camera.CameraCertStatus = cv.CameraCertStatus;
					}

					CameraMgrProc.removeCvList(camera.CamData.IPv6Address);
					CameraMgrProc.removeCvList(camera.CamData.IPv4Address);
					CameraMgrProc.removeCvList(camera.CamData.AutoIP);
				}

				if (camera.CameraStatus != CameraBase.CameraStatusType.AuthError)
                {
                    camera.CameraStatus = CameraBase.CameraStatusType.Online;
                    camera.SetModifyCameraToList(ModifyCameraToList);
                    camera.AbnDetectStart();
                }

                if (camera.SettingStatus == CameraBase.SettingStatusType.None)
                {
                    camera.SettingStatus = CameraBase.SettingStatusType.NoSettings;
                }

                if (UpdateCameraDataUuidList != null)
                {
                    string updCamID = string.IsNullOrEmpty(camera.CamData.Uuid) ? camera.CamData.MacAddress : camera.CamData.Uuid;
                    if (UpdateCameraDataUuidList.Contains(updCamID))
                    {
                        string execAppResult = string.IsNullOrEmpty(ExecAppString) ?
                            Utils.GetResourceString("Other_UpdateCamera") : ExecAppString;

                        camera.SetExecAppResult(execAppResult, isSuccess);
                    }
                }

                CameraFound(camera, true);
            }

            lock (UuidListLockObject)
            {
                if (UpdateCameraDataUuidList != null)
                {
                    string updCamID = string.IsNullOrEmpty(camera.CamData.Uuid) ? camera.CamData.MacAddress : camera.CamData.Uuid;
                    if (UpdateCameraDataUuidList.Contains(updCamID))
                    {
                        UpdateCameraDataUuidList.Remove(updCamID);

                        if (UpdateCameraDataUuidList.Count == 0)
                        {
                            if (UpdateCameraDataComplated != null)
                            {
                                UpdateCameraDataComplated();
                                return;
                            }
                        }
                    }
                }
                else
                {
                    if (!CameraMgrProc.IsCameraSearching)
                    {
                        RestoreUI();
                    }
                }
            }
        }

        /// <summary>
        /// callback in case camera is offline
        /// </summary>
        /// <param name="uuid">uuid</param>
        /// <param name="addrList">addrList</param>
        public void CameraOfflineByWsDiscovery(string uuid, List<string> addrList,  string modelName)
        {
            if (CameraMgrProc.IsUpdatingFromFile)
            {
                return;
            }
            bool isExisting = false;

            lock (cameraLockObject)
            {
                isExisting = cameraListForExistingCheck.ContainsKey(uuid);
                if (!CameraMgrProc.IsCameraSearching)
                { 
                    isExisting = CameraMgrProc.IsExistingCamera(uuid);
                }
            }

            if (!isExisting)
            {
                return;
            }
            if (CameraOffline != null)
            {
                CameraOffline(uuid, CameraBase.CameraStatusType.Offline);
            }
        }
        #endregion

        /// <summary>
        /// Adds cameras to the CameraCollection.CamerasToBeAddedCandidates.
        /// </summary>
        /// <param name="addMoreCount">Number of Cameras to add.</param>
        /// <returns>Number of Cameras in the buffered list</returns>
        public int AddCandidateCameras(int addMoreCount)
        {
            lock (cameraLockObject)
            {
                int totalCount = addCandidateCameraDataList.Count;
                addCount = (totalCount >= addMoreCount) ? addMoreCount : totalCount;
                finishCount = 0;
                if (addCount <= 0)
                {
                    if (UpdateCameraDataComplated != null)
                    {
                        UpdateCameraDataComplated();
                    }
                }
                CameraMgrProc.IsAddingCameras = true;
                for (int i = 0; i < addCount; i++)
                {
                    var candidate = addCandidateCameraDataList[0];
                    addCandidateCameraDataList.RemoveAt(0);
                    CameraInitilizeSetting(null, candidate);
                }
                if (totalCount > addMoreCount)
                {
                    CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_CameraCountLimit, false);
                }
                return addCandidateCameraDataList.Count;
            }
        }

        /// <summary>
        /// Adds cameras to the CollectionClose
        /// </summary>
        public void RestoreUI()
        {
            finishCount++;
            if (finishCount >= addCount)
            {
                if (UpdateCameraDataComplated != null)
                {
                    UpdateCameraDataComplated();
                }
            }
        }
    }
}
