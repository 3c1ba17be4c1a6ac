using System.Windows;
using System.Windows.Controls;

namespace Selnevel.CameraMgrProc.Maintenance.View
{

    public class BKCameraGridViewColumn : GridViewColumn
    {
        #region Public enum

        /// <summary>
        /// Sort direction enumerator
        /// </summary>
        public enum SortDirection
        {
            Ascend,
            Descend
        }

        #endregion Public enum

        #region Public property

        public static readonly DependencyProperty SortDirectionProperty = DependencyProperty.Register("SortDirection", typeof(SortDirection?), typeof(BKCameraGridViewColumn),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnSortDirectionChanged)));

        public SortDirection? ColumnHeaderStatus
        {
            get { return (SortDirection?)GetValue(SortDirectionProperty); }
            set { SetValue(SortDirectionProperty, value); }
        }
        #endregion Public property

        private static void OnSortDirectionChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            BKCameraGridViewColumn column = o as BKCameraGridViewColumn;
            ResetSortDirectionArrow(column);
            if (e.NewValue != null)
                SetSortDirectionArrow(column);
        }

        public static void ResetSortDirectionArrow(BKCameraGridViewColumn column)
        {
            var IUElement = column.Header as GridViewColumnHeader;
            IUElement.Style = GetColumnHeaderStyle(null);
        }

        /// <summary>
        /// Set sort direction
        /// </summary>
        /// <param name="column">Column to be set</param>
        private static void SetSortDirectionArrow(BKCameraGridViewColumn column)
        {
            var IUElement = column.Header as GridViewColumnHeader;
            if (column.ColumnHeaderStatus == SortDirection.Ascend)
            {
                IUElement.Style = GetColumnHeaderStyle(true);
            }
            else if (column.ColumnHeaderStatus == SortDirection.Descend)
            {
                IUElement.Style = GetColumnHeaderStyle(false);
            }
            else
            {
                IUElement.Style = GetColumnHeaderStyle(null);
            }
        }
        private static Style GetColumnHeaderStyle(bool? columnHeaderStatus)
        {
            if (!columnHeaderStatus.HasValue)
                return (Style)Application.Current.FindResource("GridViewColumnHeader");
            
            if (columnHeaderStatus.Value)
                return (Style)Application.Current.FindResource("GridViewColumnHeaderUp");
            
            return (Style)Application.Current.FindResource("GridViewColumnHeaderDown");
        }
    }
}
