/*
 * Runs the main window. At load it connects MgrProc's list and progress callbacks to the camera
 * list view and status bar, loads settings from the registry, and can import a camera list file.
 * On closing it either saves the list or offers to export it. Menu handlers mostly confirm with a
 * message box, or show a modal dialog on copies of AppData values, then apply the result and call
 * into MgrProc. Menu items are enabled each time a submenu opens, from the current selection and
 * from shared state: Proc's static searching flags, candidateCameraCount and the list count.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Selnevel.CameraMgr.CameraListCtrl.View;
using Selnevel.CameraMgr.FileCtrl;
using Selnevel.CameraMgr.FileCtrl.View;
using Selnevel.CameraMgr.Help.View;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Data;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.FileDlg;
using Selnevel.CameraMgrProc.Utilities.WindowBase;
using MessageCode = Selnevel.CameraMgrProc.Utilities.Msg.CameraMgrMessageBox.MessageCode;
using Proc = Selnevel.CameraMgrProc.CameraMgrProc;

namespace Selnevel.CameraMgr
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// カメラ一覧とフィルター、CameraMgrProc の各機能のメニュー
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 定義
        /// <summary> カメラ一覧の最大登録数 </summary>
        private const int CAMERA_LIST_COUNT_MAX = 256;
        /// <summary>
        /// These value names are used for the settings read in Loaded and written by the settings
        /// and display-item dialogs.
        /// </summary>
        private const string REGISTRY_CAMERALIST_FILEPATH = "ListPath";
        private const string REGISTRY_USE_CAMERALIST = "UseList";
        private const string REGISTRY_SPECIFIED_CAMERALIST = "SpecifiedList";
        private const string REGISTRY_NOT_SAVE_CAMERALIST = "NotSaveList";
        private const string REGISTRY_WORK_FOLDER = "WorkFolder";
        private const string REGISTRY_DISPLAY_CONTENTS = "DisplayContents";
        #endregion

        #region メンバー
        /// <summary> 起動時にカメラリストファイルを読み込む </summary>
        private bool isUseCameraListFile = false;
        /// <summary> 終了時にカメラリストファイルを保存しない </summary>
        private bool isNotSaveCameraListClosing = false;
        /// <summary> カメラリストファイルのパス </summary>
        private string cameraListFilePath = string.Empty;
        /// <summary> 検索後に見つかった追加候補のカメラ台数 </summary>
        private int candidateCameraCount = 0;

        /// <summary> CameraManagementToolProc </summary>
        private CameraMgrProc.CameraMgrProc MgrProc
        {
            // The value is read from the App object on every access rather than stored in this
            // window.
            get { return ((App)Application.Current).MgrProc; }
        }
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }

        #region ウィンドウイベント
        /// <summary>
        /// 起動：CameraMgrProc の通知の登録、設定の読み込み、カメラリストファイルの読み込み
        /// </summary>
        private void Control_Window_Main_Loaded(object sender, RoutedEventArgs e)
        {
            // The window's limit is copied into the static field on Proc before the list callbacks
            // below are connected.
            Proc.CAMERA_LIST_COUNT_MAX = CAMERA_LIST_COUNT_MAX;
            Proc.MessageBox.Caption = Utils.GetResourceString("Other_ApplicationName");

            // 一覧の操作（作業スレッドからも呼ばれるのでUIスレッドで行う）
            MgrProc.AddCameraToList += camera => Dispatcher.Invoke(new Action(() => Control_CameraListView.AddCamera(camera)));
            MgrProc.ModifyCameraToList = camera => Dispatcher.Invoke(new Action(() => Control_CameraListView.ModifyCamera(camera)));
            MgrProc.AbnModifyCameraToList();
            MgrProc.RemoveCameraFromList += () => Dispatcher.Invoke(new Action(() => Control_CameraListView.RemoveSelectedCameras()));
            MgrProc.RemoveAllCamerasFromList += () => Dispatcher.Invoke(new Action(() => Control_CameraListView.RemoveAllCameras()));
            // Dispatcher.Invoke with a function returns its value, so MgrProc receives the
            // selected keys in the list's current display order.
            MgrProc.SelectedCamerasFromListBySort += () => Dispatcher.Invoke(() => Control_CameraListView.GetSelectedCameras().Select(x => x.Key).ToList());

            // 検索・更新の通知（検索の終了で検索中・中止の状態を戻す）
            MgrProc.SearchCameraComplated += count =>
            {
                // The searching flags are cleared on the calling thread at once, while the status
                // text is posted to the UI thread without waiting.
                Proc.IsCameraSearching = false;
                Proc.IsCanceledCameraSearching = false;
                Dispatcher.BeginInvoke(new Action(() =>
                    Control_TextBlock_Status.Text = string.Format(Utils.GetResourceString("Other_SearchCameraComplated"), count)));
            };
            MgrProc.AddCandidateCameraFound += count => Dispatcher.BeginInvoke(new Action(() =>
            {
                // The stored count enables the add-candidates menu item the next time a menu
                // opens.
                candidateCameraCount = count;
                Control_TextBlock_Status.Text = string.Format(Utils.GetResourceString("Other_CandidateCameraFound"), count);
            }));
            MgrProc.UpdateCameraProgressInitializeSetting += () => Dispatcher.Invoke(new Action(() => ShowProgress(true, false)));
            MgrProc.UpdateCameraComplated += () => Dispatcher.BeginInvoke(new Action(UpdateCameraCompleted));
            // This callback is assigned rather than added; RebootCompleted calls the list view
            // directly, without the dispatcher.
            MgrProc.RunWorkerCompletedFromMainWindow = RebootCompleted;

            // カメラ手動追加の進捗
            MgrProc.AddCameraProgressShow = () => ShowProgress(true, true);
            // These handlers touch controls directly without the dispatcher, so they have to be
            // called on the UI thread; this one turns the bar into a counted bar after
            // ShowProgress has made it indeterminate.
            MgrProc.AddCameraProgressSetInit = max =>
            {
                Control_ProgressBar_Progress.IsIndeterminate = false;
                Control_ProgressBar_Progress.Maximum = max;
                Control_ProgressBar_Progress.Value = 0;
            };
            MgrProc.AddCameraProgressSetMaximum = () => Control_ProgressBar_Progress.Value = Control_ProgressBar_Progress.Maximum;
            MgrProc.AddCameraProgressSetValue = value => Control_ProgressBar_Progress.Value = value;
            MgrProc.AddCameraProgressClose = () => ShowProgress(false, false);

            // Each filter run from the filter control replaces the list view's collection filter.
            Control_FilterControl.FilterRunEvent += Control_CameraListView.Filter;
            // Edits to group name or notes in the list go straight to MgrProc together with the
            // row key.
            Control_CameraListView.ManuallyInputChanged = MgrProc.UpdateCameraListManuallyInput;

            // 設定の読み込み
            isUseCameraListFile = (RegistryControl.ReadRegistryValue(REGISTRY_USE_CAMERALIST) as int?) == 1;
            isNotSaveCameraListClosing = (RegistryControl.ReadRegistryValue(REGISTRY_NOT_SAVE_CAMERALIST) as int?) == 1;
            // A missing or non-string path becomes empty, which File.Exists below rejects.
            cameraListFilePath = RegistryControl.ReadRegistryValue(REGISTRY_CAMERALIST_FILEPATH) as string ?? string.Empty;
            AppData.SetIsSpecifiedCameraByList((RegistryControl.ReadRegistryValue(REGISTRY_SPECIFIED_CAMERALIST) as int?) == 1);
            AppData.SetPreservationDirPath(RegistryControl.ReadRegistryValue(REGISTRY_WORK_FOLDER) as string ?? string.Empty);
            string displayContents = RegistryControl.ReadRegistryValue(REGISTRY_DISPLAY_CONTENTS) as string;
            if (!string.IsNullOrEmpty(displayContents))
            {
                try
                {
                    // SetDisplayContents builds its column list before clearing the grid, so a
                    // stored string that fails to parse leaves the default columns in place.
                    Control_CameraListView.SetDisplayContents(displayContents);
                }
                catch
                {
                    // 壊れている場合は全項目を表示
                }
            }

            // 起動時のカメラリストファイル
            if (isUseCameraListFile && File.Exists(cameraListFilePath))
            {
                // The startup import is skipped with no message when the option is off or the
                // stored path does not exist.
                ImportCameraList(cameraListFilePath);
            }
        }

        /// <summary>
        /// 終了：カメラリストの保存（または出力の確認）、カメラ検索の停止
        /// </summary>
        private void Control_Window_Main_Closing(object sender, CancelEventArgs e)
        {
            // With the file option on, the list is saved to the configured path with encrypted
            // passwords (mode 2), without asking.
            if (isUseCameraListFile)
            {
                // 空の一覧も保存する（削除したカメラが次の起動で戻らないように）
                if (!isNotSaveCameraListClosing)
                {
                    ExportCameraList(cameraListFilePath, 2);
                }
            }
            else if (Control_CameraListView.CameraCount > 0)
            {
                // If IsExitTool stays false, the close is cancelled and nothing is saved; if it is
                // true, the list is written only when the dialog also returned true. When the file
                // option is off and the list is empty, the window closes with no prompt.
                ExportCameraListWindow exportWindow = new ExportCameraListWindow(true);
                bool? result = ShowChildDialog(exportWindow);
                if (!exportWindow.IsExitTool)
                {
                    // 中止
                    e.Cancel = true;
                    return;
                }
                if (result == true)
                {
                    ExportCameraList(exportWindow.OutputFileName, GetContainsPassword(exportWindow));
                }
            }

            // The search is stopped and the list cleared on every path that does not cancel the
            // close.
            MgrProc.SearchCameraByWsDiscoveryStopped();
            MgrProc.ClearCameraList();
        }
        #endregion

        #region ファイル
        private void Control_MenuItem_ImportCameraList_Click(object sender, RoutedEventArgs e)
        {
            string path = SelectFile(Utils.GetResourceString("Other_FileDialog_Filter"));
            if (path != null)
            {
                ImportCameraList(path);
            }
        }

        private void Control_MenuItem_ExportCameraList_Click(object sender, RoutedEventArgs e)
        {
            // false opens the export dialog in its non-closing mode; only a true result writes the
            // file, with the password mode taken from the dialog.
            ExportCameraListWindow exportWindow = new ExportCameraListWindow(false);
            if (ShowChildDialog(exportWindow) == true)
            {
                ExportCameraList(exportWindow.OutputFileName, GetContainsPassword(exportWindow));
            }
        }

        private void Control_MenuItem_AppSettings_Click(object sender, RoutedEventArgs e)
        {
            // The dialog receives the current values and changes nothing unless it returns true;
            // on any other result the old settings stay.
            AppSettingsWindow settingsWindow = new AppSettingsWindow()
            {
                IsUseCameraListFile = isUseCameraListFile,
                IsSpecifiedCameraByFile = AppData.IsSpecifiedCameraByList,
                IsNotSaveCameraListClosing = isNotSaveCameraListClosing,
                CameraListFilePath = cameraListFilePath,
                PreservationDirPath = AppData.PreservationDirPath,
            };
            settingsWindow.InitializeSetting();
            if (ShowChildDialog(settingsWindow) != true)
            {
                return;
            }

            // The new values take effect in memory at once and are written to the registry so that
            // Loaded reads them on the next start; the file option and path matter only at startup
            // and close.
            isUseCameraListFile = settingsWindow.IsUseCameraListFile;
            isNotSaveCameraListClosing = settingsWindow.IsNotSaveCameraListClosing;
            cameraListFilePath = settingsWindow.CameraListFilePath;
            AppData.SetIsSpecifiedCameraByList(settingsWindow.IsSpecifiedCameraByFile);
            AppData.SetPreservationDirPath(settingsWindow.PreservationDirPath);

            // Booleans are stored as DWORD 1 or 0, which matches the == 1 checks in Loaded.
            RegistryControl.WriteRegistryValue(REGISTRY_USE_CAMERALIST, isUseCameraListFile ? 1 : 0, RegistryValueKind.DWord);
            RegistryControl.WriteRegistryValue(REGISTRY_NOT_SAVE_CAMERALIST, isNotSaveCameraListClosing ? 1 : 0, RegistryValueKind.DWord);
            RegistryControl.WriteRegistryValue(REGISTRY_SPECIFIED_CAMERALIST, settingsWindow.IsSpecifiedCameraByFile ? 1 : 0, RegistryValueKind.DWord);
            RegistryControl.WriteRegistryValue(REGISTRY_CAMERALIST_FILEPATH, cameraListFilePath, RegistryValueKind.String);
            RegistryControl.WriteRegistryValue(REGISTRY_WORK_FOLDER, settingsWindow.PreservationDirPath, RegistryValueKind.String);
        }

        private void Control_MenuItem_Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion

        #region カメラ
        /// <summary>
        /// 検索設定（共通ユーザーの優先順、検索時の設定）を確認してカメラを検索する
        /// </summary>
        private void Control_MenuItem_SearchCamera_Click(object sender, RoutedEventArgs e)
        {
            // The dialog edits copies of the priority list and of each user's string list, so
            // cancelling leaves AppData unchanged.
            SearchSettingsWindow searchWindow = new SearchSettingsWindow()
            {
                TempPriority = new List<AppData.CommonUserID>(AppData.CommonUserPriority),
                TempCommonUsers = AppData.CommonUserList.Select(x => new List<string>(x)).ToList(),
                IsSettingAtSearch = AppData.IsSettingAtSearch,
            };
            searchWindow.InitializeSetting();
            if (ShowChildDialog(searchWindow) != true)
            {
                return;
            }

            AppData.SetCommonUsers(searchWindow.TempPriority, searchWindow.TempCommonUsers);
            AppData.SetIsSettingAtSearch(searchWindow.IsSettingAtSearch);
            // Clearing the candidate count disables the add-candidates menu item until MgrProc
            // reports new candidates.
            candidateCameraCount = 0;
            Control_TextBlock_Status.Text = Utils.GetResourceString("Other_SearchingCamera");
            // The setting just stored in AppData is passed to the search.
            MgrProc.SearchCameraByWsDiscovery(AppData.IsSettingAtSearch);
        }

        private void Control_MenuItem_SearchCameraCancel_Click(object sender, RoutedEventArgs e)
        {
            MgrProc.SearchCameraByWsDiscoveryCanceled();
        }

        private void Control_MenuItem_AddCandidateCameras_Click(object sender, RoutedEventArgs e)
        {
            // The returned count replaces the stored one; zero disables the menu item on the next
            // open.
            candidateCameraCount = MgrProc.AddCandidateCameras();
        }

        private void Control_MenuItem_AutoIPSettingCancel_Click(object sender, RoutedEventArgs e)
        {
            MgrProc.AutoIPSettingCanceled();
        }

        private void Control_MenuItem_AddCameraManually_Click(object sender, RoutedEventArgs e)
        {
            MgrProc.AddCameraManually();
        }

        private void Control_MenuItem_RemoveCamera_Click(object sender, RoutedEventArgs e)
        {
            // Removing the selected cameras and removing all cameras use the same confirmation
            // message.
            if (Proc.MessageBox.Show(MessageCode.Information_ConfirmRemoveCamera, false) == MessageBoxResult.Yes)
            {
                MgrProc.RemoveCamera();
            }
        }

        private void Control_MenuItem_RemoveAllCameras_Click(object sender, RoutedEventArgs e)
        {
            if (Proc.MessageBox.Show(MessageCode.Information_ConfirmRemoveCamera, false) == MessageBoxResult.Yes)
            {
                MgrProc.RemoveAllCameras();
            }
        }

        private void Control_MenuItem_UpdateCamera_Click(object sender, RoutedEventArgs e)
        {
            MgrProc.UpdateCameraData();
        }

        private void Control_MenuItem_ConnectionInfo_Click(object sender, RoutedEventArgs e)
        {
            MgrProc.SetConnectionData(true);
        }

        private void Control_MenuItem_CommonConnectionInfo_Click(object sender, RoutedEventArgs e)
        {
            // As with the search dialog, the dialog works on copies and AppData changes only on a
            // true result.
            CommonConnectionInfoWindow usersWindow = new CommonConnectionInfoWindow()
            {
                TempPriority = new List<AppData.CommonUserID>(AppData.CommonUserPriority),
                TempCommonUsers = AppData.CommonUserList.Select(x => new List<string>(x)).ToList(),
            };
            usersWindow.InitializeSetting();
            if (ShowChildDialog(usersWindow) == true)
            {
                AppData.SetCommonUsers(usersWindow.TempPriority, usersWindow.TempCommonUsers);
            }
        }

        private void Control_MenuItem_DisplayItems_Click(object sender, RoutedEventArgs e)
        {
            // DefaultColumns is passed so the dialog can list every column, including the hidden
            // ones.
            DisplayItemsSettingsWindow itemsWindow = new DisplayItemsSettingsWindow()
            {
                CurrentDisplayContents = Control_CameraListView.CurrentDisplayContents,
                DefaultColumns = Control_CameraListView.DefaultColumns,
                ColIndexOffset = 0,
            };
            itemsWindow.InitializeSetting();
            if (ShowChildDialog(itemsWindow) == true)
            {
                // The string is applied first and saved second; if SetDisplayContents rejects it,
                // the exception comes before the registry write.
                Control_CameraListView.SetDisplayContents(itemsWindow.CurrentDisplayContents);
                RegistryControl.WriteRegistryValue(REGISTRY_DISPLAY_CONTENTS, itemsWindow.CurrentDisplayContents, RegistryValueKind.String);
            }
        }
        #endregion

        #region 設定
        private void Control_MenuItem_BasicSetting_Click(object sender, RoutedEventArgs e)
        {
            MgrProc.ShowBasicSettingWindow();
        }

        private void Control_MenuItem_DetailSetting_Click(object sender, RoutedEventArgs e)
        {
            MgrProc.ShowDetailSettingSelectSrcWindow();
        }

        private void Control_MenuItem_SettingFromFile_Click(object sender, RoutedEventArgs e)
        {
            MgrProc.ShowSettingFromFileWindow();
        }

        private void Control_MenuItem_SetAdminUser_Click(object sender, RoutedEventArgs e)
        {
            MgrProc.SetAdminUser();
        }

        /// <summary>
        /// トップページ（メニュー、一覧のダブルクリック）
        /// </summary>
        private void Control_MenuItem_TopPage_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless exactly one row is selected; that row's IPv4 address and key
            // go to MgrProc.
            List<CameraListView.CameraListValues> selected = Control_CameraListView.GetSelectedCameras();
            if (selected.Count == 1)
            {
                MgrProc.LaunchTopPage(selected[0].IPv4Address, selected[0].Key);
            }
        }

        private void Control_MenuItem_SettingPage_Click(object sender, RoutedEventArgs e)
        {
            MgrProc.LaunchSettingPages();
        }

        private void Control_MenuItem_AdminViewer_Click(object sender, RoutedEventArgs e)
        {
            MgrProc.LaunchAdminViewer();
        }

        /// <summary>
        /// 管理ツール（Tag が CameraBase.SettingStatusType の名前）
        /// </summary>
        private void Control_MenuItem_AdminTools_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's Tag must name a SettingStatusType member; Enum.Parse throws for any
            // other text.
            MgrProc.LaunchAdminTools((CameraBase.SettingStatusType)Enum.Parse(typeof(CameraBase.SettingStatusType), (string)((MenuItem)sender).Tag));
        }

        private void Control_MenuItem_Angle_Click(object sender, RoutedEventArgs e)
        {
            MgrProc.LaunchAngleSettingTools();
        }

        private void Control_MenuItem_AddTrustSite_Click(object sender, RoutedEventArgs e)
        {
            // AddTrustSite runs only after the user answers Yes, and the follow-up message appears
            // only when it returns a positive count.
            if (Proc.MessageBox.Show(MessageCode.Information_BeforeAddTrustSite, false) == MessageBoxResult.Yes &&
                MgrProc.AddTrustSite() > 0)
            {
                Proc.MessageBox.Show(MessageCode.Information_AfterAddTrustSite, false);
            }
        }
        #endregion

        #region メンテナンス
        private void Control_MenuItem_DownLog_Click(object sender, RoutedEventArgs e)
        {
            MgrProc.DownLog();
        }

        private void Control_MenuItem_RestoreDefault_Click(object sender, RoutedEventArgs e)
        {
            if (Proc.MessageBox.Show(MessageCode.Information_ConfirmRestoreDefaultCamera, false) == MessageBoxResult.Yes)
            {
                MgrProc.RestoreCameraToDefaultSetting();
            }
        }

        private void Control_MenuItem_RestoreFactoryDefault_Click(object sender, RoutedEventArgs e)
        {
            // This overload also passes the menu item's resource title along with the reboot
            // confirmation code.
            if (Proc.MessageBox.Show(MessageCode.Information_RebootConfirm, Utils.GetResourceString("Control_MenuItem_RestoreFactoryDefault"), false) == MessageBoxResult.Yes)
            {
                MgrProc.RestoreCameraToFactoryDefaultSetting();
            }
        }

        private void Control_MenuItem_Reboot_Click(object sender, RoutedEventArgs e)
        {
            if (Proc.MessageBox.Show(MessageCode.Information_ConfirmRebootCamera, false) == MessageBoxResult.Yes)
            {
                MgrProc.RebootCamera();
            }
        }

        /// <summary>
        /// ファームウェア更新・バックアップ・リストア・メモリーカード・モバイルアプリ（Tag が Utils.SupportFunction の名前）
        /// </summary>
        private void Control_MenuItem_SupportFunc_Click(object sender, RoutedEventArgs e)
        {
            // The Tag must name a SupportFunction member, parsed the same way as for the admin
            // tools.
            MgrProc.SupportFunc((Utils.SupportFunction)Enum.Parse(typeof(Utils.SupportFunction), (string)((MenuItem)sender).Tag));
        }

        private void Control_MenuItem_CmdExec_Click(object sender, RoutedEventArgs e)
        {
            // No filter is given, so any file can be chosen; cancelling runs nothing.
            string path = SelectFile(string.Empty);
            if (path != null)
            {
                MgrProc.ExecuteCommand(path);
            }
        }

        private void Control_MenuItem_FileUpload_Click(object sender, RoutedEventArgs e)
        {
            MgrProc.UploadFiles();
        }

        private void Control_MenuItem_AbnormalDetection_Click(object sender, RoutedEventArgs e)
        {
            MgrProc.AbnormalDetectShow();
        }
        #endregion

        #region ヘルプ
        private void Control_MenuItem_About_Click(object sender, RoutedEventArgs e)
        {
            ShowChildDialog(new AboutWindow());
        }
        #endregion

        #region メニューの有効・無効
        /// <summary>
        /// メニューを開く時、選択中のカメラに合わせて項目を有効にする
        /// </summary>
        private void Control_MenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // The keys come back in display order, and only for rows the filter shows.
            List<string> keys = Control_CameraListView.GetSelectedCameras().Select(x => x.Key).ToList();
            bool isSelected = keys.Count > 0;
            // isKnown requires a selection and MgrProc's check over every selected key.
            bool isKnown = isSelected && MgrProc.IsAllSelectedCameraKnownHWID(keys);
            // Per-camera tools are looked up only for a single selection; otherwise None disables
            // the Angle and Record items.
            CameraBase.CameraUsedTools tools = (keys.Count == 1) ? MgrProc.GetCameraUsedTools(keys[0]) : CameraBase.CameraUsedTools.None;

            // Export, remove-all and setting-from-file need at least one camera in the list,
            // selected or not.
            Control_MenuItem_ExportCameraList.IsEnabled = Control_MenuItem_RemoveAllCameras.IsEnabled =
                Control_MenuItem_SettingFromFile.IsEnabled = Control_CameraListView.CameraCount > 0;
            // The search and cancel items are always opposite, following Proc's static flag.
            Control_MenuItem_SearchCamera.IsEnabled = !Proc.IsCameraSearching;
            Control_MenuItem_SearchCameraCancel.IsEnabled = Proc.IsCameraSearching;
            Control_MenuItem_AddCandidateCameras.IsEnabled = candidateCameraCount > 0;

            // These items work on any non-empty selection.
            foreach (MenuItem item in new[] { Control_MenuItem_RemoveCamera, Control_MenuItem_UpdateCamera, Control_MenuItem_ConnectionInfo,
                                              Control_MenuItem_AddTrustSite, Control_MenuItem_DownLog, Control_MenuItem_RestoreDefault, Control_MenuItem_Reboot })
            {
                item.IsEnabled = isSelected;
            }
            // These items need every selected camera to pass the known-HW-ID check.
            foreach (MenuItem item in new[] { Control_MenuItem_SetAdminUser, Control_MenuItem_FirmUpdate, Control_MenuItem_BackUp, Control_MenuItem_Restore,
                                              Control_MenuItem_MemoryCard, Control_MenuItem_CmdExec, Control_MenuItem_FileUpload })
            {
                item.IsEnabled = isKnown;
            }
            // These are single-camera actions; for example two selected rows disable all five,
            // even when both cameras are known.
            foreach (MenuItem item in new[] { Control_MenuItem_TopPage, Control_MenuItem_SettingPage, Control_MenuItem_AdminViewer,
                                              Control_MenuItem_AdminTools, Control_MenuItem_AbnormalDetection })
            {
                item.IsEnabled = (keys.Count == 1);
            }
            // Basic setting needs every selected camera to have the Basic tool flag; detail
            // setting needs one HW ID across the selection and no camera flagged
            // DisableDetailSetting.
            Control_MenuItem_BasicSetting.IsEnabled = isKnown && keys.All(x => MgrProc.GetCameraUsedTools(x).HasFlag(CameraBase.CameraUsedTools.Basic));
            Control_MenuItem_DetailSetting.IsEnabled = isKnown && MgrProc.IsAllSelectedCameraSameHWID(keys) &&
                !keys.Any(x => MgrProc.GetCameraUsedTools(x).HasFlag(CameraBase.CameraUsedTools.DisableDetailSetting));
            Control_MenuItem_RestoreFactoryDefault.IsEnabled = isSelected && MgrProc.IsAllSelectedCameraRestoreDefaultAll(keys);
            Control_MenuItem_MobileUpdate.IsEnabled = isKnown && MgrProc.IsAllSelectedCameraUpMobile(keys);
            Control_MenuItem_Angle.IsEnabled = tools.HasFlag(CameraBase.CameraUsedTools.Angle);
            Control_MenuItem_AdminTools_Record.IsEnabled = tools.HasFlag(CameraBase.CameraUsedTools.Record);
        }
        #endregion

        #region 子メソッド
        /// <summary>
        /// 子画面をモーダルで表示する（表示中は CameraMgrProc の子画面管理リストに入れる）
        /// </summary>
        private bool? ShowChildDialog(Window window)
        {
            window.Owner = this;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The dialog is listed in Proc.CurrentChildWindowList only while it is open; the
            // finally block removes it even if ShowDialog throws.
            Proc.CurrentChildWindowList.Add(window);
            try
            {
                return window.ShowDialog();
            }
            finally
            {
                Proc.CurrentChildWindowList.Remove(window);
            }
        }

        /// <summary>
        /// 読み込むファイルを選択する（キャンセル時は null）
        /// </summary>
        private string SelectFile(string filter)
        {
            CameraMgrOpenFileDialog fileDialog = new CameraMgrOpenFileDialog() { Filter = filter, ParentWindow = this };
            // Only a true result returns a path; false or null from the dialog gives null.
            return (fileDialog.OpenOpenFileDialog() == true) ? fileDialog.FileName : null;
        }

        /// <summary>
        /// 出力画面の選択をパスワードの出力形式にする（0:なし 1:平文 2:暗号化）
        /// </summary>
        private static int GetContainsPassword(ExportCameraListWindow exportWindow)
        {
            // Exporting without passwords gives 0 whatever IsEncrypt says; with passwords,
            // IsEncrypt chooses 2 over 1.
            return !exportWindow.ExportPassword ? 0 : exportWindow.IsEncrypt ? 2 : 1;
        }

        /// <summary>
        /// カメラリストファイルを読み込んで一覧に登録する
        /// </summary>
        private void ImportCameraList(string path)
        {
            List<string[]> cameraRows;
            int containsPassword;
            List<List<string>> users;
            string fileVersion;
            // Any result other than None, including the old-version warning, is shown and the data
            // is not passed on, so a file without a valid Version line is never imported.
            MessageCode result = CameraListFile.Read(path, out cameraRows, out containsPassword, out users, out fileVersion);
            if (result != MessageCode.None)
            {
                Proc.MessageBox.Show(result, false);
                return;
            }
            MgrProc.UpdateCameraListFromFile(cameraRows, containsPassword, users, fileVersion);
        }

        /// <summary>
        /// 一覧のカメラと共通ユーザー（優先順）をカメラリストファイルに書き込む
        /// </summary>
        private void ExportCameraList(string path, int containsPassword)
        {
            try
            {
                // Users are written in priority order: each CommonUserID in CommonUserPriority
                // indexes CommonUserList by its integer value.
                List<List<string>> users = AppData.CommonUserPriority.Select(x => AppData.CommonUserList[(int)x]).ToList();
                // MgrProc formats the rows for the same password mode that Write uses for the
                // users.
                CameraListFile.Write(path, MgrProc.GetCameraListInfoForList(containsPassword), containsPassword, users);
            }
            catch (Exception)
            {
                // Any exception while building or writing the file, including an invalid path,
                // ends in the save-error message.
                Proc.MessageBox.Show(MessageCode.Error_SaveCameraListFileFailed, false);
            }
        }

        /// <summary>
        /// ステータスバーの進捗表示。カメラ手動追加（中止できる）の間はメニューを無効にする
        /// </summary>
        private void ShowProgress(bool isShow, bool canAbort)
        {
            // Each call resets the bar to indeterminate; the add-camera progress switches it back
            // to a counted bar through AddCameraProgressSetInit.
            Control_ProgressBar_Progress.IsIndeterminate = true;
            Control_ProgressBar_Progress.Visibility = isShow ? Visibility.Visible : Visibility.Collapsed;
            Control_Button_ProgressAbort.Visibility = (isShow && canAbort) ? Visibility.Visible : Visibility.Collapsed;
            // The menu is disabled only while the abortable add-camera progress is shown, and any
            // call that hides the progress or shows it without abort enables it again.
            Control_Menu_Main.IsEnabled = !(isShow && canAbort);
        }

        /// <summary>
        /// カメラ手動追加の中止
        /// </summary>
        private void Control_Button_ProgressAbort_Click(object sender, RoutedEventArgs e)
        {
            // This handler only sets the flag on MgrProc; it does not hide the progress itself.
            MgrProc.IsAddCameraAbort = true;
        }

        /// <summary>
        /// カメラ情報の更新完了：進捗を閉じ、接続情報設定で無効にした閉じるボタンを戻し、ファイルから追加できなかったカメラを知らせる
        /// </summary>
        private void UpdateCameraCompleted()
        {
            ShowProgress(false, false);
            new CloseCtrl().CtrlWindow(this, true);
            if (MgrProc.AddFailedCameraFromIPv4File.Count > 0)
            {
                // The list is cleared before the warning so each batch of failures is reported
                // once.
                MgrProc.AddFailedCameraFromIPv4File.Clear();
                Proc.MessageBox.Show(MessageCode.Warning_AddCameraFromFileFailed, false);
            }
        }

        /// <summary>
        /// カメラ再起動の完了：結果を一覧に表示し、再起動したカメラをWS-Discoveryで待つ
        /// </summary>
        private void RebootCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A result that is not a CameraBase, including null, is ignored.
            CameraBase camera = e.Result as CameraBase;
            if (camera == null)
            {
                return;
            }
            // Success means the camera's ErrorCode is NO_ERROR; the result text uses the reboot
            // menu title and is shown through ModifyCamera.
            bool isSuccess = (camera.ErrorCode == CameraBase.ErrorDefine.NO_ERROR);
            camera.SetExecAppResult(Utils.GetResourceString("Control_MenuItem_Reboot"), isSuccess);
            Control_CameraListView.ModifyCamera(camera);
            if (isSuccess)
            {
                // Waiting by WS-Discovery starts only after a successful reboot.
                MgrProc.WaitingCameraByWsDiscovery();
            }
        }
        #endregion
    }
}
