/*
 * Extends WVHttpManager with a single camera-information stream per manager. Each start builds a
 * new CameraInformationForCameraMgr on the base connection data. It routes that object's
 * authentication-change callbacks to the base handlers and its results and exceptions to the
 * public Action fields. The current request is kept in cameraInformation so that a later start or
 * an explicit stop can cancel it. The base constructor is called with true in addition to the
 * connection data.
 */
using System;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.WVHttp;

namespace Selnevel.CameraMgrProc.Camera.Network
{
    /// <summary>
    /// カメラ管理ツール用の WebView HTTP セッション管理クラス
    /// </summary>
    public class WVHttpManagerForCameraMgr : WVHttpManager
    {
        #region Constants

        /// <summary>認証エラー</summary>
        public const int WVHTTP_ERRNO_AUTHENTICATION = 302;
        /// <summary>ファイルオープンエラー</summary>
        public const int WVHTTP_ERRNO_FILEOPEN = 405;
        /// <summary>メモリ確保エラー</summary>
        public const int WVHTTP_ERRNO_HEAPSPACE = 410;
        /// <summary>不明なエラー</summary>
        public const int WVHTTP_ERRNO_UNKNOWN = -1;

        #endregion

        #region Fields

        /// <summary>監視オープン完了</summary>
        public Action OpenCameraServerCompleted;
        /// <summary>監視オープン例外</summary>
        public Action<Exception> ControlSessionExcept;
        /// <summary>カメラ動作取得完了</summary>
        public Action<CameraInformationForCameraMgr> GetCameraInformationStreamCompleted;
        /// <summary>カメラ動作取得例外</summary>
        public Action<Exception> GetCameraInformationStreamExcept;

        /// <summary>カメラ動作取得</summary>
        private CameraInformationForCameraMgr cameraInformation;

        #endregion

        #region Public Methods

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="connectionData">コネクションデータ</param>
        public WVHttpManagerForCameraMgr(ConnectionData connectionData) : base(connectionData, true)
        {
        }

        /// <summary>
        /// カメラ動作の取得を開始します。
        /// </summary>
        /// <param name="requestSetting">リクエスト設定情報</param>
        /// <param name="type">カメラの動作タイプ</param>
        /// <param name="timeout">カメラ動作の取得タイムアウト時間</param>
        /// <returns>true:開始、false:失敗</returns>
        public bool StartGetCameraInformation(RequestSettings requestSetting, CameraInformationForCameraMgr.CameraInformationType type, int timeout)
        {
            // Cancel any previous request first. Otherwise the old protocol object would keep
            // running and keep raising results into the same Action fields alongside the new one.
            this.StopGetCameraInformationStream();

            CameraInformationForCameraMgr prot = new CameraInformationForCameraMgr(this.connectionData);
            // Authentication-method changes seen by this request go to the manager's handlers. The
            // manager's cameraAuthenticMethod and proxyAuthenticMethod are then copied into later
            // requests below.
            prot.CameraAuthenticMethodChanged += new HttpProtocol.AuthenticMethodChangedDelegate(CameraAuthenticMethodChanged);
            prot.ProxyAuthenticMethodChanged += new HttpProtocol.AuthenticMethodChangedDelegate(ProxyAuthenticMethodChanged);
            // The lambdas read the Action fields when a result arrives, not when the request
            // starts. A handler assigned after the start is still called, and an unassigned one is
            // skipped by ?. .
            prot.CameraInformationCompleted = info => this.GetCameraInformationStreamCompleted?.Invoke(info);
            prot.Except = exception => this.GetCameraInformationStreamExcept?.Invoke(exception);

            // A null argument gets default settings. A caller-supplied object is changed in place:
            // its authentication methods are overwritten on the next two lines.
            if (requestSetting == null)
            {
                requestSetting = new RequestSettings();
            }

            requestSetting.AuthenticMethodForCamera = cameraAuthenticMethod;
            requestSetting.AuthenticMethodForProxy = proxyAuthenticMethod;

            // The request is stored before it starts, and it stays stored even if
            // StartCameraInformation returns false. A later stop therefore still cancels it.
            this.cameraInformation = prot;
            return prot.StartCameraInformation(this.SessionID, null, type, timeout, requestSetting);
        }

        /// <summary>
        /// カメラ動作の取得を停止します。
        /// </summary>
        public void StopGetCameraInformationStream()
        {
            // The null check means calling stop twice, or before any start, does nothing. Clearing
            // the field afterwards keeps a later stop from cancelling the same object again.
            if (this.cameraInformation != null)
            {
                this.cameraInformation.Cancel();
                this.cameraInformation = null;
            }
        }

        #endregion
    }
}
