/*
 * Holds one WebView HTTP session: its own ConnectionData, the session ID, and the last known
 * authentication methods for the camera and the proxy. CloseCameraServer creates a ControlSession
 * for each call and subscribes the two change handlers, so any method change found during the
 * request is written back into the protected fields. The next call then starts with that method.
 * The stored methods are copied into the request settings before the close is sent, and the
 * session ID is dropped afterwards.
 */
using System;

namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// WebView HTTP のセッションを管理する基底クラス
    /// </summary>
    public class WVHttpManager
    {
        /// <summary>
        /// コネクションデータ
        /// </summary>
        protected ConnectionData connectionData;

        /// <summary>
        /// カメラの認証方式
        /// </summary>
        protected RequestSettings.AuthenticMethodType cameraAuthenticMethod;

        /// <summary>
        /// プロキシの認証方式
        /// </summary>
        protected RequestSettings.AuthenticMethodType proxyAuthenticMethod;

        /// <summary>
        /// セッションID
        /// </summary>
        public string SessionID { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="connectData">コネクションデータ</param>
        public WVHttpManager(ConnectionData connectData)
        {
            // Builds its own ConnectionData from the argument instead of keeping the caller's
            // instance.
            this.connectionData = new ConnectionData(connectData);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="connectData">コネクションデータ</param>
        /// <param name="isManualAuthenticate">手動認証するかどうか</param>
        public WVHttpManager(ConnectionData connectData, bool isManualAuthenticate)
            : this(connectData)
        {
            // With manual authentication both methods start as Unknown; otherwise they keep the
            // enum's default value until a change handler sets them.
            if (isManualAuthenticate)
            {
                this.cameraAuthenticMethod = RequestSettings.AuthenticMethodType.Unknown;
                this.proxyAuthenticMethod = RequestSettings.AuthenticMethodType.Unknown;
            }
        }

        /// <summary>
        /// カメラの認証方式が変更された際に呼び出されます。
        /// </summary>
        /// <param name="authorizationType">認証方式</param>
        protected void CameraAuthenticMethodChanged(RequestSettings.AuthenticMethodType authorizationType)
        {
            this.cameraAuthenticMethod = authorizationType;
        }

        /// <summary>
        /// プロキシの認証方式が変更された際に呼び出されます。
        /// </summary>
        /// <param name="authorizationType">認証方式</param>
        protected void ProxyAuthenticMethodChanged(RequestSettings.AuthenticMethodType authorizationType)
        {
            this.proxyAuthenticMethod = authorizationType;
        }

        /// <summary>
        /// 監視クローズ
        /// </summary>
        /// <param name="requestSetting">リクエスト設定情報</param>
        /// <returns>true:成功、false:失敗</returns>
        public bool CloseCameraServer(RequestSettings requestSetting = null)
        {
            ControlSession prot = new ControlSession(this.connectionData);
            // The handlers are attached before the request, so method changes found while closing
            // are already stored when the call returns.
            prot.CameraAuthenticMethodChanged += new HttpProtocol.AuthenticMethodChangedDelegate(CameraAuthenticMethodChanged);
            prot.ProxyAuthenticMethodChanged += new HttpProtocol.AuthenticMethodChangedDelegate(ProxyAuthenticMethodChanged);

            if (requestSetting == null)
            {
                requestSetting = new RequestSettings();
            }

            // Any methods the caller put into requestSetting are overwritten by the stored ones.
            requestSetting.AuthenticMethodForCamera = this.cameraAuthenticMethod;
            requestSetting.AuthenticMethodForProxy = this.proxyAuthenticMethod;

            bool ret = prot.CloseCameraServer(this.SessionID, requestSetting);
            // The session ID is cleared whether or not the close succeeded, so a later close sends
            // a null ID.
            this.SessionID = null;
            return ret;
        }
    }
}
