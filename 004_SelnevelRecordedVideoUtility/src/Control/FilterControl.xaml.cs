/*
 * Code-behind for a filter panel over the recorded-video list. A toggle button shows or collapses
 * the panel, and two checkboxes enable the start and end date pickers. Three radio groups each
 * enable a grid of checkboxes that narrows the codec, recording type or download state. Every
 * checkbox click or radio change re-runs OperateApplyButtonEnabled, which keeps Apply disabled
 * while a restricting radio is chosen and none of its boxes are ticked. Pressing Apply only raises
 * the Apply event; a subscriber can then call GetFilterSetting, which copies the current control
 * state into a fresh FilterSettingData and rejects a start later than the end.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Selnevel.Common.Control;
using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.Tool;

namespace Selnevel.RecordedVideoUtility.Control
{
    /// <summary>
    /// FilterControl.xaml の相互作用ロジック
    /// </summary>
    public partial class FilterControl : UserControl
    {
        // ----------
        // デリゲート
        // ----------
        // 適用ボタン押下時
        public delegate void ApplyDelegate(object sender, RoutedEventArgs e);


        // ----------
        // 宣言
        // ----------

        // 適用ボタン押下時
        public event ApplyDelegate Apply;


        // ----------
        // プロパティ
        // ----------
        // フィルターが適用されているかどうか
        public bool? IsChecked
        {
            // Proxies the toggle's nullable state; assigning it does not raise the toggle's Click,
            // so the panel's visibility stays as it was.
            get { return Control_ToggleButton_Filter.IsChecked; }
            set { Control_ToggleButton_Filter.IsChecked = value; }
        }


        public FilterControl()
        {
            InitializeComponent();

            // Both date pickers open on the current year, passed as its decimal string.
            Control_YearDateTimeEditSpinControl_StartDate.Year = DateTime.Now.Year.ToString();
            Control_YearDateTimeEditSpinControl_EndDate.Year = DateTime.Now.Year.ToString();
        }


        // フィルター表示ボタン
        private void Control_ToggleButton_Filter_Click(object sender, RoutedEventArgs e)
        {
            // Only an explicit true shows the panel; false or the indeterminate null collapses it.
            Control_Border_Filter.Visibility = (Control_ToggleButton_Filter.IsChecked == true) ? Visibility.Visible : Visibility.Collapsed;
        }


        // 期間-開始日-チェックボックス
        private void Control_CheckBox_StartDate_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            // An indeterminate (null) state leaves the picker's enabled state unchanged; the Apply
            // check is re-run either way.
            if (cb.IsChecked.HasValue)
                Control_YearDateTimeEditSpinControl_StartDate.IsEnabled = cb.IsChecked.Value;

            OperateApplyButtonEnabled();
        }


        // 期間-終了日-チェックボックス
        private void Control_CheckBox_EndDate_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (cb.IsChecked.HasValue)
                Control_YearDateTimeEditSpinControl_EndDate.IsEnabled = cb.IsChecked.Value;

            OperateApplyButtonEnabled();
        }


        // 録画形式ラジオボタン
        private void Control_RadioButton_Format_Checked(object sender, RoutedEventArgs e)
        {
            // The null check covers Checked events raised while InitializeComponent is still
            // parsing, before the grid field is assigned. The grid is enabled only when the
            // restricting radio is the one that became checked; any other radio in the group
            // disables it.
            if (Control_Grid_Format != null)
            {
                Control_Grid_Format.IsEnabled = (sender == Control_RadioButton_RecFormat);
            }
            OperateApplyButtonEnabled();
        }


        // 録画種類ラジオボタン
        private void Control_RadioButton_Type_Checked(object sender, RoutedEventArgs e)
        {
            if (Control_Grid_Type != null)
            {
                // Same pattern as the format group: only the restricting type radio enables the
                // type checkboxes.
                Control_Grid_Type.IsEnabled = (sender == Control_RadioButton_RecType);
            }
            OperateApplyButtonEnabled();
        }


        // ダウンロード状態ラジオボタン
        private void Control_RadioButton_State_Checked(object sender, RoutedEventArgs e)
        {
            // Same pattern for download state: only Control_RadioButton_State enables its grid.
            if (Control_Grid_State != null)
            {
                Control_Grid_State.IsEnabled = (sender == Control_RadioButton_State);
            }
            OperateApplyButtonEnabled();
        }


        // フォーマットチェックイベント
        private void Control_FilterCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Shared by all option checkboxes, so any tick or untick re-evaluates whether Apply
            // may be pressed.
            OperateApplyButtonEnabled();
        }


        // 適用ボタン押下時
        private void Control_Button_Apply_Click(object sender, RoutedEventArgs e)
        {
            // Raised with this control as sender, not the button; with no subscriber the click
            // does nothing.
            if (Apply != null)
                Apply(this, e);
        }


        // フィルター設定取得
        // setting … フィルター設定
        // 戻り値：true … 開始日と終了日がともに設定されている場合、開始日時が終了日時より未来の場合を除く
        //       false … 開始日と終了日がともに設定されている場合、開始日時が終了日時より未来の場合
        public bool GetFilterSetting(ref FilterSettingData setting)
        {
            // The ref argument is replaced with a new instance, so anything the caller passed in
            // is discarded.
            setting = new FilterSettingData();

            // 開始日時
            if (UtilFunction.IsTrue(Control_CheckBox_StartDate.IsChecked))
                setting.StartDate = Control_YearDateTimeEditSpinControl_StartDate.DateTime;
            // 終了日時
            if (UtilFunction.IsTrue(Control_CheckBox_EndDate.IsChecked))
                setting.EndDate = Control_YearDateTimeEditSpinControl_EndDate.DateTime;

            // 開始日と終了日がともに設定されている場合
            if (UtilFunction.IsTrue(Control_CheckBox_StartDate.IsChecked) && UtilFunction.IsTrue(Control_CheckBox_EndDate.IsChecked))
            {
                // 開始日時が終了日時より未来の場合
                if (DateTime.Compare(setting.StartDate.Value, setting.EndDate.Value) > 0)
                {
                    // On a reversed range, for example start 10:00 and end 09:00 on the same day,
                    // both dates are cleared and false is returned. This happens before any codec,
                    // type, SD or download criteria are read, so none of those are added. Equal
                    // start and end pass, since Compare must exceed zero.
                    setting.StartDate = null;
                    setting.EndDate = null;
                    return false;
                }
            }

            // 録画形式
            if (UtilFunction.IsTrue(Control_RadioButton_RecFormat.IsChecked))
            {
                // Codecs are added only under the restricting radio; with the other radio
                // selected, ticked boxes are ignored.
                if (UtilFunction.IsTrue(Control_CheckBox_Jpeg.IsChecked))
                    setting.Codec.Add(BaseMovieData.CodecType.JPEG);

                if (UtilFunction.IsTrue(Control_CheckBox_H264.IsChecked))
                    setting.Codec.Add(BaseMovieData.CodecType.H264);

                if (UtilFunction.IsTrue(Control_CheckBox_H265.IsChecked))
                    setting.Codec.Add(BaseMovieData.CodecType.H265);
            }

            // 録画種類
            if (UtilFunction.IsTrue(Control_RadioButton_RecType.IsChecked))
            {
                // As with codecs, type boxes count only when the restricting type radio is
                // selected.
                if (UtilFunction.IsTrue(Control_CheckBox_Upload.IsChecked))
                    setting.RecordType.Add(BaseMovieData.RecType.UPLD);

                if (UtilFunction.IsTrue(Control_CheckBox_Stream.IsChecked))
                    setting.RecordType.Add(BaseMovieData.RecType.STRM);

                if (UtilFunction.IsTrue(Control_CheckBox_Manual.IsChecked))
                    setting.RecordType.Add(BaseMovieData.RecType.MANL);

                if (UtilFunction.IsTrue(Control_CheckBox_Timer.IsChecked))
                    setting.RecordType.Add(BaseMovieData.RecType.TIMR);

                if (UtilFunction.IsTrue(Control_CheckBox_Event.IsChecked))
                    setting.RecordType.Add(BaseMovieData.RecType.EVNT);

                if (UtilFunction.IsTrue(Control_CheckBox_ONVIF.IsChecked))
                    setting.RecordType.Add(BaseMovieData.RecType.ONVF);
            }

            // SDカード状態
            if (UtilFunction.IsTrue(Control_RadioButton_Exist.IsChecked))
                setting.ExistInCamera = true;

            // Exist gives true and NotExist gives false; with neither checked, ExistInCamera keeps
            // whatever the new FilterSettingData holds.
            if (UtilFunction.IsTrue(Control_RadioButton_NotExist.IsChecked))
                setting.ExistInCamera = false;

            // ダウンロード状態
            if (UtilFunction.IsTrue(Control_RadioButton_State.IsChecked))
            {
                // Download states are collected only under the restricting state radio.
                if (UtilFunction.IsTrue(Control_CheckBox_DownloadComplete.IsChecked))
                    setting.Download.Add(IndexData.DownloadedType.COMPLETE);

                if (UtilFunction.IsTrue(Control_CheckBox_NonDownload.IsChecked))
                    setting.Download.Add(IndexData.DownloadedType.NOTDOWNLOAD);

                if (UtilFunction.IsTrue(Control_CheckBox_PartlyDownloadPartly.IsChecked))
                    setting.Download.Add(IndexData.DownloadedType.DOWNLOADPARTLY);
            }

            // Reached only when the date range is absent, one-sided or ordered.
            return true;
        }


        // 適用ボタンの有効・無効
        private void OperateApplyButtonEnabled()
        {
            // Starts enabled, and each group can only turn it off. For example, RecType selected
            // with all six type boxes unticked disables Apply even if the other groups are valid.
            // Dates are not checked here; a reversed range is caught only by GetFilterSetting.
            bool isEnabled = true;

            // 録画形式
            if ((Control_RadioButton_RecFormat != null) && UtilFunction.IsTrue(Control_RadioButton_RecFormat.IsChecked))
            {
                if (!UtilFunction.IsTrue(Control_CheckBox_H264.IsChecked) && !UtilFunction.IsTrue(Control_CheckBox_H265.IsChecked) && !UtilFunction.IsTrue(Control_CheckBox_Jpeg.IsChecked))
                {
                    isEnabled = false;
                }
            }

            // 録画種類
            if ((Control_RadioButton_RecType != null) && UtilFunction.IsTrue(Control_RadioButton_RecType.IsChecked))
            {
                if (!UtilFunction.IsTrue(Control_CheckBox_Manual.IsChecked) && !UtilFunction.IsTrue(Control_CheckBox_Event.IsChecked) && !UtilFunction.IsTrue(Control_CheckBox_Stream.IsChecked) && !UtilFunction.IsTrue(Control_CheckBox_Timer.IsChecked) && !UtilFunction.IsTrue(Control_CheckBox_Upload.IsChecked) && !UtilFunction.IsTrue(Control_CheckBox_ONVIF.IsChecked))
                {
                    isEnabled = false;
                }
            }

            // ダウンロード状態
            if ((Control_RadioButton_State != null) && UtilFunction.IsTrue(Control_RadioButton_State.IsChecked))
            {
                if (!UtilFunction.IsTrue(Control_CheckBox_NonDownload.IsChecked) && !UtilFunction.IsTrue(Control_CheckBox_DownloadComplete.IsChecked) && !UtilFunction.IsTrue(Control_CheckBox_PartlyDownloadPartly.IsChecked))
                {
                    isEnabled = false;
                }
            }

            // Also null-guarded because this method can run from Checked handlers during
            // InitializeComponent.
            if (Control_Button_Apply != null)
            {
                Control_Button_Apply.IsEnabled = isEnabled;
            }
        }
    }
}
