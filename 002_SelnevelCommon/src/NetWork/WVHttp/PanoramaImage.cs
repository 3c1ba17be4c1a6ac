/*
 * Fetches a panorama image from the camera as raw bytes on a background worker. StartPanoramaImage
 * builds a panorama.cgi path from a PanoramaImageParameter and starts PanoramaImageWorker. The
 * worker connects, reads the whole reply, and disconnects. PanoramaImageWorkerCompleted then
 * raises Cancelled, Except or PanoramaImageCompleted. PanoramaImageParameter carries the session
 * ID, panorama number and random-sequence flag used to build the path.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// パノラマ画像取得クラス
    /// </summary>
    public class PanoramaImage : HttpProtocol
    {
        #region fields

        /// <summary> パノラマ画像取得完了イベントのデリゲート </summary>
        public delegate void PanoramaImageCompletedDelegate(byte[] panoramaImageData);
        /// <summary> パノラマ画像取得完了イベント </summary>
        public PanoramaImageCompletedDelegate PanoramaImageCompleted;

        #endregion


        #region constructors

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="connectionData">接続情報</param>
        public PanoramaImage(ConnectionData connectionData) : base(connectionData) { }

        #endregion


        #region methods

        /// <summary>
        /// パノラマ画像取得(非同期通信)
        /// </summary>
        /// <param name="panoramaParam">パノラマ画像取得情報</param>
        /// <returns>true:送信開始、false:送信失敗</returns>
        public bool StartPanoramaImage(PanoramaImageParameter panoramaParam)
        {
            return StartPanoramaImage(panoramaParam, null);
        }

        /// <summary>
        /// パノラマ画像取得(非同期通信)
        /// </summary>
        /// <param name="panoramaParam">パノラマ画像取得情報</param>
        /// <param name="requestSetting">リクエスト設定情報</param>
        /// <returns>true:送信開始、false:送信失敗</returns>
        public bool StartPanoramaImage(PanoramaImageParameter panoramaParam, RequestSettings requestSetting)
        {
            // A busy worker or a null parameter returns false and starts nothing. Each call makes
            // a new worker, so its handlers are attached exactly once.
            if (backgroundWorker != null && backgroundWorker.IsBusy) return false;
            if (panoramaParam == null) return false;

            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new DoWorkEventHandler(PanoramaImageWorker);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(PanoramaImageWorkerCompleted);

            // Parameter and settings travel in one array and are unpacked by index in the worker,
            // parameter first.
            backgroundWorker.RunWorkerAsync(new object[] { panoramaParam, requestSetting });

            return true;
        }

        /// <summary>
        /// ワーカースレッド
        /// </summary>
        /// <param name="sender">ワーカースレッド</param>
        /// <param name="args">ワーカースレッド引数</param>
        private void PanoramaImageWorker(object sender, DoWorkEventArgs args)
        {
            object[] arguments = args.Argument as object[];
            PanoramaImageParameter panoramaParam = arguments[0] as PanoramaImageParameter;
            RequestSettings requestSetting = arguments[1] as RequestSettings;
            BackgroundWorker worker = (BackgroundWorker)sender;

            try
            {
                // Null settings are replaced with defaults. If Connect returns false, no exception
                // is raised, so Result stays null and the completion reports a null byte array as
                // a success.
                if (this.Connect(this.GetCommandString(panoramaParam), (requestSetting == null ? new RequestSettings() : requestSetting)))
                {
                    args.Result = this.ReadAll();
                }
            }
            catch
            {
                // A failure during a pending cancel counts as cancellation; any other failure is
                // rethrown and surfaces in args.Error.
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
                // The connection is released on every outcome before the completion handler runs.
                this.Disconnect();
            }
        }

        /// <summary>
        /// ワーカースレッド完了処理
        /// </summary>
        /// <param name="sender">ワーカースレッド</param>
        /// <param name="args">ワーカースレッド完了引数</param>
        private void PanoramaImageWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            // Cancelled is checked first, then Except. The image callback fires only when neither
            // applies and a handler is set.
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
            else if (this.PanoramaImageCompleted != null)
            {
                // The byte array is passed on as read, with no check of its contents.
                this.PanoramaImageCompleted(args.Result as byte[]);
            }
        }

        /// <summary>
        /// パノラマ画像取得情報からパノラマ画像取得コマンド文字列を取得
        /// </summary>
        /// <param name="panoramaParam">パノラマ画像取得情報</param>
        /// <returns>パノラマ画像取得コマンド文字列</returns>
        private string GetCommandString(PanoramaImageParameter panoramaParam)
        {
            // Parameters follow in the order s, panorama, seq, joined by '&' after the first one
            // written.
            string command = "-wvhttp-01-/panorama.cgi?";

            bool isParamHead = true;
            if (panoramaParam != null)
            {
                if (!string.IsNullOrEmpty(panoramaParam.SessionID))
                {
                    command += "s=" + panoramaParam.SessionID;
                    isParamHead = false;
                }
                // Panorama numbers of zero or below, including the default 0, are left out.
                if (panoramaParam.PanoramaNumber > 0)
                {
                    if (!isParamHead) command += "&";
                    isParamHead = false;
                                    
                    command += "panorama=" + panoramaParam.PanoramaNumber.ToString();
                }
                if (panoramaParam.IsRandomSequence)
                {
                    if (!isParamHead) command += "&";
                    isParamHead = false;

                    // A new Random per call supplies a fractional value in [0, 1), formatted with
                    // ToString, as the seq parameter.
                    Random randomValue = new Random();
                    command += "seq=" + randomValue.NextDouble().ToString();
                }
            }

            return command;
        }

        #endregion

    }


    /// <summary>
    /// Holds the inputs for GetCommandString. The defaults (empty ID, number 0, flag off) leave
    /// every query parameter out.
    /// </summary>
    public class PanoramaImageParameter
    {
        #region fields
        /// <summary> セッションID取得、設定 </summary>
        public string SessionID { get; set; }
        /// <summary> パノラマ番号取得、設定 </summary>
        public int PanoramaNumber { get; set; }
        /// <summary> ランダムシーケンスを付加するかの取得、設定 </summary>
        public bool IsRandomSequence { get; set; }
        #endregion


        #region constructors

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PanoramaImageParameter()
        {
            this.SessionID = string.Empty;
            this.PanoramaNumber = 0;
            this.IsRandomSequence = false;
        }
        #endregion
    }
}
