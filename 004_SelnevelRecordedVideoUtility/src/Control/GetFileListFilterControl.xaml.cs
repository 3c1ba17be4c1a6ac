/*
 * Shows a popup filter where the user can set an optional start and an optional end date-time,
 * each turned on by its own checkbox. OK checks the order of the two dates when both are enabled.
 * OK and Cancel both collapse the panel and then report the outcome through the Closed callback.
 * Each time the panel becomes visible, it is recentered over the main window.
 */
using System;
using System.Collections.Generic;
using Selnevel.Common.Control;
using Selnevel.RecordedVideoUtility.Tool;
using System.Windows;
using System.Windows.Controls;

namespace Selnevel.RecordedVideoUtility.Control
{
    public partial class GetFileListFilterControl : UserControl
    {
        /// <summary>
        /// Receives true from OK and false from Cancel, after the panel has already collapsed; a
        /// null value means nobody is notified.
        /// </summary>
        public Action<bool> Closed;

        private Thickness currentViewCenterTick = new Thickness(0.0, 0.0, 0.0, 0.0);

        public GetFileListFilterControl()
        {
            InitializeComponent();
            // Defaults span the whole current day, from today 00:00:00 to today 23:59:59, with
            // each field set as a zero-padded string.
            SetInitialDateEditSpinControl();
        }

        private void SetInitialDateEditSpinControl()
        {
            Control_YearDateTimeEditSpinControl_StartDate.Year = DateTime.Now.ToString("yyyy");
            Control_YearDateTimeEditSpinControl_StartDate.Month = DateTime.Now.ToString("MM");
            Control_YearDateTimeEditSpinControl_StartDate.Day = DateTime.Now.ToString("dd");
            Control_YearDateTimeEditSpinControl_StartDate.Hour = "00";
            Control_YearDateTimeEditSpinControl_StartDate.Minute = "00";
            Control_YearDateTimeEditSpinControl_StartDate.Seconds = "00";
            Control_YearDateTimeEditSpinControl_EndDate.Year = DateTime.Now.ToString("yyyy");
            Control_YearDateTimeEditSpinControl_EndDate.Month = DateTime.Now.ToString("MM");
            Control_YearDateTimeEditSpinControl_EndDate.Day = DateTime.Now.ToString("dd");
            Control_YearDateTimeEditSpinControl_EndDate.Hour = "23";
            Control_YearDateTimeEditSpinControl_EndDate.Minute = "59";
            Control_YearDateTimeEditSpinControl_EndDate.Seconds = "59";
        }

        private void Control_CheckBox_StartDate_Click(object sender, RoutedEventArgs e)
        {
            // An indeterminate (null) checkbox state counts as unchecked, so the picker is
            // disabled.
            this.Control_YearDateTimeEditSpinControl_StartDate.IsEnabled = this.Control_CheckBox_StartDate.IsChecked.GetValueOrDefault();
        }

        private void Control_CheckBox_EndDate_Click(object sender, RoutedEventArgs e)
        {
            this.Control_YearDateTimeEditSpinControl_EndDate.IsEnabled = this.Control_CheckBox_EndDate.IsChecked.GetValueOrDefault();
        }

        /// <summary>
        /// Display.
        /// </summary>
        public void Open()
        {
            this.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Close.
        /// </summary>
        public void Close()
        {
            this.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Visibility == System.Windows.Visibility.Visible)
            {
                // Example: main window 1000 wide and panel 400 wide gives a left margin of 500 -
                // 200 = 300; the top margin uses the heights the same way.
                double tmpControlOffsetX = System.Windows.Application.Current.MainWindow.ActualWidth / 2 - this.ActualWidth / 2;
                double tmpControlOffsetY = System.Windows.Application.Current.MainWindow.ActualHeight / 2 - this.ActualHeight / 2;

                this.Margin = new Thickness(tmpControlOffsetX, tmpControlOffsetY, 0.0, 0.0);
            }
        }

        private void Control_Button_OK_Click(object sender, RoutedEventArgs e)
        {
            // Only a pair of enabled bounds is compared; a single bound always passes, and equal
            // times pass because Compare returns 0.
            if (UtilFunction.IsTrue(Control_CheckBox_StartDate.IsChecked) && UtilFunction.IsTrue(Control_CheckBox_EndDate.IsChecked))
            {
                if (DateTime.Compare(Control_YearDateTimeEditSpinControl_StartDate.DateTime, Control_YearDateTimeEditSpinControl_EndDate.DateTime) > 0)
                {
                    // The end date is too early relatively.
                    RecordedVideoUtilityMessageBox.ShowMessage(((App)App.Current).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Warning_TooEarlierDate);
                    // The panel stays open and Closed is not raised, so the user can correct the
                    // dates.
                    return;
                }
            }

            // Collapsing first means the Closed handler already sees the panel hidden.
            Close();
            if (this.Closed != null)
            {
                this.Closed(true);
            }
        }

        private void Control_Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
            if (this.Closed != null)
            {
                this.Closed(false);
            }
        }
    }
}
