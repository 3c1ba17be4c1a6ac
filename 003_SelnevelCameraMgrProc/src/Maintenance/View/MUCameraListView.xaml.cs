/*
 * Memory-card camera list with its own row collection. AddCamera appends rows, ModifyCamera
 * updates a row found by UUID, and GetSelectedCameraUuid reads back the UUIDs the user selected.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Selnevel.CameraMgrProc.Camera.Base;

namespace Selnevel.CameraMgrProc.Maintenance.View
{
    /// <summary>
    /// MUCameraListView.xaml の相互作用ロジック
    /// メモリーカード操作対象カメラの一覧(容量、使用量、状態)
    /// </summary>
    public partial class MUCameraListView : ProcListViewBase
    {
        /// <summary>
        /// 一覧の行
        /// </summary>
        private ObservableCollection<ProcListItem> items = new ObservableCollection<ProcListItem>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MUCameraListView()
        {
            InitializeComponent();
            this.Control_ListView_MUCameraList.ItemsSource = this.items;
        }

        /// <summary>
        /// カメラを一覧に追加する
        /// </summary>
        public void AddCamera(CameraBase camera)
        {
            // There is no duplicate check. Adding the same camera twice gives two rows, and
            // ModifyCamera then updates only the first.
            this.items.Add(new ProcListItem(camera));
        }

        /// <summary>
        /// カメラの行の状態メッセージと、カメラから取得したカード情報を更新する
        /// </summary>
        public void ModifyCamera(CameraBase camera, string statusMsg)
        {
            ProcListItem item = this.items.FirstOrDefault(x => x.Uuid == camera.CamData.Uuid);
            if (item != null)
            {
                item.Status = statusMsg;
                // Refresh re-raises every property, so the capacity and usage read live from the
                // camera are shown again, not just the status.
                item.Refresh();
            }
        }

        /// <summary>
        /// 一覧で選択されたカメラのUUID(一覧の順)
        /// </summary>
        public List<string> GetSelectedCameraUuid()
        {
            // This walks the rows rather than SelectedItems, so UUIDs come out in list order
            // whatever order they were clicked in. With no selection the list is empty.
            return this.items.Where(x => this.Control_ListView_MUCameraList.SelectedItems.Contains(x)).Select(x => x.Uuid).ToList();
        }
    }
}
