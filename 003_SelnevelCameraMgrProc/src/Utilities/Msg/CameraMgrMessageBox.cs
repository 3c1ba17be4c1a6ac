/*
 * Shows localized message dialogs for the camera manager and turns camera task results into those
 * dialogs. A message code picks its buttons, and its enum name serves both as the resource key for
 * the text and, through its prefix, as the choice of icon. The dialog runs on the application
 * dispatcher, owned by the newest child window when there is one. ShowCamMsgFromCameraList folds
 * the task states of a camera list into one numeric result, using GetErrMsgFromCameraList to find
 * a shared error text. ShowCamMsgFromCode then maps that number to a code and its inserted text.
 * Exceptions are swallowed or handed to ExceptionHandling.OnException.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Selnevel.CameraMgrProc.Camera.Base;
using static Selnevel.CameraMgrProc.Camera.TaskManagement.TaskData;
using Selnevel.CameraMgrProc.CameraConfiguration.Tools;
using Selnevel.CameraMgrProc.Data;
using Selnevel.CameraMgrProc.Utilities.ExceptionHandling;

namespace Selnevel.CameraMgrProc.Utilities.Msg
{
    /// <summary>
    /// Message dialog box class of Camera Manager.
    /// </summary>
    public class CameraMgrMessageBox
    {
        /// <summary>
        /// Camera Manager Message List
        /// </summary>
        public enum MessageCode
        {
            /// <summary>
            /// Member names are used as resource keys and their Error, Warning or Information
            /// prefix picks the icon, so renaming a member changes the text looked up; None has no
            /// recognised prefix and shows no icon.
            /// </summary>
            None,
            Error_Other,                            // Other error.
            Error_OutOfMemory,                      // Out of memory.
            Error_PreviousSupportToolsStarted,      // PreviousStarted.
            Error_SaveCameraListFileFailed,         // Save camera list file failed.
            Error_OpenCameraListFileFailed,         // Open camera list file failed.
            Error_EditCamera_Setting_Fail,          // EditCamera Setting Bad.
            Error_EditCamera_Setting_Complete_Save_File_Fail,   // EditCamera Setting Complete Save File Bad.
            Error_FailedAddTrustSiteTargetCamera,   // Failed to add trust site target camera.
            Error_FailedAddTrustSite,               // Failed to add trust site.
            Error_FailedFileUpload,                 // Failed to file upload.
            Error_Save_Path_TooLong,                // Path of the save destination is too long
            Error_Save_File_Fail_TargetCamera,      // Failed to save file for the camera for which the setting was done.
            Error_ApplicationStartFailed,           // Application launch to fail.
            Error_InvalidNetworkSetting,            // Network is not configured to the configuration tool is.

            Warning_NotSupport,                     // Not support
            Warning_CameraAuthentication,           // Camera Authentication failerd.
            Warning_InvalidSettingValues,           // Invalid Setting multiple combinations or multiple camera
            Warning_SearchResultIsNotExist,         // Setting dialog called without camera added.
            Warning_NotInstalledDotNetFramework3_5, // .Net FW 3.5 not installed.
            Warning_WorkFolderSettingFailed,        // Work folder not exist.
            Warning_AlreadyAddedCamera,             // Already added camera.
            Warning_ConnectCameraFailed,            // Connect camera failed.
            Warning_ConnectCameraFailedSimple,      // Connect camera failed.
            Warning_CameraCountLimit,               // Camera count is limit over.
            Warning_EditCamera_Setting_File_Fail,   // EditCamera Setting file Bad.
            Warning_File_notInput,                  // File not input. 
            Warning_InvalidPort,                    // Invalid port number.
            /// <summary>
            /// Sits among the warnings but starts with Error, so it gets the error icon; it appears
            /// in neither button group and so gets OK.
            /// </summary>
            Error_Admin_Setting_C002,               // Setting up the administrator from the tool is failure
            Warning_CameraListFile_notInput,        // CameraListFile not input. 
            Warning_CameraListFile_Invalid,         // CameraListFile Invalid. 
            Warning_FilenameDuplicated,             // File name that has already been registered.
            Warning_InvalidUser,                    // Not exist user.
            Warning_DuplicateUser,                  // Duplicate user.
            Warning_EditCamera_Setting_Complete_No_File,    // EditCamera Setting Complete No File.
            Warning_EditCamera_Cannot_Setting_IP_Not_Exist, // EditCamera Setting Cannot Setting IP Not Exist
            Warning_alreadyAddTrustSite,                    // This site is already in the trust site list.
            Warning_FarmUpdateExecution,                    // Farm is currently being updated. 

            Error_Admin_Setting_C008,               // This command setting Operating system unsupported.
            /// <summary>
            /// Listed in the OK group with the warning icon.
            /// </summary>
            Warning_SetAdminUser,
            Warning_AddCameraFromFileFailed,        // Add new camera from file, some information is failed.
            Warning_CameraListFileForOldVersion,    // Failed to set the camera list for the old version
            Warning_InvalidEncryptionPassword,      // The password is incorrect
            Warning_InvalidPassword_From8to31,      // The password does not satisfy the length requirements(from 8 to 31)
            Warning_InvalidPassword_LessThan8,      // The password does not satisfy the length requirements(less than 8)
            Warning_InvalidPassword_From1to32,      // The password does not satisfy the length requirements(from 1 to 32)
            Warning_IpRangeTooWide,                 // IP address range exceeds 65536.

            /// <summary>
            /// Information codes that ask the user to confirm are in the Yes/No group in Show; the
            /// rest get OK.
            /// </summary>
            Information_NotifyCameraFound,          // Notify that new camera(s) were found.
            Information_ConfirmRemoveCamera,        // Remove the camera.
            Information_ConfirmStartUpCameraListFromFile,   // Confirm start-up camera list from file.
            Information_ConfirmRebootCamera,        // Reboot selected camera.
            Information_ConfirmRestoreDefaultCamera,    // Restore default camera.

            Information_EditCamera_Setting_Complete,            // EditCamera Setting OK.
            Information_EditCamera_Setting_Complete_Reboot,     // EditCamera Setting OK.
            Information_BeforeAddTrustSite,                     // Start Add Trust Site
            Information_AfterAddTrustSite,                      // Add Trust Site is complete.
            Information_BeforeFileUpload,                       // Start Add file upload.
            Information_AfterFileUpload,                        // Add file upload is complete.
            Warning_AfterFileUpload,                            // Add file upload is failure.
            Information_InputFileUpload,                        // Please set file.
            Information_NotExistFileUpload,                     // Specifed file is not exist.
            Information_ConnectionDestinationNotSafe,           // Confirmation message Connection destination cannot be verified.
            Information_RebootConfirm,                          // Reboot
            Information_ContinueConnectionSSL,                  // Confirmation message when a warning is displayed in the SSL connection
            Information_ConfirmRemoveUser,                      // Remove User
            Information_DownLog_Complete,                       // To notify as log DL is complete
            Information_ConfirmInfoUpdate,                      // Check if camera information update is needed
            /// <summary>
            /// Not listed in the switch in Show, so it gets OK and the warning icon.
            /// </summary>
            Warning_FirmVersionDown,                            // Current firmware version is older than minimum requirements. 
            Information_AuthenticationFailed,                   // Authentication failed. Your administrator password is incorrect.
            Information_NoCameraFound,                          // No camera is found over the routers.
            Information_MaxNumberOfIPaddresses,                 // Maximum number of IP addresses per router exceeded.
            Information_ProblemsWithSecurityCertificate,        // Problems with Security Certificate.

            /// <summary>
            /// Not listed in the switch; treated like any other unlisted code, with OK and no icon.
            /// </summary>
            End,                                    // end.
        }
        
        /// <summary>
        /// Used as the title of every dialog shown by this instance; it stays null until a caller
        /// sets it.
        /// </summary>
        public string Caption { get; set; }

        public CameraMgrMessageBox() { }

        /// <summary>
        /// Display messege.
        /// </summary>
        /// <param name="msgCode"> message code. </param>
        /// <returns>MessageBoxResult.</returns>
        public MessageBoxResult Show(MessageCode msgCode, bool fromWorkerThread = false)
        {
            // An empty replaceString means no caller text is inserted; any {0} in the resource
            // text then becomes a line break.
            return this.Show(msgCode, string.Empty, fromWorkerThread);
        }

        public MessageBoxResult Show(
            MessageCode msgCode,
            string replaceString,
            bool fromWorkerThread = false)
        {
            // OK is the default, so any code absent from the Yes/No group gets OK, including codes
            // listed in no case, such as Error_Save_Path_TooLong.
            MessageBoxButton button = MessageBoxButton.OK;

            switch (msgCode)
            {
                // Yes / No
                case MessageCode.Warning_AlreadyAddedCamera:
                case MessageCode.Warning_FarmUpdateExecution:
                case MessageCode.Warning_IpRangeTooWide:
                case MessageCode.Information_NotifyCameraFound:
                case MessageCode.Information_ConfirmRemoveCamera:
                case MessageCode.Information_ConfirmStartUpCameraListFromFile:
                case MessageCode.Information_ConfirmRebootCamera:
                case MessageCode.Information_ConfirmRestoreDefaultCamera:
                case MessageCode.Information_BeforeAddTrustSite:
                case MessageCode.Information_BeforeFileUpload:
                case MessageCode.Information_ConnectionDestinationNotSafe:
                case MessageCode.Information_RebootConfirm:
                case MessageCode.Information_ContinueConnectionSSL:
                case MessageCode.Information_ConfirmRemoveUser:
                case MessageCode.Information_DownLog_Complete:
                case MessageCode.Information_ConfirmInfoUpdate:
                    // Only these codes return a Yes or No result; all others return OK.
                    button = MessageBoxButton.YesNo;
                    break;

                // Default = OK
                case MessageCode.Error_Other:
                case MessageCode.Error_OutOfMemory:
                case MessageCode.Error_PreviousSupportToolsStarted:
                case MessageCode.Error_SaveCameraListFileFailed:
                case MessageCode.Error_OpenCameraListFileFailed:
                case MessageCode.Error_EditCamera_Setting_Fail:
                case MessageCode.Error_EditCamera_Setting_Complete_Save_File_Fail:
                case MessageCode.Error_FailedAddTrustSiteTargetCamera:
                case MessageCode.Error_FailedAddTrustSite:
                case MessageCode.Error_FailedFileUpload:
                case MessageCode.Error_ApplicationStartFailed:
                case MessageCode.Error_Admin_Setting_C008:
                case MessageCode.Warning_InvalidSettingValues:
                case MessageCode.Warning_SearchResultIsNotExist:
                case MessageCode.Warning_NotInstalledDotNetFramework3_5:
                case MessageCode.Warning_WorkFolderSettingFailed:
                case MessageCode.Warning_ConnectCameraFailedSimple:
                case MessageCode.Warning_ConnectCameraFailed:
                case MessageCode.Warning_CameraAuthentication:
                case MessageCode.Warning_InvalidUser:
                case MessageCode.Warning_DuplicateUser:
                case MessageCode.Warning_SetAdminUser:
                case MessageCode.Warning_EditCamera_Setting_Complete_No_File:
                case MessageCode.Warning_EditCamera_Cannot_Setting_IP_Not_Exist:
                case MessageCode.Warning_alreadyAddTrustSite:
                case MessageCode.Warning_CameraCountLimit:
                case MessageCode.Warning_CameraListFile_notInput:
                case MessageCode.Warning_CameraListFile_Invalid:
                case MessageCode.Warning_AddCameraFromFileFailed:
                case MessageCode.Warning_CameraListFileForOldVersion:
                case MessageCode.Warning_EditCamera_Setting_File_Fail:
                case MessageCode.Warning_File_notInput:
                case MessageCode.Warning_InvalidPort:
                case MessageCode.Warning_FilenameDuplicated:
                case MessageCode.Warning_InvalidEncryptionPassword:
                case MessageCode.Warning_InvalidPassword_From8to31:
                case MessageCode.Warning_InvalidPassword_LessThan8:
                case MessageCode.Warning_NotSupport:
                case MessageCode.Information_InputFileUpload:
                case MessageCode.Information_NotExistFileUpload:
                case MessageCode.Information_EditCamera_Setting_Complete:
                case MessageCode.Information_EditCamera_Setting_Complete_Reboot:
                case MessageCode.Information_AfterAddTrustSite:
                case MessageCode.Information_AfterFileUpload:
                case MessageCode.Warning_AfterFileUpload:
                case MessageCode.Information_NoCameraFound:
                case MessageCode.Information_MaxNumberOfIPaddresses:
                    // The OK group only breaks and behaves the same as an unlisted code; the enum
                    // name is then passed to the string overload as the resource key.
                    break;
            }

            // PopUp Message.
            return this.Show(msgCode.ToString(), replaceString, button, fromWorkerThread);
        }

        /// <summary>
        /// Looks up the text, fills placeholders, shows the dialog on the dispatcher, and
        /// normalises the result; it returns None whenever anything throws before the dialog is
        /// shown.
        /// </summary>
        public MessageBoxResult Show(string msgResourceKey, string replaceString, MessageBoxButton button, bool fromWorkerThread = false)
        {
            string msgString = null;

            // Stays None when FindResource finds no resource for the key, which throws, or when a
            // string.Format call fails, because the catch below returns it unchanged.
            MessageBoxResult result = MessageBoxResult.None;
            try
            {
                // For example, "Error_Other" gets the error icon and "Warning_AfterFileUpload" the
                // warning icon; a key without one of the three prefixes shows no icon.
                MessageBoxImage icon = MessageBoxImage.None;

                // Select icon.
                if (msgResourceKey.StartsWith("Error"))
                {
                    icon = MessageBoxImage.Error;
                }
                else if (msgResourceKey.StartsWith("Warning"))
                {
                    icon = MessageBoxImage.Warning;
                }
                else if (msgResourceKey.StartsWith("Information"))
                {
                    icon = MessageBoxImage.Information;
                }

                // Gets the message corresponding to the pError code.
                msgString = (string)Application.Current.FindResource(msgResourceKey);

                // Message "{0}" processing of.
                if (!string.IsNullOrEmpty(replaceString))
                {
                    // replaceString fills {0}; a resource text "A{0}B" with "X" becomes "AXB".
                    msgString = string.Format(msgString, replaceString);
                }
                else
                {
                    // Without a replaceString, {0} becomes a line break, so "A{0}B" becomes "A", a
                    // newline and "B"; {1} in the text throws FormatException here and no dialog
                    // appears.
                    msgString = string.Format(msgString, "\n");
                }
                
                // set flag.
                AppData.IsChildWindowExists = true;

                // If there is a child window, associate the display pError window to the child.
                // Should be set exclusive mode display.
                if (CameraMgrProc.CurrentChildWindowList.Count > 0)
                {
                    // The newest child window becomes the owner so the dialog sits over it;
                    // Dispatcher.Invoke is synchronous, so result is set before the next line
                    // runs, even from a worker thread.
                    int lastIndex = CameraMgrProc.CurrentChildWindowList.Count - 1;
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(() => { result = MessageBox.Show(CameraMgrProc.CurrentChildWindowList[lastIndex], msgString, this.Caption, button, icon); }));
                }
                else
                {
                    // Display plies error dialog.
                    if (fromWorkerThread)
                    {
                        // From a worker thread with no child window open, the main window is the
                        // owner.
                        Application.Current.Dispatcher
                             .Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                             new Action(() => { result = MessageBox.Show(
                                 Application.Current.MainWindow, 
                                 msgString,
                                 this.Caption, button, icon); }));
                    }
                    else
                    {
                        // Without an owner the dialog is not tied to any window; Invoke still runs
                        // it on the UI thread.
                        Application.Current.Dispatcher.Invoke(
                            new Action(() => { result = MessageBox.Show(
                                msgString,
                                this.Caption, button, icon); }));
                    }
                }
                // reset flag.
                AppData.IsChildWindowExists = false;

                // OK dialogs always report OK; for the Yes/No-style sets, any result other than
                // Yes is reported as No.
                switch (button)
                {
                    case MessageBoxButton.OK:
                        result = MessageBoxResult.OK;
                        break;
                    case MessageBoxButton.OKCancel:
                    case MessageBoxButton.YesNoCancel:
                    case MessageBoxButton.YesNo:
                        if (result == MessageBoxResult.Yes)
                        {
                            result = MessageBoxResult.Yes;
                        }
                        else
                        {
                            result = MessageBoxResult.No;
                        }
                        break;
                    default:
                        break;
                }
            }
            catch
            {
                // nop.
            }
            // Returns None when an exception was caught, so callers that test only for Yes treat a
            // failure as No.
            return result;
        }

        /// <summary>
        /// Maps a numeric task result to a dialog through the shared CameraMgrProc.MessageBox
        /// instance, always with fromWorkerThread set, so the main window owns the dialog unless a
        /// child window is open; codes not listed here show nothing.
        /// </summary>
        public static void ShowCamMsgFromCode(int intRet, string strErrMsg="")
        {
            try
            {
                ////////////////////////////////////////////////
                // プロセスに渡す目的のため個々人の主観的内容で定めています。
                // リソースキーの定義は、あくまでも客観的な名称を指向して
                // 設定しているようです。
                ////////////////////////////////////////////////
                switch (intRet)
                {
                    // Both the 501 and 502 cases use the reboot completion text; they differ only
                    // in the inserted text.
                    case 501:
                        // 両方の処理に成功し、カメラの再起動を行った場合
                        Selnevel.CameraMgrProc.CameraMgrProc.MessageBox.Show(
                            CameraMgrMessageBox.MessageCode.Information_EditCamera_Setting_Complete_Reboot, true);
                        break;
                    // The inserted text is a line break followed by the mixed-result text, which
                    // fills {0} of the completion message.
                    case 502:
                        // 処理に成功したタスクと、失敗したタスクが混在した場合
                        Selnevel.CameraMgrProc.CameraMgrProc.MessageBox.Show(
                            CameraMgrMessageBox.MessageCode.Information_EditCamera_Setting_Complete_Reboot,
                            "\n" + Utils.GetResourceString("Information_Mixed_Result"), 
                            true);
                        break;
                    case 500:
                        // 両方の処理に成功し、カメラの再起動は行わない場合
                        Selnevel.CameraMgrProc.CameraMgrProc.MessageBox.Show(
                            CameraMgrMessageBox.MessageCode.Information_EditCamera_Setting_Complete, true);
                        break;
                    case 503:
                        // 処理に成功したタスクと、失敗したタスクが混在した場合
                        Selnevel.CameraMgrProc.CameraMgrProc.MessageBox.Show(
                            CameraMgrMessageBox.MessageCode.Information_EditCamera_Setting_Complete,
                            "\n" + Utils.GetResourceString("Information_Mixed_Result"), 
                            true);
                        break;
                    // No text is inserted, so any {0} in the failure message becomes a line break.
                    case 504:
                        // 両方の処理に失敗した場合(内容は問わない)
                        Selnevel.CameraMgrProc.CameraMgrProc.MessageBox.Show(
                            CameraMgrMessageBox.MessageCode.Error_EditCamera_Setting_Fail, true);
                        break;
                    // strErrMsg fills {0}; an empty strErrMsg makes this the same as 504.
                    case 505:
                        // 両方の処理に失敗し、かつ失敗内容が取得できる場合。
                        Selnevel.CameraMgrProc.CameraMgrProc.MessageBox.Show(
                            CameraMgrMessageBox.MessageCode.Error_EditCamera_Setting_Fail, 
                            strErrMsg, 
                            true);
                        break;
                    // The codes 507 to 509 share one warning and insert the name of the screen
                    // that ran the task.
                    case 507:
                        // 設定対象が存在しないため、カメラに接続しなかった場合(リモート)
                        Selnevel.CameraMgrProc.CameraMgrProc.MessageBox.Show(
                            CameraMgrMessageBox.MessageCode.Warning_EditCamera_Cannot_Setting_IP_Not_Exist,
                            Utils.GetResourceString("Other_EditCameraSettings_fromUI"), 
                            true);
                        break;
                    case 508:
                        // 設定対象が存在しないため、カメラに接続しなかった場合(設定ファイルから)
                        Selnevel.CameraMgrProc.CameraMgrProc.MessageBox.Show(
                            CameraMgrMessageBox.MessageCode.Warning_EditCamera_Cannot_Setting_IP_Not_Exist,
                            Utils.GetResourceString("Other_SettingsFromFile"), 
                            true);
                        break;
                    case 509:
                        // 設定対象が存在しないため、カメラに接続しなかった場合(クイック)
                        Selnevel.CameraMgrProc.CameraMgrProc.MessageBox.Show(
                            CameraMgrMessageBox.MessageCode.Warning_EditCamera_Cannot_Setting_IP_Not_Exist,
                            Utils.GetResourceString("Control_Window_EditCameraSettingTreeView"), 
                            true);
                        break;
                    case 510:
                        // クイック設定・詳細設定の設定値が不正。
                        Selnevel.CameraMgrProc.CameraMgrProc.MessageBox.Show(
                            CameraMgrMessageBox.MessageCode.Warning_InvalidSettingValues, true);
                        break;
                    // The 4xx and 3xx cases insert no text.
                    case 405:
                        // ファイル入力未実施の場合
                        Selnevel.CameraMgrProc.CameraMgrProc.MessageBox.Show(
                            CameraMgrMessageBox.MessageCode.Warning_EditCamera_Setting_Complete_No_File, true);
                        break;
                    case 408:
                        // 設定ファイルが不正な場合(設定ファイルから設定する場合のみ。)
                        Selnevel.CameraMgrProc.CameraMgrProc.MessageBox.Show(
                            CameraMgrMessageBox.MessageCode.Warning_EditCamera_Setting_File_Fail, true);
                        break;
                    case 402:
                        // ファイルを入力していない
                        Selnevel.CameraMgrProc.CameraMgrProc.MessageBox.Show(
                            CameraMgrMessageBox.MessageCode.Warning_File_notInput, true);
                        break;
                    case 302:
                        // カメラ認証失敗
                        Selnevel.CameraMgrProc.CameraMgrProc.MessageBox.Show(
                            CameraMgrMessageBox.MessageCode.Warning_CameraAuthentication, true);
                        break;
                    case 301:
                        // カメラ接続失敗
                        Selnevel.CameraMgrProc.CameraMgrProc.MessageBox.Show(
                            CameraMgrMessageBox.MessageCode.Warning_ConnectCameraFailed, true);
                        break;
                }
            }
            catch (Exception e)
            {
                // Exceptions from the resource lookups for inserted text land here; OnException's
                // result is discarded, and no dialog is shown.
                ExceptionHandling.ExceptionHandling.OnException(e);
            }
        }

        /// <summary>
        /// エラー時のポップアップメッセージ（カメラリスト向け）
        /// </summary>
        /// <param name="c">CameraBase[]</param>
        public static void ShowCamMsgFromCameraList(List<CameraBase> c)
        {
            // Cameras count only when they have a CurrentTask whose TaskName is not None; an empty
            // list, or no such task, leaves every flag false and shows nothing.
            try
            {
                // タスクが何もされたかチェック用
                bool isSucceeded = false;
                // Each flag is ORed across cameras, so one camera in a state is enough to set it.
                bool isFailed = false;
                bool isRebooted = false;
                bool isConnected = false;

                // Set to true by GetErrMsgFromCameraList when cameras report different error
                // texts; that suppresses both the 507 path and the 505 detail text.
                bool isMixErrMsg = false;
                
                // エラーメッセージを取得する。
                string errMsgStr = GetErrMsgFromCameraList(c, ref isMixErrMsg);

                // The recently used tool is updated for every camera with a task before any
                // dialog; the ref argument is a local copy, so a reassignment inside
                // SetRecentlyTool does not replace the list element.
                for (int i = 0; i < c.Count; i++)
                {
                    if ((c[i].CurrentTask != null) && (c[i].CurrentTask.TaskName != EnumTaskName.NONE))
                    {
                        // Update Recently used Tool.
                        CameraBase tmpCamera = c[i];
                        BasicSetting.SetRecentlyTool(ref tmpCamera);
                    }
                }

                for (int i = 0; i < c.Count; i++)
                {
                    if ((c[i].CurrentTask != null) && (c[i].CurrentTask.TaskName != EnumTaskName.NONE))
                    {
                        isSucceeded = isSucceeded || (c[i].CurrentTask.TaskStatus == EnumTaskStatus.Succeeded);
                        isFailed = isFailed || (c[i].CurrentTask.TaskStatus == EnumTaskStatus.Failed);
                        isRebooted = isRebooted || c[i].CurrentTask.Rebooted;
                        // Online and OnlineError both count as connected; isFailed and isConnected
                        // are cumulative, so the 507 test below also sees earlier cameras' states.
                        isConnected = isConnected || (c[i].CameraStatus == CameraBase.CameraStatusType.Online || c[i].CameraStatus == CameraBase.CameraStatusType.OnlineError);

                        // In the quick setting dialog, must display the message of setting target does not ex.
                        if ((Code.Code.CODE_SETTING_IP_NOT_EXIST_BASIC == c[i].CurrentTask.ProcResultCode) && isFailed && isConnected && !isMixErrMsg && string.IsNullOrEmpty(errMsgStr))
                        {
                            // For example, a failed online camera with result code 507 and no
                            // error text from a BasicSettingWindow task shows the 507 message;
                            // other task names show nothing.
                            if (c[i].CurrentTask.TaskName == EnumTaskName.BasicSettingWindow)
                            {
                                // Basic setting
                                ShowCamMsgFromCode(Code.Code.CODE_SETTING_IP_NOT_EXIST_BASIC, string.Empty);
                            }
                            else if (c[i].CurrentTask.TaskName == EnumTaskName.DetailSettingTreeViewWindow)
                            {
                                // Detail Setting window 
                                ShowCamMsgFromCode(Code.Code.CODE_SETTING_IP_NOT_EXIST_DETAIL, string.Empty);
                            }
                            else if (c[i].CurrentTask.TaskName == EnumTaskName.SettingFromFileWindow)
                            {
                                // Common Setting from file Window
                                ShowCamMsgFromCode(Code.Code.CODE_SETTING_IP_NOT_EXIST_AUTOSET, string.Empty);
                            }
                            // Returns after the first 507 match, even when no dialog was shown, so
                            // the summary below is skipped.
                            return;
                        }
                    }
                }

                // 成功・失敗・再起動等の状態に従った戻りメッセージを取得する。
                if (isSucceeded)
                {
                    // Success combined with failure gives the mixed results, 502 with a reboot and
                    // 503 without; success alone gives 501 or 500.
                    if (isFailed)
                    {
                        if (isRebooted)
                        {
                            // Success,Fail,Reboot
                            ShowCamMsgFromCode(Code.Code.CODE_SETTING_COMPLETE_REBOOT_FAIL, string.Empty);
                        }
                        else
                        {
                            // Success,Fail
                            ShowCamMsgFromCode(Code.Code.CODE_SETTING_COMPLETE_FAIL, string.Empty);
                        }
                    }
                    else
                    {
                        if (isRebooted)
                        {
                            // Success,Reboot
                            ShowCamMsgFromCode(Code.Code.CODE_SETTING_COMPLETE_REBOOT, string.Empty);
                        }
                        else
                        {
                            // 全て成功
                            ShowCamMsgFromCode(Code.Code.CODE_SETTING_COMPLETE, string.Empty);
                        }
                    }
                }
                else
                {
                    // With no success and no failure, nothing is shown.
                    if (isFailed)
                    {
                        // オフライン
                        if (!isConnected)
                        {
                            // No counted camera was online, so the failure is reported as a
                            // connection failure, whatever error text there is.
                            ShowCamMsgFromCode(Code.Code.CODE_NETWORKERROR, string.Empty);
                        }
                        else
                        {
                            // A single shared error text gives 505 with that text; no text, or
                            // differing texts, give 504.
                            if (string.IsNullOrEmpty(errMsgStr))
                            {
                                // Fail
                                ShowCamMsgFromCode(Code.Code.CODE_SETTING_FAIL, string.Empty);
                            }
                            else
                            {
                                // Fail + Message
                                ShowCamMsgFromCode(Code.Code.CODE_SETTING_FAIL_MSG, errMsgStr);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // OnException's result is discarded, and no dialog is shown for the failure.
                ExceptionHandling.ExceptionHandling.OnException(e);
            }
        }

        /// <summary>
        /// Returns the one error text shared by every camera that has one; cameras with an empty
        /// text are skipped, so "A", "" and "A" give "A", and "A" then "B" give an empty string
        /// with isMixErrMsg set to true.
        /// </summary>
        private static string GetErrMsgFromCameraList(List<CameraBase> c, ref bool isMixErrMsg)
        {
            try
            {
                string strErrMsg = string.Empty;
                for (int i = 0; i < c.Count; i++)
                {
                    if ((c[i].CurrentTask != null) && !string.IsNullOrEmpty(c[i].CurrentTask.StrErrMsg))
                    {
                        if (string.IsNullOrEmpty(strErrMsg))
                        {
                            // 値を格納。
                            strErrMsg = c[i].CurrentTask.StrErrMsg;
                        }
                        else
                        {
                            // メッセージが混在をチェック。
                            if (strErrMsg != c[i].CurrentTask.StrErrMsg)
                            {
                                // Only ever sets the flag to true; the caller must start it as
                                // false.
                                isMixErrMsg = true;
                                return string.Empty;
                            }
                        }
                    }
                }
                return strErrMsg;
            }
            catch (System.Exception e)
            {
                // On an exception the result is empty and isMixErrMsg keeps whatever value it had.
                ExceptionHandling.ExceptionHandling.OnException(e);
                return string.Empty;
            }
        }
    }
}
