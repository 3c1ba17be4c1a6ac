/*
 * Shows the registered cameras as rows in a list view whose columns, sort order and filter can
 * change at run time. Each camera is copied into a CameraListValues row keyed by its Uuid, or by
 * its MAC address when the Uuid is empty, and later updates find the row by either value. The
 * columns from the markup are kept in DefaultColumns in CameraListColumns order, so the
 * comma-separated display string picks columns by index. Sorting and filtering both work on the
 * default collection view over the same row collection. Edits to group name or notes leave the
 * control through ManuallyInputChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Utilities;

namespace Selnevel.CameraMgr.CameraListCtrl.View
{
    /// <summary>
    /// CameraListView.xaml の相互作用ロジック
    /// 登録カメラの一覧（列の表示項目・並べ替え・フィルター）
    /// </summary>
    public partial class CameraListView : UserControl
    {
        #region 定義
        /// <summary>
        /// 一覧の列（値は表示項目の設定文字列に使う）
        /// </summary>
        public enum CameraListColumns
        {
            /// <summary>
            /// Each value is an index into DefaultColumns, so this order must match the column
            /// order in the markup; for example "4" selects the fifth column, IPv4Address.
            /// </summary>
            GroupName = 0,
            CameraName,
            CameraStatus,
            SettingStatus,
            IPv4Address,
            AutoIP,
            ModelName,
            FirmVersion,
            SerialNumber,
            MacAddress,
            Notes,
            IPv6Address,
            PortNum,
            User,
        }

        /// <summary>
        /// 一覧の1行（カメラの表示値）
        /// </summary>
        public class CameraListValues : INotifyPropertyChanged
        {
            /// <summary>カメラのキー（UUID、無ければMACアドレス）</summary>
            public string Key { get; set; }
            /// <summary>
            /// These are plain auto-properties that raise no event themselves; SetValues sends a
            /// single notification after it has set all of them.
            /// </summary>
            public string GroupName { get; set; }
            public string CameraName { get; set; }
            public string CameraStatusString { get; set; }
            public string SettingStatusString { get; set; }
            public string IPv4Address { get; set; }
            public string AutoIP { get; set; }
            public string ModelNameString { get; set; }
            public string FirmVersionString { get; set; }
            public string SerialNumber { get; set; }
            public string MacAddress { get; set; }
            public string Notes { get; set; }
            public string IPv6Address { get; set; }
            public string PortNum { get; set; }
            public string User { get; set; }

            /// <summary>プロパティ変更通知イベント</summary>
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// カメラの情報を表示値に設定し、全項目の変更を通知する
            /// </summary>
            /// <param name="camera">カメラ</param>
            public void SetValues(CameraBase camera)
            {
                // A camera without a Uuid is keyed by its MAC address, which is why ModifyCamera
                // compares a row's Key with both values.
                this.Key = string.IsNullOrEmpty(camera.CamData.Uuid) ? camera.CamData.MacAddress : camera.CamData.Uuid;
                this.GroupName = camera.GroupName ?? string.Empty;
                // CameraNameMulti is used when it is non-empty, otherwise CameraName; a null from
                // both gives an empty string.
                this.CameraName = (string.IsNullOrEmpty(camera.CamData.CameraNameMulti) ? camera.CamData.CameraName : camera.CamData.CameraNameMulti) ?? string.Empty;
                // The status enum's name is appended to a resource key prefix, so the text shown
                // depends on a resource entry named after each status value.
                this.CameraStatusString = Utils.GetResourceString("Other_CameraStatus_" + camera.CameraStatus.ToString());
                this.SettingStatusString = camera.ExecAppResult ?? string.Empty;
                this.IPv4Address = camera.CamData.IPv4Address ?? string.Empty;
                this.AutoIP = camera.CamData.AutoIP ?? string.Empty;
                this.ModelNameString = camera.CamData.ModelName ?? string.Empty;
                this.FirmVersionString = camera.CamData.FirmVersion ?? string.Empty;
                this.SerialNumber = camera.CamData.SerialNumber ?? string.Empty;
                this.MacAddress = camera.CamData.MacAddress ?? string.Empty;
                this.Notes = camera.Notes ?? string.Empty;
                this.IPv6Address = camera.CamData.IPv6Address ?? string.Empty;
                // PortNumForList is converted with ToString, while the other fields are
                // null-coalesced to empty strings.
                this.PortNum = camera.CamData.PortNumForList.ToString();
                this.User = camera.CamData.User ?? string.Empty;

                if (this.PropertyChanged != null)
                {
                    // An empty property name tells WPF bindings that every property changed, so
                    // this one event refreshes the whole row.
                    this.PropertyChanged(this, new PropertyChangedEventArgs(string.Empty));
                }
            }
        }
        #endregion

        #region プロパティ
        /// <summary>全ての列（CameraListColumns の順）</summary>
        public List<GridViewColumn> DefaultColumns { get; private set; }

        /// <summary>表示中の列（CameraListColumns の値をカンマ区切り）</summary>
        public string CurrentDisplayContents { get; private set; }

        /// <summary>グループ名・備考の入力（キー, 備考, グループ名）</summary>
        public Action<string, string, string> ManuallyInputChanged;
        #endregion

        /// <summary>一覧の行</summary>
        private ObservableCollection<CameraListValues> items = new ObservableCollection<CameraListValues>();

        /// <summary>並べ替え中の列</summary>
        private GridViewColumn sortColumn = null;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CameraListView()
        {
            InitializeComponent();

            // The copy is taken before any SetDisplayContents call, so it keeps every column even
            // after some are removed from the grid.
            this.DefaultColumns = this.Control_GridView_CameraList.Columns.ToList();
            // The starting value lists every enum value in order, that is "0,1,2,...,13".
            this.CurrentDisplayContents = string.Join(",", Enum.GetValues(typeof(CameraListColumns)).Cast<int>());
            //グリッドカラムはstyle継承がされないので
            this.DefaultColumns.ForEach(x => x.HeaderContainerStyle = (Style)Application.Current.FindResource("GridViewColumnHeader"));
            // The rows are bound once; later adds and removes on the ObservableCollection update
            // the view.
            this.Control_ListView_CameraList.ItemsSource = this.items;
        }

        #region 一覧の操作
        /// <summary>
        /// カメラを一覧に追加する
        /// </summary>
        public void AddCamera(CameraBase camera)
        {
            CameraListValues item = new CameraListValues();
            item.SetValues(camera);
            this.items.Add(item);
        }

        /// <summary>
        /// カメラの行を更新する（一覧に無ければ何もしない）
        /// </summary>
        public void ModifyCamera(CameraBase camera)
        {
            // Rows with an empty Key are skipped so that a camera with an empty Uuid cannot match
            // them through the empty string; the first row whose Key equals either the Uuid or the
            // MAC address is updated in place.
            CameraListValues item = this.items.FirstOrDefault(x => !string.IsNullOrEmpty(x.Key) &&
                                                                   (x.Key == camera.CamData.Uuid || x.Key == camera.CamData.MacAddress));
            if (item != null)
            {
                item.SetValues(camera);
            }
        }

        /// <summary>
        /// 選択されているカメラを一覧から削除する
        /// </summary>
        public void RemoveSelectedCameras()
        {
            // SelectedItems is copied first because removing a row from the source also drops it
            // from the selection, which would change the collection being enumerated.
            this.Control_ListView_CameraList.SelectedItems.Cast<CameraListValues>().ToList().ForEach(x => this.items.Remove(x));
        }

        /// <summary>
        /// 全てのカメラを一覧から削除する
        /// </summary>
        public void RemoveAllCameras()
        {
            this.items.Clear();
        }

        /// <summary>
        /// 選択されているカメラの行（表示順）
        /// </summary>
        public List<CameraListValues> GetSelectedCameras()
        {
            // Walking the default view rather than SelectedItems returns the rows in the current
            // sort order and leaves out rows hidden by the filter.
            return CollectionViewSource.GetDefaultView(this.items).Cast<CameraListValues>()
                .Where(x => this.Control_ListView_CameraList.SelectedItems.Contains(x)).ToList();
        }

        /// <summary>
        /// 一覧のカメラ台数
        /// </summary>
        public int CameraCount
        {
            get { return this.items.Count; }
        }
        #endregion

        #region 表示項目・フィルター
        /// <summary>
        /// 表示する列を設定する
        /// </summary>
        /// <param name="displayContents">CameraListColumns の値をカンマ区切り</param>
        public void SetDisplayContents(string displayContents)
        {
            // The whole list is built before the grid is cleared, so a non-numeric or out-of-range
            // entry throws here and leaves the current columns untouched; for example "1,0,4"
            // shows CameraName, GroupName, IPv4Address in that order.
            List<GridViewColumn> columns = displayContents.Split(',').Select(x => this.DefaultColumns[Convert.ToInt32(x)]).ToList();

            this.Control_GridView_CameraList.Columns.Clear();
            columns.ForEach(x => this.Control_GridView_CameraList.Columns.Add(x));
            // The string is stored only after the new columns are in place.
            this.CurrentDisplayContents = displayContents;
        }

        /// <summary>
        /// フィルターを一覧に適用する（表示中の列が対象）
        /// </summary>
        public void Filter(FilterInfo filterInfo)
        {
            // The column list is captured when the filter is set, so changing the displayed
            // columns afterwards does not change which columns the filter checks until Filter is
            // called again.
            List<GridViewColumn> columns = this.Control_GridView_CameraList.Columns.ToList();
            CollectionViewSource.GetDefaultView(this.items).Filter = x => filterInfo.IsSucceedSearchInCameraValue((CameraListValues)x, columns);
        }
        #endregion

        #region イベント
        /// <summary>
        /// 列ヘッダークリック：その列で並べ替える（同じ列なら昇順・降順を切り替える）
        /// </summary>
        private void Control_ListView_CameraList_HeaderClick(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader header = e.OriginalSource as GridViewColumnHeader;
            // Clicks on the padding header or on other elements have no column and are ignored.
            if (header == null || header.Column == null)
            {
                return;
            }

            ICollectionView view = CollectionViewSource.GetDefaultView(this.items);
            ListSortDirection direction = ListSortDirection.Ascending;
            // The direction is descending only when the same column is clicked again while it is
            // sorted ascending; for example clicking A three times gives ascending, descending,
            // ascending, and switching to B starts B ascending.
            if (header.Column == this.sortColumn && view.SortDescriptions.Count > 0 &&
                view.SortDescriptions[0].Direction == ListSortDirection.Ascending)
            {
                direction = ListSortDirection.Descending;
            }

            Binding binding = header.Column.DisplayMemberBinding as Binding;
            // Columns with a display binding sort by its property path; template columns have
            // none, so their header element's Uid must hold the property name.
            string property = (binding != null) ? binding.Path.Path : ((UIElement)header.Column.Header).Uid;
            // Clearing first keeps a single sort key, so sorting by one column drops the previous
            // one.
            view.SortDescriptions.Clear();
            view.SortDescriptions.Add(new SortDescription(property, direction));

            // Every column gets the plain header style back before the clicked one gets the arrow
            // style, so only one header shows a direction.
            this.DefaultColumns.ForEach(x => x.HeaderContainerStyle = (Style)Application.Current.FindResource("GridViewColumnHeader"));
            header.Column.HeaderContainerStyle = (Style)Application.Current.FindResource(
                direction == ListSortDirection.Ascending ? "GridViewColumnHeaderUp" : "GridViewColumnHeaderDown");
            this.sortColumn = header.Column;
        }

        /// <summary>
        /// グループ名・備考の入力完了
        /// </summary>
        private void Control_TextBox_ManuallyInput_LostFocus(object sender, RoutedEventArgs e)
        {
            // The text box's DataContext is its row; the row's current Key, Notes and GroupName
            // are passed on whenever focus leaves, whether or not the text changed.
            CameraListValues item = ((FrameworkElement)sender).DataContext as CameraListValues;
            if (item != null && this.ManuallyInputChanged != null)
            {
                this.ManuallyInputChanged(item.Key, item.Notes, item.GroupName);
            }
        }
        #endregion
    }
}
