/*
 * Runs memory-card mount, unmount and card-information requests on the cameras the operator
 * selects, starting up to ParallelCnt background workers at once and starting the next selected
 * camera each time one finishes. A mode button sets execMode, and the shared execute handler
 * collects the selected UUIDs, resets counters and per-camera error fields, and starts the first
 * workers through Execute_MU. Each worker calls the camera in BgWorker_DoWork and returns the same
 * camera object to BgWorker_RunWorkerCompleted, which writes status, log and progress and starts
 * the next camera. execNum, finishNum, stopNum and isCanceld are shared by these handlers and the
 * Stop handler, and the buttons stay disabled until finishNum reaches the selection count.
 * ProcListViewBase provides list-view helpers: it walks the visual tree to disable or enable input
 * controls during processing, finds descendants by type or name, measures text and keeps column
 * widths at a minimum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.ComponentModel;


using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Camera.Base;
using System.Runtime.InteropServices;
using Log = Selnevel.CameraMgrProc.Utilities.Log;

namespace Selnevel.CameraMgrProc.Maintenance.View
{
    /// <summary>
    /// Mount/Unmount View class.
    /// </summary>
    public partial class MUView : ProcViewBase
    {
        /// <summary>
        /// Index in uuidList of the camera started most recently. Execute_MU sets it, the
        /// completion handler starts execNum + 1 next, and Stop marks every index after it as
        /// stopped.
        /// </summary>
        private int execNum;
        /// <summary>
        /// Counts finished cameras plus cameras stopped before they started. The run ends when it
        /// reaches uuidList.Count, and the progress label shows finishNum - stopNum.
        /// </summary>
        private int finishNum;
        private const int MODE_UNMOUNT = 0;
        private const int MODE_MOUNT = 1;
        private const int MODE_INFO = 2;
        /// <summary>
        /// Compared with DetailErrorCode after a failed mount or unmount to show the no-card status
        /// instead of the generic failure text. Card-information failures never use it.
        /// </summary>
        private const int CODE_NO_CARD = 103;
        /// <summary>
        /// Set by the Mount, Unmount or Info button before each run and read by both the worker and
        /// the completion handler. It cannot change during a run, because those buttons stay
        /// disabled until every selected camera has finished or been stopped.
        /// </summary>
        private int execMode;
        protected const int NEED_SCROLL_COUNT = 27;
        protected const int RIGHT_SCROLL_WIDTH = 24;

        [DllImport("user32", EntryPoint = "EnumWindows", CharSet = CharSet.Auto)]
        private static extern int EnumWindows(EnumerateWindowsCallback lpEnumFunc, int lParam);
        [DllImport("user32", EntryPoint = "IsWindowVisible", CharSet = CharSet.Auto)]
        private static extern int IsWindowVisible(IntPtr hWnd);
        [DllImport("user32", EntryPoint = "GetAncestor", CharSet = CharSet.Auto)]
        private static extern IntPtr GetAncestor(IntPtr hwnd, int flags);
        [DllImport("user32", EntryPoint = "GetParent", CharSet = CharSet.Auto)]
        private static extern IntPtr GetParent(IntPtr hwnd);
        [DllImport("user32", EntryPoint = "PostMessage", CharSet = CharSet.Auto)]
        private static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        private delegate int EnumerateWindowsCallback(IntPtr hWnd, int lParam);

        private string listDisplayColumns = string.Empty;

        #region Support Panel events

        /// <summary>
        /// Constructor.
        /// </summary>
        public MUView()
        {
            InitializeComponent();
            // -1 matches none of the three modes, so no mode is chosen until a button sets one.
            execMode = -1;
            isCanceld = false;
            (Control_UserControl_MUListView.Control_ListView_MUCameraList.View as GridView).Columns.ToList().ForEach(x => MUCameraGridViewColumn.ResetSortDirectionArrow(x as MUCameraGridViewColumn));
        }

        /// <summary>
        /// Closing window event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is refused while Cancel is disabled, which lasts from the first Execute_MU
            // of a run until the last camera finishes.
            e.Cancel = !Control_Button_Cancel.IsEnabled;
        }
        #endregion

        #region Basic control
        /// <summary>
        /// Initialize the user controls.
        /// </summary>
        public void InitData()
        {
            // Arrange the table data sequentually. 
            for (int i = 0; i < SupportCameraList.Count; i++)
            {
                // Rows are added in SupportCameraList order, the same list that the execute and
                // completion handlers search by UUID.
                Control_UserControl_MUListView.AddCamera(SupportCameraList[i]);
            }
            // The denominator is the number of all supported cameras, not the selection, and it
            // stays that way during runs.
            Support_Label_ExecNum.Content = " 0 / " + SupportCameraList.Count.ToString();
            // Stop stays off until Execute_MU starts a worker.
            Support_Button_Stop.IsEnabled = false;
            try
            {
                // MinWidth = 3 × button width + 2 × 108 + 52, so a button width of 100 gives 300 +
                // 216 + 52 = 568. FindResource throws when the key is missing and the cast throws
                // when the resource is not a double, and both cases use the fallback.
                int buttonDefaultWidth = Convert.ToInt32((double)Application.Current.FindResource("Width_MUbutton"));
                int space_mount2unmount= 108;
                int space = 52;
                this.MinWidth = (buttonDefaultWidth * 3) + space_mount2unmount * 2 + space;
            }
            catch
            {
                // 592 is the same formula with a button width of 108: 324 + 216 + 52.
                this.MinWidth = 592;
            }

            // Starting height. Window_SizeChanged derives the list height from the window height.
            this.Height = 728;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // The icon in the title bar
            IconHelper.RemoveIcon(this, false);
        }


        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double titleBarHeight = 0;
            // The title bar allowance is 24 when the system minimum window height is at most 30,
            // and 34 otherwise.
            if (SystemParameters.MinimumWindowHeight <= 30)
            {
                titleBarHeight = 24;
            }
            else
            {
                titleBarHeight = 34;
            }
            // Vertical space reserved for everything except the list: 106 or 116, depending on the
            // title bar allowance.
            int availableAreaHeight = (int)titleBarHeight + 36 + 2 + 4 + 40;

            // Example: a height of 728 with the 34 allowance leaves 728 - 116 = 612 for the list.
            // A window shorter than 176 would give less than 60 and is clamped to 60.
            double listViewHeight = e.NewSize.Height - availableAreaHeight;
            if (listViewHeight < 60)
            {
                listViewHeight = 60;
            }
            Control_UserControl_MUListView.Control_ListView_MUCameraList.Height = listViewHeight;
        }

        #endregion

        #region Private function.
        /// <summary>
        /// [Unmount] Button click event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        private void Control_Button_UnMount_Click(object sender, RoutedEventArgs e)
        {
            // Each mode button only records its mode. All three then share the execute handler.
            execMode = MODE_UNMOUNT;
            Control_Button_Execute_Click(sender, e);
        }

        /// <summary>
        /// [Mount] Button click event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        private void Control_Button_Mount_Click(object sender, RoutedEventArgs e)
        {
            execMode = MODE_MOUNT;
            Control_Button_Execute_Click(sender, e);
        }

        /// <summary>
        /// [Information] Button click event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        private void Control_Button_Info_Click(object sender, RoutedEventArgs e)
        {
            execMode = MODE_INFO;
            Control_Button_Execute_Click(sender, e);
        }

        /// <summary>
        /// Common execute button click event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        private void Control_Button_Execute_Click(object sender, RoutedEventArgs e)
        {
            // An exception during setup or the start loop is swallowed here, and any workers
            // already started keep running.
            try 
            {
                // Put the selected Uuids to List.
               uuidList = Control_UserControl_MUListView.GetSelectedCameraUuid();
                // With nothing selected, the method returns before touching counters, the timer or
                // any button.
                if(uuidList.Count < 1)
                {
                    return;
                }
                execNum = 0;
                finishNum = 0;
                // All counters restart for each run. stopNum must be zero so that the progress
                // label and the end test in the completion handler count only this run's stops.
                stopNum = 0;
                isDisplaySupportOperationFailed = false;
                // Shows 0 against the total supported count, e.g. " 0 / 10" with 2 of 10 selected.
                // The completion handler later raises it to " 2 / 10".
                string cntStr = " " + execNum.ToString() + " / " + SupportCameraList.Count.ToString();
                Support_Label_ExecNum.Content = cntStr;
                isCanceld = false;
                // While this is true, each matched camera starts at once. It becomes false after
                // the camera at index ParallelCnt - 1, so the first ParallelCnt selected cameras
                // start here and the rest wait for the completion handler.
                bool isFirstRun = true;

                #region Timer Start
                // The Tick handler is attached for each run and detached in the completion handler
                // when finishNum reaches the selection count, so a run has one subscription.
                this.timerIdMainAction.Interval = TimeSpan.FromMilliseconds(30000);
                this.timerIdMainAction.Tick += MainActionTimerEvent;
                this.timerIdMainAction.Start();
                #endregion

                // Example with ParallelCnt 3 and five selected UUIDs: indexes 0, 1 and 2 start
                // here. After index 2, i + 1 = 3 ≥ 3 clears isFirstRun, so indexes 3 and 4 only
                // have their fields and status reset. isFirstRun is tested before it is cleared,
                // so index 0 always starts, even when ParallelCnt is 1 or less.
                for (int i = 0; i < uuidList.Count; i++)
                {
                    for (int j = 0; j < SupportCameraList.Count; j++)
                    {
                        // This runs for every camera on every pass, so IsStoped is cleared across
                        // the whole list, selected or not, before a run.
                        SupportCameraList[j].IsStoped = false;
                        if (SupportCameraList[j].CamData.Uuid == uuidList[i])
                        {
                            // Error codes and capacity are zeroed before the worker runs, so the
                            // completion handler reads only values set during this run.
                            SupportCameraList[j].DetailErrorCode = 0;
                            SupportCameraList[j].ErrorCode = 0;
                            SupportCameraList[j].DetailCapacity = 0;
                            // The status cell is blanked first. Cameras started here then get the
                            // start message and a log line, while queued cameras stay blank until
                            // Execute_MU shows the message.
                            Control_UserControl_MUListView.ModifyCamera(SupportCameraList[j], "");
                            if (isFirstRun)
                            {
                                Control_UserControl_MUListView.ModifyCamera(SupportCameraList[j], Utils.GetResourceString("Support_ProcStartMsg"));
                                Log.Log.PutLog(Log.Log.LogLevel.INFO, Log.Log.msgMasks.NON_PARAM, "MU", SupportCameraList[j].CamData.GetValidIPAddress(false, false), "starting MemoryCard");
                                // Passes the UUID index, not the camera index. Execute_MU looks
                                // the camera up again through uuidList.
                                Execute_MU(i);
                            }
                            if(i + 1 >= ParallelCnt)
                            {
                                isFirstRun = false;
                            }
                        }
                    }
                }
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Execute unmount, mount and card infomation.
        /// </summary>
        /// <param name="cnt">Execute count.</param>
        private void Execute_MU(int cnt)
        {
            try
            {
                // Each camera gets its own BackgroundWorker, so several can run at once. DoWork
                // runs on a pool thread, and RunWorkerCompleted is raised back on the UI thread
                // because the worker is started from there.
                System.ComponentModel.BackgroundWorker bgWorker = new System.ComponentModel.BackgroundWorker();
                bgWorker.WorkerReportsProgress = true;
                bgWorker.WorkerSupportsCancellation = true;
                bgWorker.DoWork += new DoWorkEventHandler(BgWorker_DoWork);
                bgWorker.ProgressChanged += new ProgressChangedEventHandler(BgWorker_ProgressChanged);
                bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BgWorker_RunWorkerCompleted);

                // Records the highest started index. Each later start overwrites it, so it always
                // points at the last camera started, which the completion chain and Stop rely on.
                this.execNum = cnt;

                // Mode buttons and Cancel stay disabled, and Stop stays enabled, until the
                // completion handler sees finishNum reach uuidList.Count. Setting them again on
                // every start changes nothing.
                Support_Button_UnMount.IsEnabled = false;
                Support_Button_Mount.IsEnabled = false;
                Support_Button_Info.IsEnabled = false;
                Control_Button_Cancel.IsEnabled = false;
                Support_Button_Stop.IsEnabled = true;

                // CtrlWindow(this, false) here is paired with CtrlWindow(this, true) in the
                // completion handler when the run ends.
                Utilities.WindowBase.CloseCtrl closeCtrl = new Utilities.WindowBase.CloseCtrl();
                if (closeCtrl != null)
                {
                    closeCtrl.CtrlWindow(this, false);
                }
                // The camera is found by UUID. The worker receives the CameraBase itself as its
                // argument, and the same object comes back as its result.
                for (int i = 0; i < SupportCameraList.Count; i++)
                {
                    if (SupportCameraList[i].CamData.Uuid == uuidList[cnt])
                    {
                        // Execute_MU always runs on the UI thread, so Invoke runs the delegate at
                        // once and the start message is set before the worker begins.
                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            Control_UserControl_MUListView.ModifyCamera(SupportCameraList[i], Utils.GetResourceString("Support_ProcStartMsg"));
                        }));
                        bgWorker.RunWorkerAsync(SupportCameraList[i]);
                    }
                }
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Execute mount background.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        private void BgWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // With a null argument, no Result is set and the completion handler does nothing for
            // this worker.
            if (e.Argument != null)
            {
                CameraBase cb = e.Argument as CameraBase;
                try
                {
                    // execMode is read here on the worker thread. It stays the same for the whole
                    // run because the mode buttons are disabled.
                    switch (execMode)
                    {
                        case MODE_UNMOUNT:
                            cb.UnMountMemCard(execMode);
                            break;

                        // Mount and unmount use the same call. Only the execMode argument differs:
                        // 1 here and 0 above.
                        case MODE_MOUNT:
                            cb.UnMountMemCard(execMode);
                            break;
                        case MODE_INFO:
                            cb.InformationMemCard();
                            break;
                    }
                }
                catch
                {
                    // Any exception from the camera call becomes ErrorCode and DetailErrorCode 301,
                    // and the camera is still returned as the result, so the completion handler
                    // runs for it.
                    cb.ErrorCode = 301;
                    cb.DetailErrorCode = 301;
                }
                e.Result = cb;
            }
        }

        /// <summary>
        /// Execute mumount after background process.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        private void BgWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (e.Result != null)
            {
                CameraBase cb = e.Result as CameraBase;
                try
                {
                    // Only DetailErrorCode decides success. Values of 1000 or more count as
                    // success, so 1005 becomes 0, while 103 stays and takes the failure branch.
                    int errcode = cb.DetailErrorCode;
                    if (errcode >= 1000)
                    {
                        errcode = 0;
                    }
                    if (errcode == 0)
                    {
                        // On success, each mode records a positive result, refreshes the camera
                        // through CallModifyCameraToList, sets the list status and logs. Info mode
                        // leaves the status text empty.
                        switch (execMode)
                        {
                            case MODE_UNMOUNT:
                                cb.SetExecAppResult(Utils.GetResourceString("Other_MemoryCard") + "(" + Utils.GetResourceString("Support_Button_UnMount") + ")", true);
                                cb.CallModifyCameraToList();
                                Control_UserControl_MUListView.ModifyCamera(cb, Utils.GetResourceString("Support_UnMountSuccessMsg"));
                                Log.Log.PutLog(Log.Log.LogLevel.INFO, Log.Log.msgMasks.OMIT_PARAM_2, "MU", cb.CamData.GetValidIPAddress(false, false), "UnMount success");
                                break;

                            case MODE_MOUNT:
                                cb.SetExecAppResult(Utils.GetResourceString("Other_MemoryCard") + "(" + Utils.GetResourceString("Support_Button_Mount") + ")", true);
                                cb.CallModifyCameraToList();
                                Control_UserControl_MUListView.ModifyCamera(cb, Utils.GetResourceString("Support_MountSuccessMsg"));
                                Log.Log.PutLog(Log.Log.LogLevel.INFO, Log.Log.msgMasks.OMIT_PARAM_2, "MU", cb.CamData.GetValidIPAddress(false, false), "Mount success");
                                break;

                            case MODE_INFO:
                                cb.SetExecAppResult(Utils.GetResourceString("Other_MemoryCard") + "(" + Utils.GetResourceString("Support_Button_Info") + ")", true);
                                cb.CallModifyCameraToList();
                                Control_UserControl_MUListView.ModifyCamera(cb, "");
                                Log.Log.PutLog(Log.Log.LogLevel.INFO, Log.Log.msgMasks.OMIT_PARAM_2, "MU", cb.CamData.GetValidIPAddress(false, false), "Card Information success");
                                break;
                        }
                    }
                    else
                    {
                        // On failure, the result is recorded as false, with the mode's button name
                        // in the label.
                        switch (execMode)
                        {
                            case MODE_UNMOUNT:
                                cb.SetExecAppResult(Utils.GetResourceString("Other_MemoryCard") + "(" + Utils.GetResourceString("Support_Button_UnMount") + ")", false);
                                break;
                            case MODE_MOUNT:
                                cb.SetExecAppResult(Utils.GetResourceString("Other_MemoryCard") + "(" + Utils.GetResourceString("Support_Button_Mount") + ")", false);
                                break;
                            case MODE_INFO:
                                cb.SetExecAppResult(Utils.GetResourceString("Other_MemoryCard") + "(" + Utils.GetResourceString("Support_Button_Info") + ")", false);
                                break;
                            default:
                                cb.SetExecAppResult(Utils.GetResourceString("Other_MemoryCard"), false);
                                break;
                        }
                        cb.CallModifyCameraToList();
                        string statusStr = "";
                        string logMsg = "";
                        // The status text shows the raw DetailErrorCode in brackets. On mount or
                        // unmount, 103 shows the no-card message instead, while the log line
                        // always keeps the code, e.g. "Mount failed[103]".
                        switch (execMode)
                        {
                            case MODE_UNMOUNT:
                                if (errcode == CODE_NO_CARD)
                                {
                                    statusStr = Utils.GetResourceString("Support_StatusNoCardMsg");
                                }
                                else
                                {
                                    statusStr = Utils.GetResourceString("Support_UnMountFailedMsg") + "[" + cb.DetailErrorCode.ToString() + "]";
                                }
                                logMsg = "UnMount failed[" + cb.DetailErrorCode.ToString() + "]";
                                break;
                            case MODE_MOUNT:
                                if (errcode == CODE_NO_CARD)
                                {
                                    statusStr = Utils.GetResourceString("Support_StatusNoCardMsg");
                                }
                                else
                                {
                                    statusStr = Utils.GetResourceString("Support_MountFailedMsg") + "[" + cb.DetailErrorCode.ToString() + "]";
                                }
                                logMsg = "Mount failed[" + cb.DetailErrorCode.ToString() + "]";
                                break;
                            case MODE_INFO:
                                statusStr = Utils.GetResourceString("Support_InfoFailedMsg") + "[" + cb.DetailErrorCode.ToString() + "]";
                                logMsg = "Card Information failed[" + cb.DetailErrorCode.ToString() + "]";
                                break;
                        }
                        Control_UserControl_MUListView.ModifyCamera(cb, statusStr);
                        Log.Log.PutLog(Log.Log.LogLevel.INFO, Log.Log.msgMasks.OMIT_PARAM_2, "MU", cb.CamData.GetValidIPAddress(false, false), logMsg);
                    }
                    // Progress counts only cameras that ran. With 2 stopped and 3 finished,
                    // finishNum is 5 and the label shows 3.
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        finishNum++;
                        int stepCount = finishNum - stopNum;
                        string cntStr = " " + stepCount.ToString() + " / " + SupportCameraList.Count.ToString();
                        Support_Label_ExecNum.Content = cntStr;
                    }));
                    // Starts the next camera, because execNum + 1 is the next unstarted index. The
                    // start loop leaves execNum at ParallelCnt - 1 or above whenever unstarted
                    // cameras remain, so the inner test holds. Example with ParallelCnt 3 and five
                    // UUIDs: the first two completions start indexes 3 and 4, and later
                    // completions fall through.
                    if (execNum + 1 < uuidList.Count && !isCanceld)
                    {
                        if (execNum + 1 >= ParallelCnt)
                        {
                            Execute_MU(execNum + 1);
                        }
                    }
                    else if (finishNum >= uuidList.Count)
                    {
                        #region Timer Stop
                        // Reached once finishNum, which includes cameras marked stopped, equals
                        // the selection count. Completions after the last start or after a Stop do
                        // nothing more until then.
                        this.timerIdMainAction.Stop();
                        this.timerIdMainAction.Tick -= MainActionTimerEvent;
                        #endregion
                        // The buttons return to their idle state, reversing what Execute_MU set.
                        Support_Button_UnMount.IsEnabled = true;
                        Support_Button_Mount.IsEnabled = true;
                        Support_Button_Info.IsEnabled = true;
                        Control_Button_Cancel.IsEnabled = true;
                        Support_Button_Stop.IsEnabled = false;

                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            // ShowMsgAtErr runs once per run, after the last camera.
                            ShowMsgAtErr();
                        }));

                        Utilities.WindowBase.CloseCtrl closeCtrl = new Utilities.WindowBase.CloseCtrl();
                        if (closeCtrl != null)
                        {
                            closeCtrl.CtrlWindow(this, true);
                        }
                    }
                }
                catch
                {
                    // An exception while reporting records the camera's result as false, using
                    // only the plain memory-card label.
                    cb.SetExecAppResult(Utils.GetResourceString("Other_MemoryCard"), false);
                }
            }
        }

        /// <summary>
        /// Background process.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        private void BgWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Stop button cilcked event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        private void Control_Button_Stop_Click(object sender, RoutedEventArgs e)
        {
            // Setting isCanceld stops the completion handler from starting more cameras. Workers
            // already running still finish and report.
            isCanceld = true;
            Support_Button_Stop.IsEnabled = false;
            Log.Log.PutLog(Log.Log.LogLevel.INFO, Log.Log.msgMasks.NON_PARAM, "MU", "", "Cancel MemoryCard");
            // Only indexes after execNum, which were never started, are marked. Each one adds to
            // both finishNum and stopNum, so the end test still reaches uuidList.Count once the
            // running cameras finish. Example: five UUIDs, ParallelCnt 3, Stop before any finish.
            // Indexes 3 and 4 are marked, finishNum and stopNum become 2, and the three
            // completions bring finishNum to 5 while the label shows 3.
            for (int i = execNum + 1; i < uuidList.Count; i++)
            {
                for (int j = 0; j < SupportCameraList.Count; j++)
                {
                    if (SupportCameraList[j].CamData.Uuid == uuidList[i])
                    {
                        SupportCameraList[j].IsStoped = true;
                        Control_UserControl_MUListView.ModifyCamera(SupportCameraList[j], Utils.GetResourceString("Support_ProcStopMsg"));
                        finishNum++;
                        stopNum++;
                        // Stops at the first camera with this UUID, so each index is counted once.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Cancel button click event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        private void Control_Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a dialog shown with ShowDialog and returns false to the
            // caller.
            this.DialogResult = false;
        }
        #endregion
    }

    /// <summary>
    /// Control View class.
    /// </summary>
    public class ProcListViewBase : UserControl
    {
        public const string OUTPUT_DELIMITER = ",";

        #region Delegate
        public delegate void ListSelectionChangedDelegate();
        #endregion
        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether the columns in the listview have default value.
        /// </summary>
        public List<GridViewColumn> DefaultColumns
        {
            get;
            protected set;
        }
        #endregion Properties

        public ListSelectionChangedDelegate ListSelectionChanged;
        /// <summary>
        /// Processing flag.
        /// </summary>
        public bool IsProcessing;
        /// <summary>
        /// Control combobox selection flag.
        /// </summary>
        public bool IsComboSelectionChanging;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ProcListViewBase()
        {
            IsProcessing = false;
            IsComboSelectionChanging = true;
        }

        /// <summary>
        /// Changed the file path text box event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        protected void Control_FilePathTemplate_TextBox_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When focus leaves a file-path TextBox, it scrolls back to the start so the beginning
            // of a long path is visible. Other senders are ignored.
            TextBox targetTextBox = sender as TextBox;
            if (targetTextBox == null)
            {
                return;
            }

            if (!targetTextBox.IsKeyboardFocusWithin)
            {
                targetTextBox.ScrollToHome();
            }
        }

        #region Event
        /// <summary>
        /// Mouse button click event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        protected void Control_ListView_CameraList_MouseButtonClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Each click re-walks the whole visual tree, so the enabled state of every control
            // present at that moment follows IsProcessing. The wheel handler does the same, while
            // a mouse move only reapplies the disabled state.
            if (IsProcessing == true)
            {// process progress
                ControlDisableVisualTreeStart();
            }
            else
            {
                ControlEnableVisualTreeStart();
            }
        }

        /// <summary>
        /// Mouse move event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        protected void Control_ListView_CameraList_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (IsProcessing == true)
            {// process progress
                ControlDisableVisualTreeStart();
            }
        }

        /// <summary>
        /// Mouse wheel event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        protected void Control_ListView_CameraList_MouseWheel(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (IsProcessing == true)
            {// process progress
                ControlDisableVisualTreeStart();
            }
            else
            {
                ControlEnableVisualTreeStart();
            }
        }
        #endregion Event

        #region Visual tree
        /// <summary>
        /// Disable whole controls starting.
        /// </summary>
        public void ControlDisableVisualTreeStart()
        {
            // IsProcessing is set before the disable walk and cleared only after the enable walk,
            // so the flag stays true while controls are being switched.
            IsProcessing = true;
            ControlDisableVisualTree(0, this);
        }

        /// <summary>
        /// Enable whole controls starting.
        /// </summary>
        public void ControlEnableVisualTreeStart()
        {
            ControlEnableVisualTree(0, this);
            IsProcessing = false;
        }

        /// <summary>
        /// Disable whole controls.
        /// </summary>
        /// <param name="level">Visual tree level.</param>
        /// <param name="obj">Target control.</param>
        protected void ControlDisableVisualTree(int level, DependencyObject obj)
        {
            // Walks depth-first, the node first and then each visual child in order. Nodes that
            // are not Controls arrive as null and ControlDisableObject skips them.
            ControlDisableObject(level, obj as Control);
            foreach (var child in GetVisualChildren(obj))
            {
                if (child is DependencyObject)
                {
                    ControlDisableVisualTree(level + 1, child as DependencyObject);//A recursion
                }
                else
                {
                    ControlDisableObject(level + 1, obj as Control);
                }
            }
        }

        /// <summary>
        /// Enable whole controls.
        /// </summary>
        /// <param name="level">Visual tree level.</param>
        /// <param name="obj">Target control.</param>
        protected void ControlEnableVisualTree(int level, DependencyObject obj)
        {
            // Same walk as ControlDisableVisualTree, turning the same four control types back on.
            ControlEnableObject(level, obj as Control);
            foreach (var child in GetVisualChildren(obj))
            {
                if (child is DependencyObject)
                {
                    ControlEnableVisualTree(level + 1, child as DependencyObject);//A recursion
                }
                else
                {
                    ControlEnableObject(level + 1, obj as Control);
                }
            }
        }

        /// <summary>
        /// Get whole controls.
        /// </summary>
        /// <param name="obj">Target control.</param>
        /// <returns>Child controls.</returns>
        protected IEnumerable<object> GetVisualChildren(DependencyObject obj)
        {
            // Lazy iterator that reads the child count again on each step.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                yield return VisualTreeHelper.GetChild(obj, i);
            }
        }

        /// <summary>
        /// Disable a control.
        /// </summary>
        /// <param name="level">Visual tree level.</param>
        /// <param name="obj">Target control.</param>
        protected void ControlDisableObject(int level, Control obj)
        {
            // Only ComboBox, Button, TextBox and PasswordBox are switched. Other controls,
            // including the ListView itself, keep their current state.
            if (obj != null)
            {
                if (obj as ComboBox != null)
                {
                    obj.IsEnabled = false;
                }
                if (obj as Button != null)
                {
                    obj.IsEnabled = false;
                }
                if (obj as TextBox != null)
                {
                    obj.IsEnabled = false;
                }
                if (obj as PasswordBox != null)
                {
                    obj.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Enable a control.
        /// </summary>
        /// <param name="level">Visual tree level.</param>
        /// <param name="obj">Target control.</param>
        protected void ControlEnableObject(int level, Control obj)
        {
            // Switches the same four types as ControlDisableObject, in the opposite direction.
            if (obj != null)
            {
                if (obj as ComboBox != null)
                {
                    obj.IsEnabled = true;
                }
                if (obj as Button != null)
                {
                    obj.IsEnabled = true;
                }
                if (obj as TextBox != null)
                {
                    obj.IsEnabled = true;
                }
                if (obj as PasswordBox != null)
                {
                    obj.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Find a control by name.
        /// </summary>
        /// <typeparam name="T">Control type.</typeparam>
        /// <param name="target">Root control.</param>
        /// <param name="name">Target control name.</param>
        /// <returns>Target control.</returns>
        protected T FindVisualChildByName<T>(DependencyObject target, string name)
             where T : DependencyObject
        {
            if (target == null)
            {
                return null;
            }

            try
            {
                // Pre-order depth-first search: each child is tested before its own descendants,
                // and the first match wins. Only elements that are Controls can match by name, so
                // a Grid or TextBlock with that name is passed over. The root itself is never
                // tested, and any exception during the walk yields null.
                for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(target) - 1; i++)
                {
                    var value = VisualTreeHelper.GetChild(target, i);
                    var ctrl = value as Control;
                    if (value != null && value is T && ctrl != null && ctrl.Name == name)
                    {
                        return value as T;
                    }

                    var child = FindVisualChildByName<T>(value, name);
                    if (child != null)
                    {
                        return child;
                    }
                }

                return null;
            }
            catch
            {
                return null;
            }
        }
        
        /// <summary>
        /// Find a control by type.
        /// </summary>
        /// <typeparam name="T">Control type.</typeparam>
        /// <param name="target">Root control.</param>
        /// <returns>Target control.</returns>
        protected T FindVisualChild<T>(DependencyObject target) 
            where T : DependencyObject
        {
            if (target == null)
            {
                return null;
            }

            try
            {
                // Returns the first descendant of type T in pre-order, never the root itself. With
                // no match or an exception, it returns null.
                for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(target) - 1; i++)
                {
                    var child = VisualTreeHelper.GetChild(target, i);
                    if (child != null && child is T)
                    {
                        return child as T;
                    }

                    var grandChild = FindVisualChild<T>(child);
                    if (grandChild != null)
                    {
                        return grandChild;
                    }
                }

                return null;
            }
            catch
            {
                return null;
            }
        }
        #endregion Visual tree

        protected System.Windows.Size MeasureString(string text, double fontSize, string typeFace)
        {
            // The brush does not affect the result. Width and height come from laying out the text
            // in the current culture, left to right, in the given typeface and size.
            var formattedText = new System.Windows.Media.FormattedText(
                text,
                System.Globalization.CultureInfo.CurrentCulture,
                System.Windows.FlowDirection.LeftToRight,
                new System.Windows.Media.Typeface(typeFace),
                fontSize,
                System.Windows.Media.Brushes.White);

            return new System.Windows.Size(formattedText.Width, formattedText.Height);
        }

        protected void List_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Marking the event handled stops it from bubbling further. A header narrower than 10
            // is set back to 10, so dragging it to 4 leaves the column at 10. A sender that is not
            // a GridViewColumnHeader fails the cast, and the exception is ignored.
            e.Handled = true;

            try
            {
                if (e.NewSize.Width < 10)
                {
                    ((GridViewColumnHeader)sender).Column.Width = 10;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Mouse has entered event of textblock controls Grid surrounding
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        protected void Control_ListViewTextBox_Grid_MouseEntered(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                // Hover effects are suppressed while processing. Otherwise the first Grid inside
                // the hovered Grid, not the hovered Grid itself, is shown and the cursor becomes
                // an I-beam. The leave handler reverses both.
                if (IsProcessing == true)
                {// process progress
                    return;
                }
                Grid ctlGridList = sender as Grid;
                if (ctlGridList != null)
                {
                    Grid targetGrid = this.FindVisualChild<Grid>(ctlGridList);
                    if (targetGrid != null)
                    {
                        targetGrid.Visibility = Visibility.Visible;
                    }
                }
                ((Grid)sender).Cursor = System.Windows.Input.Cursors.IBeam;
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Mouse leave event of textblock controls Grid surrounding
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        protected void Control_ListViewTextBox_Grid_MouseLeaved(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                // Hidden keeps the inner Grid's layout space, so the row keeps its size as the
                // pointer leaves. A null Cursor lets the parent's cursor apply again.
                if (IsProcessing == true)
                {// process progress
                    return;
                }
                Grid ctlGridList = sender as Grid;
                if (ctlGridList != null)
                {
                    Grid targetGrid = this.FindVisualChild<Grid>(ctlGridList);
                    if (targetGrid != null)
                    {
                        targetGrid.Visibility = Visibility.Hidden;
                    }
                }
                ((Grid)sender).Cursor = null;
            }
            catch (Exception)
            { }
        }
    }
}
