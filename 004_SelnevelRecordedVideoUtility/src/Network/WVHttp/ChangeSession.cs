/*
 * Checks whether a session ID is still known to the camera by requesting -wvhttp-01-/session.cgi
 * with that ID and reading the whole reply. Success means the request raised no exception, and one
 * specific error reply is turned into false.
 */
using System;
using Selnevel.Common.NetWork;
using System.Net;

namespace Selnevel.RecordedVideoUtility.Network.WVHttp
{
    /// <summary>
    /// WVHttp/ChangeSessionを扱うクラスです
    /// </summary>
    public class ChangeSession : Common.NetWork.WVHttp.ChangeSession
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="connectionData">接続情報</param>
        public ChangeSession(ConnectionData connectionData)
            : base(connectionData)
        {
        }

        /// <summary>
        /// 指定したセッション情報が存在するかを判別します
        /// </summary>
        /// <param name="sessionID">指定するセッションID</param>
        /// <param name="requestSetting">コマンドリクエストの設定</param>
        /// <returns>セッションの判別結果</returns>
        public bool CheckSession(string sessionID,
            RequestSettings requestSetting)
        {
            // A null or empty ID returns false without sending any request.
            if (string.IsNullOrEmpty(sessionID))
            {
                return false;
            }

            try
            {
                // open接続
                if (this.Connect(
                    string.Concat("-wvhttp-01-/session.cgi?&s=", sessionID),
                    requestSetting ?? new RequestSettings()))
                {
                    // 応答を受信
                    this.ReadAll();
                }
            }
            catch (Exception ex)
            {
                var webException = ex as WebException;
                var httpWebResponse = webException != null ? webException.Response as HttpWebResponse : null;
                // Only a WebException that carries an HTTP 200 response and a message starting
                // with "Livescope-Status:501" counts as a missing session; every other exception
                // is rethrown, and the finally block still disconnects.
                if (httpWebResponse != null &&
                    httpWebResponse.StatusCode == HttpStatusCode.OK &&
                    webException.Message.StartsWith("Livescope-Status:501"))
                {
                    // セッションなしとして扱う
                    return false;
                }
                else
                {
                    throw ex;
                }
            }
            finally
            {
                this.Disconnect();
            }

            // Reached whenever no exception was raised, including when Connect reported false and
            // nothing was read.
            return true;
        }
    }
}
