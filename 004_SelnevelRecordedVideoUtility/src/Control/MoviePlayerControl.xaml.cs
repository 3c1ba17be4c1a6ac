/*
 * Loads the first frame of a selected recording and prepares the playback timeline, using
 * background workers that hand every UI step to the dispatcher thread. The download worker checks
 * the memory card and fetches the first image from the camera. It then checks the image's time
 * range and draws it through the path for its codec, and only after that initializes the timeline
 * slider and re-enables the operation buttons. A second worker loads a local index and sets the
 * slider maximum from either total time or frame count. Its completion handler re-initializes the
 * timeline only if the loaded index still matches the current single selection.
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
            // when loading throws, because the empty catch absorbs the exception.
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
                }
                this.Control_Grid_MovieControl.IsEnabled = true;
            }));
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
                    // A message-code result, which comes from a missing argument, is shown through
                    // the application's message box.
                    RecordedVideoUtilityMessageBox.ShowMessage(((App)System.Windows.Application.Current).MsgBoxEx, (RecordedVideoUtilityMessageBox.MessageCode)args.Result);
                }
            }));
        }


        #endregion
    }


}
