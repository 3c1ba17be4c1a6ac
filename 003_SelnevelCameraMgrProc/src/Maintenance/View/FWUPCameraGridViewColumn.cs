/*
 * Shows the current sort direction of a grid column by swapping its header style. The column keeps
 * a nullable sort direction as a dependency property, and any change to it runs a callback. The
 * callback first resets the header to the plain style, then applies the up or down arrow style if
 * the new value is non-null. The column's Header must be a GridViewColumnHeader, and the
 * application resources must define all three style keys.
 */
using System.Windows;
using System.Windows.Controls;

namespace Selnevel.CameraMgrProc.Maintenance.View
{
    /// <summary>
    /// カメラ一覧画面のGridViewの動的ヘッダーソートを行います。
    /// </summary>
    public class FWUPCameraGridViewColumn : GridViewColumn
    {
        /// <summary>カラムヘッダーのソートの状態</summary>
        public enum SortDirection
        {
            Ascend,
            Descend
        }

        // カラムヘッダーのソートの状態
        public static readonly DependencyProperty SortDirectionProperty =
             DependencyProperty.Register("SortDirection",
             typeof(SortDirection?),
             typeof(FWUPCameraGridViewColumn),
             new FrameworkPropertyMetadata((object)null, OnSortDirectionChanged));

        /// <summary>
        /// カラムヘッダーのソートの状態
        /// </summary>
        public SortDirection? ColumnHeaderStatus
        {
            // Reads and writes the value registered under the name "SortDirection"; the default is
            // null, which means the column is unsorted.
            get { return (SortDirection?)GetValue(SortDirectionProperty); }
            set { SetValue(SortDirectionProperty, value); }
        }

        /// <summary>
        /// ソートの状態に変化があった場合
        /// </summary>
        /// <param name="o">送信元</param>
        /// <param name="e">イベントデータ</param>
        private static void OnSortDirectionChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // WPF runs this callback only when the value really changes, so Ascend to Descend
            // first clears the header and then sets the Down style.
            FWUPCameraGridViewColumn column = o as FWUPCameraGridViewColumn;

            // 既存の矢印を消す
            ResetSortDirectionArrow(column);

            // Setting null to clear a sort leaves only the plain style applied by the reset above.
            if (null != e.NewValue)
            {
                // 矢印をセットする
                SetSortDirectionArrow(column);
            }
        }

        /// <summary>
        /// 既存のカラムヘッダーソートを削除します。
        /// </summary>
        /// <param name="column">GridViewColumnのインスタンス</param>
        public static void ResetSortDirectionArrow(FWUPCameraGridViewColumn column)
        {
            (column.Header as GridViewColumnHeader).Style = GetColumnHeaderStyle(null);
        }

        /// <summary>
        /// ソートの状態によって、矢印の向きを変えます。
        /// </summary>
        /// <param name="column">GridViewColumnのインスタンス</param>
        private static void SetSortDirectionArrow(FWUPCameraGridViewColumn column)
        {
            GridViewColumnHeader columnHeader = column.Header as GridViewColumnHeader;

            // Ascend is passed as true (Up style), Descend as false (Down style), and anything
            // else as null (plain style).
            if (SortDirection.Ascend == column.ColumnHeaderStatus)
            {
                columnHeader.Style = GetColumnHeaderStyle(true);
            }
            else if (SortDirection.Descend == column.ColumnHeaderStatus)
            {
                columnHeader.Style = GetColumnHeaderStyle(false);
            }
            else
            {
                columnHeader.Style = GetColumnHeaderStyle(null);
            }
        }

        /// <summary>
        /// 矢印の有無、向きによってスタイルを取得します。
        /// </summary>
        /// <param name="columnHeaderStatus">カラムヘッダーのソートのステータス</param>
        /// <returns>スタイル</returns>
        private static Style GetColumnHeaderStyle(bool? columnHeaderStatus)
        {
            // The null, true and false cases each look up one resource key; FindResource throws if
            // the key is missing.
            if (null != columnHeaderStatus)
            {
                if ((bool)columnHeaderStatus)
                {
                    return (Style)System.Windows.Application.Current.FindResource("GridViewColumnHeaderUp");
                }

                return (Style)System.Windows.Application.Current.FindResource("GridViewColumnHeaderDown");
            }
            
            return (Style)System.Windows.Application.Current.FindResource("GridViewColumnHeader");
        }
    }
}
