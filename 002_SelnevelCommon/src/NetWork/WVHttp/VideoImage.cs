/*
 * Fetches single JPEG frames from the camera, either asynchronously or with a blocking call.
 * StartVideoImage runs VideoImageWorker on a new BackgroundWorker. That worker sends an image.cgi
 * request, takes the frame number from a response header, and copies the body into unmanaged
 * memory held in a private Response. VideoImageWorkerCompleted then either copies that block into
 * a byte array and frees it, or hands the pointer to a second callback. GetVideoImage sends the
 * same request on the caller's thread and returns the bytes directly.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;

namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// ビデオ画像取得クラス
    /// </summary>
    public class VideoImage : HttpProtocol
    {
        #region fields

        /// <summary> ビデオ画像取得完了イベントのデリゲート </summary>
        public delegate void VideoImageCompletedDelegate(int serialNumber, byte[] jpegImageData);
        /// <summary> ビデオ画像取得完了イベント </summary>
        public VideoImageCompletedDelegate VideoImageCompleted;

        /// <summary> ビデオ画像取得完了時にポインタで返却するイベントのデリゲート </summary>
        public delegate void VideoImageCompletedPassedByPointerDelegate(int serialNumber, IntPtr jpegImageData, int jpegDataSize);
        /// <summary> ビデオ画像取得完了時にポインタで返却するイベント </summary>
        public VideoImageCompletedPassedByPointerDelegate VideoImageCompletedPassedByPointer;
        #endregion



        #region constructors

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="connectionData">接続情報</param>
        public VideoImage(ConnectionData connectionData) : base(connectionData) { }

        #endregion


        #region methods

        /// <summary>
        /// ビデオ画像取得(非同期通信)
        /// </summary>
        /// <param name="videoParam">ビデオ画像取得情報</param>
        /// <returns>true:送信開始、false:送信失敗</returns>
        public bool StartVideoImage(VideoImageParameter videoParam)
        {
            return StartVideoImage(videoParam, null);
        }

        /// <summary>
        /// ビデオ画像取得(非同期通信)
        /// </summary>
        /// <param name="videoParam">ビデオ画像取得情報</param>
        /// <param name="requestSetting">リクエスト設定情報</param>
        /// <returns>true:送信開始、false:送信失敗</returns>
        public bool StartVideoImage(VideoImageParameter videoParam, RequestSettings requestSetting)
        {
            // Returns false while the previous worker is busy, or when the parameter is null.
            if (backgroundWorker != null && backgroundWorker.IsBusy) return false;
            if (videoParam == null) return false;

            // Each request gets its own worker. The handlers attached here are detached again by
            // the worker and completion methods, and the worker is disposed when it completes.
            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new DoWorkEventHandler(VideoImageWorker);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(VideoImageWorkerCompleted);

            backgroundWorker.RunWorkerAsync(new object[] { videoParam, requestSetting });

            return true;
        }

        /// <summary>
        /// ワーカースレッド
        /// </summary>
        /// <param name="sender">ワーカースレッド</param>
        /// <param name="args">ワーカースレッド引数</param>
        private void VideoImageWorker(object sender, DoWorkEventArgs args)
        {
            object[] arguments = args.Argument as object[];
            VideoImageParameter videoParam = arguments[0] as VideoImageParameter;
            RequestSettings requestSetting = arguments[1] as RequestSettings;
            BackgroundWorker worker = (BackgroundWorker)sender;

            // The DoWork handler detaches itself first. Removing a newly created delegate works
            // because delegates compare equal by target and method.
            worker.DoWork -= new DoWorkEventHandler(this.VideoImageWorker);

            try {
                if (Connect(GetCommandString(videoParam), (requestSetting == null ? new RequestSettings() : requestSetting)))
                {
                    Response response = new Response();

                    // The frame number comes from the Livescope-Frame-Number response header. A
                    // missing or empty header gives -1; a non-numeric one throws and is reported
                    // as an error.
                    string value = GetResponseHeader("Livescope-Frame-Number");
                    response.SerialNumber = (string.IsNullOrEmpty(value)) ? -1 : int.Parse(value);

                    // When ReadAll returns null, the Response keeps a zero pointer and a size of
                    // -1.
                    byte[] imageBinary = this.ReadAll();
                    if (imageBinary != null)
                    {
                        // The bytes go into a CoTaskMem block of exactly Length bytes, since a
                        // byte has size 1. Whoever consumes the Response must release the block
                        // with Marshal.FreeCoTaskMem.
                        response.JpegImageData = Marshal.AllocCoTaskMem(imageBinary.Length * Marshal.SizeOf(typeof(byte)));
                        response.JpegDataSize = imageBinary.Length;
                        Marshal.Copy(imageBinary, 0, response.JpegImageData, imageBinary.Length);
                        imageBinary = null;
                    }

                    args.Result = response;
                }
            }
            catch
            {
                // With a cancel pending, any failure becomes cancellation; otherwise it is
                // rethrown into args.Error.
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
                this.Disconnect();
            }
        }

        /// <summary>
        /// ワーカースレッド完了処理
        /// </summary>
        /// <param name="sender">ワーカースレッド</param>
        /// <param name="args">ワーカースレッド完了引数</param>
        private void VideoImageWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            // The completion handler detaches itself first, matching the DoWork removal, so the
            // worker holds no handlers when it is disposed at the end.
            worker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(this.VideoImageWorkerCompleted);

            // Cancelled is checked before errors, and only then is an image callback chosen. If
            // VideoImageCompleted is set, the pointer callback is never raised.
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
            else if (this.VideoImageCompleted != null)
            {
                Response response = args.Result as Response;
                if (response != null)
                {
                    byte[] jpegImageData = null;

                    // A zero pointer or a non-positive size leaves the array null. Otherwise the
                    // bytes are copied into a managed array, the block is freed and the pointer
                    // cleared, so this path releases the memory itself.
                    if (response.JpegImageData != IntPtr.Zero && response.JpegDataSize > 0)
                    {
                        jpegImageData = new byte[response.JpegDataSize];
                        Marshal.Copy(response.JpegImageData, jpegImageData, 0, response.JpegDataSize);
                        Marshal.FreeCoTaskMem(response.JpegImageData);
                        response.JpegImageData = IntPtr.Zero;
                    }
                    this.VideoImageCompleted(response.SerialNumber, jpegImageData);
                }
                else
                {
                    // A null Result, as after a failed connect, is reported as frame -1 with no
                    // data.
                    this.VideoImageCompleted(-1, null);
                }
            }
            else if (this.VideoImageCompletedPassedByPointer != null)
            {
                Response response = args.Result as Response;
                if (response != null)
                {
                    // Here the unmanaged block is passed on unfreed, so releasing it with
                    // Marshal.FreeCoTaskMem falls to the handler.
                    this.VideoImageCompletedPassedByPointer(response.SerialNumber, response.JpegImageData, response.JpegDataSize);
                }
                else
                {
                    // With no Result, the handler gets -1, a zero pointer and a size of -1.
                    this.VideoImageCompletedPassedByPointer(-1, IntPtr.Zero, -1);
                }
            }

            // The worker is disposed on every outcome, including when no callback is set.
            worker.Dispose();
        }

        /// <summary>
        /// カメラから直接JPEG画像データを受け取る
        /// </summary>
		/// <param name="videoParam">ビデオ画像取得情報</param>
        /// <returns>カメラから受け取ったデータ</returns>
		public byte[] GetVideoImage(VideoImageParameter videoParam)
		{
			return GetVideoImage(videoParam, null);
		}

        /// <summary>
        /// カメラから直接JPEG画像データを受け取る
        /// </summary>
		/// <param name="videoParam">ビデオ画像取得情報</param>
        /// <param name="requestSetting">リクエスト設定情報</param>
        /// <returns>カメラから受け取ったデータ</returns>
        public byte[] GetVideoImage(VideoImageParameter videoParam, RequestSettings requestSetting)
        {
			byte[] imageData = null;
            // This blocking variant runs on the caller's thread and does not touch the background
            // worker. A null parameter returns null before connecting.
            if (videoParam == null) return null;

            try
            {
                // A failed connect leaves imageData null. Null therefore covers a missing
                // parameter, a failed connection and a caught exception alike.
                if (this.Connect(GetCommandString(videoParam), (requestSetting == null ? new RequestSettings() : requestSetting)))
                {
                    imageData = this.ReadAll();
                }
            }
            catch
            {
                // Exceptions are reported only as null, and Disconnect in the finally block still
                // runs.
                return null;
            }
            finally
            {
                this.Disconnect();
            }
			return imageData;
        }
        

        /// <summary>
        /// ビデオ画像取得情報からビデオ画像取得コマンド文字列を取得
        /// </summary>
        /// <param name="videoParam">ビデオ画像取得情報</param>
        /// <returns>ビデオ画像取得コマンド文字列</returns>
        private string GetCommandString(VideoImageParameter videoParam)
        {
            // Parameters are appended in the order s, v, w, pan, tilt, zoom, cache, with '&'
            // before each one after the first.
            string command = "-wvhttp-01-/image.cgi?";

            bool isParamHead = true;
            if (videoParam != null)
            {
                if (!string.IsNullOrEmpty(videoParam.SessionID))
                {
                    command += "s=" + videoParam.SessionID;
                    isParamHead = false;
                }
                if (videoParam.VidType != null)
                {
                    // Here v is sent only when width, height, quality or frame rate is positive,
                    // so a VidType with all zeros adds nothing. The same test guards the next
                    // block, so ':' always follows the type.
                    if (videoParam.VidType.Width > 0 || videoParam.VidType.Height > 0 || videoParam.VidType.Q > 0 || videoParam.VidType.FrameRate > 0)
                    {
                        if (!isParamHead) command += "&";
                        isParamHead = false;

                        command += "v=" + videoParam.VidType.Type.ToString();
                        if (videoParam.VidType.Width > 0 || videoParam.VidType.Height > 0 || videoParam.VidType.Q > 0 || videoParam.VidType.FrameRate > 0)
                        {
                            // Width 320 with the rest zero gives ':320' after the type. Height 240
                            // alone gives ':x240'.
                            command += ":";
                            if (videoParam.VidType.Width > 0)
                            {
                                command += videoParam.VidType.Width.ToString();
                            }
                        }
                        if (videoParam.VidType.Height > 0 || videoParam.VidType.Q > 0 || videoParam.VidType.FrameRate > 0)
                        {
                            if (videoParam.VidType.Height > 0)
                            {
                                command += "x" + videoParam.VidType.Height.ToString();
                            }
                        }
                        if (videoParam.VidType.Q > 0 || videoParam.VidType.FrameRate > 0)
                        {
                            command += ":";
                            if (videoParam.VidType.Q > 0)
                            {
                                command += videoParam.VidType.Q.ToString();
                            }
                        }
                        // The quality slot always precedes the frame rate, so FrameRate 5 alone
                        // yields ':::5' after the type.
                        if (videoParam.VidType.FrameRate > 0)
                        {
                            command += ":" + videoParam.VidType.FrameRate.ToString();
                        }
                    }
                }
                // Stream numbers below 0 are left out. The frame rate is added as a separate
                // w.N.frate pair, so stream 1 at 10 gives 'w=1&w.1.frate=10'.
                if (videoParam.VideoStreamInfoParam != null && videoParam.VideoStreamInfoParam.StreamNumber > -1)
                {
                    if (!isParamHead) command += "&";
                    isParamHead = false;

                    command += "w=" + videoParam.VideoStreamInfoParam.StreamNumber.ToString();
                    if (videoParam.VideoStreamInfoParam.FrameRate > 0)
                    {
                        command += "&w." + videoParam.VideoStreamInfoParam.StreamNumber.ToString() + ".frate=" + videoParam.VideoStreamInfoParam.FrameRate.ToString();
                    }
                }
                // Pan, tilt and zoom are appended as the given strings without conversion; empty
                // strings are omitted.
                if (!string.IsNullOrEmpty(videoParam.Pan))
                {
                    if (!isParamHead) command += "&";
                    isParamHead = false;

                    command += "pan=" + videoParam.Pan;
                }
                if (!string.IsNullOrEmpty(videoParam.Tilt))
                {
                    if (!isParamHead) command += "&";
                    isParamHead = false;
                    
                    command += "tilt=" + videoParam.Tilt;
                }
                if (!string.IsNullOrEmpty(videoParam.Zoom))
                {
                    if (!isParamHead) command += "&";
                    isParamHead = false;

                    command += "zoom=" + videoParam.Zoom;
                }
                // Enum ToString gives the member name, so the value is 'on' or 'off'. none (-1)
                // leaves cache out.
                if (videoParam.Cache != VideoImageParameter.OnOff.none)
                {
                    if (!isParamHead) command += "&";
                    isParamHead = false;

                    command += "cache=" + videoParam.Cache.ToString();
                }
            }

            return command;
        }

        #endregion

        #region privateClass

        /// <summary>
        /// VideoImage(VideoImageCompleted)の返却値クラス
        /// </summary>
        private class Response
        {
            /// <summary>
            /// The frame number from the response header, or -1 when the header is absent.
            /// </summary>
            public int SerialNumber { get; set; }
            /// <summary>
            /// Points to a CoTaskMem block holding the image bytes. It is IntPtr.Zero when nothing
            /// was read, or after the byte-array path has freed the block.
            /// </summary>
            public IntPtr JpegImageData { get; set; }
            /// <summary>
            /// Byte length of that block; -1 means no data was read.
            /// </summary>
            public int JpegDataSize { get; set; }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            public Response()
            {
                this.SerialNumber = -1;
                this.JpegImageData = IntPtr.Zero;
                this.JpegDataSize = -1;
            }
        }
        #endregion
    }



    /// <summary>
    /// Inputs for the image.cgi query. The constructor defaults leave every optional parameter out.
    /// </summary>
    public class VideoImageParameter
    {
        /// <summary>
        /// イメージキャッシュのON／OFFの設定
        /// </summary>
        public enum OnOff
        {
            /// <summary>
            /// オン無し
            /// </summary>
            none = -1,
            /// <summary>
            /// イメージキャッシュをオンにする
            /// </summary>
            on,
            /// <summary>
            /// イメージキャッシュをオフにする
            /// </summary>
            off
        }
        #region fields
        /// <summary>セッションID取得、設定</summary>
        public string SessionID { get; set; }
        /// <summary>ビデオタイプ取得、設定</summary>
        public VideoType VidType { get; set; }
        /// <summary>パン情報取得、設定</summary>
        public string Pan { get; set; }
        /// <summary>チルト情報取得、設定</summary>
        public string Tilt { get; set; }
        /// <summary>ズーム情報取得、設定</summary>
        public string Zoom { get; set; }
        /// <summary>ビデオキャッシュ取得、設定</summary>
        public OnOff Cache { get; set; }
        /// <summary>ビデオストリーム情報クラス取得、設定</summary>
        public VideoStreamInfoParameter VideoStreamInfoParam { get; set; }
        #endregion


        #region constructors

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public VideoImageParameter()
        {
            this.SessionID = string.Empty;
            this.VidType = null;
            this.Pan = string.Empty;
            this.Tilt = string.Empty;
            this.Zoom = string.Empty;
            this.Cache = OnOff.none;
            this.VideoStreamInfoParam = null;
        }
        #endregion
    }
}
