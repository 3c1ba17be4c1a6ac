/*
 * One row of a maintenance camera list, bound by WPF through INotifyPropertyChanged. Camera facts
 * such as name, address and card usage are read live from the wrapped CameraBase and raise no
 * notification themselves, so callers use Refresh after the camera changes. FilePath,
 * EncryptPassword, Status and Progress notify on every set. SelectOpenFilePath is a shared helper
 * for picking a file to load.
 */
using System.ComponentModel;
using System.Windows;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Utilities.FileDlg;
using Selnevel.CameraMgrProc.Utilities.Msg;

namespace Selnevel.CameraMgrProc.Maintenance.View
{
    /// <summary>
    /// 保守画面(BK/RS/MU/FW/MOB/EXEC)のカメラ一覧の1行
    /// </summary>
    public class ProcListItem : INotifyPropertyChanged
    {
        private string filePath;
        private string encryptPassword;
        private string status;
        private int progress;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="camera">行のカメラ</param>
        public ProcListItem(CameraBase camera)
        {
            this.Camera = camera;
            // Starting the strings as empty means EncryptPasswordString can read Length on a new
            // row without a null check.
            this.filePath = string.Empty;
            this.encryptPassword = string.Empty;
            this.status = string.Empty;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 行のカメラ
        /// </summary>
        public CameraBase Camera { get; private set; }

        public string Uuid
        {
            get { return this.Camera.CamData.Uuid; }
        }

        public string CameraName
        {
            // CameraNameMulti is shown whenever it is non-empty. CameraName is used only when
            // CameraNameMulti is null or empty.
            get { return string.IsNullOrEmpty(this.Camera.CamData.CameraNameMulti) ? this.Camera.CamData.CameraName : this.Camera.CamData.CameraNameMulti; }
        }

        public string IPv4Address
        {
            get { return this.Camera.CamData.IPv4Address; }
        }

        public string ModelName
        {
            get { return this.Camera.CamData.ModelName; }
        }

        public string FirmVersion
        {
            get { return this.Camera.CamData.FirmVersion; }
        }

        /// <summary>
        /// カードの容量・使用量(MU)
        /// </summary>
        public long DetailCapacity
        {
            get { return this.Camera.DetailCapacity; }
        }

        public long DetailUse
        {
            get { return this.Camera.DetailUse; }
        }

        /// <summary>
        /// 現在のモバイルアプリのビルド番号(MOB)
        /// </summary>
        public string BuildNo { get; set; }

        /// <summary>
        /// 行で入力するファイルパス(BK:保存先、RS/FW/MOB:読込元)
        /// </summary>
        public string FilePath
        {
            get { return this.filePath; }
            set { this.filePath = value; this.OnPropertyChanged("FilePath"); }
        }

        /// <summary>
        /// 暗号化パスワード(BK/RS)。EncryptPasswordWindowで入力する。
        /// </summary>
        public string EncryptPassword
        {
            get { return this.encryptPassword; }
            set
            {
                this.encryptPassword = value;
                this.OnPropertyChanged("EncryptPassword");
                // The masked text is derived from the password, so both names are raised to keep
                // the displayed circles in step.
                this.OnPropertyChanged("EncryptPasswordString");
            }
        }

        /// <summary>
        /// 暗号化パスワードの表示(●)
        /// </summary>
        public string EncryptPasswordString
        {
            // One black circle per character, so a 5-character password shows five circles and the
            // display reveals only the length.
            get { return new string('\u25CF', this.encryptPassword.Length); }
        }

        /// <summary>
        /// RS:パスワードファイルも復元する / FW:初期化する
        /// </summary>
        public bool IsChecked { get; set; }

        /// <summary>
        /// RS:全項目を復元する
        /// </summary>
        public bool IsCheckedAll { get; set; }

        public string Status
        {
            get { return this.status; }
            set { this.status = value; this.OnPropertyChanged("Status"); }
        }

        public int Progress
        {
            get { return this.progress; }
            set { this.progress = value; this.OnPropertyChanged("Progress"); }
        }

        /// <summary>
        /// カメラから読む表示項目を更新する
        /// </summary>
        public void Refresh()
        {
            // An empty property name in PropertyChangedEventArgs tells WPF bindings that all
            // properties changed, so every column re-reads its value.
            this.OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// 読込ファイルダイアログで行のファイルを選ぶ(キャンセル時null)
        /// </summary>
        /// <param name="owner">親画面</param>
        public static string SelectOpenFilePath(Window owner)
        {
            CameraMgrOpenFileDialog dlg = new CameraMgrOpenFileDialog();
            dlg.MsgCode = CameraMgrMessageBox.MessageCode.Information_NotExistFileUpload;
            dlg.ParentWindow = owner;
            try
            {
                // Any exception from the dialog is swallowed and reported as null, the same as a
                // cancel.
                if (dlg.OpenOpenFileDialog() == true)
                {
                    return dlg.FileName;
                }
            }
            catch
            {
            }
            return null;
        }

        private void OnPropertyChanged(string name)
        {
            // Nothing is raised until a binding or other listener has subscribed.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
