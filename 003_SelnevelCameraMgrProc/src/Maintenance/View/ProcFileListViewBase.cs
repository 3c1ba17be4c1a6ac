/*
 * Shared row list for screens where each camera gets a file path and an encryption password. Rows
 * are added with a path from the virtual GetCameraFilePath, and row buttons open a password dialog
 * or a file dialog through the virtual SelectFilePath. The Get methods return per-row UUIDs, paths
 * and passwords. Derived lists override the two virtuals and bind Items to their own ListView.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Selnevel.CameraMgrProc.Camera.Base;

namespace Selnevel.CameraMgrProc.Maintenance.View
{
    /// <summary>
    /// カメラ毎にファイルと暗号化パスワードを指定する一覧(BK/RS)の共通部
    /// </summary>
    public class ProcFileListViewBase : ProcListViewBase
    {
        /// <summary>
        /// 一覧の行
        /// </summary>
        protected ObservableCollection<ProcListItem> Items = new ObservableCollection<ProcListItem>();

        /// <summary>
        /// カメラを一覧に追加する
        /// </summary>
        public void AddCamera(CameraBase camera)
        {
            this.Items.Add(new ProcListItem(camera) { FilePath = this.GetCameraFilePath(camera) });
        }

        /// <summary>
        /// カメラの行を更新する。progressが0以上なら進捗だけ、そうでなければ状態メッセージを更新する。
        /// </summary>
        public void ModifyCamera(CameraBase camera, string statusMsg, int progress)
        {
            ProcListItem item = this.Items.FirstOrDefault(x => x.Uuid == camera.CamData.Uuid);
            if (item == null)
            {
                return;
            }
            // One call updates one field. ModifyCamera(cam, "x", 40) sets only Progress to 40,
            // while a negative progress such as -1 sets only Status to the message. A camera not
            // in the list is ignored.
            if (progress >= 0)
            {
                item.Progress = progress;
            }
            else
            {
                item.Status = statusMsg;
            }
        }

        /// <summary>
        /// 処理対象(一覧の全行)のUUID
        /// </summary>
        public List<string> GetSelectedCameraUuid()
        {
            return this.Items.Select(x => x.Uuid).ToList();
        }

        /// <summary>
        /// 入力されたファイルパス。未入力の行は含まないため、件数がカメラ数より少なければ未入力がある。
        /// </summary>
        public List<string> GetSelectedCameraFilePath()
        {
            // With three rows and the middle path empty, this returns two paths, so its indexes no
            // longer line up with the UUID and password lists.
            return this.Items.Where(x => !string.IsNullOrEmpty(x.FilePath)).Select(x => x.FilePath).ToList();
        }

        /// <summary>
        /// 行毎の暗号化パスワード
        /// </summary>
        public List<string> GetSelectedCameraEncryptPasswd()
        {
            // Every row is included, and a row without a password gives an empty string, so
            // indexes stay aligned with the UUID list.
            return this.Items.Select(x => x.EncryptPassword).ToList();
        }

        /// <summary>
        /// 一覧に最初に表示するファイルパス
        /// </summary>
        protected virtual string GetCameraFilePath(CameraBase camera)
        {
            return string.Empty;
        }

        /// <summary>
        /// 暗号化パスワードボタン：EncryptPasswordWindowで行のパスワードを入力する
        /// </summary>
        protected void Control_Button_EncryptPassword_Click(object sender, RoutedEventArgs e)
        {
            // The row is taken from the button's DataContext, so these handlers must be attached
            // to buttons inside the row template.
            ProcListItem item = (sender as FrameworkElement).DataContext as ProcListItem;
            EncryptPasswordWindow passwordWindow = new EncryptPasswordWindow { Owner = Window.GetWindow(this) };
            passwordWindow.Control_PasswordBox_Password.Password = item.EncryptPassword;
            // The dialog is prefilled with the current password, and only an OK result writes
            // back. Cancelling keeps the old value.
            if (passwordWindow.ShowDialog() == true)
            {
                item.EncryptPassword = passwordWindow.Control_PasswordBox_Password.Password;
            }
        }

        /// <summary>
        /// 参照ボタン：ファイルダイアログで行のファイルパスを選ぶ
        /// </summary>
        protected void Control_Button_FilePath_Click(object sender, RoutedEventArgs e)
        {
            ProcListItem item = (sender as FrameworkElement).DataContext as ProcListItem;
            string path = this.SelectFilePath(item.FilePath);
            if (path != null)
            {
                item.FilePath = path;
            }
        }

        /// <summary>
        /// ファイルダイアログを開き、選ばれたパスを返す(キャンセル時null)
        /// </summary>
        protected virtual string SelectFilePath(string currentPath)
        {
            // The default ignores currentPath and opens a plain open-file dialog owned by the
            // window that holds this list.
            return ProcListItem.SelectOpenFilePath(Window.GetWindow(this));
        }
    }
}
