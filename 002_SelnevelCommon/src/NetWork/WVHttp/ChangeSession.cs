/*
 * Asks a WVHttp server to open or change a session on a BackgroundWorker, parses the key/value
 * lines it answers with into a SessionInformation, and reports the outcome through a delegate or
 * the base class's events. StartChangeSession rejects a null parameter or an already running
 * worker, then starts the worker. The worker builds a query with GetOpenCommandString, calls
 * Connect, reads lines until the first empty one, and always calls Disconnect afterwards.
 * ChangeSessionWorkerCompleted then raises exactly one of Cancelled, Except or
 * ChangeSessionCompleted. The backgroundWorker field comes from the base class, so one instance
 * runs only one request at a time.
 */
using System;
using System.ComponentModel;

namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// セッション制御
    /// </summary>
    public class ChangeSession : HttpProtocol
    {
        /// <summary>
        /// Called with the parsed session information when the worker ends without cancellation or
        /// error. If Connect returned false, no result was set, so this receives null.
        /// </summary>
        public ChangeSessionCompletedDelegate ChangeSessionCompleted;

        /// <summary>
        /// The connection data goes to the base class, whose Connect, ReadLine and Disconnect this
        /// class uses.
        /// </summary>
        public ChangeSession(ConnectionData connectionData)
            : base(connectionData)
        {
        }

        /// <summary>
        /// 開始
        /// </summary>
        /// <param name="sessionParam">パラメータ</param>
        /// <returns>開始有無</returns>
        public bool StartChangeSession(ControlSessionParameter sessionParam)
        {
            // A null setting is allowed; the worker replaces it with a new RequestSettings.
            return StartChangeSession(sessionParam, null);
        }

        /// <summary>
        /// 開始
        /// </summary>
        /// <param name="sessionParam">パラメータ</param>
        /// <param name="requestSetting">通信部の設定</param>
        /// <returns>開始有無</returns>
        public bool StartChangeSession(ControlSessionParameter sessionParam, RequestSettings requestSetting)
        {
            // Refuses a second start while the previous worker is still busy; false tells the
            // caller nothing was queued.
            if (backgroundWorker != null && backgroundWorker.IsBusy)
            {
                return false;
            }

            // A null parameter is rejected before any worker exists, so no event will follow.
            if (sessionParam == null)
            {
                return false;
            }

            // A new worker is created for each call, and its handlers are attached before
            // RunWorkerAsync so the completion cannot be missed.
            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new DoWorkEventHandler(ChangeSessionWorker);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ChangeSessionWorkerCompleted);
            // RunWorkerAsync takes a single argument, so both values are packed into an array; the
            // worker unpacks them by index 0 and 1.
            backgroundWorker.RunWorkerAsync(new object[] { sessionParam, requestSetting });

            return true;
        }

        /// <summary>
        /// スレッド処理本体
        /// </summary>
        /// <param name="sender">処理させたSender</param>
        /// <param name="args">引数(セッションパラメータ)</param>
        private void ChangeSessionWorker(object sender, DoWorkEventArgs args)
        {
            // The index order must match the array built in StartChangeSession.
            object[] paramArray = args.Argument as object[];
            ControlSessionParameter sessionParam = paramArray[0] as ControlSessionParameter;
            RequestSettings requestSetting = paramArray[1] as RequestSettings;

            // 処理させたSenderを取得
            BackgroundWorker backgroundWorker = (BackgroundWorker)sender;

            try
            {
                // 切り替え
                if (Connect(GetOpenCommandString(sessionParam), requestSetting == null ? new RequestSettings() : requestSetting))
                {
                    // Every returned line is either ignored or merged into this one object; the
                    // loop condition also reads this value.
                    string responseValue = string.Empty;
                    SessionInformation sessionInfo = new SessionInformation();

                    // 解析文字
                    string[] split = new string[] { "==", ":=" };

                    // Reads at least one line and stops at the first null or empty line, which
                    // ends the response. Cancellation is checked before every read. A line splits
                    // on "==" or ":=", so "w.0.size:=640x480" gives the key "w.0.size" and the
                    // value "640x480"; lines with any other part count, such as "v==", are
                    // skipped.
                    do
                    {
                        // スレッドが中断されているか確認
                        if (backgroundWorker.CancellationPending)
                        {
                            // 中断
                            args.Cancel = true;
                            break;
                        }

                        // A blocking read from the base connection.
                        responseValue = ReadLine();

                        // nullでない場合
                        if (!string.IsNullOrEmpty(responseValue))
                        {
                            // 文字列分割
                            string[] splitString = responseValue.Split(split, StringSplitOptions.RemoveEmptyEntries);

                            // 分割数を確認
                            if (splitString.Length == 2)
                            {
                                // VIDEO
                                if (splitString[0].StartsWith("w"))
                                {
                                    // NULLの場合
                                    if (sessionInfo.VideoStreamInfoParam == null)
                                    {
                                        // インスタンス生成
                                        sessionInfo.VideoStreamInfoParam = new VideoStreamInfoParameter();
                                    }

                                    // ビデオストリーム番号
                                    if (splitString[0].CompareTo("w") == 0)
                                    {
                                        // Only the exact key "w" sets the stream number. A
                                        // non-numeric value makes int.Parse throw, and the
                                        // exception reaches Except unless a cancel is pending.
                                        sessionInfo.VideoStreamInfoParam.StreamNumber = int.Parse(splitString[1]);
                                    }
                                    // 画像タイプ
                                    else if (splitString[0].EndsWith(".type"))
                                    {
                                        // Video keys are matched by suffix only, so the values of
                                        // several streams are written into the same object and the
                                        // last one wins.
                                        sessionInfo.VideoStreamInfoParam.ImageType = splitString[1];
                                    }
                                    // 画像サイズ
                                    else if (splitString[0].EndsWith(".size"))
                                    {
                                        // "640x480" becomes width 640 and height 480; a value
                                        // without exactly one 'x' leaves ImageSize unchanged.
                                        string[] size = splitString[1].Split(new char[] { 'x' });
                                        if (size.Length == 2)
                                        {
                                            sessionInfo.VideoStreamInfoParam.ImageSize = new System.Windows.Size(int.Parse(size[0]), int.Parse(size[1]));
                                        }
                                    }
                                    // 画像品質
                                    else if (splitString[0].EndsWith(".quality"))
                                    {
                                        // Any key that starts with "w" has already created
                                        // VideoStreamInfoParam, even when no branch below matches
                                        // it.
                                        sessionInfo.VideoStreamInfoParam.ImageQuality = int.Parse(splitString[1]);
                                    }
                                    // 更新フレームレート
                                    else if (splitString[0].EndsWith(".frate"))
                                    {
                                        sessionInfo.VideoStreamInfoParam.FrameRate = int.Parse(splitString[1]);
                                    }
                                    // クロッピングモード
                                    else if (splitString[0].EndsWith(".crop"))
                                    {
                                        // Only the exact text "on" gives on; any other value gives
                                        // off.
                                        sessionInfo.VideoStreamInfoParam.CropMode = splitString[1].CompareTo("on") == 0 ? VideoStreamInfoParameter.OnOff.on : VideoStreamInfoParameter.OnOff.off;
                                    }
                                    // クロッピング領域
                                    else if (splitString[0].EndsWith(".crop.area"))
                                    {
                                        // A key such as "w.0.crop.area" ends with ".area", not
                                        // ".crop", so it passes the earlier branch and gets here.
                                        string[] size = splitString[1].Split(new char[] { 'x' });
                                        if (size.Length == 2)
                                        {
                                            sessionInfo.VideoStreamInfoParam.CropAreaSize = new System.Windows.Size(int.Parse(size[0]), int.Parse(size[1]));
                                        }
                                    }
                                }
                                // SESSION
                                else if (splitString[0].StartsWith("s"))
                                {
                                    // Only priority is read under the "s" prefix; the exact key
                                    // "s" does not end with ".priority" and is ignored.
                                    if (splitString[0].EndsWith(".priority"))
                                    {
                                        sessionInfo.Priority = int.Parse(splitString[1]);
                                    }
                                }
                                // Special (V)
                                else if (splitString[0].StartsWith("v") && splitString[0].CompareTo("v").Equals(0))
                                {
                                    // Only the exact key "v" is stored, as raw text.
                                    sessionInfo.VideoStream = splitString[1];
                                }
                            }
                        }
                    } while (!string.IsNullOrEmpty(responseValue));

                    // セッション情報
                    args.Result = sessionInfo;
                }
            }
            catch
            {
                // An exception raised while a cancel is pending becomes a cancellation. Any other
                // exception is rethrown, and BackgroundWorker passes it to the completion handler
                // as args.Error.
                if (backgroundWorker.CancellationPending)
                {
                    args.Cancel = true;
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                // 切断を試みる
                Disconnect();
            }
        }

        /// <summary>
        /// スレッドの処理が完了時に呼ばれるイベント
        /// </summary>
        /// <param name="sender">処理させたSender</param>
        /// <param name="args">処理の結果</param>
        private void ChangeSessionWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            // Cancellation is checked first, then error. Result is read only when neither is set,
            // because reading it otherwise would throw.
            if (args.Cancelled)
            {
                // キャンセル通知
                if (Cancelled != null)
                {
                    Cancelled();
                }
            }
            else if (args.Error != null)
            {
                // 呼び出し元への通知
                if (Except != null)
                {
                    Except(args.Error);
                }
            }
            else 
            {
                if (ChangeSessionCompleted != null)
                {
                    ChangeSessionCompleted((SessionInformation)args.Result);
                }
            }
        }

        /// <summary>
        /// コマンド文字列生成
        /// </summary>
        /// <param name="sessionParam">パラメータ</param>
        /// <returns>コマンド文字列</returns>
        private string GetOpenCommandString(ControlSessionParameter sessionParam)
        {
            // The "?" is always present, even when no parameter follows.
            string commandStr = "-wvhttp-01-/session.cgi?";
            // Stays true until the first parameter is written; each later parameter checks it to
            // decide whether it needs an "&" first.
            bool doConnect = true;

            if (sessionParam != null)
            {
                // sパラメータ
                if (!string.IsNullOrEmpty(sessionParam.SessionID))
                {
                    commandStr += "s=" + sessionParam.SessionID;
                    doConnect = false;
                }

                // priorityパラメータ
                if (sessionParam.Priority > 0)
                {
                    if (!doConnect)
                    {
                        commandStr += "&";
                    }
                    doConnect = false;

                    // Priority is sent only when it is positive; 0 or less leaves the server
                    // default.
                    commandStr += "priority=" + sessionParam.Priority.ToString();
                }

                // vパラメータ
                if (sessionParam.VidType != null)
                {
                    if (!doConnect)
                    {
                        commandStr += "&";
                    }
                    doConnect = false;

                    // Type
                    commandStr += "v=" + sessionParam.VidType.Type.ToString();

                    // Width,Height,Q,FrameRate
                    if (sessionParam.VidType.Width > 0 || sessionParam.VidType.Height > 0 || sessionParam.VidType.Q > 0 || sessionParam.VidType.FrameRate > 0)
                    {
                        // Width, height, quality and rate fill fixed slots, and an empty slot
                        // keeps its separator. For example, Width 640, Height 480, Q 0 and
                        // FrameRate 5 append ":640", "x480", ":" and ":5", giving "v=" and the
                        // type followed by ":640x480::5".
                        commandStr += ":";
                        if (sessionParam.VidType.Width > 0)
                        {
                            commandStr += sessionParam.VidType.Width.ToString();
                        }
                    }
                    if (sessionParam.VidType.Height > 0 || sessionParam.VidType.Q > 0 || sessionParam.VidType.FrameRate > 0)
                    {
                        if (sessionParam.VidType.Height > 0)
                        {
                            commandStr += "x" + sessionParam.VidType.Height.ToString();
                        }
                    }
                    if (sessionParam.VidType.Q > 0 || sessionParam.VidType.FrameRate > 0)
                    {
                        commandStr += ":";
                        if (sessionParam.VidType.Q > 0)
                        {
                            commandStr += sessionParam.VidType.Q.ToString();
                        }
                    }
                    // Frame Rete
                    if (sessionParam.VidType.FrameRate > 0)
                    {
                        commandStr += ":" + sessionParam.VidType.FrameRate.ToString();
                    }
                }

                // wパラメータ
                if (sessionParam.VideoStreamInfoParam != null && sessionParam.VideoStreamInfoParam.StreamNumber > -1)
                {
                    // StreamNumber 0 counts as a stream; only a negative number leaves out the w
                    // parameter.
                    if (!doConnect)
                    {
                        commandStr += "&";
                    }
                    doConnect = false;

                    // Width,Height,Q,FrameRate
                    commandStr += "w=" + sessionParam.VideoStreamInfoParam.StreamNumber.ToString();
                    if (sessionParam.VideoStreamInfoParam.FrameRate > 0)
                    {
                        // The frame rate goes out as its own key tied to the stream, for example
                        // "&w.2.frate=10".
                        commandStr += "&w." + sessionParam.VideoStreamInfoParam.StreamNumber.ToString() + ".frate=" + sessionParam.VideoStreamInfoParam.FrameRate.ToString();
                    }
                }
            }

            // With SessionID "12" and Priority 3 and nothing else set, this returns
            // "-wvhttp-01-/session.cgi?s=12&priority=3".
            return commandStr;
        }

        /// <summary>
        /// The handler type for ChangeSessionCompleted; it receives the parsed session information.
        /// </summary>
        public delegate void ChangeSessionCompletedDelegate(SessionInformation sessionInfo);
    }
}
