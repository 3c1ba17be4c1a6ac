/*
 * Backup row list. Each row starts with the camera's BackupPath, a save dialog limited to .dat can
 * change it, and ChkPath checks every row's path and reports the first problem it finds. Row
 * storage, password entry and the row button handlers come from ProcFileListViewBase, which calls
 * the two overrides here.
 */
using System.IO;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Utilities.FileDlg;
using Selnevel.CameraMgrProc.Utilities.Msg;

namespace Selnevel.CameraMgrProc.Maintenance.View
{
    /// <summary>
    /// BKCameraListView.xaml の相互作用ロジック
    /// バックアップ対象カメラの一覧(保存先ファイル、暗号化パスワード、状態、進捗)
    /// </summary>
    public partial class BKCameraListView : ProcFileListViewBase
    {
        /// <summary>
        /// 一覧を表示しているバックアップ画面
        /// </summary>
        public BKView BKwindow { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BKCameraListView()
        {
            InitializeComponent();
            this.Control_ListView_BKCameraList.ItemsSource = this.Items;
        }

        /// <summary>
        /// 保存先パスの検査。保存できないフォルダ、長すぎるパスはメッセージを表示してfalseを返す。
        /// </summary>
        public bool ChkPath()
        {
            // Rows are checked in list order and the first bad path ends the loop, so only one
            // message is shown even when several rows are wrong.
            foreach (ProcListItem item in this.Items)
            {
                // Length is tested first, so a path of MAX_PATH characters or more gets the
                // too-long message rather than the folder warning.
                if (item.FilePath.Length >= FileDlg.MAX_PATH)
                {
                    CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Error_Save_Path_TooLong, false);
                    return false;
                }
                // An empty path also fails here. GetFileName returns an empty string for it, as it
                // does for a path ending in a separator such as C:\backup\.
                if (item.FilePath.IndexOfAny(Path.GetInvalidPathChars()) >= 0 ||
                    string.IsNullOrEmpty(Path.GetFileName(item.FilePath)) ||
                    !FileDlg.IsValidFolder(item.FilePath))
                {
                    CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_WorkFolderSettingFailed, false);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 一覧に最初に表示する保存先(InitDataが設定したBackupPath)
        /// </summary>
        protected override string GetCameraFilePath(CameraBase camera)
        {
            return camera.CamData.BackupPath;
        }

        /// <summary>
        /// 保存ファイルダイアログで保存先を選ぶ
        /// </summary>
        protected override string SelectFilePath(string currentPath)
        {
            CameraMgrSaveFileDialog dlg = new CameraMgrSaveFileDialog();
            dlg.Ext = ".dat";
            dlg.FileName = currentPath;
            dlg.MsgCode = CameraMgrMessageBox.MessageCode.Error_Save_Path_TooLong;
            dlg.ParentWindow = this.BKwindow;
            // Any exception from the dialog is swallowed and treated like a cancel, so the base
            // click handler keeps the row's existing path when null comes back.
            try
            {
                if (dlg.OpenSaveFileDialog() == true)
                {
                    return dlg.FileName;
                }
            }
            catch
            {
            }
            return null;
        }
    }
}
