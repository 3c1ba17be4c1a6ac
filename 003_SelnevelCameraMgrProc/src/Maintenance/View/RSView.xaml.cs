/*
 * Restores a settings file to each listed camera, running at most ParallelCnt restores at once on
 * BackgroundWorker threads. InitData fills the list and must run before Execute. The Execute
 * handler checks each camera's path and password, asks for confirmation, copies the list's choices
 * onto each camera and launches the first batch. Each worker calls Restore on its camera. The
 * completion handler then maps the camera's error code to a row message and a log entry, counts
 * the unit and launches the next one. execNum, finishNum, stopNum, isCanceld and uuidList are
 * shared by launch, completion and Stop, and an enabled Cancel button means no run is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Selnevel.CameraMgrProc.Camera;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.Log;
using Selnevel.CameraMgrProc.Utilities.Msg;
using Selnevel.CameraMgrProc.Utilities.WindowBase;
using Microsoft.VisualBasic.FileIO;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace Selnevel.CameraMgrProc.Maintenance.View
{
    /// <summary>
    /// RSView.xaml の相互作用ロジック
    /// </summary>
    public partial class RSView : ProcViewBase
    {
        #region  メンバ変数の定義

        /// <summary>
        /// Index into uuidList of the unit launched most recently; completion launches execNum + 1
        /// next, and Stop marks every unit after it as stopped.
        /// </summary>
        private int execNum;
        /// <summary>
        /// Units counted as done, including those marked stopped by Stop; the run ends when this
        /// reaches uuidList.Count, and the label shows it minus stopNum.
        /// </summary>
        private int finishNum;
        private delegate int EnumerateWindowsCallback(IntPtr hWnd, int lParam);

        [DllImport("user32", CharSet = CharSet.Auto)]
        private static extern int EnumWindows(EnumerateWindowsCallback lpEnumFunc, int lParam);
        [DllImport("user32", CharSet = CharSet.Auto)]
        private static extern int IsWindowVisible(IntPtr hWnd);
        [DllImport("user32", CharSet = CharSet.Auto)]
        private static extern IntPtr GetAncestor(IntPtr hwnd, int flags);
        [DllImport("user32", CharSet = CharSet.Auto)]
        private static extern IntPtr GetParent(IntPtr hwnd);
        [DllImport("user32", CharSet = CharSet.Auto)]
        private static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        private string listDisplayColumns = string.Empty;

        protected const int NEED_SCROLL_COUNT = 27;
        /// <summary>
        /// Pixels reserved for the list's scroll bar in Window_SizeChanged; 10 more are added when
        /// the system minimum window height is above 30.
        /// </summary>
        protected const int RIGHT_SCROLL_WIDTH = 24;

        #endregion

        #region 関連関数

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public RSView()
        {
            this.InitializeComponent();

            // A new dialog starts not cancelled, so completions are allowed to launch follow-up
            // units.
            this.isCanceld = false;

            ((GridView)this.Control_UserControl_RSListView.Control_ListView_RSCameraList.View).Columns.ToList().ForEach(x =>
            {
                // Resets each column's sort-direction arrow before any camera is added to the
                // list.
                RSCameraGridViewColumn.ResetSortDirectionArrow(x as RSCameraGridViewColumn);
            });
        }

        private void Window_Loaded(Object sender, RoutedEventArgs e)
        {
            Control_UserControl_RSListView.IsComboSelectionChanging = false;
        }

        private void Window_Closing(Object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Refuses to close while Cancel is disabled, which covers the whole run: Execute_RS
            // disables it and only the final completion enables it again.
            e.Cancel = !this.Control_Button_Cancel.IsEnabled;
        }
        #endregion

        #region パブリック関数

        /// <summary>
        /// データの初期化処理
        /// </summary>
        public void InitData()
        {
            // Must run after SupportCameraList is filled; each camera's restore path, encryption
            // password and all-restore flag are cleared before it is added, so the list opens with
            // no settings chosen.
            for (int i = 0; i < this.SupportCameraList.Count; ++i)
            {
                this.SupportCameraList[i].CamData.RestorePath = "";
                this.SupportCameraList[i].BKRSEncryptPassword = "";
                this.SupportCameraList[i].IsAllowedAllRestore = false;
                this.Control_UserControl_RSListView.AddCamera(this.SupportCameraList[i]);
            }

            // The counter starts at 0 over the camera count, the same denominator the completion
            // handler uses.
            this.Support_Label_ExecNum.Content = " 0 / " + this.SupportCameraList.Count.ToString();
            this.Support_Button_Stop.IsEnabled = false;

            this.Height = 737;
        }

        /// <summary>
        /// RSListの更新
        /// </summary>
        public void UpdateCameraList()
        {

        }

        #endregion

        /// <summary>
        /// RS実行ボタンハンドラ
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void Control_Button_Execute_Click(Object sender, RoutedEventArgs e)
        {
            try
            {
                // One path per selected camera; every camera in SupportCameraList must have a
                // file, so fewer paths than cameras is rejected with a warning.
                List<string> path = this.Control_UserControl_RSListView.GetSelectedCameraFilePath();
                if (path == null)
                {
                    CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_File_notInput, false);
                    return;
                }
                if(path.Count < this.SupportCameraList.Count)
                {
                    CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_File_notInput, false);
                    return;
                }
                else if (path.Count < 1)
                {
                    // Reached only when both counts are zero, because path.Count is at least
                    // SupportCameraList.Count here; an empty list starts nothing and shows no
                    // message.
                    return;
                }

                List<string> encryptPasswordList = this.Control_UserControl_RSListView.GetSelectedCameraEncryptPasswd();

                // Each encryption password must be empty or consist only of printable ASCII (0x20
                // to 0x7E); a single entry with a tab or a non-ASCII letter stops the whole run.
                if (!encryptPasswordList.All(x => string.IsNullOrEmpty(x) || Regex.IsMatch(x, @"^[\x20-\x7E]+$")))
                {
                    CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_InvalidEncryptionPassword, false);
                    return;
                }

                // ChkPath decides alone; any result other than true returns with no further
                // message here.
                if (this.Control_UserControl_RSListView.ChkPath() != true)
                {
                    return;
                }

                MessageBoxButton button = MessageBoxButton.YesNo;
                MessageBoxImage icon = MessageBoxImage.Asterisk;
                string appName;
                string msg;
                string mes1;
                string mes2;

                int intIdx;
                appName = Utils.GetResourceString("Other_ApplicationName");
                msg = Utils.GetResourceString("Information_RebootConfirm");
                mes1 = Utils.GetResourceString("Other_RestoreSettings");
                mes2 = "";

                // Splices the operation name into the confirmation text at the first "{0}" and
                // turns any later "{0}" into a line break, so a template "A {0} B{0}C" becomes "A
                // " + name + " B\nC"; a text with no "{0}" is used unchanged.
                intIdx = msg.IndexOf("{0}");
                if (intIdx >= 0)
                {
                    if (intIdx > 0)
                    {
                        mes2 = msg.Substring(0, intIdx);
                    }
                    mes2 = mes2 + mes1;
                    mes2 = mes2 + msg.Substring((intIdx + "{0}".Length), msg.Length - (intIdx + "{0}".Length));
                    msg = mes2.Replace("{0}", "\n");
                }
                // The reboot warning is always appended on its own line.
                msg = msg + "\n" + Utils.GetResourceString("Information_RebootCamera");

                // The box offers only Yes and No, so only an explicit No cancels the run.
                if (System.Windows.MessageBox.Show(msg, appName, button, icon) == MessageBoxResult.No)
                {
                    return;
                }

                // uuidList, path, rspasswd, restoreall and encryptPasswordList are parallel lists
                // indexed by unit number j; uuidList is kept in a field because completion and
                // Stop read it later.
                uuidList = this.Control_UserControl_RSListView.GetSelectedCameraUuid();
                List<bool> rspasswd = this.Control_UserControl_RSListView.GetSelectedCameraDoRestore();
                List<bool> restoreall = this.Control_UserControl_RSListView.GetSelectedCameraDoRestoreAll();

                // Counters are reset for each run; stopNum is subtracted from finishNum for the
                // label.
                this.execNum = 0;
                this.finishNum = 0;
                this.stopNum = 0;
                this.isDisplaySupportOperationFailed = false;

                string strTmp = " " + this.execNum.ToString() + " / " + this.SupportCameraList.Count.ToString();
                this.Support_Label_ExecNum.Content = strTmp;

                this.isCanceld = false;

                bool isFlg = true;

                // The cursor is saved so the completion handler and the Stop hover handlers can
                // put it back.
                this.cur = this.Cursor;

                this.Control_UserControl_RSListView.ControlDisableVisualTreeStart();

                // The tick handler is attached here and detached only when the last unit
                // completes, so each run attaches and detaches it once.
                this.timerIdMainAction.Interval = TimeSpan.FromMilliseconds(30000);
                this.timerIdMainAction.Tick += new EventHandler(this.MainActionTimerEvent);
                this.timerIdMainAction.Start();

                // Only units 0 to ParallelCnt − 1 start now; later units just receive their
                // settings and wait for a completion to launch them. With ParallelCnt 3 and five
                // paths, units 0, 1 and 2 start, and units 3 and 4 wait.
                for (int j = 0; j < path.Count; ++j)
                {
                    for (int i = 0; i < this.SupportCameraList.Count; ++i)
                    {
                        // Clears any stopped mark left by an earlier Stop; the inner loop resets
                        // every camera on each pass.
                        this.SupportCameraList[i].IsStoped = false;
                        if (this.SupportCameraList[i].CamData.Uuid == this.uuidList[j])
                        {
                            this.SupportCameraList[i].CamData.RestorePath = path[j];
                            // The row's message is cleared before the new path and flags are
                            // stored on the camera.
                            this.Control_UserControl_RSListView.ModifyCamera(this.SupportCameraList[i], "", -1);

                            this.SupportCameraList[i].IsRestorePasswordFile = rspasswd[j];
                            this.SupportCameraList[i].IsAllowedAllRestore = restoreall[j];
                            this.SupportCameraList[i].BKRSEncryptPassword = encryptPasswordList[j];
                            if (isFlg == true)
                            {
                                this.Control_UserControl_RSListView.ModifyCamera(this.SupportCameraList[i], Utils.GetResourceString("Support_ProcStartMsg"), -1);

                                Log.PutLog(Log.LogLevel.INFO, 1, "RS", this.SupportCameraList[i].CamData.GetValidIPAddress(false, false), "Starting Restore");

                                this.Execute_RS(j);
                            }
                            // The flag is cleared after the test, so unit ParallelCnt − 1 still
                            // starts; even with a ParallelCnt of 0 or less, unit 0 starts.
                            if (j + 1 >= this.ParallelCnt)
                            {
                                isFlg = false;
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
        /// RS実行ボタン分相処理
        /// </summary>
        /// <param name="cnt">カウンター</param>
        private void Execute_RS(int cnt)
        {
            // Declared outside the loop; the Dispatcher lambda below reads the current i because
            // Invoke runs it synchronously before the loop moves on.
            int i;
            try
            {
                // BackGroundWorkerの初期化
                BackgroundWorker bgWorker = new BackgroundWorker();
                // A fresh worker is created for each unit; progress reporting must be on for
                // ProgressChanged to fire.
                bgWorker.WorkerReportsProgress = true;
                bgWorker.WorkerSupportsCancellation = true;
                bgWorker.DoWork += new DoWorkEventHandler(this.BgWorker_DoWork);
                bgWorker.ProgressChanged += new ProgressChangedEventHandler(this.BgWorker_ProgressChanged);
                bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.BgWorker_RunWorkerCompleted);

                // Recorded before launching so completion and Stop know which unit came last;
                // units are launched in order 0, 1, 2 and then once per completion, so within a
                // run this only grows.
                this.execNum = cnt;

                // Cancel stays disabled until the last unit completes, which also blocks closing
                // through Window_Closing; Stop becomes available.
                this.Support_Button_Execute.IsEnabled = false;
                this.Control_Button_Cancel.IsEnabled = false;
                this.Support_Button_Stop.IsEnabled = true;
                this.Cursor = System.Windows.Input.Cursors.Wait;

                Selnevel.CameraMgrProc.Utilities.WindowBase.CloseCtrl closeCtrl = new Selnevel.CameraMgrProc.Utilities.WindowBase.CloseCtrl();
                if (closeCtrl != null)
                {
                    // Paired with CtrlWindow(this, true) when the run completes.
                    closeCtrl.CtrlWindow(this, false);
                }

                for (i = 0; i < this.SupportCameraList.Count; ++i)
                {
                    // Finds the camera whose Uuid matches this unit and hands that camera object
                    // to the worker as its argument.
                    if (this.SupportCameraList[i].CamData.Uuid == this.uuidList[cnt])
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.Control_UserControl_RSListView.ModifyCamera(this.SupportCameraList[i], Utils.GetResourceString("Support_ProcStartMsg"), -1);
                        }));

                        // 非同期処理の開始
                        bgWorker.RunWorkerAsync(this.SupportCameraList[i]);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// BgWorkerのDoWork
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void BgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a pool thread. With a null argument, Result stays null and the completion
            // handler skips the unit entirely, including counting it.
            if (e.Argument != null)
            {
                CameraBase cam = e.Argument as CameraBase;
                try
                {
                    // Stores the worker on the camera; ProgressChanged ignores reports for cameras
                    // whose BgWorker is null.
                    cam.BgWorker = (BackgroundWorker) sender;
                    cam.Restore();
                }

                catch
                {
                    // Any exception from Restore is recorded as 301, which completion reports as
                    // could-not-connect.
                    cam.ErrorCode = 301;
                }
                // The same camera object is passed back as Result, so completion can read its
                // ErrorCode.
                e.Result = cam;
            }
        }

        /// <summary>
        /// BgWorkerのRunWorkerCompleted
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void BgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raised on the UI thread because the worker was started from it, so the list, labels
            // and buttons are touched directly.
            if (e.Result != null)
            {
                CameraBase cam = e.Result as CameraBase;
                
                cam.TempIPaddr = "";

                try
                {
                    // 321 counts as success in the recorded result, although its row asks the
                    // operator to confirm the restore instead of showing completion.
                    if (cam.ErrorCode == 0 || cam.ErrorCode == 321)
                    {
                        cam.SetExecAppResult(Utils.GetResourceString("Other_RestoreSettings"), true);
                    }
                    else
                    {
                        cam.SetExecAppResult(Utils.GetResourceString("Other_RestoreSettings"), false);
                    }

                    cam.CallModifyCameraToList();

                    // Maps the camera's error code to a row message and a log entry. Several codes
                    // share the could-not-connect text and are told apart only in the log. The log
                    // number equals the code except for 410, which is logged as 216, and 405,
                    // which is logged as 407.
                    switch (cam.ErrorCode)
                    {
                        //カメラ登録と同じ型オブジェクトを渡して結果を確認
                        case 0:
                            //Restore.
                            Control_UserControl_RSListView.ModifyCamera(cam, Utils.GetResourceString("Support_ProcCompleteMsg"), -1);
                            Log.PutLog(Log.LogLevel.INFO, 2, "RS", cam.CamData.GetValidIPAddress(false,false), "Restore finished");
                            break;

                        case 301:
                            {
                                Control_UserControl_RSListView.ModifyCamera(cam, Utils.GetResourceString("Warning_CouldNotConnect"), -1);
                                Log.PutLog(Log.LogLevel.INFO, 301, "RS", cam.CamData.GetValidIPAddress(false, false), "Cannot connect at Restore");
                                break;
                            }

                        case 206:
                            {
                                Control_UserControl_RSListView.ModifyCamera(cam, Utils.GetResourceString("Support_DifferTypeErrMsg"), -1);
                                Log.PutLog(Log.LogLevel.INFO, 206, "RS", cam.CamData.GetValidIPAddress(false, false), "Invalid model at Restore");
                                break;
                            }

                        case 202:
                            {
                                Control_UserControl_RSListView.ModifyCamera(cam, Utils.GetResourceString("Support_FormatErrMsg"), -1);
                                Log.PutLog(Log.LogLevel.INFO, 202, "RS", cam.CamData.GetValidIPAddress(false, false), "Invalid format at Restore");
                                break;
                            }

                        case 204:
                            {
                                Control_UserControl_RSListView.ModifyCamera(cam, Utils.GetResourceString("Support_VersionErrMsg"), -1);
                                Log.PutLog(Log.LogLevel.INFO, 204, "RS", cam.CamData.GetValidIPAddress(false, false), "Invalid Version at Restore");
                                break;
                            }

                        case 3:
                            {
                                Control_UserControl_RSListView.ModifyCamera(cam, Utils.GetResourceString("Support_ProcStopMsg"), -1);
                                Log.PutLog(Log.LogLevel.INFO, 3, "RS", cam.CamData.GetValidIPAddress(false, false), "Cancel at Restore");
                                break;
                            }
                        case 310:
                            {
                                Control_UserControl_RSListView.ModifyCamera(cam, Utils.GetResourceString("Warning_CouldNotConnect"), -1);
                                Log.PutLog(Log.LogLevel.INFO, 310, "RS", cam.CamData.GetValidIPAddress(false, false), "UpdateFinishedErr at Restore");
                                break;
                            }
                        case 309:
                            {
                                // The timeout minutes are formatted into the text; if the resource
                                // has no "{0}", the text stays unchanged.
                                String timeoutMsg = string.Format(Utils.GetResourceString("Warning_CouldNotConnect"), cam.FirmUpTimeOutMinute);
                                Control_UserControl_RSListView.ModifyCamera(cam, timeoutMsg, -1);
                                Log.PutLog(Log.LogLevel.INFO, 309, "RS", cam.CamData.GetValidIPAddress(false, false), "NotComplete at Restore");
                                break;
                            }
                        case 106:
                            {
                                Control_UserControl_RSListView.ModifyCamera(cam, Utils.GetResourceString("Error_InvalidRestorePassword"), -1);
                                Log.PutLog(Log.LogLevel.INFO, 106, "RS", cam.CamData.GetValidIPAddress(false, false), "Password error at Restore");
                                break;
                            }
                        case 410:
                            {
                                Control_UserControl_RSListView.ModifyCamera(cam, Utils.GetResourceString("Support_CameraServiceStopErrMsg"), -1);
                                Log.PutLog(Log.LogLevel.INFO, 216, "RS", cam.CamData.GetValidIPAddress(false, false), "CameraServiceStopErr at Restore");
                                break;
                            }
                        case 405:
                            {
                                Control_UserControl_RSListView.ModifyCamera(cam, Utils.GetResourceString("Support_FileNotFoundErrMsg"), -1);
                                Log.PutLog(Log.LogLevel.INFO, 407, "RS", cam.CamData.GetValidIPAddress(false, false), "NotFound some file at Restore");
                                break;
                            }
                        case 205:
                            {
                                Control_UserControl_RSListView.ModifyCamera(cam, Utils.GetResourceString("Support_BackUpFileErrMsg"), -1);
                                Log.PutLog(Log.LogLevel.INFO, 205, "RS", cam.CamData.GetValidIPAddress(false, false), "BackUpFileErr at Restore");
                                break;
                            }
                        case 209:
                            {
                                Control_UserControl_RSListView.ModifyCamera(cam, Utils.GetResourceString("Support_CannotRSErrMsg"), -1);
                                Log.PutLog(Log.LogLevel.INFO, 209, "RS", cam.CamData.GetValidIPAddress(false, false), "Cannot restore error");
                                break;
                            }
                        case 212:
                            {
                                Control_UserControl_RSListView.ModifyCamera(cam, Utils.GetResourceString("Support_CannotRS2ErrMsg"), -1);
                                Log.PutLog(Log.LogLevel.INFO, 212, "RS", cam.CamData.GetValidIPAddress(false, false), "Backup-file version error at Restore");
                                break;
                            }
                        case 409:
                            {
                                Control_UserControl_RSListView.ModifyCamera(cam, Utils.GetResourceString("Support_FileFormationErrMsg"), -1);
                                Log.PutLog(Log.LogLevel.INFO, 409, "RS", cam.CamData.GetValidIPAddress(false, false), "FileFormationErr at Restore");
                                break;
                            }
                        case 215:
                            {
                                Control_UserControl_RSListView.ModifyCamera(cam, Utils.GetResourceString("Warning_CouldNotConnect"), -1);
                                Log.PutLog(Log.LogLevel.INFO, 215, "RS", cam.CamData.GetValidIPAddress(false, false), "CameraServiceStop error at Restore");
                                break;
                            }
                        case 302:
                            {
                                Control_UserControl_RSListView.ModifyCamera(cam, Utils.GetResourceString("Warning_CameraAuthentication"), -1);
                                Log.PutLog(Log.LogLevel.INFO, 302, "RS", cam.CamData.GetValidIPAddress(false, false), "CameraAuthentication error at Restore");
                                break;
                            }
                        case 321:
                            {
                                Control_UserControl_RSListView.ModifyCamera(cam, Utils.GetResourceString("Information_RestoreExecution_ConfirmRequire"), -1);
                                Log.PutLog(Log.LogLevel.INFO, 321, "RS", cam.CamData.GetValidIPAddress(false, false), "WaitRestart timeout");
                                break;
                            }
                        //上記以外はカメラへの接続がNGだったとしてリターンしている。
                        default:
                            {
                                // Unlisted codes show could-not-connect and write no log entry.
                                Control_UserControl_RSListView.ModifyCamera(cam, Utils.GetResourceString("Warning_CouldNotConnect"), -1);
                                break;
                            }
                    }
                    // Counts this unit; the label leaves out units marked stopped. Take five units
                    // run two at a time, with Stop pressed while units 1 and 2 run: Stop adds 2 to
                    // both counters, so when unit 1 completes finishNum is 4 and the label reads 2
                    // / 5.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.finishNum++;
                        int x = this.finishNum - this.stopNum;
                        string str = " " + x.ToString() + " / " + this.SupportCameraList.Count.ToString();
                        this.Support_Label_ExecNum.Content = str;
                    }));

                    // Launches at most one follow-up per completion, which keeps ParallelCnt units
                    // in flight. Nothing more is launched after Stop sets isCanceld or once the
                    // last unit has started. The ParallelCnt test passes once execNum has reached
                    // the last unit of the first batch.
                    if ((this.execNum + 1 < this.uuidList.Count) && (this.isCanceld != true))
                    {
                        if (this.execNum + 1 >= this.ParallelCnt)
                        {
                            this.Execute_RS(this.execNum + 1);
                        }
                    }
                    else
                    {
                        // Only the completion that brings finishNum, counting both real and
                        // stopped units, to uuidList.Count ends the run; in the example above,
                        // unit 2's completion makes it 5 and restores the controls.
                        if (this.finishNum >= this.uuidList.Count)
                        {
                            // Detaches the handler attached at launch, so the next run attaches it
                            // only once.
                            this.timerIdMainAction.Stop();
                            this.timerIdMainAction.Tick -= new EventHandler(this.MainActionTimerEvent);

                            // Enabling Cancel again also lets the window close.
                            this.Support_Button_Execute.IsEnabled = true;
                            this.Control_Button_Cancel.IsEnabled = true;
                            this.Support_Button_Stop.IsEnabled = false;

                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                this.Control_UserControl_RSListView.ControlEnableVisualTreeStart();

                                this.ShowMsgAtErr();
                            }));

                            this.Cursor = this.cur;

                            Selnevel.CameraMgrProc.Utilities.WindowBase.CloseCtrl closeCtrl = new Selnevel.CameraMgrProc.Utilities.WindowBase.CloseCtrl();
                            if (closeCtrl != null)
                            {
                                closeCtrl.CtrlWindow(this, true);
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// BgWorkerのProgressChanged
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void BgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Zero or negative percentages are dropped, and reports for a camera whose ErrorCode
            // is already nonzero leave its row unchanged.
            if (e.ProgressPercentage > 0)
            {
                CameraBase cam = (CameraBase)e.UserState;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (cam.BgWorker != null)
                    {
                        if (cam.ErrorCode != 0)
                        {
                            return;
                        }
                        this.Control_UserControl_RSListView.ModifyCamera(cam, string.Empty, e.ProgressPercentage);
                    }
                }));
            }
        }

        /// <summary>
        /// RS中止のハンドラ
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void Control_Button_Stop_Click(Object sender, RoutedEventArgs e)
        {
            // Units already running are left to finish; isCanceld only stops completions from
            // launching more.
            this.isCanceld = true;
            this.Support_Button_Stop.IsEnabled = false;
            Log.PutLog(Log.LogLevel.INFO, 1, "RS", "", "Cancel Restore");
            // Marks every unit after execNum as stopped and counts it in both finishNum and
            // stopNum, so the run can still reach uuidList.Count and the label can subtract them;
            // break stops at the first camera with that Uuid.
            for (int i = this.execNum + 1; i < this.uuidList.Count; i++)
            {
                for (int j = 0; j < this.SupportCameraList.Count; j++)
                {
                    if (this.SupportCameraList[j].CamData.Uuid == this.uuidList[i])
                    {
                        this.SupportCameraList[j].IsStoped = true;
                        this.Control_UserControl_RSListView.ModifyCamera(this.SupportCameraList[j], Utils.GetResourceString("Support_ProcStopMsg"), -1);
                        this.finishNum++;
                        this.stopNum++;
                        break;
                    }
                }

            }
        }

        /// <summary>
        /// RS中止ボタンの制御
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void Control_Button_Stop_Enter(Object sender, RoutedEventArgs e)
        {
            // While Stop is usable, the pointer over it is the saved cursor even though the window
            // shows the wait cursor. After Stop is pressed during a run, Stop and Cancel are both
            // disabled and the wait cursor stays. When no run is active, the saved cursor is
            // shown.
            if (this.Support_Button_Stop.IsEnabled)
            {
                this.Cursor = this.cur;
            }
            else
            {
                if (this.Control_Button_Cancel.IsEnabled)
                {
                    this.Cursor = this.cur;
                }
                else
                {
                    this.Cursor = System.Windows.Input.Cursors.Wait;
                }
            }
        }

        /// <summary>
        /// RS中止オプションの制御
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void Control_Button_Stop_Leave(Object sender, RoutedEventArgs e)
        {
            // Leaving the button returns to the saved cursor when no run is active (Cancel
            // enabled) and to the wait cursor while a run is active.
            if (this.Control_Button_Cancel.IsEnabled)
            {
                this.Cursor = this.cur;
            }
            else
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
            }
        }

        /// <summary>
        /// 閉じるボタン処理
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void Control_Button_Cancel_Click(Object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog; this button is disabled
            // for the whole run.
            this.DialogResult = false;
        }

        public delegate void WaitingCameraByWsDiscoveryHandler();

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            // OnSourceInitialized fires once the window's Win32 handle exists, and the icon is
            // removed at that point.
            IconHelper.RemoveIcon(this, false);
        }

        private void Window_SizeChanged(Object sender, SizeChangedEventArgs e)
        {
            double scroll_width = 0;
            if (SystemParameters.MinimumWindowHeight <= 30)
            {
                scroll_width = RIGHT_SCROLL_WIDTH;
            }
            else
            {
                scroll_width = RIGHT_SCROLL_WIDTH + 10;
            }
            int howToUpdatePanel_height = 36;                       // HowToUpdateのパネルサイズ
            // fixed_height is 24 + 36 + 2 + 4 + 40 = 106, or 116 with the larger scroll reserve; a
            // 737-pixel window gives the list 737 − 106 = 631.
            int fixed_height = (int)scroll_width + howToUpdatePanel_height + 2 + 4 + 40;       // xmlで固定に取ってる長さ
            double result = e.NewSize.Height - fixed_height;
            // The list never goes below 60: a 150-pixel window would give 44, which is raised to
            // 60.
            if (result < 60)
            {
                result = 60;
            }
            this.Control_UserControl_RSListView.Control_ListView_RSCameraList.Height = result;
        }
    }
}
