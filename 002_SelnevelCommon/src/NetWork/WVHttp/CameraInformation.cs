/*
 * Queries a camera's info.cgi endpoint through the HttpProtocol base connection, either once or as
 * a long-running stream of multipart updates, and keeps the latest timestamp and information text
 * in lastContents. StartCameraInformation hands a copied RequestInfo and the settings to a new
 * BackgroundWorker. CameraInformationWorker builds the command with GetCommandString, reads the
 * response and updates lastContents. The worker's progress and completion events then raise the
 * callbacks. Callers read values from the stored text with GetLastCameraInformation,
 * GetLastCameraInformationArray and GetLastTimestampDouble, which look for "name==value" or
 * "name:=value" lines and convert the value with ChangeTypeFromString. Each instance runs one
 * request at a time, because a busy worker makes the start call return false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.ComponentModel;
using System.Collections;
using System.Reflection;
using System.Windows;
using static Selnevel.Common.NetWork.HttpProtocol;
using System.Security.Authentication;

/// <summary>カメラ情報取得機能を実装するHTTPプロトコルステップの実装が含まれます。</summary>
namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>カメラ情報取得機能を実装するHTTPプロトコルステップのクラスです。</summary>
    public class CameraInformation : HttpProtocol
    {
        #region 定数定義
        /// <summary>カメラ制御権状態の列挙型です。</summary>
        public enum CameraOperator
        {
            /// <summary>未チェック状態です。</summary>
            Unknown = 0,
            /// <summary>自身の要求が反映された状態です。</summary>
            Me,
            /// <summary>別の端末の要求が反映された状態です。</summary>
            AnotherClient
        }
        /// <summary>カメラ情報取得機能を実装するHTTPプロトコルステップのカメラ情報取得機能 チェック動作パターンの列挙型です。</summary>
        public enum CameraInformationType
        {
            /// <summary>要求無しでカメラ情報問い合わせを実行します。</summary>
            None = 0,
            /// <summary>情報変更検知のためのカメラ情報問い合わせを実行します。</summary>
            Stream
        }
        #endregion

        #region イベント/デリゲート宣言
        /// <summary>カメラ情報取得結果の受信が完了したときに送信されるデリゲートです。</summary>
        /// <param name="cameraInfo">カメラ情報取得のインスタンスです。</param>
        public delegate void InfoCompletedDelegate(CameraInformation cameraInfo);
        /// <summary>カメラ情報取得結果のデリゲートのインスタンスです。</summary>
        public InfoCompletedDelegate CameraInformationCompleted;

        /// <summary>カメラ情報取得結果（Rawデータ）の受信が完了したときに送信されるデリゲートです。</summary>
        /// <param name="cameraInfo">受信したRawデータです。</param>
        public delegate void InfoForRawStreamCompletedDelegate(string cameraInfo);
        /// <summary>カメラ情報取得（Rawデータ）結果のデリゲートのインスタンスです。</summary>
        public InfoForRawStreamCompletedDelegate CameraInformationForRawStreamCompleted;
        #endregion

        #region ローカル変数宣言とコンストラクタ

        /// <summary>前回取得したカメラ情報の内容です。</summary>
        Contents lastContents;

        /// <summary>
        /// CameraInformationクラスのデフォルトコンストラクタです。
        /// 親クラスのコンストラクタを呼び出し、インスタンスの初期化処理を行います。
        /// </summary>
        /// <param name="connectionData">カメラ接続データ管理のインスタンスです。</param>
        public CameraInformation(ConnectionData connectionData)
            : base(connectionData)
        {
            // Starts with an empty timestamp and empty text. Until the first response arrives,
            // GetLastTimestampDouble returns -1 and both lookup methods find no line.
            lastContents = new Contents();
        }
        #endregion

        #region 前回値取得のメソッド

        /// <summary>カメラ情報タイムスタンプをdouble型で返却します。</summary>
        /// <returns>double型で変換されたカメラ情報タイムスタンプです。</returns>
        public double GetLastTimestampDouble()
        {
            // 変換に失敗した場合は-1を返却する
            double result;
            // Parses with the current culture's number format. The initial empty timestamp, or any
            // text that is not a number, gives -1.
            if (!double.TryParse(lastContents.Timestamp, out result))
            {
                result = -1;
            }

            return result;
        }

        /// <summary>
        /// カメラ情報から指定された情報を抽出しその値を返却します。
        /// </summary>
        /// <param name="parameter">候補値取得のためのカメラ情報パラメータです。</param>
        /// <param name="type">カメラ情報パラメータの方の型情報です。</param>
        /// <param name="camOperator">カメラ情報の制御権状態です。</param>
        /// <returns>
        /// カメラ情報パラメータを元に抽出された候補値の結果です。
        /// </returns>
        public object GetLastCameraInformation(string parameter, Type type, out CameraOperator camOperator)
        {
            // The stored text is split on line feeds, and empty lines are dropped. Each remaining
            // line is compared by prefix with the parameter name.
            String[] names = this.lastContents.Information.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
            // Set before the search, so the out value is Unknown whenever no line yields a value.
            camOperator = CameraOperator.Unknown;

            foreach (string name in names)
            {
                //該当行があれば結果を返す
                if (name.StartsWith(parameter))
                {
                    //== or :=の判定
                    string temp = name.Substring(parameter.Length, 2);
                    string result = null;
                    // "==" marks a value that reflects this client's own request. The value is
                    // everything after the operator, so parameter "p" with line "p==on" gives "on"
                    // and Me.
                    if (temp.CompareTo("==") == 0)
                    {
                        camOperator = CameraOperator.Me;
                        result = name.Substring(parameter.Length + "==".Length);
                    }
                    else if (temp.CompareTo(":=") == 0)
                    {
                        // ":=" is reported as AnotherClient only after a stream has set
                        // CanSpecifyOperator. Before that the operator stays Unknown, but the
                        // value is still returned.
                        camOperator = lastContents.CanSpecifyOperator ? CameraOperator.AnotherClient : CameraOperator.Unknown;

                        result = name.Substring(parameter.Length + ":=".Length);
                    }

                    // Stays null when the prefix is followed by something other than an operator.
                    // For example, parameter "p" against line "p.x==5" reads ".x", so the loop
                    // moves on instead of returning a value for a different name.
                    if (result != null)
                    {
                        // The first line that yields a value wins, and the method returns even
                        // when the conversion gives null.
                        return ChangeTypeFromString(result, type);
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// カメラ情報から指定された情報を抽出しその値を返却します。
        /// </summary>
        /// <param name="parameters">候補値取得のためのカメラ情報パラメータです。</param>
        /// <param name="types">カメラ情報パラメータの方の型情報です。</param>
        /// <param name="camOperators">カメラ情報の情報制御権状態です。</param>
        /// <returns>カメラ情報パラメータを元に抽出された候補値の結果です。</returns>
        public object[] GetLastCameraInformationArray(string[] parameters, Type[] types, out CameraOperator[] camOperators)
        {
            // If either array is null or their lengths differ, both the return value and
            // camOperators are null, so callers must check before indexing.
            if (parameters == null || types == null || parameters.Length != types.Length)
            {
                camOperators = null;
                return null;
            }

            string[] names = this.lastContents.Information.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);

            // Every slot starts as null and every operator as Unknown (the enum's zero value). A
            // parameter that matches no line keeps these values.
            object[] results = new object[parameters.Length];
            camOperators = new CameraOperator[parameters.Length];
            // Unlike the single lookup, the search never stops early. Every line is checked
            // against every parameter, so when several lines match one parameter, the last one
            // overwrites the result and the operator.
            foreach (string name in names)
            {
                for (int i = 0; i < parameters.Length; i++)
                {
                    //該当行があれば結果を返す
                    if (name.StartsWith(parameters[i]))
                    {
                        //== or :=の判定
                        string temp = name.Substring(parameters[i].Length, 2);
                        string result = null;
                        if (temp.CompareTo("==") == 0)/* EQUAL sign */
                        {
                            camOperators[i] = CameraOperator.Me;
                            result = name.Substring(parameters[i].Length + "==".Length);
                        }
                        else if (temp.CompareTo(":=") == 0)/* different */
                        {
                            camOperators[i] = lastContents.CanSpecifyOperator ? CameraOperator.AnotherClient : CameraOperator.Unknown;

                            result = name.Substring(parameters[i].Length + ":=".Length);
                        }

                        if (result != null)
                        {
                            // A failed conversion stores null here, while the operator already set
                            // for this slot is kept.
                            results[i] = ChangeTypeFromString(result, types[i]);
                        }
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// 指定された文字列を指定された型情報の型に変換し返却します。
        /// </summary>
        /// <param name="str">型情報で変換したい文字列です。</param>
        /// <param name="type">変換先の型情報です。</param>
        /// <returns>変換結果の格納先です。</returns>
        private object ChangeTypeFromString(string str, Type type)
        {
            try
            {
                // Each branch returns null instead of throwing when the text does not fit the
                // requested type. The outer catch turns parse exceptions into null as well.
                if (type.Equals(typeof(bool)))
                {
                    // Only these four exact lowercase words are accepted, so "On" or "1" gives
                    // null, not false.
                    switch (str)
                    {
                        case "enabled":
                        case "on":
                            return true;

                        case "disabled":
                        case "off":
                            return false;

                        default:
                            return null;
                    }
                }
                else if (type.Equals(typeof(int[])))
                {
                    // Comma-separated integers, with empty pieces dropped: "10,20,30" gives {10,
                    // 20, 30} and "10,,20" gives {10, 20}.
                    string[] strArray = str.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                    // A single number such as "5" is not accepted as an array and gives null, as
                    // does an empty string.
                    if (strArray.Length <= 1)
                    {
                        return null;
                    }

                    int[] ret = new int[strArray.Length];
                    for (int i = 0; i < strArray.Length; ++i)
                    {
                        // A piece that is not an integer makes int.Parse throw, and the outer
                        // catch turns the whole array into null.
                        ret[i] = int.Parse(strArray[i]);
                    }

                    return ret;
                }
                else if (type.Equals(typeof(Rect)))
                {
                    // Four colon-separated numbers are read in the order x, y, width, height, so
                    // "0:0:640:480" gives Rect(0, 0, 640, 480).
                    string[] strArray = str.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);

                    if (strArray.Length != 4)//領域 ＋ アスペクト比率 から　4指定
                    {
                        return null;
                    }

                    double x = Selnevel.Common.Tools.DoubleForVBAdminTools.Parse(strArray[0]);
                    double y = Selnevel.Common.Tools.DoubleForVBAdminTools.Parse(strArray[1]);
                    double width = Selnevel.Common.Tools.DoubleForVBAdminTools.Parse(strArray[2]);
                    double height = Selnevel.Common.Tools.DoubleForVBAdminTools.Parse(strArray[3]);

                    // Rect throws on a negative width or height, which also ends in null through
                    // the catch.
                    return new Rect(x, y, width, height);
                }
                else
                {
                    // Any other type is converted through its public static Parse(string), if it
                    // has one (for example int or double). The method is found by reflection and
                    // invoked without an instance.
                    MethodInfo m = type.GetMethod("Parse", new Type[] { typeof(string) });
                    if (m != null)
                    {
                        object[] args = new object[] { str };
                        return m.Invoke(null, args);
                    }

                    // Types without such a Parse go through Convert.ChangeType. For string, this
                    // returns the text unchanged.
                    return Convert.ChangeType(str, type);
                }
            }
            catch
            {
                // Every exception is swallowed here, including a TargetInvocationException that
                // wraps a failed Parse. A failed conversion therefore looks the same as an
                // unrecognised bool word.
                return null;
            }

        }
        #endregion

        #region カメラ情報取得の処理
        /// <summary>
        /// HTTP Protocolのカメラ情報取得の開始メソッドです。
        /// カメラ情報の照会を開始してよいかどうかを判定します。
        /// </summary>
        /// <param name="sessionID">セッションIDです。</param>
        /// <param name="item">照会したいカメラ情報パラメータのリストです。</param>
        /// <param name="type">カメラ情報問い合わせの種類です。</param>
        /// <param name="timeout">カメラ情報取得のタイムアウト値です。</param>
        /// <returns>カメラ情報照会開始処理を開始した場合trueを返却します。</returns>
        public bool StartCameraInformation(string sessionID, string[] item, CameraInformationType type, int timeout)
        {
            // Passes null settings, which the worker replaces with a default RequestSettings.
            return StartCameraInformation(sessionID, item, type, timeout, null);
        }

        /// <summary>
        /// HTTP Protocolのカメラ情報取得の開始機能を実施します。
        /// 単発で取得するか、ストリームで変更を監視し続けるかはカメラ情報問い合わせの種類で指定します。
        /// </summary>
        /// <param name="sessionID">セッションIDです。</param>
        /// <param name="item">照会したいカメラ情報パラメータのリストです。</param>
        /// <param name="type">カメラ情報問い合わせの種類です。</param>
        /// <param name="timeout">カメラ情報取得のタイムアウト値です。</param>
        /// <param name="requestSetting">リクエスト機能のための設定情報です。</param>
        /// <returns>カメラ情報照会開始処理を開始した場合trueを返却します。</returns>
        public bool StartCameraInformation(string sessionID, string[] item, CameraInformationType type, int timeout, RequestSettings requestSetting)
        {
            // While the inherited worker is busy, the call is refused and returns false. This
            // includes a stream that has not yet been cancelled or ended.
            if (backgroundWorker != null && backgroundWorker.IsBusy)
            {
                return false;
            }

            // A fresh worker is created for each request, so handlers attached for an earlier
            // request are not carried over.
            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.WorkerReportsProgress = true;
            // Progress is reported only in Stream mode, once per received part. A single query
            // reports nothing until it completes.
            backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(CameraInformationWorkerProgressChanged);
            backgroundWorker.DoWork += new DoWorkEventHandler(CameraInformationWorker);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(CameraInformationWorkerCompleted);
            // RequestInfo copies the request values here, so changing the caller's item array
            // later does not alter the request. The worker unpacks this two-element array by
            // position.
            backgroundWorker.RunWorkerAsync(new object[] { new RequestInfo(sessionID, item, type, timeout), requestSetting });
            return true;
        }

        /// <summary>
        /// カメラ情報取得機能のBackgroundWorkerの処理メソッドです。
        /// HTTP Protocolのカメラ情報取得のカメラ情報取得依頼をカメラに送信する機能です。
        /// </summary>
        /// <param name="sender">カメラ情報取得依頼の送信者情報です。</param>
        /// <param name="args">カメラ情報取得依頼に使用した依頼情報です。</param>
        private void CameraInformationWorker(object sender, DoWorkEventArgs args)
        {
            // The order must match the array built in StartCameraInformation: request info first,
            // settings second.
            object[] objArray = args.Argument as object[];

            RequestInfo requestInfo = objArray[0] as RequestInfo;
            RequestSettings requestSetting = objArray[1] as RequestSettings;
            BackgroundWorker bw = (BackgroundWorker)sender;

            try
            {
                if (requestSetting == null)
                {
                    requestSetting = new RequestSettings();
                }

                //[NOTE]情報監視要求の場合は読み込みタイムアウトを無効にする
                if (requestInfo.Type == CameraInformationType.Stream)
                {
                    // This changes the RequestSettings object the caller passed in. If the caller
                    // reuses that object, the read timeout stays at -1.
                    requestSetting.ReadTimeout = -1;
                }

                // If Connect returns false, nothing is read and the worker ends without an error,
                // so CameraInformationCompleted still fires with lastContents unchanged.
                if (Connect(GetCommandString(requestInfo), requestSetting))
                {
                    if (requestInfo.Type == CameraInformationType.Stream)
                    {
                        // 最初の境界行を受信済みかどうか
                        bool? isStaredGetHandshake = null;

                        // Raw response data
                        ArrayList rawResponse = new ArrayList();

                        // Each pass reads one part of the multipart stream: header lines up to a
                        // blank line, then a timestamp line and the body. Cancellation is checked
                        // only between parts.
                        while (!bw.CancellationPending)
                        {
                            string responseValue;

                            //ヘッダ部解析
                            int contentLength = -1;

                            // Header lines are also collected in rawResponse, so the raw callback
                            // receives the whole part.
                            while (!string.IsNullOrEmpty(responseValue = ReadLine()))
                            {
                                rawResponse.Add(responseValue);

                                // 情報監視要求の終了を判定
                                if (responseValue.StartsWith("--boundary--"))
                                {
                                    // The closing boundary ends the stream. Returning here leaves
                                    // args.Cancel unset, so the run completes normally and the
                                    // completion handler raises CameraInformationCompleted once
                                    // more.
                                    return;
                                }

                                // 境界行を判定
                                if (responseValue.StartsWith("--boundary"))
                                {
                                    // The flag goes from null to true on the first boundary and to
                                    // false on every later one.
                                    isStaredGetHandshake = isStaredGetHandshake == null ? true : false;
                                    contentLength = -1;

                                    // From the second boundary onward, and only when the request
                                    // carried a session ID, ":=" values start being reported as
                                    // AnotherClient. Nothing on this instance clears the flag
                                    // again.
                                    if (isStaredGetHandshake != true && !lastContents.CanSpecifyOperator && !string.IsNullOrEmpty(requestInfo.SessionID))
                                    {
                                        lastContents.CanSpecifyOperator = true;
                                    }
                                }
                                else if (responseValue.StartsWith("Content-Length: "))
                                {
                                    // headerから得られたContent-Length
                                    contentLength = int.Parse(responseValue.Replace("Content-Length: ", ""));
                                }
                            }


                            //情報部解析
                            if (contentLength < 0)
                            {
                                // A part whose headers carried no Content-Length ends the stream
                                // with this exception. With no cancellation pending, the catch
                                // rethrows it and Except receives it.
                                throw new WebException("info.cgi read error", WebExceptionStatus.ReceiveFailure);
                            }

                            // The first body line must carry the timestamp. Any other line skips
                            // the part without a progress report.
                            rawResponse.Add(responseValue = ReadLine());
                            if (responseValue.StartsWith("timestamp="))//指定された文字列で始まるか判定
                            {
                                // The new values are built on a copy and published with one
                                // reference assignment, so the previous Contents object is never
                                // left half-updated.
                                Contents newContents = (Contents)lastContents.Clone();
                                newContents.Timestamp = responseValue.Substring("timestamp=".Length);
                                // Content-Length covers the timestamp line, its line feed and the
                                // body. A length of 120 with "timestamp=1234567890" (20
                                // characters) leaves 120 - 21 = 99 body characters, and a result
                                // of zero or less stores an empty body.
                                int infoLength = contentLength - (responseValue.Length + "\n".Length);
                                rawResponse.Add(newContents.Information = infoLength > 0 ? ReadString(infoLength) : string.Empty);
                                lastContents = newContents;

                                // Sends the part's raw lines, joined with CRLF, to the progress
                                // handler.
                                bw.ReportProgress(0, string.Join("\r\n", (string[])rawResponse.ToArray(typeof(string))));
                            }
                            // Cleared after every part, whether reported or not, so the next part
                            // starts with no leftover lines.
                            rawResponse.Clear();
                        }

                        // Leaving the loop means cancellation was requested, so the run is
                        // reported as cancelled.
                        args.Cancel = true;
                    }
                    else
                    {
                        string responseValue = ReadLine();
                        if (responseValue.StartsWith("timestamp="))
                        {
                            // Unlike the stream path, lastContents is updated in place. If the
                            // first line is not a timestamp, the previous contents stay as they
                            // were.
                            lastContents.Timestamp = responseValue.Substring("timestamp=".Length);
                            lastContents.Information = ReadAllString();
                        }
                    }
                }
            }
            //ユーザーによる切断
            catch
            {
                // An exception while cancellation is pending is reported as a cancellation. Any
                // other exception is rethrown and reaches the completion handler as args.Error.
                if (bw.CancellationPending)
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
                // Runs on every path, including the closing-boundary return and a Connect that
                // returned false.
                Disconnect();
            }
        }

        /// <summary>
        /// カメラ情報取得機能のBackgroundWorkerの完了処理メソッドです。
        /// HTTP Protocolのカメラ情報取得の完了処理メソッドです。
        /// </summary>
        /// <param name="sender">HTTP Protocolのカメラ情報取得の要求情報です。</param>
        /// <param name="args">処理完了の結果情報です。</param>
        private void CameraInformationWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            //実行結果を画面に戻すなどの処理はここで
            if (args.Cancelled)
            {
                // At most one of Cancelled, Except or CameraInformationCompleted is raised,
                // checked in that order, and only if a handler is attached.
                if (Cancelled != null)
                {
                    Cancelled();
                }
            }
            else if (args.Error != null)
            {
                if (Except != null)
                {
                    Except(args.Error);
                }
            }
            else if (CameraInformationCompleted != null)
            {
                // For Stream requests, this call comes in addition to the per-part calls from the
                // progress handler.
                CameraInformationCompleted(this);
            }
        }

        /// <summary>
        /// 情報監視要求で受信したカメラ情報を呼び出し元スレッドで通知します。
        /// </summary>
        /// <param name="sender">BackgroundWorkerです。</param>
        /// <param name="args">受信したRawデータを含む進捗情報です。</param>
        private void CameraInformationWorkerProgressChanged(object sender, ProgressChangedEventArgs args)
        {
            // Runs first, when lastContents already holds this part, so its handler can read
            // values with the GetLast methods before the raw text arrives.
            if (CameraInformationCompleted != null)
            {
                CameraInformationCompleted(this);
            }

            string raw = args.UserState as string;
            if (raw != null && CameraInformationForRawStreamCompleted != null)
            {
                CameraInformationForRawStreamCompleted(raw);
            }
        }


        #endregion


        #region OTHERS

        /// <summary>
        /// カメラ情報取得コマンドを生成します。
        /// </summary>
        /// <param name="info">カメラ情報取得要求のリクエスト情報です。</param>
        /// <returns>実行可能なカメラ情報取得コマンド文字列です。</returns>
        private string GetCommandString(RequestInfo info)
        {
            // Each parameter is appended with a trailing "&", and the last character is removed at
            // the end. Session "abc", items "x" and "y", Stream and timeout 30 give
            // "-wvhttp-01-/info.cgi?s=abc&item=x&item=y&type=stream&timeout=30".
            string commandString = "-wvhttp-01-/info.cgi?";

            if (info != null)
            {
                // A null or empty session ID leaves out the s parameter entirely.
                if (!string.IsNullOrEmpty(info.SessionID))
                {
                    commandString += "s=" + info.SessionID;
                    commandString += "&";
                }

                if (info.Item != null && info.Item.Length > 0)
                {
                    foreach (String i in info.Item)
                    {
                        commandString += "item=" + i;
                        commandString += "&";
                    }
                }

                if (info.Type == CameraInformationType.Stream)
                {
                    commandString += "type=stream";
                    commandString += "&";
                }

                // A negative timeout is left out, while zero is sent as timeout=0.
                if (info.Timeout >= 0)
                {
                    commandString += "timeout=" + info.Timeout;
                    commandString += "&";
                }

                // With no parameters at all, the "?" is removed, giving "-wvhttp-01-/info.cgi".
                if (commandString.EndsWith("?") || commandString.EndsWith("&"))
                {
                    commandString = commandString.Remove(commandString.Length - 1);
                }
            }

            return commandString;
        }

        /// <summary>前回取得したカメラ情報の内容を保持するクラスです。</summary>
        private class Contents : ICloneable
        {
            /// <summary>カメラ情報のタイムスタンプです。</summary>
            public string Timestamp { get; set; }
            /// <summary>カメラ情報の本文です。</summary>
            public string Information { get; set; }
            /// <summary>制御権状態を判定できるかどうかです。</summary>
            public bool CanSpecifyOperator { get; set; }

            public Contents()
            {
                // Empty strings instead of null let the lookup methods split and parse before any
                // response has arrived.
                Timestamp = string.Empty;
                Information = string.Empty;
                CanSpecifyOperator = false;
            }

            public object Clone()
            {
                // Copies all three values into a new object. Strings cannot be changed in place,
                // so the copy and the original stay independent.
                return new Contents() { Timestamp = Timestamp, Information = Information, CanSpecifyOperator = CanSpecifyOperator };
            }
        }

        /// <summary>カメラ情報取得要求のリクエスト情報です。</summary>
        private class RequestInfo
        {
            /// <summary>セッションIDです。</summary>
            public string SessionID { get; set; }
            /// <summary>照会したいカメラ情報パラメータのリストです。</summary>
            public string[] Item { get; set; }
            /// <summary>カメラ情報問い合わせの種類です。</summary>
            public CameraInformationType Type { get; set; }
            /// <summary>タイムアウト値です。</summary>
            public int Timeout { get; set; }

            public RequestInfo(string sessionID, string[] item, CameraInformationType type, int timeout)
            {
                // Copies the session ID and the item array, so the request stays as it was when
                // started. A null item array stays null and adds no item parameters.
                SessionID = sessionID == null ? null : string.Copy(sessionID);
                if (item == null)
                {
                    Item = null;
                }
                else
                {
                    Item = new string[item.Length];
                    item.CopyTo(Item, 0);
                }
                Type = type;
                Timeout = timeout;
            }
        }
        #endregion
    }
}
