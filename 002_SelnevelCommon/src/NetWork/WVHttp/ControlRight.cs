/*
 * Requests and releases the camera control right for a session by calling claim.cgi and yield.cgi,
 * each on a BackgroundWorker run. Claim and yield share the inherited worker field, so neither
 * starts while the other is running, and both refuse an empty session ID. The claim keeps the
 * first response line and reduces it to "enabled", "waiting" or "disabled" for ClaimCompleted. The
 * yield discards the response and only raises YieldCompleted. Cancellation and errors go to the
 * inherited Cancelled and Except handlers.
 */
using System;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ComponentModel;
using static Selnevel.Common.NetWork.HttpProtocol;
using System.Security.Authentication;

/// <summary>カメラ管理コマンド機能を実装するHTTPプロトコルステップの実装が含まれます。</summary>
namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>カメラ管理コマンド機能を実装するHTTPプロトコルステップのクラスです。</summary>
    public class ControlRight : HttpProtocol
    {
        #region イベント/デリゲート宣言
        /// <summary>カメラ制御権要求結果の受信が完了したときに送信されるデリゲートです。</summary>
        /// <param name="responseValue">要求結果を示す文字列("enabled"、"waiting"、"disabled")</param>
        public delegate void ClaimCompletedDelegate(string responseValue);
        /// <summary>カメラ制御権要求デリゲートのインスタンスです。</summary>
        public ClaimCompletedDelegate ClaimCompleted;

        /// <summary>カメラ制御権放棄結果の受信が完了したときに送信されるデリゲートです。</summary>
        public delegate void YieldCompletedDelegate();
        /// <summary>カメラ制御権放棄デリゲートのインスタンスです。</summary>
        public YieldCompletedDelegate YieldCompleted;
        #endregion

        #region コンストラクタはデフォルトコンストラクタを使用する

        /// <summary>
        /// ControlRightクラスのデフォルトコンストラクタです。
        /// 親クラスのコンストラクタを呼び出し、インスタンスの初期化処理を行います
        /// </summary>
        /// <param name="connectionData">カメラ接続情報管理のインスタンスです。</param>
        public ControlRight(ConnectionData connectionData)
            : base(connectionData)
        {
        }

        #endregion


        #region カメラ制御権要求の機能
        /// <summary>HTTP Protocolのカメラ制御権要求の開始機能です。</summary>
        /// <param name="sessionID">セッションIDです。</param>
        /// <returns>戻り値 ==true: カメラ制御権要求 の Backgroundworker に処理依頼成功</returns>
        /// <returns>戻り値 ==false: カメラ制御権要求 の Backgroundworker に処理依頼異常 </returns>
        public bool StartClaim(string sessionID)
        {
            // Passes null settings, which the worker replaces with a default RequestSettings.
            return StartClaim(sessionID, null);
        }

        /// <summary>HTTP Protocolのカメラ制御権要求の開始機能です。</summary>
        /// <param name="sessionID">セッションIDです。</param>
        /// <param name="requestSetting">リクエスト設定のインスタンスです。</param>
        /// <returns>戻り値==true'カメラ制御権要求 の Backgroundworker に処理依頼成功</returns>
        /// <returns>戻り値==flase'カメラ制御権要求 の Backgroundworker に処理依頼異常</returns>
        public bool StartClaim(string sessionID, RequestSettings requestSetting)
        {
            // Claim and yield use one worker field, so a claim is refused while a yield on this
            // instance is still running.
            if (backgroundWorker != null && backgroundWorker.IsBusy)
            {
                return false;
            }

            // A null or empty session ID is refused before any worker exists, so no handler is
            // raised for it.
            if (string.IsNullOrEmpty(sessionID))
            {
                return false;
            }

            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new DoWorkEventHandler(ClaimWorker);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ClaimWorkerCompleted);
            // The worker reads the session ID and the settings back from this array by position.
            backgroundWorker.RunWorkerAsync(new object[] { sessionID, requestSetting });

            return true;
        }

        /// <summary>
        /// カメラ制御権要求機能のBackgroundWorkerの処理メソッドです。
        /// カメラ制御権要求依頼をカメラに送信する機能です。
        /// </summary>
        /// <param name="sender">処理要求の送信者情報です。カメラ制御権要求発行者情報が入ってます。</param>
        /// <param name="args">処理要求時に使用したカメラ制御権要求の必要情報です。</param>
        private void ClaimWorker(object sender, DoWorkEventArgs args)
        {
            object[] objArray = args.Argument as object[];
            string sessionID = objArray[0] as string;
            RequestSettings requestSetting = objArray[1] as RequestSettings;
            BackgroundWorker bw = (BackgroundWorker)sender;

            try
            {
                // The session ID goes into the query as it is: session "abc" gives
                // "-wvhttp-01-/claim.cgi?s=abc".
                if (Connect("-wvhttp-01-/claim.cgi?s=" + (sessionID ?? string.Empty), requestSetting ?? new RequestSettings()))
                {
                    // Only the first response line decides the outcome. ReadAll then reads the
                    // rest of the response.
                    string responseValue = ReadLine();
                    ReadAll();
                    args.Result = responseValue;
                }
            }
            //ユーザーによる切断
            catch
            {
                // An exception while cancellation is pending is reported as cancelled. Any other
                // is rethrown and reaches Except.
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
                // Runs whether or not Connect succeeded.
                Disconnect();
            }
        }

        /// <summary>
        /// カメラ制御権要求機能のBackgroundworkerの完了処理メソッドです。
        /// </summary>
        /// <param name="sender">完了応答の送信者情報（カメラ制御権要求）です。</param>
        /// <param name="args">完了応答に使用した応答情報（カメラ制御権確認結果）です。</param>
        private void ClaimWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            //実行結果を画面に戻すなどの処理はここで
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
            else if (ClaimCompleted != null)
            {
                // 応答に含まれるキーワードで結果を判定する
                string result = "";
                // If Result is not a string, for example null after Connect returned false, result
                // stays empty and ClaimCompleted receives "".
                if (args.Result is String)
                {
                    // Keywords are tested with Contains in order: enabled, then waiting, and
                    // anything else becomes disabled. A first line of "waiting" therefore yields
                    // "waiting".
                    if (((string)args.Result).Contains("enabled"))
                    {
                        result = "enabled";
                    }
                    else if (((string)args.Result).Contains("waiting"))
                    {
                        result = "waiting";
                    }
                    else
                    {
                        result = "disabled";
                    }
                }

                ClaimCompleted(result);
            }
        }
        #endregion


        #region カメラ制御権放棄の機能
        /// <summary>HTTP Protocolのカメラ制御権放棄の開始メソッドです。</summary>
        /// <param name="sessionID">セッションIDです。</param>
        /// <returns>戻り値==true:カメラ制御権放棄 の Backgroundworker に処理依頼成功</returns>
        /// <returns>戻り値==false:カメラ制御権放棄 の Backgroundworker に処理依頼異常</returns>
        public bool StartYield(string sessionID)
        {
            // Passes null settings, which the worker replaces with a default RequestSettings.
            return StartYield(sessionID, null);
        }

        /// <summary>HTTP Protocolのカメラ制御権放棄の開始メソッドです。</summary>
        /// <param name="sessionID">セッションIDです。</param>
        /// <param name="requestSetting">リクエスト設定のインスタンスです。</param>
        /// <returns>戻り値==true:カメラ制御権放棄 の Backgroundworker に処理依頼成功、false:処理依頼異常</returns>
        public bool StartYield(string sessionID, RequestSettings requestSetting)
        {
            if (backgroundWorker != null && backgroundWorker.IsBusy)
            {
                return false;
            }

            // A null or empty session ID is refused before any worker exists.
            if (string.IsNullOrEmpty(sessionID))
            {
                return false;
            }

            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new DoWorkEventHandler(YieldWorker);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(YieldWorkerCompleted);
            backgroundWorker.RunWorkerAsync(new object[] { sessionID, requestSetting });

            return true;
        }

        /// <summary>
        /// カメラ制御権放棄のBackgroundWorkerの処理メソッドです。
        /// カメラ制御権放棄依頼をカメラに送信する機能です。
        /// </summary>
        /// <param name="sender">処理要求の送信者情報です。</param>
        /// <param name="args">処理要求の情報です。</param>
        private void YieldWorker(object sender, DoWorkEventArgs args)
        {
            object[] objArray = args.Argument as object[];
            string sessionID = objArray[0] as string;
            RequestSettings requestSetting = objArray[1] as RequestSettings;
            BackgroundWorker bw = (BackgroundWorker)sender;

            // Connect runs outside the try block. An exception from it reaches
            // YieldWorkerCompleted as an error even while cancellation is pending, and Disconnect
            // is called only after Connect returned true.
            if (Connect("-wvhttp-01-/yield.cgi?s=" + (sessionID ?? string.Empty), requestSetting ?? new RequestSettings()))
            {
                try
                {
                    // The response body is read to the end and discarded, so the outcome depends
                    // only on whether an error occurred.
                    ReadAll();
                }
                //ユーザーによる切断
                catch
                {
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
                    Disconnect();
                }
            }
        }

        /// <summary>
        /// カメラ制御権放棄のBackgroundworkerの完了処理メソッドです。
        /// </summary>
        /// <param name="sender">完了応答の送信者情報(カメラ制御権放棄)です。</param>
        /// <param name="args">完了応答の情報（カメラ制御権放棄結果報告）です。</param>
        private void YieldWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            //実行結果を画面に戻すなどの処理はここで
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
            else if (YieldCompleted != null)
            {
                // Raised whenever the run ended without cancellation or error, including when
                // Connect returned false.
                YieldCompleted();
            }
        }
        #endregion
    }
}
