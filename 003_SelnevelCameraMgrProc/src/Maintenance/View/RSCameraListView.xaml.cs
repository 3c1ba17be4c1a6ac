using System.Collections.Generic;
using System.IO;
using System.Linq;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Utilities.Msg;

namespace Selnevel.CameraMgrProc.Maintenance.View
{
    /// <summary>
    /// RSCameraListView.xaml の相互作用ロジック
    /// リストア対象カメラの一覧(復元ファイル、復元項目、暗号化パスワード、状態、進捗)
    /// </summary>
    public partial class RSCameraListView : ProcFileListViewBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public RSCameraListView()
        {
            InitializeComponent();
            this.Control_ListView_RSCameraList.ItemsSource = this.Items;
        }

        /// <summary>
        /// 行毎の「パスワードファイルも復元する」(CameraBase.IsRestorePasswordFile)
        /// </summary>
        public List<bool> GetSelectedCameraDoRestore()
        {
            return this.Items.Select(x => x.IsChecked).ToList();
        }

        /// <summary>
        /// 行毎の「全項目を復元する」(CameraBase.IsAllowedAllRestore)
        /// </summary>
        public List<bool> GetSelectedCameraDoRestoreAll()
        {
            return this.Items.Select(x => x.IsCheckedAll).ToList();
        }

        /// <summary>
        /// 復元ファイルの検査。存在しないファイルはメッセージを表示してfalseを返す。
        /// </summary>
        public bool ChkPath()
        {
            if (this.Items.All(x => File.Exists(x.FilePath)))
            {
                return true;
            }
            CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Information_NotExistFileUpload, false);
            return false;
        }

        /// <summary>
        /// 一覧に最初に表示する復元ファイル(InitDataが設定したRestorePath)
        /// </summary>
        protected override string GetCameraFilePath(CameraBase camera)
        {
            return camera.CamData.RestorePath;
        }
    }
}
