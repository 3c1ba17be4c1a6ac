/*
 * Extends a GridView column with the kind of movie data it shows and a sort direction whose
 * changes restyle the column header. When SortDirection is set, the change callback first restores
 * the plain header style. Then, for a non-null value, it picks the up-arrow style for ascending or
 * the down-arrow style for descending, and all three styles are looked up by key in the
 * application resources. The header must be a GridViewColumnHeader, since it is cast with as and
 * then dereferenced.
 */
using Selnevel.RecordedVideoUtility.Tool;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Selnevel.RecordedVideoUtility.Control
{
    // 動画一覧リストビューのカスタマイズカラム
    public class MovieListViewColumn : GridViewColumn
    {
        // 動画一覧のカラムのデータ型
        public enum ColumnDataType
        {
            RecDate,        // 録画日時
            Codec,          // 動画形式
            Type,           // 録画種類
            SDCard,         // SDカード状態
            Local,          // PC上の状態
        }

        /// <summary>
        /// A plain CLR property, so it cannot be a binding target; it only records which
        /// ColumnDataType the column holds.
        /// </summary>
        public ColumnDataType DataType
        { get; set; }

        #region ソートディレクション

        public MovieListSorter.SortDirection? SortDirection
        {
            get { return (MovieListSorter.SortDirection?)GetValue(SortDirectionProperty); }
            set { SetValue(SortDirectionProperty, value); }
        }

        /// <summary>
        /// Registered with a null default, so a new column starts unsorted and the callback fires
        /// only when a different value is assigned.
        /// </summary>
        public static readonly DependencyProperty SortDirectionProperty =
            DependencyProperty.Register("SortDirection",
                                        typeof(MovieListSorter.SortDirection?),
                                        typeof(MovieListViewColumn),
                                        new FrameworkPropertyMetadata(null, OnSortDirectionChanged));

        private static void OnSortDirectionChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MovieListViewColumn column = o as MovieListViewColumn;

            ResetSortDirectionArrow(column);

            if (e.NewValue != null)
            {
                setSortDirectionArrow(column);
            }
        }

        /// <summary>
        /// Clears the arrow without touching SortDirection, so a later assignment of the same value
        /// raises no change callback and the arrow stays cleared.
        /// </summary>
        public static void ResetSortDirectionArrow(MovieListViewColumn column)
        {
            GridViewColumnHeader header = column.Header as GridViewColumnHeader;

            header.Style = GetColumnHeaderStyle(null);
        }

        private static void setSortDirectionArrow(MovieListViewColumn column)
        {
            GridViewColumnHeader header = column.Header as GridViewColumnHeader;

            // The final else is reached only when SortDirection holds a value other than Ascend or
            // Descend.
            if (column.SortDirection == MovieListSorter.SortDirection.Ascend)
            {
                header.Style = GetColumnHeaderStyle(true);
            }
            else if (column.SortDirection == MovieListSorter.SortDirection.Descend)
            {
                header.Style = GetColumnHeaderStyle(false);
            }
            else
            {
                header.Style = GetColumnHeaderStyle(null);
            }
        }

        /// <summary>
        /// true maps to the up style, false to the down style and null to the plain one;
        /// FindResource throws if a key is missing.
        /// </summary>
        private static Style GetColumnHeaderStyle(bool? columnHeaderStatus)
        {
            if (columnHeaderStatus != null)
            {
                if (columnHeaderStatus == true)
                {
                    return (Style)((App)App.Current).FindResource("GridViewColumnHeaderUp");
                }
                else
                {
                    return (Style)((App)App.Current).FindResource("GridViewColumnHeaderDown");
                }
            }
            else
            {
                return (Style)((App)App.Current).FindResource("GridViewColumnHeader");
            }
        }

        #endregion
    }
}
