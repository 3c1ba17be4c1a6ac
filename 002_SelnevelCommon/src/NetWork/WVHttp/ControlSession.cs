/*
 * Opens and closes a camera server session over the inherited HTTP connection.
 * StartOpenCameraServer turns a ControlSessionParameter into an open.cgi path and starts
 * OpenWorker on a new BackgroundWorker. OpenWorker connects, reads the reply line by line into a
 * SessionInformation, and disconnects. OpenWorkerCompleted then raises Cancelled, Except, or
 * OpenCompleted2 followed by OpenCompleted. CloseCameraServer sends close.cgi for a session ID on
 * the caller's thread. Each request runs Connect, then the reads, then Disconnect, and Disconnect
 * sits in a finally block so it also runs when a read fails.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// 監視管理クラス
    /// </summary>
    public class ControlSession : HttpProtocol
    {
        #region fields

        /// <summary> Open完了イベントのデリゲート </summary>
        public delegate void OpenCompletedDelegate();
        /// <summary> Open完了イベント </summary>
        public OpenCompletedDelegate OpenCompleted;

        /// <summary> Open完了イベントのデリゲート </summary>
        public delegate void OpenCompletedDelegate2(SessionInformation sessionInfo);
        /// <summary> Open完了イベント </summary>
        public OpenCompletedDelegate2 OpenCompleted2;
        #endregion


        #region constructors

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="connectionData">接続情報</param>
        public ControlSession(ConnectionData connectionData) : base(connectionData) { }

        #endregion


        #region methods

        /// <summary>
        /// 監視オープン(非同期通信)
        /// </summary>
        /// <param name="openParam">Open通信時に送信するパラメータ情報クラス</param>
        /// <returns>true:送信開始、false:送信失敗</returns>
        public bool StartOpenCameraServer(ControlSessionParameter openParam)
        {
            // Passing null settings makes the worker use a default RequestSettings instance when
            // it connects.
            return StartOpenCameraServer(openParam, null);
        }

        /// <summary>
        /// 監視オープン(非同期通信)
        /// </summary>
        /// <param name="openParam">Open通信時に送信するパラメータ情報クラス</param>
        /// <param name="requestSetting">リクエスト設定情報</param>
        /// <returns>true:送信開始、false:送信失敗</returns>
        public bool StartOpenCameraServer(ControlSessionParameter openParam, RequestSettings requestSetting)
        {
            // Only one open runs per instance. While the shared backgroundWorker is still busy,
            // the call returns false and starts nothing. A null parameter is rejected the same
            // way.
            if (backgroundWorker != null && backgroundWorker.IsBusy) return false;
            if (openParam == null) return false;

            // Each request gets a fresh worker, so handlers attached here never pile up on an
            // earlier worker. Cancellation support is switched on so a cancel can be requested
            // through that field.
            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new DoWorkEventHandler(OpenWorker);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OpenWorkerCompleted);

            // RunWorkerAsync takes a single argument, so both values travel in one object array.
            // OpenWorker unpacks them by position: index 0 must stay the parameter and index 1 the
            // settings.
            backgroundWorker.RunWorkerAsync(new object[] { openParam, requestSetting });

            // True only means the request was started; the outcome arrives later through the
            // completion callbacks.
            return true;
        }

        /// <summary>
        /// ワーカースレッド
        /// </summary>
        /// <param name="sender">ワーカースレッド</param>
        /// <param name="args">ワーカースレッド引数</param>
        private void OpenWorker(object sender, DoWorkEventArgs args)
        {
            object[] arguments = args.Argument as object[];
            ControlSessionParameter openParam = arguments[0] as ControlSessionParameter;
            RequestSettings requestSetting = arguments[1] as RequestSettings;
            BackgroundWorker worker = (BackgroundWorker)sender;

            try
            {
                // This runs on the worker thread. A null settings argument is replaced with a
                // default RequestSettings before connecting.
                if (this.Connect(GetOpenCommandString(openParam), (requestSetting == null ? new RequestSettings() : requestSetting)))
                {
                    string strLine = string.Empty;
                    SessionInformation sessionInfo = new SessionInformation();
                    // Reply lines put either '==' or ':=' between key and value, and both act as
                    // separators. For example, 's:=abc' splits into 's' and 'abc'.
                    string[] param = new string[] { "==", ":=" };

                    do
                    {
                        // Cancellation is checked before every read. A pending cancel stops
                        // parsing between lines and reports the run as cancelled, not as a partial
                        // result.
                        if (worker.CancellationPending)
                        {
                            args.Cancel = true;
                            break;
                        }

                        // Reading goes on until an empty or null line comes back, which ends the
                        // loop at the while condition.
                        strLine = this.ReadLine();
                        if (!string.IsNullOrEmpty(strLine))
                        {
                            // RemoveEmptyEntries drops blank pieces. Any line that does not split
                            // into exactly two parts is skipped, such as a key with no value or a
                            // value that contains a separator.
                            string[] splitLine = strLine.Split(param, StringSplitOptions.RemoveEmptyEntries);
                            if (splitLine.Length == 2)
                            {
                                // Keys starting with 'w' describe the video stream. The info
                                // object is created on the first such key, so later keys fill the
                                // same instance. Dispatch works by suffix: 'w' alone is the stream
                                // number, and 'w.0.size' is matched by '.size' whatever the index.
                                if (splitLine[0].StartsWith("w"))
                                {
                                    if (sessionInfo.VideoStreamInfoParam == null)
                                    {
                                        sessionInfo.VideoStreamInfoParam = new VideoStreamInfoParameter();
                                    }
                                    if (splitLine[0].CompareTo("w") == 0)
                                    {
                                        // int.Parse throws on non-numeric text. The exception
                                        // reaches the catch block and surfaces through Except
                                        // unless a cancel is pending, and the same holds for every
                                        // parse below.
                                        sessionInfo.VideoStreamInfoParam.StreamNumber = int.Parse(splitLine[1]);
                                    }
                                    else if (splitLine[0].EndsWith(".type"))
                                    {
                                        sessionInfo.VideoStreamInfoParam.ImageType = splitLine[1];
                                    }
                                    else if (splitLine[0].EndsWith(".size"))
                                    {
                                        // Sizes arrive as WIDTHxHEIGHT, so '640x480' gives
                                        // Size(640, 480). Any other shape is ignored and leaves
                                        // the earlier value in place.
                                        string[] sizeAry = splitLine[1].Split('x');
                                        if (sizeAry.Length == 2)
                                        {
                                            sessionInfo.VideoStreamInfoParam.ImageSize = new Size(int.Parse(sizeAry[0]), int.Parse(sizeAry[1]));
                                        }
                                    }
                                    else if (splitLine[0].EndsWith(".quality"))
                                    {
                                        sessionInfo.VideoStreamInfoParam.ImageQuality = int.Parse(splitLine[1]);
                                    }
                                    else if (splitLine[0].EndsWith(".frate"))
                                    {
                                        sessionInfo.VideoStreamInfoParam.FrameRate = int.Parse(splitLine[1]);
                                    }
                                    else if (splitLine[0].EndsWith(".crop"))
                                    {
                                        // Only the exact text 'on' turns cropping on. Any other
                                        // value, including 'ON', gives off.
                                        sessionInfo.VideoStreamInfoParam.CropMode = (splitLine[1].CompareTo("on") == 0 ? VideoStreamInfoParameter.OnOff.on : VideoStreamInfoParameter.OnOff.off);
                                    }
                                    else if (splitLine[0].EndsWith(".crop.area"))
                                    {
                                        // A key such as 'w.0.crop.area' ends in '.area', not
                                        // '.crop', so the earlier branch does not catch it. The
                                        // area is parsed here in the same WIDTHxHEIGHT form.
                                        string[] cropAreaSizeAry = splitLine[1].Split('x');
                                        if (cropAreaSizeAry.Length == 2)
                                        {
                                            sessionInfo.VideoStreamInfoParam.CropAreaSize = new Size(int.Parse(cropAreaSizeAry[0]), int.Parse(cropAreaSizeAry[1]));
                                        }
                                    }
                                }
                                else if (splitLine[0].StartsWith("s"))
                                {
                                    // Keys starting with 's' carry session data. 's' alone is the
                                    // session ID, and suffixed keys give the host, duration and
                                    // priority.
                                    if (splitLine[0].CompareTo("s") == 0)
                                    {
                                        sessionInfo.SessionID = splitLine[1];
                                    }
                                    else if (splitLine[0].EndsWith(".origin"))
                                    {
                                        sessionInfo.Host = splitLine[1];
                                    }
                                    else if (splitLine[0].EndsWith(".duration"))
                                    {
                                        sessionInfo.Duration = int.Parse(splitLine[1]);
                                    }
                                    else if (splitLine[0].EndsWith(".priority"))
                                    {
                                        sessionInfo.Priority = int.Parse(splitLine[1]);
                                    }
                                }
                                else if (splitLine[0].StartsWith("v"))
                                {
                                    // Only the bare 'v' key is kept, as raw text; other keys
                                    // starting with 'v' are ignored.
                                    if (splitLine[0].CompareTo("v") == 0)
                                    {
                                        sessionInfo.VideoStream = splitLine[1];
                                    }
                                }
                            }
                        }
                    } while (!string.IsNullOrEmpty(strLine));
                    // The result is set even if some keys never arrived. Missing fields keep their
                    // constructor defaults: empty strings, zero, and null stream info.
                    args.Result = sessionInfo;
                }
                else
                {
                    // A failed connect becomes an exception, so the completion handler reports it
                    // through Except and not as a success with no data.
                    throw new InvalidOperationException();
                }
            }
            catch
            {
                // Any failure while a cancel is pending counts as cancellation. Otherwise the
                // exception is rethrown, and BackgroundWorker hands it to OpenWorkerCompleted in
                // args.Error.
                if (worker.CancellationPending)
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
                // Disconnect runs on success, cancel and error alike, so the connection is
                // released before the completion handler runs.
                this.Disconnect();
            }
        }

        /// <summary>
        /// ワーカースレッド完了処理
        /// </summary>
        /// <param name="sender">ワーカースレッド</param>
        /// <param name="args">ワーカースレッド完了引数</param>
        private void OpenWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            // BackgroundWorker raises this on the thread whose synchronization context was current
            // at RunWorkerAsync. Cancellation is checked before errors, and an error suppresses
            // both open callbacks.
            if (args.Cancelled)
            {
                if (this.Cancelled != null)
                {
                    this.Cancelled();
                }
            }
            else if (args.Error != null)
            {
                if (this.Except != null)
                {
                    this.Except(args.Error);
                }
            }
            else
            {
                // OpenCompleted2 gets the parsed session first, then the parameterless
                // OpenCompleted runs. Either one may be unset.
                if (this.OpenCompleted2 != null)
                {
                    this.OpenCompleted2(args.Result as SessionInformation);
                }
                if (this.OpenCompleted != null)
                {
                    this.OpenCompleted();
                }
            }
        }

        /// <summary>
        /// Open通信時に送信するパラメータ情報クラスからOpen通信時のコマンド文字列を取得
        /// </summary>
        /// <param name="openParam">Open通信時に送信するパラメータ情報クラス</param>
        /// <returns>Open通信時のコマンド文字列</returns>
        protected string GetOpenCommandString(ControlSessionParameter openParam)
        {
            // Builds the open request path, with parameters in the order priority, v, w, type.
            // isParamHead records whether a parameter has been written yet, so only later ones get
            // a leading '&'.
            string command = "-wvhttp-01-/open.cgi?";
            
            bool isParamHead = true;
            if (openParam != null)
            {
                // Priority starts at -1 in ControlSessionParameter, so it is sent only when set to
                // a positive value.
                if (openParam.Priority > 0)
                {
                    command += "priority=" + openParam.Priority.ToString();
                    isParamHead = false;
                }
                if (openParam.VidType != null)
                {
                    if (!isParamHead) command += "&";
                    isParamHead = false;

                    // Here v is written whenever VidType is set, even with no dimensions, giving
                    // just 'v=' plus the type text.
                    command += "v=" + openParam.VidType.Type.ToString();
                    // The video spec is TYPE:WIDTHxHEIGHT:QUALITY:FRAMERATE, with empty slots
                    // keeping later fields in place. Width 640, Height 480, Q 0 and FrameRate 10
                    // give ':640x480::10' after the type; Q 50 alone gives '::50'.
                    if (openParam.VidType.Width > 0 || openParam.VidType.Height > 0 || openParam.VidType.Q > 0 || openParam.VidType.FrameRate > 0)
                    {
                        command += ":";
                        if (openParam.VidType.Width > 0)
                        {
                            command += openParam.VidType.Width.ToString();
                        }
                    }
                    if (openParam.VidType.Height > 0 || openParam.VidType.Q > 0 || openParam.VidType.FrameRate > 0)
                    {
                        if (openParam.VidType.Height > 0)
                        {
                            command += "x" + openParam.VidType.Height.ToString();
                        }
                    }
                    if (openParam.VidType.Q > 0 || openParam.VidType.FrameRate > 0)
                    {
                        command += ":";
                        if (openParam.VidType.Q > 0)
                        {
                            command += openParam.VidType.Q.ToString();
                        }
                    }
                    if (openParam.VidType.FrameRate > 0)
                    {
                        command += ":" + openParam.VidType.FrameRate.ToString();
                    }
                }
                // A StreamNumber of -1 or less leaves the stream part out, while 0 is sent. Stream
                // 2 with frame rate 15 adds 'w=2&w.2.frate=15'.
                if (openParam.VideoStreamInfoParam != null && openParam.VideoStreamInfoParam.StreamNumber > -1)
                {
                    if (!isParamHead) command += "&";
                    isParamHead = false;

                    command += "w=" + openParam.VideoStreamInfoParam.StreamNumber.ToString();
                    if (openParam.VideoStreamInfoParam.FrameRate > 0)
                    {
                        command += "&w." + openParam.VideoStreamInfoParam.StreamNumber.ToString() + ".frate=" + openParam.VideoStreamInfoParam.FrameRate.ToString();
                    }
                }

                // A type is written when OpnType is set. With OpnType None, it is written only if
                // OpnTypeString has text.
                if (openParam.OpnType != ControlSessionParameter.OpenType.None || !string.IsNullOrEmpty(openParam.OpnTypeString))
                {
                    string opnType = string.Empty;
                    // Mask, Preset and MD all map to 'type=st', and IDC maps to 'type=st:va'. Only
                    // None reaches the default, which sends OpnTypeString as given, so a set
                    // OpnType overrides the string.
                    switch (openParam.OpnType)
                    {
                        case ControlSessionParameter.OpenType.Panorama:
                            opnType = "type=panorama"; break;
                        case ControlSessionParameter.OpenType.Admin:
                            opnType = "type=admin"; break;
                        case ControlSessionParameter.OpenType.Mask:
                        case ControlSessionParameter.OpenType.Preset:
                        case ControlSessionParameter.OpenType.MD:
                            opnType = "type=st"; break;
                        case ControlSessionParameter.OpenType.IDC:
                            opnType = "type=st:va"; break;
                        default:
                            opnType = "type=" + openParam.OpnTypeString; break;
                    }
                    if (!string.IsNullOrEmpty(opnType))
                    {
                        if (!isParamHead) command += "&";
                        isParamHead = false;

                        command += opnType;
                    }
                }
            }

            // With a null parameter the bare prefix is returned, ending in '?' with no query.
            return command;
        }
        #endregion


        #region Close

        /// <summary>
        /// 監視クローズ(同期通信)
        /// </summary>
        /// <param name="sessionID">セッションID</param>
        /// <returns>true:成功、false:失敗</returns>
        public bool CloseCameraServer(string sessionID)
        {
            return CloseCameraServer(sessionID, null);
        }

        /// <summary>
        /// 監視クローズ(同期通信)
        /// </summary>
        /// <param name="sessionID">セッションID</param>
        /// <param name="requestSetting">リクエスト設定情報</param>
        /// <returns>true:成功、false:失敗</returns>
        public bool CloseCameraServer(string sessionID, RequestSettings requestSetting)
        {
            // A null or empty ID returns false without connecting.
            if (string.IsNullOrEmpty(sessionID)) return false;

            try
            {
                // This runs synchronously on the caller's thread, using the same inherited
                // connection methods as the open worker. Null settings fall back to defaults.
                if (this.Connect("-wvhttp-01-/close.cgi?s=" + sessionID, (requestSetting == null ? new RequestSettings() : requestSetting)))
                {
                    // The reply body is read in full and discarded; what counts is getting through
                    // it without an exception.
                    this.ReadAll();
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                // Any exception from connect or read becomes false and does not propagate.
                return false;
            }
            finally
            {
                this.Disconnect();
            }

            // True means the connect succeeded and the reply was read without error. It does not
            // mean the reply confirmed the close.
            return true;
        }
        #endregion
    }
}
