/*
 * A modal dialog that lets the user choose which list columns are shown and in what order. The
 * caller sets CurrentDisplayContents, DefaultColumns and ColIndexOffset, then calls
 * InitializeSetting, which puts the chosen columns in the selected list and the remaining ones in
 * the available list. Buttons move columns between the two lists or reorder the selected list, and
 * SetColumnsButtonsEnable recomputes which moves are allowed. OK turns the selected columns back
 * into a comma-separated string of numbers and closes the dialog with a true result.
 */
using Selnevel.CameraMgrProc.Utilities;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;

namespace Selnevel.CameraMgr.CameraListCtrl.View
{
    public partial class DisplayItemsSettingsWindow : Window
    {
        /// <summary>
        /// Comma-separated integers, one per selected column in display order. It is read when the
        /// lists are filled and rewritten on OK.
        /// </summary>
        public String CurrentDisplayContents { get; set; }
        public List<GridViewColumn> DefaultColumns { get; set; }
        /// <summary>
        /// This is added to each number to find its DefaultColumns index, and it is also the count
        /// of leading columns never offered. Example: with offset 1, the string "0,2" selects
        /// DefaultColumns[1] and DefaultColumns[3].
        /// </summary>
        public int ColIndexOffset { get; set; }

        public DisplayItemsSettingsWindow()
        {
            InitializeComponent();

            ShowInTaskbar = false;
        }
        /// <summary>
        /// The three properties must be set before this call; otherwise the split or the indexing
        /// fails.
        /// </summary>
        public void InitializeSetting()
        {
            SetDisplayContentsList();
        }
        private void Control_Button_SettingOK_Click(object sender, RoutedEventArgs e)
        {
            CurrentDisplayContents = GetDisplayContentsList();
            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return this value.
            DialogResult = true;
        }
        private void Control_Button_SettingCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void SetDisplayContentsList()
        {
            Control_ListView_ColumnsTable.Items.Clear();
            Control_ListView_SelectedColumns.Items.Clear();


            // Each element must parse as an integer, because Convert.ToInt32 throws
            // FormatException otherwise.
            List<String> displayTable = new List<string>(CurrentDisplayContents.Split(','));
            // The work is done on a copy, so removals here leave the caller's DefaultColumns
            // intact.
            List<GridViewColumn> totalTable = new List<GridViewColumn>(DefaultColumns);

            foreach (var displayElement in displayTable)
            {
                Control_ListView_SelectedColumns.Items.Add(DefaultColumns[Convert.ToInt32(displayElement) + ColIndexOffset]);
                totalTable.Remove(DefaultColumns[Convert.ToInt32(displayElement) + ColIndexOffset]);
            }

            // The first ColIndexOffset columns are dropped so they never appear as available
            // choices.
            for (int i = 0; i < ColIndexOffset; i++)
                totalTable.RemoveAt(0);

            foreach (var elem in totalTable)
            {
                Control_ListView_ColumnsTable.Items.Add(elem);
            }
            SetColumnsButtonsEnable();
        }
        private string GetDisplayContentsList()
        {
            string contentsList = String.Empty;
            foreach (var item in Control_ListView_SelectedColumns.Items)
            {
                if (!String.IsNullOrEmpty(contentsList))
                    contentsList += ",";

                // The header must be a UIElement whose Uid is a CameraListColumns member name,
                // because Enum.Parse throws on any other name.
                string elemName = ((item as GridViewColumn).Header as UIElement).Uid;
                var cols = (CameraListView.CameraListColumns)Enum.Parse(typeof(CameraListView.CameraListColumns), elemName);

                // Only non-negative enum values are written to the result string.
                if (((int)cols) >= 0)
                    contentsList += String.Format("{0:D}", ((int)cols));
            }
            return contentsList;
        }

        private void Control_ListView_Columns_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetColumnsButtonsEnable();
        }

        /// <summary>
        /// The Unselected button is enabled only when more than one column is selected, so at least
        /// one column always stays.
        /// </summary>
        public void SetColumnsButtonsEnable()
        {
            Control_Button_Selected.IsEnabled = false;
            Control_Button_Unselected.IsEnabled = false;
            Control_Button_Up.IsEnabled = false;
            Control_Button_Down.IsEnabled = false;

            if (Control_ListView_ColumnsTable.SelectedItem != null)
            {
                Control_Button_Selected.IsEnabled = true;
            }

            if (Control_ListView_SelectedColumns.SelectedItem != null)
            {
                if (Control_ListView_SelectedColumns.Items.Count > 1)
                {
                    Control_Button_Unselected.IsEnabled = true;
                }

                if (Control_ListView_SelectedColumns.Items.Count > 1)
                {
                    // Example with three selected items: index 0 enables only Down, index 1
                    // enables both buttons, and index 2 enables only Up.
                    if (Control_ListView_SelectedColumns.SelectedIndex == 0)
                    {
                        Control_Button_Down.IsEnabled = true;
                    }
                    else if ((Control_ListView_SelectedColumns.SelectedIndex > 0) &&
                             (Control_ListView_SelectedColumns.SelectedIndex < (Control_ListView_SelectedColumns.Items.Count - 1)))
                    {
                        Control_Button_Up.IsEnabled = true;
                        Control_Button_Down.IsEnabled = true;
                    }
                    else
                    {
                        Control_Button_Up.IsEnabled = true;
                    }
                }
            }
        }
        private void Control_Button_Selected_Click(object sender, RoutedEventArgs e)
        {
            // The index is captured before the Add, so RemoveAt later drops the right row. The
            // item reference is still needed to select it in the other list.
            int index = Control_ListView_ColumnsTable.SelectedIndex;

            Control_ListView_SelectedColumns.Items.Add(Control_ListView_ColumnsTable.SelectedItem);
            Control_ListView_SelectedColumns.SelectedItem = Control_ListView_ColumnsTable.SelectedItem;
            Control_ListView_SelectedColumns.ScrollIntoView(Control_ListView_SelectedColumns.SelectedItem);

            Control_ListView_ColumnsTable.Items.RemoveAt(index);

            SetColumnsButtonsEnable();
        }

        private void Control_Button_Unselected_Click(object sender, RoutedEventArgs e)
        {
            int index = Control_ListView_SelectedColumns.SelectedIndex;

            Control_ListView_ColumnsTable.Items.Add(Control_ListView_SelectedColumns.SelectedItem);
            Control_ListView_ColumnsTable.SelectedItem = Control_ListView_SelectedColumns.SelectedItem;
            Control_ListView_ColumnsTable.ScrollIntoView(Control_ListView_ColumnsTable.SelectedItem);

            Control_ListView_SelectedColumns.Items.RemoveAt(index);

            SetColumnsButtonsEnable();
        }

        private void Control_Button_Up_Click(object sender, RoutedEventArgs e)
        {
            // Up is enabled only at index 1 or higher, so newIndex is never negative. Example: the
            // item at 2 is removed and then reinserted at 1.
            int newIndex = Control_ListView_SelectedColumns.SelectedIndex - 1;
            object item = Control_ListView_SelectedColumns.SelectedItem;

            Control_ListView_SelectedColumns.Items.Remove(item);
            Control_ListView_SelectedColumns.Items.Insert(newIndex, item);
            Control_ListView_SelectedColumns.SelectedIndex = newIndex;
            Control_ListView_SelectedColumns.ScrollIntoView(item);
        }
        private void Control_Button_Down_Click(object sender, RoutedEventArgs e)
        {
            // Down is disabled on the last row, so after the Remove, newIndex is at most the new
            // Count and Insert appends at the end.
            int newIndex = Control_ListView_SelectedColumns.SelectedIndex + 1;
            object item = Control_ListView_SelectedColumns.SelectedItem;

            Control_ListView_SelectedColumns.Items.Remove(item);
            Control_ListView_SelectedColumns.Items.Insert(newIndex, item);
            Control_ListView_SelectedColumns.SelectedIndex = newIndex;
            Control_ListView_SelectedColumns.ScrollIntoView(item);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // WPF calls this once, after the native window has been created.
            IconHelper.RemoveIcon(this, true);
        }
    }
}
