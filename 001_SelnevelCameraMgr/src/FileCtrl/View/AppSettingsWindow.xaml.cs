/*
 * A modal WPF dialog for editing where the camera list file comes from and where files are saved.
 * The caller fills the public properties, then calls InitializeSetting, which copies them into the
 * controls and remembers the starting save folder. Only after that should the window be shown. On
 * OK, the control states are copied back into the properties and checked by IsValidSettings; a
 * failure shows a warning and leaves the window open. The folder button writes a newly chosen
 * folder into AppData at once, and Cancel writes the remembered folder back, so both paths share
 * that one piece of global state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Selnevel.CameraMgrProc;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.Msg;
using Selnevel.CameraMgrProc.Utilities.FileDlg;
using Selnevel.CameraMgrProc.Data;
using System.Windows.Forms;

namespace Selnevel.CameraMgr.FileCtrl.View
{
    /// <summary>
    /// AppSettingsWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class AppSettingsWindow : Window
    {
        #region Member variable
        /// <summary>
        /// <c>true:</c> yes, <c>false:</c> no 
        /// </summary>
        public Boolean IsUseCameraListFile { get; set; }
        /// <summary>
        /// <c>true:</c> yes, <c>false:</c> no 
        /// </summary>
        public Boolean IsSpecifiedCameraByFile { get; set; }
        /// <summary>
        /// <c>true:</c> yes, <c>false:</c> no 
        /// </summary>
        public Boolean IsNotSaveCameraListClosing { get; set; }
        /// <summary>
        /// Camera information file path
        /// </summary>
        public String CameraListFilePath { get; set; }
        /// <summary>
        /// Preservation directory path
        /// </summary>
        public String PreservationDirPath { get; set; }

        /// <summary>
        /// File save folder path before selection
        /// </summary>
        private String orgPreservationDirPath = String.Empty;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public AppSettingsWindow()
        {
            InitializeComponent();
            // A settings dialog gets no taskbar button of its own.
            this.ShowInTaskbar = false;
        }
        #endregion

        #region Public method
        /// <summary>
        /// Initialize the setting screen according to the setting value
        /// </summary>
        public void InitializeSetting()
        {
            // InitializeSetting is the only place that fills the controls and
            // orgPreservationDirPath. If it is skipped, Cancel would write String.Empty into
            // AppData.
            this.Control_CheckBox_UseCameraListFile.IsChecked = this.IsUseCameraListFile;
            if (String.IsNullOrEmpty(this.CameraListFilePath))
            {
                // With no path supplied, the default list file name is joined onto the directory
                // Utils.GetDefaultDirPath returns for that empty path. The result is stored back
                // into the property, so the caller sees it even if the dialog is cancelled.
                this.CameraListFilePath = Path.Combine(Utils.GetDefaultDirPath(CameraListFilePath, false), "CCMT_CameraList.csv");
            }
            this.Control_TextBox_Filepath.Text = this.CameraListFilePath;
            this.Control_CheckBox_SpecifiedCameraByListFile.IsChecked = this.IsSpecifiedCameraByFile;
            this.Control_CheckBox_ClosingNoSaved.IsChecked = this.IsNotSaveCameraListClosing;
            this.Control_TextBox_WorkFolder.Text = this.PreservationDirPath;
            // This snapshot is what Cancel restores, because the folder button may change AppData
            // before OK or Cancel is pressed.
            this.orgPreservationDirPath = this.PreservationDirPath;
            // The master check box alone decides whether the file button, the path box and both
            // dependent check boxes are usable. For example, unchecked disables all four at once.
            // The same assignment runs again in the check box handler.
            this.Control_Button_SelectFile.IsEnabled = this.Control_TextBox_Filepath.IsEnabled = this.Control_CheckBox_SpecifiedCameraByListFile.IsEnabled = this.Control_CheckBox_ClosingNoSaved.IsEnabled = this.Control_CheckBox_UseCameraListFile.IsChecked.Value;
        }
        #endregion

        #region Private method
        /// <summary>
        /// Called when OK button click
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void Control_Button_SettingOK_Click(object sender, RoutedEventArgs e)
        {
            #region ファイルからの情報読み込みチェック
            // An indeterminate check box has no value and is treated as unchecked, as in the two
            // checks below.
            if (this.Control_CheckBox_UseCameraListFile.IsChecked.HasValue == true 
                && this.Control_CheckBox_UseCameraListFile.IsChecked.Value == true)
            {
                this.IsUseCameraListFile = true;
            }
            else
            {
                this.IsUseCameraListFile = false;
            }
            #endregion

            #region ファイルからのリスト制御チェック
            if (this.Control_CheckBox_SpecifiedCameraByListFile.IsChecked.HasValue == true 
                && this.Control_CheckBox_SpecifiedCameraByListFile.IsChecked.Value == true)
            {
                this.IsSpecifiedCameraByFile = true;

            }
            else
            {
                this.IsSpecifiedCameraByFile = false;
            }
            #endregion

            #region リストファイル未使用チェック
            if (this.Control_CheckBox_ClosingNoSaved.IsChecked.HasValue == true
                && this.Control_CheckBox_ClosingNoSaved.IsChecked.Value == true)
            {
                this.IsNotSaveCameraListClosing = true;

            }
            else
            {
                this.IsNotSaveCameraListClosing = false;
            }
            #endregion
            // カメラリストファイルパス
            this.CameraListFilePath = this.Control_TextBox_Filepath.Text;
            // 保存フォルダパス
            this.PreservationDirPath = this.Control_TextBox_WorkFolder.Text;
            #region 設定値有効性チェック
            // IsValidSettings reads the controls again itself, so the order of these steps does
            // not affect its result.
            CameraMgrMessageBox.MessageCode msgCode = CameraMgrMessageBox.MessageCode.None;
            msgCode = IsValidSettings();
            if (CameraMgrMessageBox.MessageCode.None != msgCode)
            {
                String strMessageVal = String.Empty;
                // Only the two path-related codes carry a path into the message. For
                // Warning_CameraListFile_notInput the extra text stays empty.
                if (CameraMgrMessageBox.MessageCode.Warning_CameraListFile_Invalid == msgCode)  // 設定ファイルエラーメッセージ時
                {
                    // 指定された場所にアクセスする権限がありません。カメラリスト ファイルの場所を確認して、ファイルに対する書き込み権限があることを確認してください。
                    strMessageVal = this.CameraListFilePath;
                }
                else if(CameraMgrMessageBox.MessageCode.Warning_WorkFolderSettingFailed == msgCode)  // 作業用フォルダエラーメッセージ時
                {
                    // 保存先フォルダにアクセスできません。このフォルダは別プロセスですでに使用されています。
                    strMessageVal = this.PreservationDirPath;
                }
                // Returning here keeps the dialog open with the user's edits, so the properties
                // already hold the rejected values until the next attempt.
                CameraMgrProc.CameraMgrProc.MessageBox.Show(msgCode, strMessageVal, false);
                return;
            }
            #endregion
            // Setting DialogResult closes the modal window. It is only reached when validation
            // returned None, and the caller then reads the accepted values from the public
            // properties.
            this.DialogResult = true;
        }
        #endregion

        #region Private method
        /// <summary>
        /// Called when Cancel button click
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void Control_Button_SettingCancel_Click(object sender, RoutedEventArgs e)
        {
            // 保存先フォルダパスを元に戻す。
            AppData.SetPreservationDirPath(this.orgPreservationDirPath);
            // The AppData restore before this is needed because a successful folder choice is
            // pushed to AppData immediately. Without it, a cancelled dialog would leave the new
            // folder in effect.
            this.DialogResult = false;
        }
        #endregion

        #region Private method
        /// <summary>
        /// Setting values of validation check
        /// </summary>
        /// <returns></returns>
        private CameraMgrMessageBox.MessageCode IsValidSettings()
        {
            #region ファイルからの情報読み込みチェック
            // Checks run in a fixed order and the first failure wins. For example, a used list
            // file with an empty path returns notInput before any path parsing.
            if (this.Control_CheckBox_UseCameraListFile.IsChecked.HasValue == true 
                && this.Control_CheckBox_UseCameraListFile.IsChecked.Value == true)
            {
                this.IsUseCameraListFile = true;
            }
            else
            {
                this.IsUseCameraListFile = false;
            }
            #endregion
            // カメラリストファイルパス
            this.CameraListFilePath = this.Control_TextBox_Filepath.Text;
            // 保存フォルダパス
            this.PreservationDirPath = this.Control_TextBox_WorkFolder.Text;
            // An empty path is only an error when the list file is in use. With the box unchecked,
            // any text in the path box is accepted.
            if (this.IsUseCameraListFile && String.IsNullOrEmpty(this.CameraListFilePath))
            {
                return CameraMgrMessageBox.MessageCode.Warning_CameraListFile_notInput;
            }
            #region File setting check
            try
            {
                if (this.IsUseCameraListFile)
                {
                    // ドライブ文字列がない場合はエラー
                    if (String.IsNullOrEmpty(Path.GetPathRoot(this.CameraListFilePath)))
                    {
                        return CameraMgrMessageBox.MessageCode.Warning_CameraListFile_Invalid;
                    }
                    // The whole file path, not just its directory, is passed to
                    // FileDlg.IsValidFolder. A false result maps to the same Invalid code as a
                    // missing root.
                    if (!FileDlg.IsValidFolder(this.CameraListFilePath))
                    {
                        return CameraMgrMessageBox.MessageCode.Warning_CameraListFile_Invalid;
                    }
                }
            }
            catch
            {
                // Any exception while parsing or checking the path, such as one Path.GetPathRoot
                // can raise for a malformed string, is reported as an invalid list file rather
                // than escaping the OK handler.
                return CameraMgrMessageBox.MessageCode.Warning_CameraListFile_Invalid;
            }
            #endregion

            #region 作業用フォルダ指定チェック
            try
            {
                // An empty save folder skips both checks and is accepted. A non-empty one must
                // already exist; unlike the folder button, validation never creates it.
                if (!String.IsNullOrEmpty(this.PreservationDirPath))
                {
                    if (!Directory.Exists(this.PreservationDirPath))
                    {
                        return CameraMgrMessageBox.MessageCode.Warning_WorkFolderSettingFailed;
                    }
                    if (!FileDlg.IsValidFolder(this.PreservationDirPath))
                    {
                        return CameraMgrMessageBox.MessageCode.Warning_WorkFolderSettingFailed;
                    }
                }
            }
            catch
            {
                // Errors while checking the folder, like errors in the list file checks, become a
                // warning code instead of an exception.
                return CameraMgrMessageBox.MessageCode.Warning_WorkFolderSettingFailed;
            }
            #endregion
            return CameraMgrMessageBox.MessageCode.None;
        }
        #endregion

        #region Private method
        /// <summary>
        /// Called when CheckBox for reading file click
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void Control_CheckBox_UseCameraListFile_Checked(object sender, RoutedEventArgs e)
        {
            // This keeps the dependent controls in step with the master box after the user clicks
            // it, using the same rule as InitializeSetting.
            this.Control_Button_SelectFile.IsEnabled = this.Control_TextBox_Filepath.IsEnabled = this.Control_CheckBox_SpecifiedCameraByListFile.IsEnabled = this.Control_CheckBox_ClosingNoSaved.IsEnabled = this.Control_CheckBox_UseCameraListFile.IsChecked.Value;
        }
        #endregion

        #region Private method
        /// <summary>
        /// Called when CheckBox for not saving the camera list file by closing
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void Control_CheckBox_ClosingNoSaved_Checked(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region Camera info file selection button click
        /// <summary>
        /// Called when Select Camera List File button click
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void Control_Button_SelectFile_Click(object sender, RoutedEventArgs e)
        {
            // 初期値を設定
            string initialPath = this.Control_TextBox_Filepath.Text;

            // A starting path that fails the folder check is dropped. The dialog then opens on the
            // default directory with the default file name.
            if (!FileDlg.IsValidFolder(initialPath))
            {
                initialPath = string.Empty;
            }

            // ダイアログボックスの設定
            CameraMgrSaveFileDialog cameraFileDialog = new CameraMgrSaveFileDialog();
            try
            {
                cameraFileDialog.Filter = Utils.GetResourceString("Other_FileDialog_Filter");
                // A null directory is turned into an exception so that the catch below shows the
                // same Invalid warning as any other setup failure.
                string initialDirectory = Utils.GetDefaultDirPath(initialPath, true);
                if (initialDirectory == null)
                {
                    throw new ArgumentException();
                }
                cameraFileDialog.InitialDirectory = initialDirectory;
                // An existing path keeps only its file name here, while its directory comes from
                // GetDefaultDirPath.
                cameraFileDialog.FileName = string.IsNullOrEmpty(initialPath) ? "CCMT_CameraList.csv" : Path.GetFileName(initialPath);
                // With no overwrite prompt, choosing an existing list file raises no question
                // before the path is taken.
                cameraFileDialog.OverwritePrompt = false;
                cameraFileDialog.Ext = ".csv";
                // The dialog is handed the Error_Save_Path_TooLong code through its MsgCode
                // property.
                cameraFileDialog.MsgCode = CameraMgrMessageBox.MessageCode.Error_Save_Path_TooLong;
                cameraFileDialog.ParentWindow = this;
            }
            catch
            {
                cameraFileDialog = null;
                CameraMgrProc.CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_CameraListFile_Invalid, this.Control_TextBox_Filepath.Text, false);
                return;
            }

            // ダイアログ取得
            bool? result = default(bool?);
            try
            {
                // A failure while showing the dialog is reported like a setup failure, and the
                // path box stays unchanged.
                result = cameraFileDialog.OpenSaveFileDialog();
            }
            catch
            {
                cameraFileDialog = null;
                CameraMgrProc.CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_CameraListFile_Invalid, this.Control_TextBox_Filepath.Text, false);
                return;
            }

            // OKのときのみ
            if (result.HasValue && result.Value)
            {
                // 選択されたファイル情報を入れる
                this.Control_TextBox_Filepath.Text = cameraFileDialog.FileName;
            }
            // The path box only changes when the dialog returned true. A null or false result
            // leaves the previous text in place.
            cameraFileDialog = null;
        }
        #endregion

        #region Work folder selection button click
        /// <summary>
        /// Called when Select Folder button click
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void Control_Button_SelectFolder_Click(object sender, RoutedEventArgs e)
        {
            // The text box, not the property, supplies the starting folder, so unsaved edits to
            // the box are used as the dialog's starting point.
            CameraMgrFolderBrowserDialog cameraFolderDlg = new CameraMgrFolderBrowserDialog();
            try
            {
                // フォルダ選択のダイアログ表示を行う際の初期値を設定
                this.PreservationDirPath = this.Control_TextBox_WorkFolder.Text;
                cameraFolderDlg.SelectedPath = Utils.GetDefaultDirPath(this.PreservationDirPath, false);
                cameraFolderDlg.Description = Utils.GetResourceString("Other_SelectWorkFolder");
                cameraFolderDlg.RootFolder = Environment.SpecialFolder.Desktop;
            }
            catch
            {
                cameraFolderDlg = null;
                CameraMgrProc.CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_WorkFolderSettingFailed, this.PreservationDirPath, false);
                return;
            }

            // フォルダ選択さしたまま止どる事を許して問題となるのでしようする情報を一時退避
            String selExistDir = this.PreservationDirPath;

            // ダイアログ取得
            if (cameraFolderDlg.OpenFolderBrowserDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // ユーザー操作で、指定したフォルダと選択したフォルダのパスが同一であれば、処理終了。<br />フォルダ選択後、再度「フォルダを選択して下さい。」画面を表示しない為。
                if (String.Compare(this.PreservationDirPath, cameraFolderDlg.SelectedPath, true) == 0)
                {
                    return;
                }

                // This flag stays true unless the dialog returns an empty path. Together with the
                // existence recheck, it decides whether the selection is accepted.
                Boolean isCreateDirectory = true;
                // フォルダパスを入れる
                this.PreservationDirPath = cameraFolderDlg.SelectedPath;

                // フォルダパスString.Emptyまたは存在しないか確認
                if (!String.IsNullOrEmpty(this.PreservationDirPath))
                {
                    // ディレクトリが無ければ作成
                    try
                    {
                        // A selected folder that does not exist is created here. Creation errors
                        // are swallowed because the Directory.Exists check afterwards catches any
                        // folder that still is not there.
                        if (!Directory.Exists(this.PreservationDirPath))
                        {
                            Directory.CreateDirectory(this.PreservationDirPath);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    isCreateDirectory = false;
                }
                // ' フォルダへアクセスできる事をこの時点で手間明確にして置きたいので、以下処理を使います。
                if (!isCreateDirectory || !Directory.Exists(this.PreservationDirPath))
                {
                    // On failure the warning names the rejected path, then the property is set
                    // back to the value saved before the dialog. The text box and AppData keep
                    // their previous values.
                    CameraMgrProc.CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_WorkFolderSettingFailed, this.PreservationDirPath, false);
                    // ' プロセス終了前にフォルダ取得一時退避からフォルダエントリへ復旧。
                    this.PreservationDirPath = selExistDir;
                    return;
                }
                // ' テキストボックスにディレクトリ名を入れる。
                this.Control_TextBox_WorkFolder.Text = this.PreservationDirPath;
                // 保存先フォルダパスをセット。
                AppData.SetPreservationDirPath(this.PreservationDirPath);
            }
        }
        #endregion

        #region カメラリスト制御のCheckBoxチェック時のメソッド
        /// <summary>
        /// Called when CheckBox chose camera list file click
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void Control_CheckBox_SpecifiedCameraByListFile_Checked(object sender, RoutedEventArgs e)
        {
            //選択ファイルからカメラリストを作成するでチェックが入っているときは選択ファイルから読み込むでチェックする
            this.Control_CheckBox_UseCameraListFile.IsChecked = true;
            //カメラリストを作成後、現在のアサイン情報から起動するカメラを制御する場合はファイルから読み込むが変更できないように
            this.Control_CheckBox_UseCameraListFile.IsEnabled = !this.Control_CheckBox_SpecifiedCameraByListFile.IsChecked.Value;
        }
        #endregion

        /// <summary>
        /// ウィンドウソースの初期化完了時の処理。<br />
        /// ウィンドウのアイコンを消すために、この関数をOverrideする。<br />
        /// 参照：<a href="http://msdn.microsoft.com/ja-jp/library/system.windows.window.onsourceinitialized.aspx">Window.OnSourceInitialized Method</a>
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // this.Iconをnullにしても良いが、ウィンドウクローム領域が変わるのでレイアウトが崩れてしまう。<br />
            // このため、DLL化してExportsしたIconHelper.RemoveIconメソッドを使ってアイコンを消す。<br />
            IconHelper.RemoveIcon(this, true);
        }
    }
}
