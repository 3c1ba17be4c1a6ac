using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Selnevel.Common;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.WVHttp;

namespace Selnevel.RecordedVideoUtility.Network.WVHttp
{
    public class WVHttpManagerForRecordedVideoUtility : WVHttpManager
    {
        #region Public Methods

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="connectionData">The connection data.</param>
        public WVHttpManagerForRecordedVideoUtility(ConnectionData connectionData) : base(connectionData, true)
        {
        }

        /// <summary>
        /// Open the camera server.
        /// </summary>
        /// <param name="requestSetting">The request setting.</param>
        /// <returns>true if succeeded and false if otherwise.</returns>
        public bool OpenCameraServer(RequestSettings requestSetting = null)
        {
            ControlSession prot = new ControlSession(this.connectionData);
            prot.CameraAuthenticMethodChanged += new HttpProtocol.AuthenticMethodChangedDelegate(CameraAuthenticMethodChanged);
            prot.ProxyAuthenticMethodChanged += new HttpProtocol.AuthenticMethodChangedDelegate(ProxyAuthenticMethodChanged);

            if (requestSetting == null)
            {
                requestSetting = new RequestSettings();
            }

            requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
            requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;

            SessionInformation res = prot.OpenCameraServer(requestSetting);
            if (res != null)
            {
                this.SessionID = res.SessionID;
            }

            return res != null;
        }

        /// <summary>
        /// Get the HWID.
        /// </summary>
        /// <param name="requestSetting">The request setting.</param>
        /// <returns>The getted HWID.</returns>
        public string GetHWID(RequestSettings requestSetting = null)
        {
            CameraInformation prot = new CameraInformation(this.connectionData);
            prot.CameraAuthenticMethodChanged += new HttpProtocol.AuthenticMethodChangedDelegate(CameraAuthenticMethodChanged);
            prot.ProxyAuthenticMethodChanged += new HttpProtocol.AuthenticMethodChangedDelegate(ProxyAuthenticMethodChanged);

            if (requestSetting == null)
            {
                requestSetting = new RequestSettings();
            }

            requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
            requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;

            return prot.GetHWID(requestSetting);
        }

        /// <summary>
        /// Get the SD card mount status.
        /// </summary>
        /// <param name="requestSetting">The request setting.</param>
        /// <returns>The status.</returns>
        public int GetSDCardMountStatus(RequestSettings requestSetting = null)
        {
            CameraInformation prot = new CameraInformation(this.connectionData);
            prot.CameraAuthenticMethodChanged += new HttpProtocol.AuthenticMethodChangedDelegate(CameraAuthenticMethodChanged);
            prot.ProxyAuthenticMethodChanged += new HttpProtocol.AuthenticMethodChangedDelegate(ProxyAuthenticMethodChanged);

            if (requestSetting == null)
            {
                requestSetting = new RequestSettings();
            }

            requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
            requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;

            return prot.GetSDCardMountStatus(requestSetting);
        }

        /// <summary>
        /// Check the session.
        /// </summary>
        /// <param name="requestSetting">The request setting.</param>
        /// <returns>true if succeeded and false if otherwise.</returns>
        public bool CheckSession(RequestSettings requestSetting = null)
        {
            ChangeSession prot = new ChangeSession(this.connectionData);
            prot.CameraAuthenticMethodChanged += new HttpProtocol.AuthenticMethodChangedDelegate(CameraAuthenticMethodChanged);
            prot.ProxyAuthenticMethodChanged += new HttpProtocol.AuthenticMethodChangedDelegate(ProxyAuthenticMethodChanged);

            if (requestSetting == null)
            {
                requestSetting = new RequestSettings();
            }

            requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
            requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;

            return prot.CheckSession(this.SessionID, requestSetting);
        }

        /// <summary>
        /// Lock the exmem.
        /// </summary>
        /// <param name="requestSetting">The request setting.</param>
        /// <returns>Error code.</returns>
        public Exmem.ErrorCode LockExMem(RequestSettings requestSetting = null)
        {
            Exmem prot = new Exmem(this.connectionData);

            if (requestSetting == null)
            {
                requestSetting = new RequestSettings();
            }

            requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
            requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;

            return prot.Lock(this.SessionID, requestSetting);
        }

        /// <summary>
        /// Unlock the exmem.
        /// </summary>
        /// <param name="requestSetting">The request setting.</param>
        /// <returns>true if succeeded and false if otherwise.</returns>
        public bool UnlockExMem(RequestSettings requestSetting = null)
        {
            Exmem prot = new Exmem(this.connectionData);

            if (requestSetting == null)
            {
                requestSetting = new RequestSettings();
            }

            requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
            requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;

            return prot.Unlock(this.SessionID, requestSetting);
        }

        /// <summary>
        /// Send ack the exmem.
        /// </summary>
        /// <param name="requestSetting">The request setting.</param>
        /// <returns>true if succeeded and false if otherwise.</returns>
        public bool SendAckExMem(RequestSettings requestSetting = null)
        {
            Exmem prot = new Exmem(this.connectionData);

            if (requestSetting == null)
            {
                requestSetting = new RequestSettings();
            }

            requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
            requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;

            return prot.Ack(this.SessionID, requestSetting);
        }
 

        /// <summary>
        /// Get the file list.
        /// </summary>
        /// <param name="fileList">The file list.</param>
        /// <param name="requestSetting">The request setting.</param>
        /// <param name="worker">The background worker.</param>
        /// <returns>Error code.</returns>
        public Exmem.ErrorCode GetFileListExMem(out List<string> fileList, RequestSettings requestSetting = null, DateTime? startDate = null, DateTime? endDate = null, BackgroundWorker worker = null)
        {
            Exmem prot = new Exmem(this.connectionData);

            if (requestSetting == null)
            {
                requestSetting = new RequestSettings();
            }

            requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
            requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;

            return prot.GetFileList(out fileList, this.SessionID, requestSetting, startDate, endDate, worker);
        }

        /// <summary>
        /// Find the file.
        /// </summary>
        /// <param name="imageId">The image ID.</param>
        /// <param name="imageData">The image data.</param>
        /// <param name="requestSetting">The HTTP protocol request setting.</param>
        /// <returns> true if find file, false if otherwise</returns>
        public bool GetFileExMem(String imageId, ref byte[] imageData, RequestSettings requestSetting = null)
        {
            Exmem prot = new Exmem(this.connectionData);
         
            if (requestSetting == null)
            {
                requestSetting = new RequestSettings();
            }

            requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
            requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;

            return prot.GetFile(imageId, ref imageData, this.SessionID, requestSetting);
        }

        /// <summary>
        /// Delete the file from exmem
        /// </summary>
        /// <param name="imageId">The image ID.</param>
        /// <param name="requestSetting">The HTTP protocol request setting.</param>
        /// <returns>true if succeed, otherwise false</returns>
        public bool DeleteFileExMem(String imageId, RequestSettings requestSetting = null)
        {
            Exmem prot = new Exmem(this.connectionData);

            if (requestSetting == null)
            {
                requestSetting = new RequestSettings();
            }

            requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
            requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;

            return prot.DeleteFile(imageId, this.SessionID, requestSetting);
        }

        /// <summary>
        /// Delete the file from exmem
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <param name="requestSetting">The HTTP protocol request setting.</param>
        /// <returns>true if succeed, otherwise false</returns>
        public bool DeleteFileExMem(DateTime startTime, DateTime endTime, RequestSettings requestSetting = null)
        {
            Exmem prot = new Exmem(this.connectionData);

            if (requestSetting == null)
            {
                requestSetting = new RequestSettings();
            }

            requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
            requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;

            return prot.DeleteFile(startTime, endTime, this.SessionID, requestSetting);
        }

        #endregion




    }
}
