/*
 * Shows the sort state of a list column in its header style. Setting ColumnHeaderStatus writes the
 * "SortDirection" dependency property, whose change callback first restores the plain header style
 * and then, for a non-null value, applies an up or down arrow style. Every style comes from
 * application-level resources looked up by key. The column's Header must be a
 * GridViewColumnHeader, because each style change is assigned to that header object.
 */
using System.Windows.Controls;
using System.Windows;

namespace Selnevel.CameraMgrProc.CameraConfiguration.View
{
    /// <summary>
    /// CameraGridViewColumn クラス
    /// </summary>
    public class CameraGridViewColumn : GridViewColumn
    {
        /// <summary>
        /// ソート方向
        /// </summary>
        public enum SortDirection
        {
            /// <summary>
            /// 昇順
            /// </summary>
            Ascend = 0,
            /// <summary>
            /// 降順
            /// </summary>
            Descend = 1,
        }

        /// <summary>
        /// SortDirectionプロパティ
        /// </summary>
        public static readonly DependencyProperty SortDirectionProperty = DependencyProperty.Register(
            "SortDirection", typeof(SortDirection?),
            typeof(CameraGridViewColumn),
            new FrameworkPropertyMetadata(null, 
                new PropertyChangedCallback(OnSortDirectionChanged)));

        /// <summary>
        /// ヘッダー状態
        /// </summary>
        public SortDirection? ColumnHeaderStatus
        {
            get
            {
                // Until a value is set, this returns the metadata default of null, meaning no sort
                // is shown.
                return (SortDirection?)this.GetValue(SortDirectionProperty);
            }
            set
            {
                // Through SetValue, the change callback runs only when the new value differs from
                // the old one, so setting the same direction twice leaves the header style
                // untouched.
                this.SetValue(SortDirectionProperty, value);
            }
        }

        /// <summary>
        /// ソートの方向が変更された時の処理を行う。
        /// </summary>
        /// <param name="o">イベント元オブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private static void OnSortDirectionChanged(DependencyObject o,
            DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only on this property of this class, so the sender is
            // expected to be the column itself.
            CameraGridViewColumn column = o as CameraGridViewColumn;
            // 以前のソートの矢印を削除しておく
            ResetSortDirectionArrow(column);

            // A null value ends here, after the reset: going from Ascend to null leaves the plain
            // style on the header.
            if (e.NewValue == null)
            {
                return;
            }
            // ソートの矢印を表示する
            SetSortDirectionArrow(column);
        }

        /// <summary>
        /// 指定されたカラムに付与したSortDirectionStyleを元に戻す
        /// </summary>
        /// <param name="column">カラム</param>
        public static void ResetSortDirectionArrow(CameraGridViewColumn column)
        {
            (column.Header as GridViewColumnHeader).Style = GetColumnHeaderStyle(null);
        }

        /// <summary>
        /// 指定されたカラムにColumnHeaderStatus属性に対応するスタイルを付与する。
        /// </summary>
        /// <param name="column">カラム</param>
        private static void SetSortDirectionArrow(CameraGridViewColumn column)
        {
            // The arrow is chosen from the property's current value, which already equals
            // e.NewValue when the callback runs.
            GridViewColumnHeader columnHeader = column.Header
                as GridViewColumnHeader;
            if (column.ColumnHeaderStatus == SortDirection.Ascend)
            {
                columnHeader.Style = GetColumnHeaderStyle(true);
                return;
            }
            if (column.ColumnHeaderStatus == SortDirection.Descend)
            {
                columnHeader.Style = GetColumnHeaderStyle(false);
                return;
            }
            // This is reached only for a value that is neither defined member, such as
            // (SortDirection)2.
            columnHeader.Style = GetColumnHeaderStyle(null);
        }

        /// <summary>
        /// ソート用スタイルを取得する
        /// </summary>
        /// <param name="columnHeaderStatus">ヘッダーの状態</param>
        /// <returns>ソート用スタイル</returns>
        /// <remarks>
        /// trueだと上向きを、falseだと下向きを、nullだと通常のスタイルを返却します。
        /// </remarks>
        private static Style GetColumnHeaderStyle(bool? columnHeaderStatus)
        {
            // FindResource searches the application resources and throws if the key is not found.
            if (columnHeaderStatus == true)
            {
                return (Style)Application.Current.FindResource("GridViewColumnHeaderUp");
            }
            if (columnHeaderStatus == false)
            {
                return (Style)Application.Current.FindResource("GridViewColumnHeaderDown");
            }
            return (Style)Application.Current.FindResource("GridViewColumnHeader");
        }
    }
}
