/*
 * Opens a session on the camera with -wvhttp-01-/open.cgi and takes the session ID from the reply.
 * The reply is read line by line up to the first empty line, and the connection is closed in a
 * finally block.
 */
using System;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.WVHttp;

namespace Selnevel.RecordedVideoUtility.Network.WVHttp
{
    /// <summary>
    /// WVHttp/ControlSessionを操作を行うクラスです。
    /// </summary>
    public class ControlSession : Common.NetWork.WVHttp.ControlSession
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="connectionData">接続情報</param>
        public ControlSession(ConnectionData connectionData)
            : base(connectionData)
        {
        }

        /// <summary>
        /// 製品にセッションを送信して、製品のセッション確認をここで行う
        /// </summary>
        /// <param name="requestSetting">コマンドリクエストの設定</param>
        /// <returns>セッション情報</returns>
        public SessionInformation OpenCameraServer(RequestSettings requestSetting)
        {
            // Stays null when Connect reports false, so the caller gets null rather than an empty
            // SessionInformation.
            SessionInformation session = null;
            try
            {
                if (this.Connect(
                    "-wvhttp-01-/open.cgi?priority=5&v=null",
                    requestSetting ?? new RequestSettings()))
                {
                    string item = string.Empty;
                    string[] delimiter = { "==", ":=" };
                    session = new SessionInformation();
                    do
                    {
                        item = this.ReadLine();
                        if (!string.IsNullOrEmpty(item))
                        {
                            // 応答メッセージに含まれるセッションIDを取得
                            string[] value = item.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
                            if (value.Length == 2 &&
                                value[0] == "s")
                            {
                                session.SessionID = value[1];
                            }
                        }
                    }
                    while (!string.IsNullOrEmpty(item));
                }
            }
            finally
            {
                this.Disconnect();
            }

            return session;
        }
    }
}
