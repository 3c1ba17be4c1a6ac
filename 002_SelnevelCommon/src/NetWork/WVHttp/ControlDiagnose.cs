/*
 * Fetches a camera's diagnostic values from diagnose.cgi on a BackgroundWorker and delivers them
 * to ControlDiagnoseCompleted as a ControlDiagnoseParameter. StartControlDiagnose refuses to start
 * while the inherited worker is busy. ControlDiagnoseWorker connects, reads "name==value" or
 * "name:=value" lines until an empty line, and keeps only the keys it recognises.
 * ControlDiagnoseWorkerCompleted then raises Cancelled, Except or the completion delegate. Values
 * the response does not contain stay at int.MinValue.
 */
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ComponentModel;
using static Selnevel.Common.NetWork.HttpProtocol;
using System.Security.Authentication;

/// <summary>カメラ機能診断を実装するHTTPプロトコルステップの実装が含まれます。</summary>

namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>カメラ機能診断を実装するHTTPプロトコルステップのクラスです。</summary>
    public class ControlDiagnose : HttpProtocol
    {
        #region イベント/デリゲート定義
        /// <summary>カメラ機能診断結果の受信が完了したときに送信されるデリゲートです。</summary>
        /// <param name="controlDiagnoseParameter">カメラ機能診断の受信結果データ管理のインスタンスです。</param>
        public delegate void ControlDiagnoseCompletedDelegate(ControlDiagnoseParameter controlDiagnoseParameter);
        /// <summary>カメラ機能診断結果の受信が完了したときに送信されるデリゲートのインスタンスです。</summary>
        public ControlDiagnoseCompletedDelegate ControlDiagnoseCompleted;
        #endregion

        #region コンストラクタはデフォルトコンストラクタを使用する

        /// <summary>
        /// ControlDiagnoseクラスのデフォルトコンストラクタです。
        /// 親クラスのコンストラクタを呼び出し、インスタンスの初期化処理を行います。
        /// </summary>
        /// <param name="connectionData">カメラ接続データ管理のインスタンスです。</param>
        public ControlDiagnose(ConnectionData connectionData)
            : base(connectionData)
        {
        }
        #endregion

        #region インスタンスメソッド宣言
        /// <summary>カメラ機能診断の開始メソッドです。</summary>
        /// <returns>
        /// 戻り値==true：カメラ機能診断のBackgroundworkerに依頼処理発行成功
        /// 戻り値==false：カメラ機能診断のBackgroundworkerに依頼処理発行失敗
        /// </returns>
        public bool StartControlDiagnose()
        {
            // Null settings are replaced with a default RequestSettings in the worker.
            return StartControlDiagnose(null);
        }

        /// <summary>リクエスト設定を使用しカメラ機能診断の開始メソッドです。</summary>
        /// <param name="requestSetting">リクエスト設定のインスタンスです。</param>
        /// <returns>
        /// 戻り値==true：カメラ機能診断のBackgroundworkerに依頼処理発行成功
        /// 戻り値==false：カメラ機能診断のBackgroundworkerに依頼処理発行失敗
        /// </returns>
        public bool StartControlDiagnose(RequestSettings requestSetting)
        {
            // A running diagnosis blocks a new one: the caller gets false and no request is sent.
            if (backgroundWorker != null && backgroundWorker.IsBusy)
            {
                return false;
            }

            // Progress reporting is not enabled, so results arrive only once, on completion.
            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new DoWorkEventHandler(ControlDiagnoseWorker);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ControlDiagnoseWorkerCompleted);
            backgroundWorker.RunWorkerAsync(requestSetting);

            return true;
        }

        /// <summary>
        /// カメラ機能診断のBackgroundWorkerの処理メソッドです。
        /// 説明:HTTP Protocolでカメラから機能診断結果を取得する機能です。
        /// </summary>
        /// <param name="sender">処理結果の送信者情報です。</param>
        /// <param name="args">処理結果の情報です。</param>
        private void ControlDiagnoseWorker(object sender, DoWorkEventArgs args)
        {
            RequestSettings reqSetting = args.Argument as RequestSettings;
            BackgroundWorker bw = (BackgroundWorker)sender;

            try
            {
                // If Connect returns false, args.Result stays null and the completion delegate
                // receives null.
                if (Connect("-wvhttp-01-/diagnose.cgi", reqSetting ?? new RequestSettings()))
                {
                    // Fields that no response line sets keep their int.MinValue markers.
                    ControlDiagnoseParameter data = new ControlDiagnoseParameter();

                    string responseValue = string.Empty;
                    // Either operator separates the name from the value, and which one was used is
                    // not kept.
                    string[] items = new string[] { "==", ":=" };

                    while ((responseValue = ReadLine()) != string.Empty)
                    {
                        if (bw.CancellationPending)
                        {
                            // Cancellation is checked before each line. The partial data is still
                            // stored as the result, but the completion handler sees a cancelled
                            // run and raises Cancelled instead.
                            args.Cancel = true;
                            break;
                        }

                        // For example, "a.temperature==310" splits into "a.temperature" and "310",
                        // and Temperature becomes 310.
                        string[] data2 = responseValue.Split(items, StringSplitOptions.RemoveEmptyEntries);

                        // Lines that do not split into exactly two pieces, such as one with an
                        // empty value, are skipped.
                        if (data2.Length == 2)
                        {
                            if (data2[0].EndsWith("temperature"))
                            {
                                // A value that is not numeric makes int.Parse throw. Without a
                                // pending cancellation, that ends the whole run as an error.
                                data.Temperature = int.Parse(data2[1]);
                            }
                            else if (data2[0].EndsWith("time") && !data2[0].EndsWith("platform.time"))
                            {
                                // The platform.time exclusion keeps this general time suffix from
                                // taking the platform value, which the next branch handles.
                                data.CameraTime = int.Parse(data2[1]);
                            }
                            else if (data2[0].EndsWith("platform.time"))
                            {
                                data.PlatformTime = int.Parse(data2[1]);
                            }
                            else if (data2[0].EndsWith("pan.count"))
                            {
                                data.PanCount = int.Parse(data2[1]);
                            }
                            else if (data2[0].EndsWith("tilt.count"))
                            {
                                data.TiltCount = int.Parse(data2[1]);
                            }
                        }
                    }

                    args.Result = data;
                }
            }
            //ユーザーによる切断
            catch
            {
                // An exception while cancellation is pending is reported as cancelled. Any other
                // is rethrown and reaches Except through args.Error.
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
                // Disconnects on every path, including a Connect that returned false.
                Disconnect();
            }
        }

        /// <summary>
        /// カメラ機能診断のBackgroundWorkerの完了処理メソッドです。
        /// </summary>
        /// <param name="sender">受信者情報です。</param>
        /// <param name="args">受信結果の情報です。</param>
        private void ControlDiagnoseWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            //実行結果を画面に戻すなどの処理はここで
            if (args != null)
            {
                if (args.Cancelled)
                {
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
                else if (ControlDiagnoseCompleted != null)
                {
                    // If the worker stored no ControlDiagnoseParameter, the delegate receives
                    // null.
                    ControlDiagnoseCompleted(args.Result as ControlDiagnoseParameter);
                }
            }
        }
        #endregion
    }
}
