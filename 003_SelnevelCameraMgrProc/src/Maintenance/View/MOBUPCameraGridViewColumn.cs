/*
 * A GridView column whose header shows a sort arrow. Assigning ColumnHeaderStatus fires a change
 * callback. The callback first restores the plain header style and then, for a non-null value,
 * applies the up or down style. Null means the column is unsorted. Header must be a
 * GridViewColumnHeader, and the three style keys must exist in the application resources.
 */
using System.Windows;
using System.Windows.Controls;

namespace Selnevel.CameraMgrProc.Maintenance.View
{
    public class MOBUPCameraGridViewColumn : GridViewColumn
    {
        #region Sort Direction
        // Sort Direction of column header.
        public enum SortDirection
        {
            Ascend,
            Descend
        }
        #endregion

        #region Column Header Status
        /// <summary>
        /// The property is registered as "SortDirection" but exposed as ColumnHeaderStatus. Its
        /// default is null, so a new column shows no arrow until a value is assigned.
        /// </summary>
        public static readonly DependencyProperty SortDirectionProperty = DependencyProperty.Register("SortDirection", typeof(SortDirection?), typeof(MOBUPCameraGridViewColumn), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnSortDirectionChanged)));
        public SortDirection? ColumnHeaderStatus
        {
            get { return (SortDirection?)GetValue(MOBUPCameraGridViewColumn.SortDirectionProperty); }
            set { SetValue(MOBUPCameraGridViewColumn.SortDirectionProperty, value); }
        }
        private static void OnSortDirectionChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MOBUPCameraGridViewColumn column = o as MOBUPCameraGridViewColumn;

            // The reset runs first, so assigning null leaves only the plain style in place.
            ResetSortDirectionArrow(column);

            if (e.NewValue != null)
            {
                SetSortDirectionArrow(column);
            }
        }
        #endregion
        #region Sort Direction Arrow for Column Header Display
        // Clear the sort direction arrow. 
        public static void ResetSortDirectionArrow(MOBUPCameraGridViewColumn column)
        {
            (column.Header as GridViewColumnHeader).Style = GetColumnHeaderStyle(null);
        }

        // Set the sort direction arrow. 
        private static void SetSortDirectionArrow(MOBUPCameraGridViewColumn column)
        {
            // The as-cast gives null when Header is not a GridViewColumnHeader, and the Style
            // assignment below then throws.
            GridViewColumnHeader header = column.Header as GridViewColumnHeader;
            // Ascend passes true, which selects "GridViewColumnHeaderUp". Descend passes false,
            // which selects "GridViewColumnHeaderDown".
            if (column.ColumnHeaderStatus == SortDirection.Ascend)
            {
                header.Style = GetColumnHeaderStyle(true);

            }
            else if (column.ColumnHeaderStatus == SortDirection.Descend)
            {
                header.Style = GetColumnHeaderStyle(false);
            }
            else
            {
                header.Style = GetColumnHeaderStyle(null);
            }
        }
        #endregion
        #region Style for Column Header Display
        private static Style GetColumnHeaderStyle(bool? columnHeaderStatus)
        {
            // The nullable bool maps three states to three style keys. FindResource throws if a
            // key is missing from the application resources.
            if (columnHeaderStatus != null)
            {
                if ((bool)columnHeaderStatus)
                { return (Style)Application.Current.FindResource("GridViewColumnHeaderUp"); }
                else
                { return (Style)Application.Current.FindResource("GridViewColumnHeaderDown"); }
            }
            // Null selects the plain header style, the same one ResetSortDirectionArrow applies.
            return (Style)Application.Current.FindResource("GridViewColumnHeader");
        }
        #endregion
    }

}
