/*
 * Streams video from a video.cgi HTTP endpoint on a background thread and hands each received
 * frame to delegates set by the caller. StartVideoStream creates a BackgroundWorker that runs
 * VideoStreamWorker with the stream parameters and optional request settings. VideoStreamWorker
 * connects using the URL built by GetCommandString, then reads either multipart JPEG parts or
 * length-prefixed h264 packets until the stream ends, a read fails or cancellation is requested.
 * VideoStreamWorkerCompleted reports the outcome once through Cancelled, Except or
 * VideoStreamCompleted and then disposes the worker. The connection, the read helpers and the
 * backgroundWorker field are inherited, so one instance runs one stream at a time.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;


namespace Selnevel.Common.NetWork.WVHttp
{
    public class VideoStream  : HttpProtocol
    {
        public delegate void ImageCompletedDelegate(byte[] imageData);
        public delegate void ImageCompletedPassedByPointerDelegate(IntPtr jpegImageData, int jpegDataSize);
        public delegate void VideoStreamCompletedDelegate();
        public delegate void h264CompletedDelegate(byte[] h264Data);

        public VideoStreamCompletedDelegate VideoStreamCompleted = null;
        /// <summary>
        /// Raised once for each complete JPEG part. When it is set, it takes precedence and
        /// ImageCompletedPassedByPointer is not called for that frame.
        /// </summary>
        public ImageCompletedDelegate ImageCompleted = null;
        /// <summary>
        /// Receives an unmanaged copy of the JPEG bytes that is allocated with AllocCoTaskMem. The
        /// worker does not free the block after the call, so the block passes to the handler.
        /// </summary>
        public ImageCompletedPassedByPointerDelegate ImageCompletedPassedByPointer = null;
        /// <summary>
        /// Receives each whole h264 packet, including its 4-byte length prefix in the byte order it
        /// arrived in.
        /// </summary>
        public h264CompletedDelegate h264Completed = null;

        public VideoStream(ConnectionData connectionData)
            : base(connectionData)
        {
        }

        /// <summary>
        /// Start Video Connection
        /// </summary>
        /// <param name="videoParam"></param>
        /// <returns></returns>
        public bool StartVideoStream(VideoStreamParameter videoParam)
        {
            return StartVideoStream(videoParam, null);
        }

        /// <summary>
        /// Start Video Connection
        /// </summary>
        /// <param name="videoParam"></param>
        /// <param name="requestSetting"></param>
        /// <returns></returns>
        public bool StartVideoStream(VideoStreamParameter videoParam, RequestSettings requestSetting)
        {
            // A second start while a stream is running returns false and leaves the running worker
            // untouched.
            if (backgroundWorker != null && backgroundWorker.IsBusy)
            {
                return false;
            }

            if (videoParam == null)
            {
                return false;
            }

            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new DoWorkEventHandler(VideoStreamWorker);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(VideoStreamWorkerCompleted);
            // The worker unpacks this array by position, with the parameters at index 0 and the
            // settings at index 1. A null settings value is allowed and is replaced by a default
            // RequestSettings when connecting.
            backgroundWorker.RunWorkerAsync(new object[] { videoParam, requestSetting });

            return true;
        }

        private void VideoStreamWorker(object sender, DoWorkEventArgs args)
        {
            object[] parameters = args.Argument as object[];
            VideoStreamParameter videoParam = parameters[0] as VideoStreamParameter;
            RequestSettings requestSetting = parameters[1] as RequestSettings;
            BackgroundWorker worker = (BackgroundWorker)sender;
            // Detaches the handler so the worker object does not keep a reference back to this
            // method once the run has started.
            worker.DoWork -= new DoWorkEventHandler(VideoStreamWorker);

            try
            {
                // If Connect returns false, nothing is read and no exception is thrown, so the run
                // completes normally and VideoStreamCompleted is raised.
                if (Connect(GetCommandString(videoParam), (requestSetting == null) ? new RequestSettings() : requestSetting) == true)
                {
                    // Stays true on every break caused by a failed read or a bad part, so that
                    // exit is turned into a WebException below. It is cleared only by the closing
                    // boundary or by cancellation.
                    bool FinishFlag = true;
                    string ContentType = GetResponseHeader("Content-Type");
                    // Strips the prefix to leave only the boundary token; for example
                    // "multipart/x-mixed-replace;boundary=abc" gives "abc", so parts begin with
                    // "--abc" and the stream ends with "--abc--".
                    string BoundaryEndText = ContentType.Replace("multipart/x-mixed-replace;boundary=", string.Empty);
                    while (true)
                    {
                        if (worker.CancellationPending)
                        {
                            FinishFlag = false;
                            args.Cancel = true;
                            break;
                        }

                        // ContentType never changes inside the loop, so every pass takes the same
                        // branch as the first one.
                        if (ContentType.StartsWith("multipart/x-mixed-replace", StringComparison.OrdinalIgnoreCase))
                        {
                            // Jpeg
                            string BoundaryStartText = string.Empty;
                            /* 
                            /* Boundary Start -> ContentType -> Content-Length -> JpegData -> 
                             * ContentType -> Content-Length -> JpegData -> ...
                             * -> BoundaryEnd
                            */
                            if (string.IsNullOrEmpty(BoundaryStartText = ReadLine()) && isEndOfStream)
                                break;
                            // An empty line read before the end of the stream is skipped, and so
                            // is any line that matches neither boundary; the loop then reads the
                            // next line.
                            if (!string.IsNullOrEmpty(BoundaryStartText))
                            {
                                if (BoundaryStartText.CompareTo("--" + BoundaryEndText + "--") == 0)
                                {
                                    FinishFlag = false;
                                    break;
                                }
                                else if (BoundaryStartText.CompareTo("--" + BoundaryEndText) == 0)
                                {
                                    string ContentTypeBufferText = string.Empty;
                                    string ContentLengthBufferText = string.Empty;
                                    int ImageDataSize = 0;
                                    // Reads part header lines up to the blank line that ends them,
                                    // keeping only the Content-Type and Content-Length lines; any
                                    // other header is ignored.
                                    while (!string.IsNullOrEmpty(BoundaryStartText = ReadLine()))
                                    {
                                        if (BoundaryStartText.StartsWith("Content-Type: ", StringComparison.OrdinalIgnoreCase))
                                            ContentTypeBufferText = BoundaryStartText;
                                        else if (BoundaryStartText.StartsWith("Content-Length: ", StringComparison.OrdinalIgnoreCase))
                                            ContentLengthBufferText = BoundaryStartText;
                                        else
                                            continue;
                                    }
                                    /* Check Content-Length and Content-Type. */
                                    if (ContentTypeBufferText.EndsWith("image/jpeg") == false ||
                                        (ImageDataSize = GetImageSizeByContentLength(ContentLengthBufferText)) <= 0)
                                        break;

                                    byte[] imageData = null;
                                    // A null or short read ends the loop with FinishFlag still
                                    // set, so it is reported as a read error.
                                    if ((imageData = ReadByte(ImageDataSize)) == null || imageData.Length != ImageDataSize)
                                        break;
                                    /* End processing when the image is subordinate to an error. */

                                    if (ImageCompleted != null)
                                    {
                                        // Jpegイメージデータ受信完了イベントをコール
                                        ImageCompleted(imageData);
                                    }
                                    else if (ImageCompletedPassedByPointer != null)
                                    {
                                        // Allocates one byte per JPEG byte, because SizeOf of a
                                        // byte is 1.
                                        IntPtr imagePoint = Marshal.AllocCoTaskMem(imageData.Length * Marshal.SizeOf(imageData[0]));
                                        Marshal.Copy(imageData, 0, imagePoint, imageData.Length);

                                        // Jpgイメージデータ受信完了(ポインタで渡す)をコール
                                        ImageCompletedPassedByPointer(imagePoint, imageData.Length);
                                    }
                                    imageData = null;
                                }
                            }
                        }
                        else
                        {
                            // Ver2, h264
                            byte[] headerSizeValue = ReadByte(4);
                            if (headerSizeValue == null)
                                break;
                            // Clones the prefix before it is reversed, so the packet passed on
                            // keeps the original bytes.
                            byte[] buffer = (byte[])headerSizeValue.Clone();
                            // The length prefix is big-endian, and reversing it suits BitConverter
                            // on a little-endian host; for example 00 00 01 00 gives 256, so 252
                            // body bytes follow.
                            Array.Reverse(headerSizeValue);
                            int packetSize = BitConverter.ToInt32(headerSizeValue, 0);
                            // The length counts the 4 prefix bytes, so a value below 4 cannot
                            // describe a valid packet.
                            if (packetSize < headerSizeValue.Length)
                                break;
                            byte[] body = ReadByte(packetSize - headerSizeValue.Length);
                            if (body == null)
                                break;
                            if (h264Completed != null)
                            {
                                // Grows the cloned prefix to prefix plus body and appends the
                                // body, so the handler gets the packet exactly as it was framed on
                                // the wire.
                                Array.Resize(ref buffer, headerSizeValue.Length + body.Length);
                                Array.Copy(body, 0, buffer, headerSizeValue.Length, body.Length);
                                h264Completed(buffer);
                            }
                            headerSizeValue = null;
                            body = null;
                            buffer = null;
                        }
                    }

                    // Any exit without the closing boundary and without cancellation is raised as
                    // an error, and it reaches the caller through Except.
                    if (FinishFlag && !worker.CancellationPending)
                        /* The connection cut happens when Content-Type is undecided. */
                        throw new WebException("video.cgi read error", WebExceptionStatus.ReceiveFailure);
                }
            }
            catch
            {
                // Once cancellation is requested, any exception from the closed connection is
                // swallowed and the run is marked cancelled. Otherwise the exception is rethrown
                // so that BackgroundWorker stores it in args.Error.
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
                // Marks the run as cancelled even on a normal exit if cancellation arrived late,
                // so that Cancelled is raised rather than VideoStreamCompleted.
                if (worker.CancellationPending)
                {
                    args.Cancel = true;
                }

                /* Connection shutdown processing */
                Disconnect();
            }
            return;
        }

        private void VideoStreamWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            worker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(VideoStreamWorkerCompleted);

            // Exactly one outcome delegate is raised, and a cancelled run is checked before an
            // error.
            if (args.Cancelled)
            {
                if (Cancelled != null)
                    Cancelled();
            }
            else if (args.Error != null)
            {
                if (Except != null)
                    Except(args.Error);
            }
            else
            {
                if (VideoStreamCompleted != null)
                    VideoStreamCompleted();
            }
            // The worker is disposed only after the handlers have run.
            worker.Dispose();
        }

        /// <summary>
        /// Create Command String
        /// </summary>
        /// <param name="videoParam"></param>
        /// <returns></returns>
        private string GetCommandString(VideoStreamParameter videoParam)
        {
            // Example: SessionID "X", Width 640, Height 480, Q 0 and FrameRate 15 give
            // "-wvhttp-01-/video.cgi?s=X&v=jpg:640x480::15", because the ":" for Q is written even
            // when Q itself is left empty.
            string url = "-wvhttp-01-/video.cgi?";
            // True until the first parameter is written; after that, each later parameter is
            // prefixed with "&".
            bool IsAdded = true;

            if (videoParam != null)
            {
                if (!String.IsNullOrEmpty(videoParam.SessionID))
                {
                    url += "s=" + videoParam.SessionID;
                    IsAdded = false;
                }

                if (videoParam.VidType != null)
                {
                    // The v= parameter is written only when at least one of size, quality or frame
                    // rate is set, so the Type alone never appears in the URL.
                    if (videoParam.VidType.Width > 0 || videoParam.VidType.Height > 0 || videoParam.VidType.Q > 0 || videoParam.VidType.FrameRate > 0)
                    {
                        if (!IsAdded)
                            url += "&";
                        IsAdded = false;
                        url += "v=" + videoParam.VidType.Type.ToString();
                        if (videoParam.VidType.Width > 0 || videoParam.VidType.Height > 0 || videoParam.VidType.Q > 0 || videoParam.VidType.FrameRate > 0)
                        {
                            url += ":";
                            if (videoParam.VidType.Width > 0)
                                url += videoParam.VidType.Width.ToString();
                        }
                        if (videoParam.VidType.Height > 0 || videoParam.VidType.Q > 0 || videoParam.VidType.FrameRate > 0)
                        {
                            if (videoParam.VidType.Height > 0)
                                url += "x" + videoParam.VidType.Height.ToString();
                        }
                        if (videoParam.VidType.Q > 0 || videoParam.VidType.FrameRate > 0)
                        {
                            url += ":";
                            if (videoParam.VidType.Q > 0)
                                url += videoParam.VidType.Q.ToString();
                        }
                        if (videoParam.VidType.FrameRate > 0)
                            url += ":" + videoParam.VidType.FrameRate.ToString();
                    }
                }
                // A StreamNumber of 0 or more adds "w=N", and a positive frame rate also adds
                // "w.N.frate=R"; for example stream 2 at 30 gives "w=2&w.2.frate=30".
                if (videoParam.VideoStreamInfoParam != null && videoParam.VideoStreamInfoParam.StreamNumber > -1)
                {
                    if (!IsAdded)
                        url += "&";
                    IsAdded = false;
                    url += "w=" + videoParam.VideoStreamInfoParam.StreamNumber.ToString();
                    if (videoParam.VideoStreamInfoParam.FrameRate > 0)
                        url += "&" + "w." + videoParam.VideoStreamInfoParam.StreamNumber.ToString() + ".frate=" + videoParam.VideoStreamInfoParam.FrameRate.ToString();
                }
                if (videoParam.Duration > 0)
                {
                    if (!IsAdded)
                        url += "&";
                    url += "duration=" + videoParam.Duration.ToString();
                    IsAdded = false;
                }
            }
            return url;
        }

        // Get Image Size From content Length
        private int GetImageSizeByContentLength(string contentLength)
        {
            string cmp = "Content-Length: ";

            // Matching is case-sensitive, and the line must be longer than the prefix. An empty
            // string, which is what the caller passes when no Content-Length line was seen,
            // returns -1.
            if (contentLength.Length > cmp.Length && String.Compare(contentLength, 0, cmp, 0, cmp.Length) == 0)
            {
                int num = 0;
                // A value that does not parse leaves num at 0, which the caller treats as invalid
                // in the same way as -1.
                int.TryParse(contentLength.Replace(cmp, ""), out num);

                return num;
            }
            return -1;
        }
    }
}
