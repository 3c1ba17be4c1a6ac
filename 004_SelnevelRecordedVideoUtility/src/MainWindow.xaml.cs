/*
 * Sizes the main window's panels, turns network errors into user messages or reconnects, runs the
 * keep-alive loop, drives login and the date-span filter, and prepares range exports. Login or
 * filter closing leads, via a one-shot timer, to building ConnectionData and a CameraCommunicator
 * on App. Login and filter state live in shared fields such as spanStart, spanEnd, isLoginOK and
 * isChangedFilterState. A range export first trims a copy of the current IndexData. If the clip is
 * not fully local it runs the download worker, then chains the export worker from its completion.
 * It also connects (with the -connect start-up arguments or the login), lists, downloads, deletes
 * and exports the recordings through App's CameraCommunicator and IndexManager.
 */
using System;
using System.Collections.Generic;
namespace Selnevel.RecordedVideoUtility
{
    #region Using
    using System.Windows;
    using System.Net;
    using System.Windows.Controls;
    using System.IO;
    using System.ComponentModel;
    using System.Linq;
    using Data;
    using Properties;
    using Network;
    using Network.WVData;
    using Control;
    using Selnevel.Common;
    using System.Threading;
    using Selnevel.Common.NetWork;
    using System.Text;
    using Tool;
    using Tool.Mov;
    using Selnevel.Common.Tools;
    #endregion

    ///-----------------------------------------------------
    ///<summary>
    ///メインウィンドウ
    ///</summary>
    ///-----------------------------------------------------
    public partial class MainWindow : Window
    {
        #region Field

        /// <summary>
        /// キープアライブ用のバックグラウンドワーカー
        /// </summary>
        private BackgroundWorker backgroundAckWorker;

        /// <summary>
        /// カメラから取得する期間（ExFileParameter.NULL_DATETIME は指定なし）
        /// </summary>
        private DateTime spanStart = ExFileParameter.NULL_DATETIME;
        private DateTime spanEnd = ExFileParameter.NULL_DATETIME;

        /// <summary>
        /// 取得期間の設定が変更されたか
        /// </summary>
        private bool isChangedFilterState = false;

        /// <summary>
        /// 取得期間の設定（一覧の絞り込みにも使う）
        /// </summary>
        private FilterSettingData getSpanFilterSetting = new FilterSettingData();

        /// <summary>
        /// フィルターの設定
        /// </summary>
        private FilterSettingData filterSetting = new FilterSettingData();

        /// <summary>
        /// ログイン画面でOKが押されたか
        /// </summary>
        private bool isLoginOK = false;

        /// <summary>
        /// ログイン処理を遅延実行するタイマー
        /// </summary>
        private Timer loginControlTimer = null;

        /// <summary>
        /// 取得期間指定チェックボックスの状態
        /// </summary>
        private bool isCheckedSpanFilter = false;

        /// <summary>
        /// ダウンロード・削除用のバックグラウンドワーカー
        /// </summary>
        private BackgroundWorker bgWorker_DownloadAndDelete;

        /// <summary>
        /// 一覧更新・変換用のバックグラウンドワーカー
        /// </summary>
        private BackgroundWorker bgWorker;

        /// <summary>
        /// ダウンロードがキャンセル（または失敗）されたか
        /// </summary>
        private bool backgroundWorkerCanceled = false;

        /// <summary>
        /// ソート中のカラム
        /// </summary>
        private MovieListViewColumn sortColumn = null;

        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            App app = (App)Application.Current;
            app.Disconnect = Disconnect;
            if (string.IsNullOrEmpty(app.DownloadRootFolderPath))
            {
                app.DownloadRootFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "RecordedVideoUtility");
            }

            // イベントハンドラの設定
            Control_UserControl_LoginControl.Closed += LoginWindowClosed;
            Control_UserControl_Filter.Apply += Control_UserControl_Filter_Apply;
            Control_UserControl_SDCardStatus.Closed += () => Control_Grid_WindowDisable.Visibility = Visibility.Hidden;
            Control_ProgressControl_Progress.Cancelled = () => bgWorker.CancelAsync();
            Control_ProgressControl_DownloadAndDeleteProgress.Cancelled = () => bgWorker_DownloadAndDelete.CancelAsync();
            Control_UserControl_MoviePlayerControl.ImageUpdated = ImageUpdated;
            Control_UserControl_MoviePlayerControl.OpeBtnEnable = SetOperateButtonEnabled;
            Control_UserControl_MoviePlayerControl.PlayerStateChanged = PlayerStateChanged;
            Control_UserControl_MoviePlayerControl.RangeSelectExport = RangeSelectExport;
            // SDカードの上書きを検知したら一覧を取り直す
            OverwriteCheckerManager.GetInstance().OverwriteEvent = (imageIdList) =>
            {
                ReloadFunction(ProgressControl.Type.UpdateMovieList, true, false, true, RecordedVideoUtilityMessageBox.MessageCode.Error_UpdateFailed);
            };
        }
        #region Private Function

        /// <summary>
        /// メインパネルの表示・非表示を行うヘルパ関数
        /// </summary>
        private void SetControl_StackPanel_Root_IsEnabled(bool isEnable)
        {
            // When enabling, every part is set to the given value. When disabling, the root panel
            // itself stays enabled and only the operation panels and the list title are turned
            // off, so other children of the root remain usable.
            if (isEnable)
            {
                Control_StackPanel_Root.IsEnabled = isEnable;
                Control_StackPanel_OperateControls1.IsEnabled = isEnable;
                Control_StackPanel_OperateControls2Root.IsEnabled = isEnable;
                Control_StackPanel_OperateControls.IsEnabled = isEnable;
                Control_Border_MovieListTitle.IsEnabled = isEnable;
            }
            else
            {
                // The root is left enabled on purpose. Only the four inner parts below are turned
                // off.
                Control_StackPanel_Root.IsEnabled = true;
                Control_StackPanel_OperateControls1.IsEnabled = false;
                Control_StackPanel_OperateControls2Root.IsEnabled = false;
                Control_StackPanel_OperateControls.IsEnabled = false;
                Control_Border_MovieListTitle.IsEnabled = false;
            }
        }

        /// <summary>
        /// ファイルリストフィルターのエリアサイズ可変時の処理
        /// </summary>
        private void Control_UserControl_Filter_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdjustMovieListHeight();
        }

        /// <summary>
        /// 画面切り替え時の処理、ファイルリストフィルターの高さをもとにファイルリストの大きさを調整する
        /// </summary>
        private void AdjustMovieListHeight()
        {
            bool isReloadScrollIntoView = false;
            // The list gets whatever vertical space the player leaves after the list's top margin
            // and the filter. For example, a 480 player, a 10 margin and a 70 filter give 400.
            double height = Control_UserControl_MoviePlayerControl.Height - Control_Grid_MovieList.Margin.Top - Control_UserControl_Filter.ActualHeight;

            // A negative result means the filter is taller than the available space. In that case
            // no size is changed and no scroll is done.
            if (0 <= height)
            {
                Control_Border_MovieList.Height = height;
                // The border's height is read back so the ListView is given the same value the
                // border now holds.
                height = Control_Border_MovieList.Height;

                if (0 <= height)
                {
                    // The reload flag is set only when the list height really changes, so an
                    // unchanged layout does not jump the scroll position.
                    isReloadScrollIntoView = (Control_ListView_MovieList.Height != height);
                    Control_ListView_MovieList.Height = height;
                }
            }

            // ScrollIntoView needs a selected item, so it runs only when something is selected and
            // the list was resized.
            if (isReloadScrollIntoView && Control_ListView_MovieList.SelectedItems.Count > 0)
            {
                // スクロール位置再設定
                Control_ListView_MovieList.ScrollIntoView(Control_ListView_MovieList.SelectedItem);
            }
        }

        /// <summary>
        /// ウィンドウサイズ可変時の処理
        /// </summary>
        private void Window_Main_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The video width is the window width minus the list and filter column and the root
            // and player margins, less a fixed 16. The cast to int truncates any fraction.
            int value_video_width = (int)(this.ActualWidth - (Control_StackPanel_MovieListAndFilter.ActualWidth + Control_StackPanel_Root.Margin.Left + Control_StackPanel_Root.Margin.Right + Control_StackPanel_MoviePlayerControl_Root.Margin.Left) - 16);
            // The video height is the window height minus the top operation bar, menu, root
            // margins, list title and its margin, the bottom operation panel and its margin, less
            // a fixed 38.
            int value_video_height = (int)(this.ActualHeight
                                            - Control_Border_OperateControls1.Height
                                            - Control_Menu_Main.ActualHeight
                                            - Control_StackPanel_Root.Margin.Top
                                            - Control_StackPanel_Root.Margin.Bottom
                                            - Control_Border_MovieListTitle.Height
                                            - Control_Border_MovieListTitle.Margin.Top
                                            - Control_StackPanel_OperateControls.Height
                                            - Control_StackPanel_OperateControls.Margin.Top
                                            - 38);

            // The player size is set before AdjustMovieListHeight, because that method reads the
            // player's Height to size the list.
            Control_UserControl_MoviePlayerControl.SetControlSize(value_video_width, value_video_height);
            Control_StackPanel_MoviePlayerControl_Root.Width = value_video_width;
            AdjustMovieListHeight();
            // The progress area spans the window width minus the root's side margins and the same
            // fixed 16 used for the video width.
            Control_StackPanel_ProgressControlRoot.Width = this.ActualWidth  - Control_StackPanel_Root.Margin.Left - Control_StackPanel_Root.Margin.Right - 16;
            
            Control_StackPanel_GetFileListFilterControlRoot.Width = Control_StackPanel_ProgressControlRoot.Width;
            // Width is a double, so the test is true only for an odd whole number. For example,
            // 801 becomes 802 for the filter root, while 801.5 is left unchanged.
            if (Control_StackPanel_ProgressControlRoot.Width % 2 == 1)
            {
                Control_StackPanel_GetFileListFilterControlRoot.Width += 1;
            }
        }

        /// <summary>
        /// イメージアップデート
        /// </summary>
        private void ImageUpdated()
        {
            // Reuses the resize handler to relayout after the image changes. That handler reads
            // neither sender nor e, so passing nulls works.
            Window_Main_SizeChanged(null, null);
        }

        /// <summary>
        /// 起動途中のネットワークエラーを処理します。
        /// </summary>
        /// <param name="exception">エラー</param>
        private void NetworkExcept_StartUp(Exception exception)
        {
            // Warning_CouldNotConnect is the default when nothing below matches, for example a
            // WebException with no HTTP response or any other exception type.
            RecordedVideoUtilityMessageBox.MessageCode messageCode = RecordedVideoUtilityMessageBox.MessageCode.Warning_CouldNotConnect;

            // Only a WebException is examined further. Any other exception still gets the default
            // message at the end.
            if (exception is WebException)
            {
                if (((WebException)exception).Response is HttpWebResponse)
                {
                    switch (((HttpWebResponse)((WebException)exception).Response).StatusCode)
                    {
                        // A 401 or a 407 both count as a login failure. The authentication message
                        // is shown, the operation panels are disabled, and the login control is
                        // reopened. The method then returns, so the final message is not shown a
                        // second time.
                        case HttpStatusCode.Unauthorized:
                        case HttpStatusCode.ProxyAuthenticationRequired:
                            messageCode = RecordedVideoUtilityMessageBox.MessageCode.Warning_CameraAuthentication;
                            RecordedVideoUtilityMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, messageCode);
                            SetControl_StackPanel_Root_IsEnabled(false);
                            Dispatcher.Invoke(new Action(() =>
                            {
                                Control_UserControl_LoginControl.Open();
                            }));
                            return;
                        case HttpStatusCode.Forbidden:
                            messageCode = RecordedVideoUtilityMessageBox.MessageCode.Warning_InsifficientPrivilege;
                            break;
                        case HttpStatusCode.OK:
                            // An HTTP 200 response can still carry a camera status in the
                            // exception message. The prefix "Livescope-Status:" is 17 characters
                            // long, so Substring(17, 3) takes the three characters after it. For
                            // example, "Livescope-Status:501 ..." gives "501".
                            if (((WebException)exception).Message.StartsWith("Livescope-Status:"))
                            {
                                switch (((WebException)exception).Message.Substring(17, 3))
                                {
                                    // A status of 501 asks the user to restart. A status of 508 is
                                    // reported like a 403, as insufficient privilege. Any other
                                    // code keeps the default.
                                    case "501":
                                        messageCode = RecordedVideoUtilityMessageBox.MessageCode.Warning_UrgedRestart;
                                        break;
                                    case "508":
                                        messageCode = RecordedVideoUtilityMessageBox.MessageCode.Warning_InsifficientPrivilege;
                                        break;
                                    default:
                                        break;
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }

                // This check runs after the HTTP mapping, so a timeout always ends with the
                // restart message, even if a status code was mapped above.
                if (((WebException)exception).Status == WebExceptionStatus.Timeout)
                {
                    messageCode = RecordedVideoUtilityMessageBox.MessageCode.Warning_UrgedRestart;
                }
            }
            // Every path that did not return above shows exactly one message here.
            RecordedVideoUtilityMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, messageCode);
        }

        /// <summary>
        /// 起動後のネットワークエラーを処理します。
        /// </summary>
        /// <param name="exception">エラー</param>
        internal void NetworkExcept(Exception exception)
        {
            // Only WebException is acted on. Any other exception passes through this method with
            // no message and no reconnect.
            if (exception is WebException)
            {
                if (((WebException)exception).Response is HttpWebResponse)
                {
                    switch (((HttpWebResponse)((WebException)exception).Response).StatusCode)
                    {
                        // After startup, a 401 or 407 is handled by
                        // ShowPasswordChangedMessageAndOpenLoginControl instead of the startup
                        // authentication message.
                        case HttpStatusCode.Unauthorized:
                        case HttpStatusCode.ProxyAuthenticationRequired:
                            ShowPasswordChangedMessageAndOpenLoginControl();
                            return;
                        // A 404 from the camera is reported as missing SD data. No reconnect
                        // happens.
                        case HttpStatusCode.NotFound:
                            RecordedVideoUtilityMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Warning_NotFoundSDData);
                            return;
                        case HttpStatusCode.OK:
                            // The same 17-character "Livescope-Status:" prefix is used as at
                            // startup. Here a 501 or 508 triggers a reconnect instead of a
                            // message.
                            if (((WebException)exception).Message.StartsWith("Livescope-Status:"))
                            {
                                string errorCode = ((WebException)exception).Message.Substring(17, 3);
                                if(errorCode == "501" || errorCode == "508")
                                {
                                    TryReconnecting();
                                    return;
                                }
                            }
                            break;
                    }
                }

                // This exact message text is also treated as missing SD data. It is checked
                // whether or not an HTTP response was present.
                if (exception.Message == "Exmem : File Not Found")
                {
                    RecordedVideoUtilityMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Warning_NotFoundSDData);
                    return;
                }

                // A timeout and every other remaining WebException both end in TryReconnecting.
                if (((WebException)exception).Status == WebExceptionStatus.Timeout)
                {
                    TryReconnecting();
                }
                else
                {
                    TryReconnecting();
                }
            }
        }

        /// <summary>
        /// バックグラウンドタスク（キープアライブ）を起動する
        /// </summary>
        public void StartAck()
        {
            // Starts the keep-alive loop with the current ConnectionData as the worker argument.
            // BackgroundWorker.RunWorkerAsync throws if the worker is already running, so this
            // must not be called twice without cancelling first.
            backgroundAckWorker.RunWorkerAsync(((App)Application.Current).ConnectionData);
        }

        /// <summary>
        /// バックグラウンドワーク（キープアライブ）の実体
        /// </summary>
        private void BackgroundAckWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Each cycle waits 50 seconds in one-second steps, so a cancel request is noticed
            // within about a second. The ack is then sent from the worker thread.
            BackgroundWorker worker = sender as BackgroundWorker;
            while (!worker.CancellationPending)
            {
                // The one-second sleeps replace a single 50-second sleep so that cancellation does
                // not have to wait for the full interval.
                for (int i = 0; i < 50; i++)
                {
                    if (worker.CancellationPending)
                    {
                        break;
                    } 
                    Thread.Sleep(1000);
                }

                // The App or its communicator can be missing during shutdown or before login, so
                // the ack is skipped then. A cancel that breaks the wait still reaches this send
                // once before the outer loop ends.
                if (Application.Current != null && ((App)Application.Current).CameraCommunicator != null)
                {
                    ((App)Application.Current).CameraCommunicator.SendAck();
                }
            }
            // Marking e.Cancel lets RunWorkerCompleted report Cancelled when the loop ended
            // because of a cancel request.
            e.Cancel = worker.CancellationPending;
        }

        /// <summary>
        /// ログインウィンドウを閉じる処理
        /// </summary>
        private void LoginWindowClosed(bool isOK, EventArgs e)
        {
            // If the span filter is requested, the filter window opens first and Login is
            // deferred. GetFileFilterWindowClosed calls Login later when no connection exists yet.
            if (isOK)
            {
                if (Control_Checkbox_GetSpan.IsChecked == true)
                {
                    OpenGetFileListFilterWindow();

                    return;
                }
                else
                {
                    // Without a span filter, both bounds are reset to the
                    // ExFileParameter.NULL_DATETIME marker before logging in.
                    spanStart = ExFileParameter.NULL_DATETIME;
                    spanEnd = ExFileParameter.NULL_DATETIME;
                }
                Login(isOK);
            }
            else
            {
                // A cancelled login leaves the whole root panel disabled, with only the connect
                // menu available to try again.
                Control_StackPanel_Root.IsEnabled = false;
                Control_MenuItem_Connect.IsEnabled = true;
            }
        }

        /// <summary>
        /// ファイルリストフィルタウィンドウを閉じる処理
        /// </summary>
        private void GetFileFilterWindowClosed(bool isOK)
        {
            // イベントハンドラの解除
            Control_UserControl_GetFileListFilterControl.Closed -= this.GetFileFilterWindowClosed;

            // On OK, the filter state is flagged as changed and both bounds are taken from the
            // dialog. A bound whose checkbox is unchecked is stored as NULL_DATETIME in the field
            // and as null in getSpanFilterSetting.
            if (isOK)
            {
                // 設定変更フラグ
                isChangedFilterState = true;

                // 設定値の取得
                if (Control_UserControl_GetFileListFilterControl.Control_CheckBox_StartDate.IsChecked == true)
                {
                    // The span field and the saved filter setting are updated together, so that
                    // both hold the same start value.
                    spanStart = Control_UserControl_GetFileListFilterControl.Control_YearDateTimeEditSpinControl_StartDate.DateTime;
                    getSpanFilterSetting.StartDate = spanStart;
                }
                else
                {
                    spanStart = ExFileParameter.NULL_DATETIME;
                    getSpanFilterSetting.StartDate = null;
                }
                if (Control_UserControl_GetFileListFilterControl.Control_CheckBox_EndDate.IsChecked == true)
                {
                    spanEnd = Control_UserControl_GetFileListFilterControl.Control_YearDateTimeEditSpinControl_EndDate.DateTime;
                    getSpanFilterSetting.EndDate = spanEnd;
                }
                else
                {
                    spanEnd = ExFileParameter.NULL_DATETIME;
                    getSpanFilterSetting.EndDate = null;
                }

                // When already connected, the movie list is simply reloaded with the new span.
                // Otherwise this close is part of the login flow, so Login continues it.
                if (((App)Application.Current).hasConnection)
                {
                    //APIを叩く前にメニューバー等を非アクティブ化する
                    ReloadFunction(ProgressControl.Type.UpdateMovieList, true, false, 
                                            true, RecordedVideoUtilityMessageBox.MessageCode.Error_UpdateFailed);
                }
                else
                {
                    Login(isOK);
                }
            }
            else
            {
                // Cancelling with no connection matches a cancelled login: root disabled, connect
                // menu enabled. With a connection, only the overlay that blocked the window is
                // hidden.
                if (!((App)Application.Current).hasConnection)
                {
                    Control_MenuItem_Connect.IsEnabled = true;
                    Control_StackPanel_Root.IsEnabled = false;
                }
                else
                {
                    // ユーザーコントロールの無効化を解除
                    Control_Grid_WindowDisable.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// SDログイン関数
        /// </summary>
        /// <param name="isOK">SDログインできたか</param>
        private void Login(bool isOK)
        {
            // isOK is kept in a field because the timer callback below reads it later on a
            // thread-pool thread.
            isLoginOK = isOK;
            // The timer is created only once and reused for every later Login call. Each call just
            // rearms it.
            if (loginControlTimer == null)
            {
                // The callback first stops the timer, so each arming with Change(100, 100) runs
                // the login work once rather than every 100 ms.
                loginControlTimer = new Timer((obj) =>
                {
                    loginControlTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    // Timer callbacks run on a thread-pool thread, so all control access is
                    // marshalled to the UI thread with Dispatcher.Invoke.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (isLoginOK)
                        {
                            if (Control_UserControl_LoginControl.IsProxyAuthVersion)
                            {
                                // With proxy authentication, the port must parse and lie in 1 to
                                // 65535. For example, "0", "70000" or "abc" all show the connect
                                // warning and reopen the login control.
                                int port = 0;
                                // The port is validated only for the proxy-auth login version.
                                // Otherwise it is passed through as typed.
                                if (!int.TryParse(Control_UserControl_LoginControl.PortNumber, out port) || port < 1 || 65535 < port)
                                {
                                    RecordedVideoUtilityMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Warning_CouldNotConnect);
                                    Control_UserControl_LoginControl.Open();
                                    return;
                                }
                            }

                            // 接続情報を作る
                            ((App)Application.Current).ConnectionData = new Selnevel.Common.NetWork.ConnectionData()
                            {
                                HostName = Control_UserControl_LoginControl.HostName + (string.IsNullOrEmpty(Control_UserControl_LoginControl.PortNumber) ? string.Empty : ":" + Control_UserControl_LoginControl.PortNumber),
                                ConnectType = Control_UserControl_LoginControl.IsUseSSL ? ConnectionData.ConnectionType.SSL : ConnectionData.ConnectionType.Nomal,
                                UserName = Control_UserControl_LoginControl.UserName,
                                Password = Control_UserControl_LoginControl.Password,
                                ProxyUserName = Control_UserControl_LoginControl.ProxyUserName,
                                ProxyPassword = Control_UserControl_LoginControl.ProxyPassword
                            };

                            // 通信クラスを作る
                            ((App)Application.Current).CameraCommunicator = new Network.CameraCommunicator(((App)Application.Current).ConnectionData);
                            // Connect(true) decides the UI state. On success the menus and
                            // operation panels are enabled. On failure both connect menus are
                            // disabled and the login control is reopened, so the user can retry
                            // from there.
                            if (Connect(true))
                            {
                                Control_MenuItem_Connect.IsEnabled = true;
                                Control_MenuItem_Disconnect.IsEnabled = true;
                                Control_StackPanel_OperateControls1.IsEnabled = true;
                                Control_StackPanel_OperateControls2Root.IsEnabled = true;
                                Control_StackPanel_OperateControls.IsEnabled = true;
                                Control_Border_MovieListTitle.IsEnabled = true;
                            }
                            else
                            {
                                Control_MenuItem_Connect.IsEnabled = false;
                                Control_MenuItem_Disconnect.IsEnabled = false;
                                Control_UserControl_LoginControl.Open();
                                return;
                            }
                        }
                        else
                        {
                            Control_MenuItem_Connect.IsEnabled = true;
                            Control_MenuItem_Disconnect.IsEnabled = false;
                        }
                    }));
                });
            }
            // Arms the timer to fire after 100 ms. The login work runs from the callback rather
            // than directly inside the calling handler.
            loginControlTimer.Change(100, 100);
        }

        /// <summary>
        /// ファイルリストフィルタウィンドウ
        /// </summary>
        private void OpenGetFileListFilterWindow()
        {
            // イベントハンドラの設定
            Control_UserControl_GetFileListFilterControl.Closed += new Action<bool>(GetFileFilterWindowClosed);
            // Open is called only after the Closed handler is subscribed.
            // GetFileFilterWindowClosed removes the handler again, so each opening has exactly one
            // subscription.
            Control_UserControl_GetFileListFilterControl.Open();
            // Focus goes to the start-date checkbox so the user can start editing right away.
            Control_UserControl_GetFileListFilterControl.Control_CheckBox_StartDate.Focus();
        }

        /// <summary>
        /// カメラに接続する。対応機種の確認、セッション開始、外部記録媒体のロック、
        /// タイムゾーン・SDカード状態の取得を行い、キープアライブと一覧取得を開始する。
        /// </summary>
        /// <param name="isStartUp">起動時（ログイン時）の接続か。trueならエラーを表示する</param>
        /// <returns>接続できたか</returns>
        private bool Connect(bool isStartUp)
        {
            App app = (App)Application.Current;
            try
            {
                Network.WVHttp.Exmem.ErrorCode errorCode = app.CameraCommunicator.LockExMem();
                if (errorCode != Network.WVHttp.Exmem.ErrorCode.CODE_NORMAL)
                {
                    if (isStartUp)
                    {
                        RecordedVideoUtilityMessageBox.ShowMessage(app.MsgBoxEx, (errorCode == Network.WVHttp.Exmem.ErrorCode.CODE_ERROR_501)
                            ? RecordedVideoUtilityMessageBox.MessageCode.Warning_UrgedRestart : RecordedVideoUtilityMessageBox.MessageCode.Warning_CouldNotConnect);
                    }
                    return false;
                }
                app.hasConnection = true;
                app.CurrentHWID = app.CameraCommunicator.GetHWID();
                app.IndexMng.GMTOffset = app.CameraCommunicator.GetGMTOffset();

                // SDカードに異常があっても、PCに保存済みの一覧は表示する
                RecordedVideoUtilityMessageBox.MessageCode sdCardStatus = app.CameraCommunicator.CheckSDCardStatus();
                if (sdCardStatus != RecordedVideoUtilityMessageBox.MessageCode.None)
                {
                    RecordedVideoUtilityMessageBox.ShowMessage(app.MsgBoxEx, sdCardStatus);
                }

                // キープアライブ開始
                backgroundAckWorker = new BackgroundWorker();
                backgroundAckWorker.WorkerSupportsCancellation = true;
                backgroundAckWorker.DoWork += new DoWorkEventHandler(BackgroundAckWorker_DoWork);
                StartAck();

                Control_MenuItem_Connect.IsEnabled = true;
                Control_MenuItem_Disconnect.IsEnabled = true;
                SetControl_StackPanel_Root_IsEnabled(true);
                ReloadFunction(ProgressControl.Type.UpdateMovieList, sdCardStatus == RecordedVideoUtilityMessageBox.MessageCode.None, true, true,
                                        RecordedVideoUtilityMessageBox.MessageCode.Error_UpdateFailed);
                return true;
            }
            catch (Exception exception)
            {
                // ロック済みなら解除する
                Disconnect();
                if (isStartUp)
                {
                    NetworkExcept_StartUp(exception);
                }
                return false;
            }
        }

        /// <summary>
        /// カメラとの接続を切る（キープアライブ停止、ロック解除、セッション終了）
        /// </summary>
        public void Disconnect()
        {
            App app = (App)Application.Current;
            if (backgroundAckWorker != null)
            {
                backgroundAckWorker.CancelAsync();
            }
            Control_UserControl_MoviePlayerControl.CurrentIndexData = new MoviePlayerControl.SelsectedIndexData();
            if (app.hasConnection && app.CameraCommunicator != null)
            {
                try
                {
                    app.CameraCommunicator.UnlockExMem();
                }
                catch
                {
                    // 切断済みのカメラには通知できない
                }
            }
            app.hasConnection = false;
            app.IndexMng.ClearSDIndexData();
            app.IndexMng.DataList.Clear();
            Control_ListView_MovieList.ItemsSource = null;

            Control_MenuItem_Connect.IsEnabled = true;
            Control_MenuItem_Disconnect.IsEnabled = false;
            SetControl_StackPanel_Root_IsEnabled(false);
        }

        /// <summary>
        /// 再接続を試みる。失敗した場合はログイン画面を開く
        /// </summary>
        public void TryReconnecting()
        {
            App app = (App)Application.Current;
            // 切れたセッションのロック解除は行わない
            app.hasConnection = false;
            Disconnect();
            if (!app.hadTriedReconnecting && app.CameraCommunicator != null)
            {
                app.hadTriedReconnecting = true;
                // 再接続後の一覧更新が成功するまで hadTriedReconnecting は true のまま（失敗を繰り返さない）
                if (Connect(false))
                {
                    return;
                }
            }
            app.hadTriedReconnecting = false;
            RecordedVideoUtilityMessageBox.ShowMessage(app.MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Warning_CouldNotConnect);
            Control_MenuItem_Connect.IsEnabled = false;
            Control_UserControl_LoginControl.Open();
        }

        /// <summary>
        /// 接続後に認証が通らなくなった（パスワードが変更された）ことを表示し、ログイン画面を開く
        /// </summary>
        private void ShowPasswordChangedMessageAndOpenLoginControl()
        {
            RecordedVideoUtilityMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Warning_CameraAuthentication);
            Disconnect();
            Control_MenuItem_Connect.IsEnabled = false;
            Control_UserControl_LoginControl.Open();
        }

        /// <summary>
        /// 動画一覧の取得・ダウンロード状態の更新を、プログレスを表示してバックグラウンドで行う
        /// </summary>
        /// <param name="progressType">プログレスの種別</param>
        /// <param name="isGetSDList">カメラから一覧を取得するか</param>
        /// <param name="isInitializeStatus">ダウンロード状態を初期化するか</param>
        /// <param name="isLoadIndex">インデックスファイルを読み直すか</param>
        /// <param name="failedMessageCode">失敗した時のメッセージ</param>
        private void ReloadFunction(ProgressControl.Type progressType, bool isGetSDList, bool isInitializeStatus, bool isLoadIndex, RecordedVideoUtilityMessageBox.MessageCode failedMessageCode)
        {
            //APIを叩く前にメニューバー等を非アクティブ化する
            SetControl_StackPanel_Root_IsEnabled(false);
            Control_ProgressControl_Progress.ProgressType = progressType;
            Control_ProgressControl_Progress.MovieCount = 0;
            Control_ProgressControl_Progress.Visibility = Visibility.Visible;

            bgWorker = new BackgroundWorker();
            bgWorker.WorkerReportsProgress = true;
            bgWorker.WorkerSupportsCancellation = true;
            bgWorker.DoWork += new DoWorkEventHandler(ReloadWorker);
            bgWorker.ProgressChanged += new ProgressChangedEventHandler(BackgroundWorkerProgressChanged);
            bgWorker.RunWorkerCompleted += (sender, e) =>
            {
                Control_ProgressControl_Progress.Visibility = Visibility.Collapsed;
                SetControl_StackPanel_Root_IsEnabled(true);
                UpdateMovieListView();
                if (e.Error != null)
                {
                    NetworkExcept(e.Error);
                    return;
                }
                ((App)Application.Current).hadTriedReconnecting = false;
                OverwriteCheckerManager.GetInstance().StartOverwriteChecker();
                if ((RecordedVideoUtilityMessageBox.MessageCode)e.Result != RecordedVideoUtilityMessageBox.MessageCode.None)
                {
                    RecordedVideoUtilityMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, (RecordedVideoUtilityMessageBox.MessageCode)e.Result);
                }
            };
            bgWorker.RunWorkerAsync(new object[] { isGetSDList, isInitializeStatus, isLoadIndex, failedMessageCode });
        }

        /// <summary>
        /// 一覧更新の実体。インデックスを読み、カメラの記録種別ごとの一覧を取得してPCの状態とマージする
        /// </summary>
        private void ReloadWorker(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            object[] args = (object[])e.Argument;
            App app = (App)Application.Current;
            RecordedVideoUtilityMessageBox.MessageCode messageCode = RecordedVideoUtilityMessageBox.MessageCode.None;

            if ((bool)args[2] && Directory.Exists(app.HostDownloadFolderPath) && !app.IndexMng.LoadIndex(app.HostDownloadFolderPath))
            {
                messageCode = (RecordedVideoUtilityMessageBox.MessageCode)args[3];
            }
            if ((bool)args[0])
            {
                app.IndexMng.ClearSDIndexData();
                OverwriteCheckerManager.GetInstance().initialize();
                foreach (KeyValuePair<BaseMovieData.RecType, ExFileParameter.ExFileType> type in app.CameraCommunicator.typeMapping)
                {
                    // キャンセル時はそれまでに取得した一覧を表示する
                    if (worker.CancellationPending || type.Key == BaseMovieData.RecType.OTHR)
                    {
                        continue;
                    }
                    List<string> fileList = null;
                    if (type.Key == BaseMovieData.RecType.STRM && !UtilFunction.IsSuppotWvdataCamera(app.CurrentHWID))
                    {
                        if (app.CameraCommunicator.GetFileListExMem(out fileList, (spanStart != ExFileParameter.NULL_DATETIME) ? spanStart : (DateTime?)null,
                                (spanEnd != ExFileParameter.NULL_DATETIME) ? spanEnd : (DateTime?)null, worker) != Network.WVHttp.Exmem.ErrorCode.CODE_NORMAL)
                        {
                            messageCode = (RecordedVideoUtilityMessageBox.MessageCode)args[3];
                        }
                    }
                    else
                    {
                        fileList = app.CameraCommunicator.GetExFileList(new ExFileParameter() { type = type.Value, fromDate = spanStart, toDate = spanEnd }, worker);
                    }
                    SetSDIndexData(type.Key, fileList);
                }
            }
            RecordedVideoUtilityMessageBox.MessageCode mergeResult = app.IndexMng.Merge((bool)args[1]);
            e.Result = (messageCode != RecordedVideoUtilityMessageBox.MessageCode.None) ? messageCode : mergeResult;
        }

        /// <summary>
        /// カメラの一覧（1行 "&lt;ID&gt; &lt;JPEG|H264|H265&gt; &lt;yyyyMMddHHmmss&gt; &lt;サマータイム 0|1&gt;"）を
        /// コーデック・撮影時刻（1時間単位）ごとにまとめてIndexManagerに登録する
        /// </summary>
        /// <param name="recType">記録種別</param>
        /// <param name="fileList">カメラの一覧</param>
        private void SetSDIndexData(BaseMovieData.RecType recType, List<string> fileList)
        {
            if (fileList == null)
            {
                return;
            }
            App app = (App)Application.Current;
            foreach (BaseMovieData.CodecType codec in Enum.GetValues(typeof(BaseMovieData.CodecType)))
            {
                List<TimeUnitObject> timeUnitList = new List<TimeUnitObject>();
                foreach (string line in fileList)
                {
                    // 他の記録種別（IDの先頭文字が異なる）の行は含めない
                    string[] item = line.Split(' ');
                    if (item.Length < 4 || item[1] != codec.ToString() || !item[0].StartsWith(app.CameraCommunicator.typeMapping[recType].ToString()))
                    {
                        continue;
                    }
                    RecFileInformation information = new RecFileInformation(item[0], item[2]);
                    int summerTimeOffset = (item[3] == "1") ? 1 : 0;
                    string timeUnitZone = UtilFunction.DateTimeToString(information.SavedDateTime.AddHours(app.IndexMng.GMTOffset + summerTimeOffset), "yyyyMMddHH");
                    TimeUnitObject timeUnit = timeUnitList.Find(x => x.CompareTo(timeUnitZone + summerTimeOffset.ToString()) == 0);
                    if (timeUnit == null)
                    {
                        timeUnit = new TimeUnitObject(timeUnitZone, summerTimeOffset);
                        timeUnitList.Add(timeUnit);
                    }
                    if (!timeUnit.ImageInfoList.Contains(information))
                    {
                        timeUnit.ImageInfoList.Add(information);
                    }
                }

                foreach (TimeUnitObject timeUnit in timeUnitList)
                {
                    SDMoiveData data = new SDMoiveData();
                    data.Codec = codec;
                    data.RecordType = recType;
                    data.SummerTimeOffset = timeUnit.SummerTimeOffset;
                    data.MovieFileType = (codec == BaseMovieData.CodecType.JPEG) ? BaseMovieData.MovieType.UNKNOWN
                        : (UtilFunction.GetMovieFileExt(app.CurrentHWID) == "mp4") ? BaseMovieData.MovieType.MP4 : BaseMovieData.MovieType.MOV;
                    data.ImageList.AddRange(timeUnit.ImageInfoList.Select(x => new BaseMovieData.ImageId(x.ImageID, x.SavedDateTime, 0)));
                    data.CalculateSpan();
                    app.IndexMng.SetSDIndexData(data);
                    OverwriteCheckerManager.GetInstance().UpdateImageInfo(recType, data.ImageList);
                }
            }
        }

        /// <summary>
        /// フィルター・ソートを反映して一覧を表示する
        /// </summary>
        private void UpdateMovieListView()
        {
            List<IndexData> list = new List<IndexData>();
            ((App)Application.Current).IndexMng.GetFilteredDataList(filterSetting, ref list, getSpanFilterSetting, isCheckedSpanFilter);
            if (sortColumn != null)
            {
                list.Sort(new MovieListSorter(sortColumn.DataType, sortColumn.SortDirection.Value));
            }
            Control_ListView_MovieList.ItemsSource = list;
        }

        /// <summary>
        /// 選択中の動画に応じて操作ボタンを有効・無効にする
        /// </summary>
        private void SetOperateButtonEnabled()
        {
            List<IndexData> selectedList = Control_ListView_MovieList.SelectedItems.Cast<IndexData>().ToList();
            Control_Button_Download.IsEnabled = Control_Button_DeleteSD.IsEnabled = selectedList.Exists(x => x.SDCardExist);
            Control_Button_DeleteLocal.IsEnabled = selectedList.Exists(x => x.LocalExist != IndexData.DownloadedType.NOTDOWNLOAD);
        }

        /// <summary>
        /// 再生状態の変更。再生中は上書き検知を止め、一覧と操作を無効にする
        /// </summary>
        private void PlayerStateChanged(bool isPlay)
        {
            OverwriteCheckerManager.GetInstance().IsPlay = isPlay;
            Control_StackPanel_MovieListAndFilter.IsEnabled = !isPlay;
            Control_StackPanel_OperateControls1.IsEnabled = !isPlay;
            Control_StackPanel_OperateControls2Root.IsEnabled = !isPlay;
        }
        #endregion
        #region Event Handler
        /// <summary>
        /// 接続メニュが選択された時に呼ばれる
        /// </summary>
        private void Control_MenuItem_Connect_Click(object sender, RoutedEventArgs e)
        {
            // An enabled disconnect menu means a session is live, so it is torn down before a new
            // login begins.
            if (Control_MenuItem_Disconnect.IsEnabled)
            {
                Disconnect();
            }

            // Dispatcher.Invoke from the UI thread runs the action synchronously, so the controls
            // are disabled and the login opens before the handler returns.
            this.Dispatcher.Invoke(
            new Action(() =>
            {
                Control_MenuItem_Connect.IsEnabled = false;
                SetControl_StackPanel_Root_IsEnabled(false);
                Control_UserControl_LoginControl.Open();
            }));
        }

        /// <summary>
        /// 切断メニュが選択された時に呼ばれる
        /// </summary>
        private void Control_MenuItem_Disconnect_Click(object sender, RoutedEventArgs e)
        {
            Disconnect();
        }

        /// <summary>
        /// 閉じるメニュが選択された時に呼ばれる
        /// </summary>
        private void Control_MenuItem_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 使用许諾契約メニュが選択された時に呼ばれる
        /// </summary>
        private void Control_MenuItem_License_Click(object sender, RoutedEventArgs e)
        {
            RecordedVideoUtilityMessageBox.ShowLicense(((App)Application.Current).MsgBoxEx);
        }

        /// <summary>
        /// 知的財産権WOが選択された時に呼ばれる
        /// </summary>
        private void Control_MenuItem_IntellectualPropertyRights_Click(object sender, RoutedEventArgs e)
        {
            // 知的財産権ウィンドウの起動
            IntellectualPropertyRightsWindow newWindow = new IntellectualPropertyRightsWindow();
            newWindow.Owner = ((App)Application.Current).MainWindow;
            newWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            newWindow.ShowDialog();
        }

        /// <summary>
        /// バージョン情報メニューが選択された時に呼ばれる
        /// </summary>
        private void Control_MenuItem_About_Click(object sender, RoutedEventArgs e)
        {
            // バージョン情報ウィンドウの起動
            AboutWindow newWindow = new AboutWindow();
            newWindow.Owner = ((App)Application.Current).MainWindow;
            newWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            newWindow.ShowDialog();
        }

        /// <summary>
        /// メッセージデバッグメニューが選択された時に呼ばれる
        /// </summary>
        private void Control_MenuItem_MessageDebug_Click(object sender, RoutedEventArgs e)
        {
            // メッセージデバッグウィンドウの起動
            MessageDebugWindow newWindow = new MessageDebugWindow();
            newWindow.Owner = ((App)Application.Current).MainWindow;
            newWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            newWindow.ShowDialog();
        }

        /// <summary>
        /// プログレスコントロールの表示状態が変更された時に呼ばれる
        /// </summary>
        private void Control_ProgressControl_Progress_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // While a progress control is visible, the File menu is disabled and the full-window
            // overlay blocks input. Both are restored when it hides.
            Control_MenuItem_File.IsEnabled = !(((ProgressControl)sender).Visibility == Visibility.Visible);

            if (((ProgressControl)sender).Visibility == Visibility.Visible)
            {
                Control_Grid_WindowDisable.Visibility = Visibility.Visible;
            }
            else
            {
                Control_Grid_WindowDisable.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Windowが閉じる前に発生するイベント
        /// </summary>
        private void Control_UserControl_Main_Closing(object sender, CancelEventArgs e)
        {
            // プログレスバーを表示している間は閉じない
            e.Cancel = (Control_ProgressControl_Progress.Visibility == Visibility.Visible)
                        || (Control_ProgressControl_DownloadAndDeleteProgress.Visibility == Visibility.Visible);
        }

        /// <summary>
        /// ウィンドウ表示時、起動引数(-connect &lt;IP&gt; &lt;ユーザー&gt; &lt;Base64パスワード&gt; &lt;ポート&gt; &lt;SSL 0|1&gt;)があれば
        /// その接続情報で接続し、なければ（接続できなければ）ログイン画面を開く
        /// </summary>
        private void Control_Window_Main_Loaded(object sender, RoutedEventArgs e)
        {
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length >= 7 && args[1] == "-connect")
            {
                try
                {
                    ((App)Application.Current).ConnectionData = new Selnevel.Common.NetWork.ConnectionData()
                    {
                        HostName = (args[2].Contains(":") ? "[" + args[2] + "]" : args[2]) + ":" + args[5],
                        ConnectType = (args[6] == "1") ? ConnectionData.ConnectionType.SSL : ConnectionData.ConnectionType.Nomal,
                        UserName = args[3],
                        Password = Encoding.UTF8.GetString(Convert.FromBase64String(args[4]))
                    };
                    ((App)Application.Current).CameraCommunicator = new Network.CameraCommunicator(((App)Application.Current).ConnectionData);
                    if (Connect(true))
                    {
                        return;
                    }
                }
                catch (FormatException)
                {
                    // パスワードがBase64でない場合はログイン画面で入力させる
                }
            }
            Control_MenuItem_Connect.IsEnabled = false;
            SetControl_StackPanel_Root_IsEnabled(false);
            Control_UserControl_LoginControl.Open();
        }

        /// <summary>
        /// 一覧の選択が変更された時に呼ばれる
        /// </summary>
        private void Control_ListView_MovieList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetOperateButtonEnabled();
            Control_UserControl_MoviePlayerControl.CurrentIndexData = new MoviePlayerControl.SelsectedIndexData()
            {
                IndexData = Control_ListView_MovieList.SelectedItem as IndexData,
                SelectedCount = Control_ListView_MovieList.SelectedItems.Count
            };
        }

        /// <summary>
        /// 一覧のカラムヘッダがクリックされた時に呼ばれる（昇順・降順を切り替えてソート）
        /// </summary>
        private void Control_GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            MovieListViewColumn column = ((GridViewColumnHeader)sender).Column as MovieListViewColumn;
            if (column == null)
            {
                return;
            }
            MovieListSorter.SortDirection direction = (column == sortColumn && column.SortDirection == MovieListSorter.SortDirection.Ascend)
                                                        ? MovieListSorter.SortDirection.Descend : MovieListSorter.SortDirection.Ascend;
            if (sortColumn != null)
            {
                sortColumn.SortDirection = null;
            }
            sortColumn = column;
            sortColumn.SortDirection = direction;
            UpdateMovieListView();
        }

        /// <summary>
        /// フィルターの適用ボタンが押された時に呼ばれる
        /// </summary>
        private void Control_UserControl_Filter_Apply(object sender, RoutedEventArgs e)
        {
            FilterSettingData setting = null;
            if (!Control_UserControl_Filter.GetFilterSetting(ref setting))
            {
                RecordedVideoUtilityMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Warning_TooEarlierDate);
                return;
            }
            filterSetting = setting;
            UpdateMovieListView();
        }

        /// <summary>
        /// 取得期間指定チェックボックスがクリックされた時に呼ばれる。
        /// 接続中なら期間を指定して（または解除して）一覧を取り直す。未接続ならログイン時に期間を指定する
        /// </summary>
        private void Control_Checkbox_GetSpan_Click(object sender, RoutedEventArgs e)
        {
            isCheckedSpanFilter = Control_Checkbox_GetSpan.IsChecked == true;
            if (!((App)Application.Current).hasConnection)
            {
                return;
            }
            if (isCheckedSpanFilter)
            {
                Control_Grid_WindowDisable.Visibility = Visibility.Visible;
                OpenGetFileListFilterWindow();
            }
            else
            {
                isChangedFilterState = true;
                spanStart = ExFileParameter.NULL_DATETIME;
                spanEnd = ExFileParameter.NULL_DATETIME;
                getSpanFilterSetting = new FilterSettingData();
                ReloadFunction(ProgressControl.Type.UpdateMovieList, true, false, true, RecordedVideoUtilityMessageBox.MessageCode.Error_UpdateFailed);
            }
        }

        /// <summary>
        /// 一覧更新ボタンが押された時に呼ばれる
        /// </summary>
        private void Control_Button_UpdateList_Click(object sender, RoutedEventArgs e)
        {
            ReloadFunction(ProgressControl.Type.UpdateMovieList, true, false, true, RecordedVideoUtilityMessageBox.MessageCode.Error_UpdateFailed);
        }

        /// <summary>
        /// ダウンロード状態更新ボタンが押された時に呼ばれる
        /// </summary>
        private void Control_Button_UpdateDownloadState_Click(object sender, RoutedEventArgs e)
        {
            ReloadFunction(ProgressControl.Type.UpdateDownloadStatus, false, true, true, RecordedVideoUtilityMessageBox.MessageCode.Error_UpdateFailed);
        }

        /// <summary>
        /// SDカード状態ボタンが押された時に呼ばれる
        /// </summary>
        private void Control_Button_SDCardStatus_Click(object sender, RoutedEventArgs e)
        {
            Control_Grid_WindowDisable.Visibility = Visibility.Visible;
            Control_UserControl_SDCardStatus.Initialize();
            Control_UserControl_SDCardStatus.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// ダウンロードボタンが押された時に呼ばれる
        /// </summary>
        private void Control_Button_Download_Click(object sender, RoutedEventArgs e)
        {
            startUpDownloadWorker(Control_ListView_MovieList.SelectedItems.Cast<IndexData>().Where(x => x.SDCardExist).ToList());
        }

        /// <summary>
        /// 削除ボタン（SDカードから・PCから）が押された時に呼ばれる
        /// </summary>
        private void Control_Button_Delete_Click(object sender, RoutedEventArgs e)
        {
            bool isLocal = (sender == Control_Button_DeleteLocal);
            List<IndexData> indexDataList = Control_ListView_MovieList.SelectedItems.Cast<IndexData>()
                .Where(x => isLocal ? (x.LocalIndexData != null && x.LocalExist != IndexData.DownloadedType.NOTDOWNLOAD) : x.SDCardExist).ToList();

            Control_ProgressControl_DownloadAndDeleteProgress.ProgressType = isLocal ? ProgressControl.Type.DeleteLocalImage : ProgressControl.Type.DeleteMovie;
            Control_ProgressControl_DownloadAndDeleteProgress.Visibility = Visibility.Visible;

            bgWorker_DownloadAndDelete = new BackgroundWorker();
            bgWorker_DownloadAndDelete.WorkerReportsProgress = true;
            bgWorker_DownloadAndDelete.WorkerSupportsCancellation = true;
            bgWorker_DownloadAndDelete.DoWork += new DoWorkEventHandler(DeleteWorker);
            bgWorker_DownloadAndDelete.ProgressChanged += new ProgressChangedEventHandler(BackgroundWorkerProgressChanged);
            bgWorker_DownloadAndDelete.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DeleteWorkerCompleted);
            bgWorker_DownloadAndDelete.RunWorkerAsync(new object[] { indexDataList, isLocal });
        }

        /// <summary>
        /// 削除の実体。SDカードからは書き込み禁止を確認してから1ファイルずつ、PCからはフォルダごと削除する
        /// </summary>
        private void DeleteWorker(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            List<IndexData> indexDataList = (List<IndexData>)((object[])e.Argument)[0];
            bool isLocal = (bool)((object[])e.Argument)[1];
            App app = (App)Application.Current;

            if (!isLocal)
            {
                RecordedVideoUtilityMessageBox.MessageCode sdCardStatus = app.CameraCommunicator.CheckSDCardStatus(true);
                if (sdCardStatus != RecordedVideoUtilityMessageBox.MessageCode.None)
                {
                    e.Result = sdCardStatus;
                    return;
                }
            }

            int total = isLocal ? indexDataList.Count : indexDataList.Sum(x => x.SDIndexData.ImageList.Count);
            int count = 0;
            foreach (IndexData indexData in indexDataList)
            {
                if (isLocal)
                {
                    indexData.CurrentOperateState = IndexData.OperateState.RemovingLocalImage;
                    if (Directory.Exists(indexData.LocalIndexData.DownloadFolderPath))
                    {
                        Directory.Delete(indexData.LocalIndexData.DownloadFolderPath, true);
                    }
                    app.IndexMng.RemoveLocalIndexData(indexData);
                    indexData.LocalExist = IndexData.DownloadedType.NOTDOWNLOAD;
                    if (!indexData.SDCardExist)
                    {
                        app.IndexMng.DataList.Remove(indexData);
                    }
                    worker.ReportProgress(++count, total);
                }
                else
                {
                    indexData.CurrentOperateState = IndexData.OperateState.Deleting;
                    int deleted = 0;
                    foreach (BaseMovieData.ImageId image in indexData.SDIndexData.ImageList)
                    {
                        if (worker.CancellationPending)
                        {
                            break;
                        }
                        app.CameraCommunicator.DeleteFile(indexData.RecordType, image.ID);
                        deleted++;
                        worker.ReportProgress(++count, total);
                    }
                    OverwriteCheckerManager.GetInstance().DeleteImageInfo(indexData.RecordType, deleted);
                    // 途中でキャンセルされた動画は次の一覧更新で反映する
                    if (deleted == indexData.SDIndexData.ImageList.Count)
                    {
                        app.IndexMng.RemoveSDIndexData(indexData);
                    }
                }
                indexData.CurrentOperateState = IndexData.OperateState.Normal;
                if (worker.CancellationPending)
                {
                    break;
                }
            }
            e.Result = app.IndexMng.SaveIndex(app.HostDownloadFolderPath);
        }

        /// <summary>
        /// 削除完了時の処理
        /// </summary>
        private void DeleteWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Control_ProgressControl_DownloadAndDeleteProgress.Visibility = Visibility.Collapsed;
            UpdateMovieListView();
            if (e.Error != null)
            {
                NetworkExcept(e.Error);
            }
            else if ((RecordedVideoUtilityMessageBox.MessageCode)e.Result != RecordedVideoUtilityMessageBox.MessageCode.None)
            {
                RecordedVideoUtilityMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, (RecordedVideoUtilityMessageBox.MessageCode)e.Result);
            }
        }
        #endregion

        #region mp4書き出し機能         

        /// <summary>
        /// 範囲選択書き出し
        /// </summary>
        /// <param name="start">クリップ開始位置</param>
        /// <param name="end">クリップ終了位置</param>
        /// <param name="dstPath">出力先パス</param>
        private void RangeSelectExport(int start, int end, string dstPath)
        {
            // The IndexData constructor is given the current item's data, and the copy is trimmed
            // to the selected range.
            IndexData indexData = new IndexData(Control_UserControl_MoviePlayerControl.CurrentIndexData.IndexData);
            // Trimming happens before the download, so only the images in start..end are passed to
            // the download worker.
            RemoveSDIndexData(start, end, ref indexData);
            List<IndexData> list = new List<IndexData>();
            list.Add(indexData);

            //SDカードにのみデータがある場合はダウンロード
            if (Control_UserControl_MoviePlayerControl.CurrentIndexData.IndexData.LocalExist != IndexData.DownloadedType.COMPLETE)
            {
                // startUpDownloadWorker creates a fresh worker, so the completion handler added
                // below belongs to this download only. It runs after DownloadWorkerCompleted,
                // which was subscribed first.
                startUpDownloadWorker(list);
                Control_Grid_WindowDisable.Visibility = Visibility.Visible;
                bgWorker_DownloadAndDelete.RunWorkerCompleted += (s, args) =>
                {
                    // When the download was cancelled, the overlay is hidden and no export is
                    // started. Otherwise the export continues with the same trimmed copy.
                    if (backgroundWorkerCanceled)
                    {
                        Control_Grid_WindowDisable.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        RangeExport(indexData, dstPath);
                    }
                };
            }
            else
            {
                // A clip already fully stored locally skips the download and is exported directly.
                RangeExport(indexData, dstPath);
            }
        }

        /// <summary>
        /// 範囲選択書き出し
        /// </summary>
        /// <param name="indexData">操作対象のIndexData構造体</param>
        /// <param name="dstPath">出力先パス</param>
        private void RangeExport(IndexData indexData, string dstPath)
        {            
            // Local images are cut down to match the trimmed SD list before the export worker
            // starts.
            RemoveLocalIndexData(ref indexData);
            // The range file-name flag is copied into IsSpecifiedName for the export.
            indexData.LocalIndexData.IsSpecifiedName = indexData.LocalIndexData.IsSpecifiedRangeFileName;
            List<IndexData> list = new List<IndexData>();
            list.Add(indexData);

            // The single trimmed item and the destination path are handed to the conversion
            // worker.
            startUpExportWorker(list, dstPath);
        }

        /// <summary>
        /// ダウンロードバックグラウンドワーカースタートアップ
        /// </summary>
        private void startUpDownloadWorker(List<IndexData> indexDataList)
        {
            // The download uses its own progress control and worker field, separate from the
            // conversion progress and bgWorker.
            Control_ProgressControl_DownloadAndDeleteProgress.ProgressType = ProgressControl.Type.DownloadMovie;
            Control_ProgressControl_DownloadAndDeleteProgress.Visibility = Visibility.Visible;

            bgWorker_DownloadAndDelete = new BackgroundWorker();
            bgWorker_DownloadAndDelete.WorkerReportsProgress = true;
            bgWorker_DownloadAndDelete.WorkerSupportsCancellation = true;
            // The cancel flag is cleared before the run starts, so the completion check in
            // RangeSelectExport sees only this run's result.
            backgroundWorkerCanceled = false;


            bgWorker_DownloadAndDelete.DoWork += new DoWorkEventHandler(DownloadWorker);
            bgWorker_DownloadAndDelete.ProgressChanged += new ProgressChangedEventHandler(BackgroundWorkerProgressChanged);
            bgWorker_DownloadAndDelete.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DownloadWorkerCompleted);

            // The list is wrapped in an object array. DownloadWorker receives it as e.Argument in
            // this shape.
            bgWorker_DownloadAndDelete.RunWorkerAsync(new object[] { indexDataList });
        }

        /// <summary>
        /// 変換バックグラウンドワーカースタートアップ
        /// </summary>
        /// <param name="dstPath">出力先パス</param>
        private void startUpExportWorker(List<IndexData> indexDataList, string dstPath)
        {
            // Showing this progress control fires its IsVisibleChanged handler, which disables the
            // File menu and shows the overlay.
            Control_ProgressControl_Progress.ProgressType = ProgressControl.Type.ConvertToMov;
            Control_ProgressControl_Progress.Visibility = Visibility.Visible;
            
            bgWorker = new BackgroundWorker();
            bgWorker.WorkerReportsProgress = true;
            bgWorker.WorkerSupportsCancellation = true;

            bgWorker.DoWork += new DoWorkEventHandler(ConvertMp4Worker);
            bgWorker.ProgressChanged += new ProgressChangedEventHandler(BackgroundWorkerProgressChanged);
            bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ConvertMp4WorkerCompleted);

            // The argument order is list first, then destination path. ConvertMp4Worker receives
            // both in this object array.
            bgWorker.RunWorkerAsync(new object[] { indexDataList, dstPath });
        }
        /// <summary>
        /// 出力する範囲以外のindexexDataを削除する
        /// </summary>
        /// <param name="start">クリップ開始位置</param>
        /// <param name="end">クリップ終了位置</param>
        /// <param name="data">削除対象のIndexDataリスト</param>
        private void RemoveSDIndexData(int start, int end, ref IndexData data)
        {
            // Images outside start..end inclusive are removed. The tail is removed first so that
            // the front indices stay valid. For example, with 10 images, start 2 and end 5,
            // indices 9 down to 6 go first, then indices 1 and 0, leaving the original images 2 to
            // 5.
            if (data.SDIndexData != null)
            {
                //画像データを最後から消す
                for (int i = data.SDIndexData.ImageList.Count - 1; i > end; i--)
                {
                    // Each RemoveAt takes the current last element, because i counts down from
                    // Count - 1 to end + 1.
                    data.SDIndexData.ImageList.RemoveAt(i);
                }
                //画像データを前から消す
                for (int i = start; i > 0; i--)
                {
                    // Removing index i - 1 while i counts down from start removes exactly start
                    // elements from the front.
                    data.SDIndexData.ImageList.RemoveAt(i - 1);
                }
            }
        }

        /// <summary>
        /// 変換する範囲以外のindexexDataを削除する
        /// </summary>
        /// <param name="data">削除対象のIndexDataリスト</param>
        private void RemoveLocalIndexData(ref IndexData data)
        {
            // The loop runs backwards so that RemoveAt does not shift entries that have not been
            // checked yet.
            for (int localImageIndex = data.LocalIndexData.ImageList.Count - 1; localImageIndex >= 0; localImageIndex--)
            {
                bool isRemove = true;
                // With no SD index data, nothing is removed and the local list is kept whole.
                if (data.SDIndexData != null)
                {
                    foreach (BaseMovieData.ImageId imageInfo in data.SDIndexData.ImageList)
                    {
                        // A local image is kept if its ID contains the ID of any image left in the
                        // trimmed SD list. Otherwise it is removed.
                        if(data.LocalIndexData.ImageList[localImageIndex].ID.Contains(imageInfo.ID))
                        {
                            isRemove = false;
                            break;
                        }
                    }

                    if (isRemove)
                    {
                        data.LocalIndexData.ImageList.RemoveAt(localImageIndex);
                    }
                }
            }
        }
        
        /// <summary>
        /// 取得フィルター指定チェックボックスにチェックを入れた時、状態が変化した時呼ばれる
        /// </summary>
        private void Control_Checkbox_GetSpan_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The checkbox state is cached, and the filter is marked as changed whenever it flips.
            isCheckedSpanFilter = Control_Checkbox_GetSpan.IsChecked.Value;
            isChangedFilterState = true;
        }

        /// <summary>
        /// ダウンロードの実体。選択された動画のSDカード上のファイルを
        /// 「HostDownloadFolderPath\動画フォルダ\yyyyMMdd-HHmmss-ID.拡張子」に保存し、インデックスを更新する
        /// </summary>
        private void DownloadWorker(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            List<IndexData> indexDataList = (List<IndexData>)((object[])e.Argument)[0];
            App app = (App)Application.Current;
            int total = indexDataList.Sum(x => x.SDIndexData.ImageList.Count);
            int count = 0;

            foreach (IndexData indexData in indexDataList)
            {
                List<BaseMovieData.ImageId> imageList = indexData.SDIndexData.ImageList;
                string folderPath = Path.Combine(app.HostDownloadFolderPath, UtilFunction.GetMoiveFolderName(indexData));
                Directory.CreateDirectory(folderPath);
                if (indexData.LocalIndexData == null)
                {
                    indexData.LocalIndexData = new LocalMovieData()
                    {
                        DownloadFolderPath = folderPath,
                        Codec = indexData.Codec,
                        RecordType = indexData.RecordType,
                        MovieFileType = indexData.MovieType,
                        DateOffset = indexData.DateOffset,
                        StartDate = indexData.SDIndexData.StartDate,
                        LastDate = indexData.SDIndexData.LastDate
                    };
                }
                indexData.CurrentOperateState = IndexData.OperateState.Downloading;

                int written = 0;
                Action<BaseMovieData.ImageId, byte[]> writeFile = (image, recordedFileData) =>
                {
                    BaseMovieData.ImageId localImage = new BaseMovieData.ImageId(UtilFunction.DateTimeToString(image.Date, "yyyyMMdd-HHmmss-") + image.ID, image.Date, 0);
                    File.WriteAllBytes(Path.Combine(folderPath, LocalMovieData.GetFileName(localImage, indexData.Codec == BaseMovieData.CodecType.JPEG)), recordedFileData);
                    if (!indexData.LocalIndexData.ImageList.Exists(x => x.ID == localImage.ID))
                    {
                        indexData.LocalIndexData.ImageList.Add(localImage);
                    }
                    written++;
                    worker.ReportProgress(++count, total);
                };

                if (indexData.RecordType == BaseMovieData.RecType.STRM)
                {
                    // ストリームは1ファイルずつ取得する
                    foreach (BaseMovieData.ImageId image in imageList)
                    {
                        byte[] recordFileData = null;
                        if (worker.CancellationPending)
                        {
                            break;
                        }
                        if (app.CameraCommunicator.GetRecordFileData(indexData.RecordType, indexData.Codec, image.ID, ref recordFileData) == Network.CameraCommunicator.GetRecordFileDataResult.Success)
                        {
                            writeFile(image, recordFileData);
                        }
                    }
                }
                else
                {
                    // 先頭から最後の画像までの期間を一度に取得し、届いた順に画像リストに対応させる
                    List<byte[]> recordFileDataList = null;
                    int recordedFileDataCount = 0;
                    app.CameraCommunicator.GetRecordFileData(indexData.RecordType, indexData.Codec, imageList.First().Date, imageList.Last().Date, imageList.First().ID, ref recordFileDataList,
                        (recordedFileData) =>
                        {
                            if (written < imageList.Count)
                            {
                                writeFile(imageList[written], recordedFileData);
                            }
                        }, ref recordedFileDataCount, worker);
                }

                indexData.CurrentOperateState = IndexData.OperateState.Normal;
                if (written > 0)
                {
                    indexData.LocalExist = (written == imageList.Count) ? IndexData.DownloadedType.COMPLETE : IndexData.DownloadedType.DOWNLOADPARTLY;
                }
                if (worker.CancellationPending)
                {
                    break;
                }
            }
            e.Result = app.IndexMng.SaveIndex(app.HostDownloadFolderPath);
            e.Cancel = worker.CancellationPending;
        }

        /// <summary>
        /// ダウンロード完了時の処理
        /// </summary>
        private void DownloadWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Control_ProgressControl_DownloadAndDeleteProgress.Visibility = Visibility.Collapsed;
            // 続けて書き出しを行う場合（RangeSelectExport）は、キャンセル・失敗時に書き出さない
            backgroundWorkerCanceled = e.Cancelled || e.Error != null;
            UpdateMovieListView();
            if (e.Error != null)
            {
                NetworkExcept(e.Error);
            }
            else if (!e.Cancelled && (RecordedVideoUtilityMessageBox.MessageCode)e.Result != RecordedVideoUtilityMessageBox.MessageCode.None)
            {
                RecordedVideoUtilityMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, (RecordedVideoUtilityMessageBox.MessageCode)e.Result);
            }
        }

        /// <summary>
        /// mp4書き出しの実体。PCに保存された範囲内の動画ファイルのSPS/PPSとフレームを
        /// Mp4FileWriterで出力先に書き出す
        /// </summary>
        private void ConvertMp4Worker(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            List<IndexData> indexDataList = (List<IndexData>)((object[])e.Argument)[0];
            string dstPath = (string)((object[])e.Argument)[1];
            byte[] sps = null;
            byte[] pps = null;
            Size videoSize = Size.Empty;
            e.Result = false;

            using (Mp4FileWriter mp4FileWriter = new Mp4FileWriter(dstPath))
            {
                foreach (IndexData indexData in indexDataList)
                {
                    indexData.LocalIndexData.LoadImageList(worker);
                    List<BaseMovieData.ImageId> imageList = indexData.LocalIndexData.ImageList;
                    for (int i = 0; i < imageList.Count; i++)
                    {
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }
                        using (H264DataExtractor h264DataExtractor = new H264DataExtractor())
                        {
                            H264DataExtractorBase.Frame[] frames = null;
                            if (!h264DataExtractor.AnalyzeMoov(File.ReadAllBytes(Path.Combine(indexData.LocalIndexData.DownloadFolderPath, LocalMovieData.GetFileName(imageList[i], false))))
                                || !h264DataExtractor.GetVideoFrame(ref frames))
                            {
                                return;
                            }
                            //SPS/PPSと映像の大きさは先頭のファイルのものを使う
                            if (sps == null || pps == null)
                            {
                                h264DataExtractor.GetSPSPPS(ref sps, ref pps);
                                if (sps == null || pps == null)
                                {
                                    h264DataExtractor.GetSPSPPSOtherFormat(ref sps, ref pps);
                                }
                                videoSize = h264DataExtractor.VideoSize;
                            }
                            foreach (H264DataExtractorBase.Frame frame in frames)
                            {
                                mp4FileWriter.WriteFrame(frame);
                            }
                        }
                        worker.ReportProgress(i + 1, imageList.Count);
                    }
                }
                e.Result = mp4FileWriter.Close(sps, pps, videoSize);
            }
        }

        /// <summary>
        /// mp4書き出し完了時の処理
        /// </summary>
        private void ConvertMp4WorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Control_ProgressControl_Progress.Visibility = Visibility.Collapsed;
            if (e.Error != null || (!e.Cancelled && !(bool)e.Result))
            {
                RecordedVideoUtilityMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Error_File);
            }
        }

        /// <summary>
        /// バックグラウンド処理の進捗をプログレスに反映する。
        /// 一覧取得は (-1, 取得件数)、それ以外は (処理済み数, 総数) で通知される
        /// </summary>
        private void BackgroundWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ProgressControl progress = (sender == bgWorker) ? Control_ProgressControl_Progress : Control_ProgressControl_DownloadAndDeleteProgress;
            if (e.ProgressPercentage < 0)
            {
                progress.MovieCount += (int)e.UserState;
                return;
            }
            progress.ProgressMaximum = (int)e.UserState;
            progress.ProgressValue = e.ProgressPercentage;
        }
        #endregion
    }
}
