/*
 * Sizes the main window's panels, turns network errors into user messages or reconnects, runs the
 * keep-alive loop, drives login and the date-span filter, and prepares range exports. Login or
 * filter closing leads, via a one-shot timer, to building ConnectionData and a CameraCommunicator
 * on App. Login and filter state live in shared fields such as spanStart, spanEnd, isLoginOK and
 * isChangedFilterState. A range export first trims a copy of the current IndexData. If the clip is
 * not fully local it runs the download worker, then chains the export worker from its completion.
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
    #endregion

    ///-----------------------------------------------------
    ///<summary>
    ///メインウィンドウ
    ///</summary>
    ///-----------------------------------------------------
    public partial class MainWindow : Window
    {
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
        private void NetworkExcept(Exception exception)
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
        #endregion
    }
}
