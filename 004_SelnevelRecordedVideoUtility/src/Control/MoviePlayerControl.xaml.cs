/*
 * Loads the first frame of a selected recording and prepares the playback timeline, using
 * background workers that hand every UI step to the dispatcher thread. The download worker checks
 * the memory card and fetches the first image from the camera. It then checks the image's time
 * range and draws it through the path for its codec, and only after that initializes the timeline
 * slider and re-enables the operation buttons. A second worker loads a local index and sets the
 * slider maximum from either total time or frame count. Its completion handler re-initializes the
 * timeline only if the loaded index still matches the current single selection.
 * Setting CurrentIndexData starts one of the two workers; H.264 and H.265 are decoded only after
 * the user accepts H264H265EULAWindow. The timeline, the play buttons and the MP4 export range act
 * on the selected recording from the PC or from the camera.
 */
namespace Selnevel.RecordedVideoUtility.Control
{
    using Selnevel.RecordedVideoUtility.Data;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Interop;
    using System.Windows.Media.Imaging;
    using System.Windows.Shapes;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Selnevel.Common.Tools;
    using Selnevel.RecordedVideoUtility.Tool.Mov;

    /// <summary>
    /// Player Control
    /// </summary>
    public partial class MoviePlayerControl : UserControl
    {
        #region Define

        public delegate void ImageUpdatedDelegate();
        public delegate void OperateButtonEnableDelegate();
        public delegate void PlayerStateChengedDelegate(bool isPlay);
        public delegate void RangeSelectExportDelegate(int start, int end, string path);
        /// <summary>
        /// Pairs the index entry being shown with how many entries are selected; the completion
        /// handler below refreshes the timeline only when SelectedCount is exactly 1, so a
        /// multi-selection never re-initializes it.
        /// </summary>
        public class SelsectedIndexData
        {
            public IndexData IndexData { get; set; }
            public int SelectedCount { get; set; }

            /// <summary>
            /// Starts with no index and a count of zero, which the completion handler treats as not
            /// a single selection.
            /// </summary>
            public SelsectedIndexData()
            {
                this.IndexData = null;
                this.SelectedCount = 0;
            }
        }

        #endregion

        #region variable
        /// <summary>
        /// Registered without metadata, so for this nullable bool type the value stays null until
        /// something sets it.
        /// </summary>
        public static readonly DependencyProperty IsEnableH264DecodeProperty = DependencyProperty.Register("IsEnableH264Decode", typeof(Nullable<Boolean>), typeof(MoviePlayerControl));
        /// <summary>
        /// for timer replay
        /// </summary>
        private static long basetick = 0;
        /// <summary>
        /// Step Display Movie Play Start
        /// data[n+start] (n:0,1,2...range/DataInterval)
        /// </summary>
        private static int frameStep = 1;
        #endregion

        #region Delegate

        delegate Int32 EnumerateWindowsCallback(IntPtr hWnd, Int32 lParam);

        #endregion

        #region Member

        /// <summary>
        /// 画像表示領域以外（タイムライン、書き出し範囲、ボタン）の高さ
        /// </summary>
        private const int CONTROL_AREA_HEIGHT = 82;

        /// <summary>
        /// JPEG再生時の表示間隔（ミリ秒）
        /// </summary>
        private const int JPEG_PLAY_INTERVAL = 500;

        /// <summary>
        /// 画像が更新された時の通知
        /// </summary>
        public ImageUpdatedDelegate ImageUpdated;

        /// <summary>
        /// 動画の読み込みが終わり、操作ボタンを有効にしてよい時の通知
        /// </summary>
        public OperateButtonEnableDelegate OpeBtnEnable;

        /// <summary>
        /// 再生・停止の通知
        /// </summary>
        public PlayerStateChengedDelegate PlayerStateChanged;

        /// <summary>
        /// 範囲選択書き出しの要求（開始・終了は画像リストの位置）
        /// </summary>
        public RangeSelectExportDelegate RangeSelectExport;

        /// <summary>
        /// H.264デコード管理
        /// </summary>
        private H264DecoderManager h264DecoderManager;

        /// <summary>
        /// H.265デコード管理
        /// </summary>
        private H265DecoderManager h265DecoderManager;

        /// <summary>
        /// 選択中の動画
        /// </summary>
        private SelsectedIndexData currentIndexData = new SelsectedIndexData();

        /// <summary>
        /// 選択された動画を読み込むワーカー
        /// </summary>
        private BackgroundWorker loadWorker;

        /// <summary>
        /// 選択中の動画をPCから読むか（falseならカメラから読む）
        /// </summary>
        private bool isLocalData;

        /// <summary>
        /// 再生中か
        /// </summary>
        private bool isPlaying;

        /// <summary>
        /// タイムラインの値を変えても表示を更新しない間true
        /// </summary>
        private bool isSeekSuppressed;

        /// <summary>
        /// 再生を開始したタイムラインの位置
        /// </summary>
        private int playStartPosition;

        /// <summary>
        /// JPEG再生用タイマー
        /// </summary>
        private DispatcherTimer jpegPlayTimer;

        /// <summary>
        /// H.264/H.265のデコードが使用許諾(H264H265EULAWindow)で許可されたか。未確認はnull
        /// </summary>
        public Nullable<Boolean> IsEnableH264Decode
        {
            get { return (Nullable<Boolean>)GetValue(IsEnableH264DecodeProperty); }
            set { SetValue(IsEnableH264DecodeProperty, value); }
        }

        /// <summary>
        /// 選択中の動画が壊れていて表示できなかったか
        /// </summary>
        public bool IsBrokenFileSelected { get; set; }

        /// <summary>
        /// 選択中の動画。設定すると再生を止め、1件選択ならPCまたはカメラから読み込みを始める
        /// </summary>
        public SelsectedIndexData CurrentIndexData
        {
            get
            {
                return this.currentIndexData;
            }
            set
            {
                StopPlaying();
                if (loadWorker != null && loadWorker.IsBusy)
                {
                    loadWorker.CancelAsync();
                }
                this.currentIndexData = value;
                this.h264DecoderManager = null;
                this.h265DecoderManager = null;
                this.IsBrokenFileSelected = false;
                this.Control_Image_Movie.Source = null;
                this.Control_Grid_MovieControl.IsEnabled = false;

                IndexData indexData = value.IndexData;
                if (value.SelectedCount != 1 || indexData == null)
                {
                    return;
                }
                // H.264/H.265は使用許諾に同意するまでデコードしない
                if (indexData.Codec != BaseMovieData.CodecType.JPEG && this.IsEnableH264Decode != true)
                {
                    this.IsEnableH264Decode = (new H264H265EULAWindow().Show((string)Application.Current.FindResource("Other_ApplicationName")) == MessageBoxResult.Yes);
                    if (this.IsEnableH264Decode != true)
                    {
                        return;
                    }
                }

                this.isLocalData = indexData.LocalIndexData != null && (indexData.LocalExist == IndexData.DownloadedType.COMPLETE || !indexData.SDCardExist);
                loadWorker = new BackgroundWorker();
                loadWorker.WorkerSupportsCancellation = true;
                if (this.isLocalData)
                {
                    loadWorker.DoWork += new DoWorkEventHandler(SetTimeLineSliderStateFromLocalDataWorker);
                    loadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SetTimeLineSliderStateFromLocalDataCompleted);
                }
                else if (indexData.SDIndexData != null)
                {
                    loadWorker.DoWork += new DoWorkEventHandler(SelectionChangedNotDownloadWorker);
                }
                loadWorker.RunWorkerAsync(new Object[] { indexData });
            }
        }

        /// <summary>
        /// 選択中の動画のデコード管理（H.264ならh264DecoderManager、H.265ならh265DecoderManager）
        /// </summary>
        private dynamic Decoder
        {
            get
            {
                return (this.currentIndexData.IndexData != null && this.currentIndexData.IndexData.Codec == BaseMovieData.CodecType.H264) ? (dynamic)this.h264DecoderManager : this.h265DecoderManager;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public MoviePlayerControl()
        {
            InitializeComponent();
            this.Control_Slider_Timeline.ValueChanged = TimelineValueChanged;
            // 書き出し範囲は書き出しボタンが押された時に読み取る
            this.Control_RangeControl_Export.SliderRangeValueChanged = (type) => { };
            this.jpegPlayTimer = new DispatcherTimer();
            this.jpegPlayTimer.Interval = TimeSpan.FromMilliseconds(JPEG_PLAY_INTERVAL);
            this.jpegPlayTimer.Tick += JpegPlayTimer_Tick;
        }

        #endregion

        #region Handler SelectionChanged

        /// <summary>
        /// Download Worker
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void SelectionChangedNotDownloadWorker(Object sender, DoWorkEventArgs args)
        {
            // Expects the selected IndexData as the first element of the argument array; a missing
            // array or an empty one ends the worker at once, with no message and no button
            // notification.
            Object[] argus = args.Argument as Object[];
            BackgroundWorker worker = (BackgroundWorker)sender;
            if (argus == null || argus.Length < 1 || worker == null)
            {
                return;
            }
            IndexData indexData = argus[0] as IndexData;
            try
            {
                // The memory card check runs on the dispatcher thread through Invoke, which blocks
                // this worker until it returns; a false result ends the worker without re-enabling
                // the movie controls.
                Boolean result = true;
                // Memory Check
                this.Dispatcher.Invoke(new Action(() =>
                {
                    result = this.CheckMemoryCardStatus();
                }));
                if (!result)
                {
                    return;
                }
                // Each pass makes one fetch; only an HTTP 503 response starts another pass, and
                // cancellation is checked at the top of every pass.
                Boolean loop = true;
                Int32 retryCount = 0;
                while (loop)
                {
                    // Return False -> Retry
                    if (worker.CancellationPending)
                    {
                        // Stop Process
                        return;
                    }

                    try
                    {
                        // Null until the fetch below fills it through its ref parameter; the
                        // request always uses the first entry of the SD image list.
                        Byte[] imageData = null;
                        // Get Image Data & Create BitmapImage and Update Time Line
                        Selnevel.RecordedVideoUtility.Network.CameraCommunicator.GetRecordFileDataResult getImageResult = ((App)System.Windows.Application.Current).CameraCommunicator.GetRecordFileData(indexData.SDIndexData.RecordType, indexData.Codec, indexData.SDIndexData.ImageList[0].ID, ref imageData);
                        // Success draws the frame; FileTypeChange and ConnectingFailed each show
                        // their own message and end the worker; any other result takes the default
                        // branch and leaves the loop, so the controls are enabled with no first
                        // frame drawn here.
                        switch (getImageResult)
                        {
                            case Network.CameraCommunicator.GetRecordFileDataResult.Success:
                                // Checked again after the network call, so a selection cancelled
                                // during the download never reaches the UI.
                                if (worker.CancellationPending)
                                {
                                    // Stop Process
                                    return;
                                }
                                // result is captured by the lambda and read after Invoke returns,
                                // so a false value set inside stops the worker before the final
                                // enabling step.
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    RecordedVideoUtilityMessageBox.MessageCode messageIDCheckTime = RecordedVideoUtilityMessageBox.MessageCode.None;

                                    // CheckTimeRange also fills messageIDCheckTime, which
                                    // CreateImageFailed shows below when the range check fails.
                                    result = CheckTimeRange(imageData, indexData, out messageIDCheckTime);
                                    if (result)
                                    {
                                        // H.264 and H.265 also need their decoder manager to
                                        // accept frame 0, and a missing manager counts as failure;
                                        // a codec outside these three keeps result true and goes
                                        // straight to the timeline.
                                        if (indexData.Codec == BaseMovieData.CodecType.JPEG)
                                        {
                                            result = this.DispJpegFirstImage(imageData, indexData.SDIndexData.ImageList[0].ID);
                                        }
                                        else if (indexData.Codec == BaseMovieData.CodecType.H264)
                                        {
                                            result = this.DispH264FirstFrame(imageData, indexData.SDIndexData.ImageList[0].ID);
                                            if (h264DecoderManager != null)
                                            {
                                                // The && operator skips UpdateFrameInfo when the
                                                // first frame failed to display.
                                                result = result && this.h264DecoderManager.UpdateFrameInfo(0);
                                            }
                                            else
                                            {
                                                result = false;
                                            }
                                        }
                                        else if (indexData.Codec == BaseMovieData.CodecType.H265)
                                        {
                                            result = this.DispH265FirstFrame(imageData, indexData.SDIndexData.ImageList[0].ID);
                                            if (h265DecoderManager != null)
                                            {
                                                result = result && h265DecoderManager.UpdateFrameInfo(0);
                                            }
                                            else
                                            {
                                                result = false;
                                            }
                                        }
                                        // Any failure while drawing marks the selection as broken
                                        // and reports a file error instead of building a timeline.
                                        if (!result)
                                        {
                                            IsBrokenFileSelected = true;
                                            this.CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode.Error_File);
                                            return;
                                        }

                                        // The timeline is set up only after a first frame
                                        // succeeded, still inside the same dispatcher call.
                                        InitializeTimelineSlider();
                                        return;
                                    }

                                    // Reached only when the time range check failed, with result
                                    // already false.
                                    CreateImageFailed(messageIDCheckTime);
                                }));

                                // False means the failure was already reported inside the
                                // dispatcher call, so the worker ends without re-enabling the
                                // movie controls.
                                if (!result)
                                {
                                    return;
                                }
                                break;
                            case Network.CameraCommunicator.GetRecordFileDataResult.FileTypeChange:
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    this.CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode.Warning_OverwritingDifferentFormatImage);
                                }));
                                return;
                            case Network.CameraCommunicator.GetRecordFileDataResult.ConnectingFailed:
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    this.CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode.Error_ConnectingCameraFailed);
                                }));
                                return;
                            default:
                                break;
                        }
                        // Any outcome that neither returned nor threw ends the retry loop.
                        loop = false;
                    }
                    catch (WebException exception)
                    {
                        // The post-increment compares before adding, so counts 0 through 9 allow
                        // ten retries 500 ms apart, about five seconds in all, and the eleventh
                        // 503 in a row is rethrown.
                        if (exception.Response is HttpWebResponse && ((HttpWebResponse)exception.Response).StatusCode == HttpStatusCode.ServiceUnavailable)
                        {
                            if (retryCount++ < 10)
                            {
                                Thread.Sleep(500);
                                continue;
                            }
                        }
                        // Other web errors, and 503 responses past the limit, go to the outer
                        // catch.
                        throw exception;
                    }
                }

            }
            catch (Exception exp)
            {
                // Errors raised after cancellation are dropped without a message; all others go to
                // NetworkExcept on the dispatcher thread.
                if (worker.CancellationPending)
                {
                    return;
                }
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.NetworkExcept(exp);
                }));
                return;
            }
            // Reached only after a successful pass or an unrecognized fetch result; enables the
            // movie control grid first, then notifies OpeBtnEnable if a handler is attached.
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.Control_Grid_MovieControl.IsEnabled = true;
                if (this.OpeBtnEnable != null)
                {
                    this.OpeBtnEnable();
                }
            }));
        }

        /// <summary>
        /// True when the image's TimeSpan is at or before the slider's current value, so an entry
        /// exactly at the current position counts as before it.
        /// </summary>
        private bool IsBeforeCurrentPosition(BaseMovieData.ImageId imageId)
        {
            return (imageId.TimeSpan <= Control_Slider_Timeline.Value);
        }


        /// <summary>
        /// Non Avchd Time Line Setting Worker
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void SetTimeLineSliderStateFromLocalDataWorker(Object sender, DoWorkEventArgs args)
        {
            // With no index argument, the worker's result becomes a warning code, which the
            // completed handler shows in a message box.
            Object[] argus = args.Argument as Object[];
            BackgroundWorker worker = (BackgroundWorker)sender;
            if (argus == null || argus.Length < 1 || worker == null)
            {
                args.Result = RecordedVideoUtilityMessageBox.MessageCode.Warning_NotFoundDownloadData;
                return;
            }
            IndexData indexData = argus[0] as IndexData;
            // The whole load runs inside Invoke, so LoadImageList executes on the UI thread while
            // this worker waits. The grid is disabled for that time and re-enabled afterwards even
            // when loading throws, because the catch absorbs the exception and records the failure.
            Boolean loadFailed = false;
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.Control_Grid_MovieControl.IsEnabled = false;
                // Load Index and Get TimeLine Info
                try
                {
                    if (indexData.LocalIndexData.LoadImageList(worker))
                    {
                        if (this.Control_Slider_Timeline != null)
                        {
                            List<BaseMovieData.ImageId> inRangeList = indexData.LocalIndexData.GetInRangeImageIdList(indexData);
                            // Real-time mode sets Maximum to the total time of the in-range
                            // images. Frame mode uses the last index instead: 120 images give 0 to
                            // 119, and an empty list gives 0 rather than -1.
                            if (this.Control_RadioButton_RealTime.IsChecked == true)
                            {
                                this.Control_Slider_Timeline.Maximum = (int)indexData.LocalIndexData.GetLocalDataTotalTime(inRangeList);
                            }
                            else
                            {
                                this.Control_Slider_Timeline.Maximum = Math.Max(inRangeList.Count - 1, 0);
                            }
                        }
                    }
                }
                catch
                {
                    loadFailed = true;
                }
                this.Control_Grid_MovieControl.IsEnabled = true;
            }));
            if (loadFailed)
            {
                args.Result = RecordedVideoUtilityMessageBox.MessageCode.Warning_NotFoundDownloadData;
                return;
            }
            // The index itself becomes the result, for the completed handler to compare against
            // the current selection.
            args.Result = indexData;
        }

        /// <summary>
        /// SetTimeLineSliderStateFromLocalDataWorker completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void SetTimeLineSliderStateFromLocalDataCompleted(Object sender, RunWorkerCompletedEventArgs args)
        {
            // A cancelled run does nothing at all, not even the button notification.
            if (args.Cancelled)
            {
                return;
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (this.OpeBtnEnable != null)
                {
                    this.OpeBtnEnable();
                }
                if (args.Result is IndexData)
                {
                    // Only a single selection is compared, matching on RecStartDate, DateOffset,
                    // Codec and RecordType, so a result for an index the user has since left is
                    // ignored.
                    if (currentIndexData.SelectedCount == 1)
                    {
                        IndexData args_ind = (IndexData)args.Result;
                        IndexData current_ind = this.currentIndexData.IndexData;
                        if (args_ind.RecStartDate == current_ind.RecStartDate
                            && args_ind.DateOffset == current_ind.DateOffset
                            && args_ind.Codec == current_ind.Codec
                            && args_ind.RecordType == current_ind.RecordType)
                        {
                            this.InitializeTimelineSlider();
                        }
                    }
                }
                else if (args.Result is RecordedVideoUtilityMessageBox.MessageCode)
                {
                    // A message-code result, which comes from a missing argument or a failed load, is shown through
                    // the application's message box.
                    RecordedVideoUtilityMessageBox.ShowMessage(((App)System.Windows.Application.Current).MsgBoxEx, (RecordedVideoUtilityMessageBox.MessageCode)args.Result);
                }
            }));
        }


        #endregion

        #region Display

        /// <summary>
        /// Player size. The image area gets what the timeline, the range and the buttons leave.
        /// </summary>
        public void SetControlSize(int width, int height)
        {
            this.Width = Math.Max(width, 0);
            this.Height = Math.Max(height, 0);
            this.Control_Border_Image.Height = Math.Max(height - CONTROL_AREA_HEIGHT, 0);
            this.Control_RangeControl_Export.Width = this.Width;
        }

        /// <summary>
        /// Checks the SD card and shows its warning; false stops reading from the camera.
        /// </summary>
        private bool CheckMemoryCardStatus()
        {
            RecordedVideoUtilityMessageBox.MessageCode messageCode = ((App)Application.Current).CameraCommunicator.CheckSDCardStatus();
            if (messageCode != RecordedVideoUtilityMessageBox.MessageCode.None)
            {
                RecordedVideoUtilityMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, messageCode);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A movie file must be readable and start within VIDEO_VALID_TIME_RANGE minutes after the
        /// recording's start in the list, the same rule GetInRangeImageIdList applies to local files.
        /// </summary>
        private bool CheckTimeRange(byte[] imageData, IndexData indexData, out RecordedVideoUtilityMessageBox.MessageCode messageCode)
        {
            messageCode = RecordedVideoUtilityMessageBox.MessageCode.Error_File;
            if (imageData == null || imageData.Length == 0)
            {
                return false;
            }
            if (indexData.Codec != BaseMovieData.CodecType.JPEG)
            {
                using (H264DataExtractor h264DataExtractor = new H264DataExtractor())
                {
                    if (!h264DataExtractor.AnalyzeMoov(imageData)
                        || (h264DataExtractor.VideoStartTime - indexData.RecStartDate).TotalMinutes > BaseMovieData.VIDEO_VALID_TIME_RANGE)
                    {
                        return false;
                    }
                }
            }
            messageCode = RecordedVideoUtilityMessageBox.MessageCode.None;
            return true;
        }

        /// <summary>
        /// Shows a JPEG image.
        /// </summary>
        private bool DispJpegFirstImage(byte[] imageData, string id)
        {
            try
            {
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = new System.IO.MemoryStream(imageData);
                bitmap.EndInit();
                bitmap.Freeze();
                this.Control_Image_Movie.Source = bitmap;
                if (this.ImageUpdated != null)
                {
                    this.ImageUpdated();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Starts decoding the first frame of an H.264 movie file.
        /// </summary>
        private bool DispH264FirstFrame(byte[] imageData, string id)
        {
            CreateDecoder();
            return this.h264DecoderManager.AnalyzeData(imageData, id) && this.h264DecoderManager.WriteFirstFrame();
        }

        /// <summary>
        /// Starts decoding the first frame of an H.265 movie file.
        /// </summary>
        private bool DispH265FirstFrame(byte[] imageData, string id)
        {
            CreateDecoder();
            return this.h265DecoderManager.AnalyzeData(imageData, id) && this.h265DecoderManager.WriteFirstFrame();
        }

        /// <summary>
        /// A new decoder manager for the selected codec; the decoded frames come to DecodedImage.
        /// </summary>
        private void CreateDecoder()
        {
            BaseMovieData.CodecType codec = this.currentIndexData.IndexData.Codec;
            this.h264DecoderManager = (codec == BaseMovieData.CodecType.H264) ? new H264DecoderManager(DecodedImage, DecodedImage) : null;
            this.h265DecoderManager = (codec == BaseMovieData.CodecType.H265) ? new H265DecoderManager(DecodedImage, DecodedImage) : null;
            if (this.Decoder != null)
            {
                this.Decoder.IsRealTime = (this.Control_RadioButton_RealTime.IsChecked == true);
            }
        }

        /// <summary>
        /// Decoder callback (decoder thread): shows the frame, counts it and, while playing, moves the
        /// timeline and goes on with the next movie file at the end of one.
        /// </summary>
        private void DecodedImage(DecodedImageInfo imageInfo)
        {
            dynamic decoder = this.Decoder;
            if (decoder == null)
            {
                return;
            }
            BitmapSource bitmap = null;
            if (imageInfo.isDecodeError == 0 && imageInfo.imageBuffer != IntPtr.Zero && imageInfo.height > 0)
            {
                int stride = imageInfo.imageSize / imageInfo.height;
                bitmap = BitmapSource.Create(imageInfo.width, imageInfo.height, 96, 96, (stride >= imageInfo.width * 4) ? PixelFormats.Bgra32 : PixelFormats.Bgr24,
                                             null, imageInfo.imageBuffer, imageInfo.imageSize, stride);
                bitmap.Freeze();
            }
            int frameCount = ++decoder.CurrentFrameCount;
            bool isEnd = frameCount >= decoder.EndFrameCount;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (bitmap != null)
                {
                    this.Control_Image_Movie.Source = bitmap;
                }
                if (!this.isPlaying)
                {
                    return;
                }
                this.Control_Slider_Timeline.Value = this.playStartPosition + frameCount - 1;
                if (isEnd)
                {
                    if (this.playStartPosition + frameCount <= this.Control_Slider_Timeline.Maximum)
                    {
                        PlayFrom(this.playStartPosition + frameCount);
                    }
                    else
                    {
                        StopPlaying();
                    }
                }
            }));
        }

        /// <summary>
        /// Clears the image and shows why it could not be shown.
        /// </summary>
        private void CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode messageCode)
        {
            this.Control_Image_Movie.Source = null;
            RecordedVideoUtilityMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, messageCode);
        }

        /// <summary>
        /// Network errors go to the main window, which shows them or reconnects.
        /// </summary>
        private void NetworkExcept(Exception exception)
        {
            ((MainWindow)Application.Current.MainWindow).NetworkExcept(exception);
        }

        /// <summary>
        /// Sets up the timeline for the selected recording: in real time the JPEG timeline counts
        /// tenths of a second (ImageId.TimeSpan) and the movie timeline the decoder's real-time
        /// frames; at equal intervals it counts images or frames. The export range counts images.
        /// A local movie is loaded into a decoder here, file by file.
        /// </summary>
        private void InitializeTimelineSlider()
        {
            IndexData indexData = this.currentIndexData.IndexData;
            bool isRealTime = (this.Control_RadioButton_RealTime.IsChecked == true);
            List<BaseMovieData.ImageId> imageIdList = GetImageIdList();
            int maximum;
            if (indexData.Codec == BaseMovieData.CodecType.JPEG)
            {
                BaseMovieData movieData = this.isLocalData ? (BaseMovieData)indexData.LocalIndexData : indexData.SDIndexData;
                maximum = isRealTime ? (int)movieData.GetLocalDataTotalTime(imageIdList) : imageIdList.Count - 1;
            }
            else
            {
                if (this.isLocalData && this.Decoder == null)
                {
                    CreateDecoder();
                    for (int i = 0; i < imageIdList.Count; i++)
                    {
                        if (this.Decoder.AnalyzeData(GetImageData(imageIdList[i]), imageIdList[i].ID))
                        {
                            this.Decoder.UpdateFrameInfo(i);
                        }
                    }
                }
                this.Decoder.IsRealTime = isRealTime;
                maximum = (int)this.Decoder.TotalFrameCount - 1;
            }

            this.isSeekSuppressed = true;
            this.Control_Slider_Timeline.Maximum = Math.Max(maximum, 0);
            this.Control_Slider_Timeline.StartValue = 0;
            this.Control_Slider_Timeline.EndValue = this.Control_Slider_Timeline.Maximum;
            this.Control_Slider_Timeline.Value = 0;
            this.isSeekSuppressed = false;
            this.Control_RangeControl_Export.TimelineMax = Math.Max(((BaseMovieData)indexData.SDIndexData ?? indexData.LocalIndexData).ImageList.Count - 1, 0);
            this.Control_Button_Export.IsEnabled = (indexData.Codec == BaseMovieData.CodecType.H264);
            if (this.isLocalData)
            {
                ShowPosition(0);
            }
        }

        /// <summary>
        /// The images (JPEG) or movie files of the selected recording, from the PC or from the SD card.
        /// </summary>
        private List<BaseMovieData.ImageId> GetImageIdList()
        {
            IndexData indexData = this.currentIndexData.IndexData;
            return this.isLocalData ? indexData.LocalIndexData.GetInRangeImageIdList(indexData) : indexData.SDIndexData.ImageList;
        }

        /// <summary>
        /// Reads one image or movie file from the PC or from the camera.
        /// </summary>
        private byte[] GetImageData(BaseMovieData.ImageId imageId)
        {
            IndexData indexData = this.currentIndexData.IndexData;
            if (this.isLocalData)
            {
                return System.IO.File.ReadAllBytes(System.IO.Path.Combine(indexData.LocalIndexData.DownloadFolderPath, LocalMovieData.GetFileName(imageId, indexData.Codec == BaseMovieData.CodecType.JPEG)));
            }
            byte[] imageData = null;
            ((App)Application.Current).CameraCommunicator.GetRecordFileData(indexData.SDIndexData.RecordType, indexData.Codec, imageId.ID, ref imageData);
            return imageData;
        }

        /// <summary>
        /// Shows the image or frame at a timeline position.
        /// </summary>
        private void ShowPosition(int position)
        {
            try
            {
                if (this.currentIndexData.IndexData.Codec == BaseMovieData.CodecType.JPEG)
                {
                    List<BaseMovieData.ImageId> imageIdList = GetImageIdList();
                    BaseMovieData.ImageId imageId = (this.Control_RadioButton_RealTime.IsChecked == true) ? imageIdList.FindLast(IsBeforeCurrentPosition) : imageIdList.ElementAtOrDefault(position);
                    if (imageId != null)
                    {
                        DispJpegFirstImage(GetImageData(imageId), imageId.ID);
                    }
                }
                else
                {
                    LoadDecoderFile(position);
                    this.Decoder.WriteSliderIndexFrame(position);
                }
            }
            catch (Exception exception)
            {
                NetworkExcept(exception);
            }
        }

        /// <summary>
        /// Loads the local movie file that holds a timeline position into the decoder.
        /// </summary>
        private void LoadDecoderFile(int position)
        {
            if (this.isLocalData)
            {
                BaseMovieData.ImageId imageId = GetImageIdList()[((H264FrameInfo)this.Decoder.GetFrameInfo(position)).MovFileIndex];
                if (!this.Decoder.IsLoaded(imageId.ID))
                {
                    this.Decoder.AnalyzeData(GetImageData(imageId), imageId.ID);
                }
            }
        }

        #endregion

        #region Play

        /// <summary>
        /// Timeline moved by the user or by code.
        /// </summary>
        private void TimelineValueChanged()
        {
            if (!this.isPlaying && !this.isSeekSuppressed && this.currentIndexData.IndexData != null)
            {
                ShowPosition(this.Control_Slider_Timeline.Value);
            }
        }

        /// <summary>
        /// Play: JPEG images by timer, movies by the decoder from the current position.
        /// </summary>
        private void Control_Button_Play_Click(object sender, RoutedEventArgs e)
        {
            if (this.isPlaying || this.currentIndexData.IndexData == null)
            {
                return;
            }
            this.isPlaying = true;
            if (this.PlayerStateChanged != null)
            {
                this.PlayerStateChanged(true);
            }
            if (this.currentIndexData.IndexData.Codec == BaseMovieData.CodecType.JPEG)
            {
                this.jpegPlayTimer.Start();
            }
            else
            {
                PlayFrom(this.Control_Slider_Timeline.Value);
            }
        }

        /// <summary>
        /// Plays the movie file that holds the position, from the position to its end.
        /// </summary>
        private void PlayFrom(int position)
        {
            try
            {
                this.playStartPosition = position;
                LoadDecoderFile(position);
                this.Decoder.WriteFrameAdd(position);
            }
            catch (Exception exception)
            {
                StopPlaying();
                NetworkExcept(exception);
            }
        }

        /// <summary>
        /// JPEG play: shows the next image.
        /// </summary>
        private void JpegPlayTimer_Tick(object sender, EventArgs e)
        {
            List<BaseMovieData.ImageId> imageIdList = GetImageIdList();
            bool isRealTime = (this.Control_RadioButton_RealTime.IsChecked == true);
            int index = isRealTime ? imageIdList.FindLastIndex(IsBeforeCurrentPosition) + 1 : this.Control_Slider_Timeline.Value + 1;
            if (index >= imageIdList.Count)
            {
                StopPlaying();
                return;
            }
            this.Control_Slider_Timeline.Value = isRealTime ? (int)imageIdList[index].TimeSpan : index;
            ShowPosition(this.Control_Slider_Timeline.Value);
        }

        /// <summary>
        /// Pause.
        /// </summary>
        private void Control_Button_Pause_Click(object sender, RoutedEventArgs e)
        {
            StopPlaying();
        }

        /// <summary>
        /// Stops playing; the shown image stays.
        /// </summary>
        private void StopPlaying()
        {
            this.jpegPlayTimer.Stop();
            if (!this.isPlaying)
            {
                return;
            }
            this.isPlaying = false;
            if (this.Decoder != null)
            {
                this.Decoder.StopDecode();
            }
            if (this.PlayerStateChanged != null)
            {
                this.PlayerStateChanged(false);
            }
        }

        /// <summary>
        /// First, previous, next and last position.
        /// </summary>
        private void Control_Button_Step_Click(object sender, RoutedEventArgs e)
        {
            StopPlaying();
            if (sender == this.Control_Button_First)
            {
                this.Control_Slider_Timeline.Value = 0;
            }
            else if (sender == this.Control_Button_Prev)
            {
                this.Control_Slider_Timeline.Value = this.Control_Slider_Timeline.Value - 1;
            }
            else if (sender == this.Control_Button_Next)
            {
                this.Control_Slider_Timeline.Value = this.Control_Slider_Timeline.Value + 1;
            }
            else
            {
                this.Control_Slider_Timeline.Value = this.Control_Slider_Timeline.Maximum;
            }
        }

        /// <summary>
        /// Real time / equal interval changed: the timeline is set up again.
        /// </summary>
        private void Control_RadioButton_PlayMode_Checked(object sender, RoutedEventArgs e)
        {
            if (this.currentIndexData.IndexData == null || !this.Control_Grid_MovieControl.IsEnabled)
            {
                return;
            }
            StopPlaying();
            InitializeTimelineSlider();
            if (!this.isLocalData)
            {
                ShowPosition(0);
            }
        }

        /// <summary>
        /// Export to MP4: asks for the file and hands the selected range of images to the main window.
        /// </summary>
        private void Control_Button_Export_Click(object sender, RoutedEventArgs e)
        {
            StopPlaying();
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Filter = "MP4 (*.mp4)|*.mp4";
            dialog.DefaultExt = "mp4";
            if (dialog.ShowDialog() == true && this.RangeSelectExport != null)
            {
                this.RangeSelectExport(this.Control_RangeControl_Export.StartValue, this.Control_RangeControl_Export.EndValue, dialog.FileName);
            }
        }

        #endregion
    }


}
