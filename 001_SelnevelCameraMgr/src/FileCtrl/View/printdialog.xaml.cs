/*
 * Asks whether to write the camera list to a CSV file and, if so, where, and hands the answer back
 * to the caller through public properties once the dialog closes. The password checkboxes are read
 * first, then a save-file dialog collects the path. DialogResult true means a valid path is in
 * OutputFileName. DialogResult false with IsExitTool true means the user chose not to export.
 * DialogResult false with IsExitTool false means the user cancelled. The constructor's isExit flag
 * decides whether the Cancel button is shown, and whether it or the No button responds to Esc.
 */
using Selnevel.Common.Tools;
using Selnevel.CameraMgrProc;
using Selnevel.CameraMgrProc.Utilities;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Forms;
using Selnevel.CameraMgrProc.Utilities.FileDlg;
using Microsoft.Win32;
using Selnevel.CameraMgrProc.Data;
using Path = System.IO.Path;
using System.Windows.Interop;
using Application = System.Windows.Application;
using Rectangle = System.Windows.Shapes.Rectangle;
using Selnevel.CameraMgrProc.Utilities.Msg;

namespace Selnevel.CameraMgr.FileCtrl.View
{
    /// <summary>
    /// ExportCameraListWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ExportCameraListWindow : Window
    {
        #region Properties
        /// <summary>
        /// Both the result and the seed for the next save dialog: when non-empty, its directory and
        /// file name prefill that dialog.
        /// </summary>
        public string OutputFileName { get; set; }
        public bool ExportPassword { get; set; }
        /// <summary>
        /// Taken from the checkbox even while it is disabled, so it can be true while
        /// ExportPassword is false; check ExportPassword first.
        /// </summary>
        public bool IsEncrypt { get; set; }
        /// <summary>
        /// Set true only by the Export (after a valid path) and No handlers; Cancel or closing the
        /// window leaves it false.
        /// </summary>
        public bool IsExitTool { get; set; }

        #endregion // Properties

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public ExportCameraListWindow(bool isExit = false)
        {
            InitializeComponent();

            // CSVファイル名を初期化
            this.OutputFileName = string.Empty;

            this.Control_CheckBox_ExportPassword.IsChecked = false;
            this.Control_CheckBox_ExportEncryptedPassword.IsChecked = false;
            // Starts disabled because the password checkbox starts unchecked, matching what the
            // Checked handler would set.
            this.Control_CheckBox_ExportEncryptedPassword.IsEnabled = this.Control_CheckBox_ExportPassword.IsChecked.Value;

            // In exit mode the Cancel button is shown and takes Esc; otherwise Esc goes to the No
            // button.
            if (isExit)
            {
                this.Control_Button_ExportCancel.IsCancel = true;
                this.Control_Button_ExportCancel.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.Control_Button_No.IsCancel = true;
            }

            // Reset here so that only the Export and No handlers can mark the result.
            IsExitTool = false;
        }
        #endregion // Constructors

        #region EventHandler
        /// <summary>
        /// 「出力」ボタンの押下イベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生元のコンポーネント</param>
        /// <param name="e">イベント引数</param>
        private void Control_Button_Export_Click(object sender, RoutedEventArgs e)
        {
            // The options are captured before the save dialog opens, so they are recorded even if
            // the user then backs out.
            this.ExportPassword = this.Control_CheckBox_ExportPassword.IsChecked.Value;
            this.IsEncrypt = this.Control_CheckBox_ExportEncryptedPassword.IsChecked.Value;

            CameraMgrSaveFileDialog saveFileDlg = null;
            try
            {
                // 保存ファイルを選択するためのダイアログを生成
                saveFileDlg = new CameraMgrSaveFileDialog();

                saveFileDlg.Filter = Utils.GetResourceString("Other_FileDialog_Filter");
                saveFileDlg.Ext = ".csv";

                saveFileDlg.MsgCode = CameraMgrMessageBox.MessageCode.Error_SaveCameraListFileFailed;
                saveFileDlg.ParentWindow = this;
                saveFileDlg.OverwritePrompt = true;
                // For example, "C:\out\list.csv" opens the dialog in "C:\out" with "list.csv"
                // filled in; when it is empty, AppData.PreservationDirPath is used, and
                // Utils.GetDefaultDirPath if that is empty too.
                string InitialDirectory = string.IsNullOrEmpty(this.OutputFileName) ? AppData.PreservationDirPath : Path.GetDirectoryName(this.OutputFileName);
                saveFileDlg.InitialDirectory = string.IsNullOrEmpty(InitialDirectory) ? Utils.GetDefaultDirPath("", false) : InitialDirectory;
                saveFileDlg.FileName = string.IsNullOrEmpty(this.OutputFileName) ? "ELTEVEX_CameraList.csv" : Path.GetFileName(this.OutputFileName);


                // 保存ファイル選択用ダイアログで保存ファイルを選択
                if (saveFileDlg.OpenSaveFileDialog().Value == true) // 「保存」が押下された
                {
                    // Stored before validation, so a rejected path still prefills the next
                    // attempt.
                    this.OutputFileName = saveFileDlg.FileName;

                    // 指定された保存先が不正な場合
                    if (FileDlg.IsValidFolder(this.OutputFileName) == false)
                    {
                        // エラーメッセージを表示してリターン
                        CameraMgrProc.CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Error_SaveCameraListFileFailed, false);
                        // Returning without setting DialogResult keeps the window open so the user
                        // can choose again.
                        return;
                    }
                }
                else // 「キャンセル」が押下された
                {
                    return;
                }
            }
            catch
            {
                // エラーメッセージを表示してリターン
                CameraMgrProc.CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Error_SaveCameraListFileFailed, false);
                // Any exception while setting up or showing the save dialog gives the same error
                // and keeps the window open.
                return;
            }
            finally
            {
                saveFileDlg = null;
            }

            // Reached only after a valid path was chosen; setting DialogResult closes the modal
            // window.
            this.IsExitTool = true;
            // ダイアログを閉じる
            this.DialogResult = true;
        }

        /// <summary>
        /// 「出力しない」ボタンの押下イベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生元のコンポーネント</param>
        /// <param name="e">イベント引数</param>
        private void Control_Button_ExportNo_Click(object sender, RoutedEventArgs e)
        {
            // IsExitTool true together with DialogResult false tells the caller "don't export"
            // rather than "cancel".
            this.IsExitTool = true;
            // ダイアログを閉じる
            this.DialogResult = false;
        }

        /// <summary>
        /// 「中止」ボタンの押下イベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生元のコンポーネント</param>
        /// <param name="e">イベント引数</param>
        private void Control_Button_ExportCancel_Click(object sender, RoutedEventArgs e)
        {
            // ダイアログを閉じる
            this.DialogResult = false;
        }

        /// <summary>
        /// 「パスワードの出力」チェックボックスのチェック状態変更イベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生元のコンポーネント</param>
        /// <param name="e">イベント引数</param>
        private void Control_CheckBox_ExportPassword_Checked(object sender, RoutedEventArgs e)
        {
            // Copies the current IsChecked value, so the state stays correct whichever check-state
            // event calls it.
            this.Control_CheckBox_ExportEncryptedPassword.IsEnabled = this.Control_CheckBox_ExportPassword.IsChecked.Value;
        }

        /// <summary>
        /// 「パスワードを暗号化して出力」チェックボックスのチェック状態変更イベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生元のコンポーネント</param>
        /// <param name="e">イベント引数</param>
        private void Control_CheckBox_ExportEncryptedPassword_Checked(object sender, RoutedEventArgs e)
        {
        }
        #endregion // EventHandler

        #region Methods
        /// <summary>
        /// ソース初期化時処理
        /// </summary>
        /// <param name="e">イベント引数</param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // アイコン非表示
            IconHelper.RemoveIcon(this, true);
        }
        #endregion // Methods
    }
}
