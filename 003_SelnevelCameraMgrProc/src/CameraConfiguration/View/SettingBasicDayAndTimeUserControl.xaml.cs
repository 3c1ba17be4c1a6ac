/*
 * Moves the camera's date and time settings between an AdminDataDictionary and the controls of a
 * WPF page. AddComboBoxItem fills the dropdowns, UpdateDialogItem copies camera values into the
 * controls, CheckDialogParam validates them, and SaveParameter writes the control values back
 * under the same keys. The time zone is stored in one of two ways, chosen by whether bc00 has
 * restriction entries: as a numeric offset plus a country (bc00 and bc31), or as a single country
 * value (bc34). Selection, click and text events keep each control's IsEnabled state and error
 * icon in step with the chosen method, the PC clock checkbox and the NTP address setting.
 * SaveParameter copies IsEnabled into SetFlag, so this enable logic decides which values are
 * flagged. The blank first item added by InitComboBox stands for "nothing loaded" in the checks
 * throughout.
 */
using Selnevel.CameraMgrProc.Camera;
using Selnevel.CameraMgrProc.Camera.Data;
using Selnevel.CameraMgrProc.CameraConfiguration.Tools;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.CheckData;
using Selnevel.CameraMgrProc.Utilities.ExceptionHandling;
using Selnevel.CameraMgrProc.Utilities.Log;
using Selnevel.Common.Control;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows;
using System.Windows.Controls;


namespace Selnevel.CameraMgrProc.CameraConfiguration.View
{
    /// <summary>
    /// DayandTimeカスタムビューコントロールクラス
    /// </summary>
    public partial class SettingBasicDayAndTimeUserControl : SettingBasicUserControl
    {
        /// <summary>
        /// タイムゾーンタイプの取得設定
        /// </summary>
        public CameraConfigurationResource.TimeZoneType tzType { get; set; }
        #region コントロールイベント関数

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SettingBasicDayAndTimeUserControl()
        {
            // Builds the controls declared in the XAML and wires their handlers; every Control_
            // field used below exists only after this call.
            InitializeComponent();
        }

        /// <summary>
        /// パラメータ値の取得
        /// </summary>
        /// <param name="currentValueDialog">取得パラメータ</param>
        public override void SaveParameter(ref AdminDataDictionary currentValueDialog)
        {
            // Selections are decoded against canSetValueDialog, and the results are written into
            // currentValueDialog. Both are indexed directly, so every key used below must be
            // present in them.
            Dictionary<string, AdminDataSet> canDataDictionary = this.canSetValueDialog.DataDictionary;

            //タイムゾーン
            if (canDataDictionary["bc00"].RestrictionDictionary.Count >= 1)
            {
                // Decodes the selected item's Tag into {offset, country}. When nothing parseable
                // is selected, both slots hold -99 and that is what gets written. The invariant
                // format always writes a decimal offset with a period.
                double[] timezone = GetComboBoxValueTimeZone(Control_ComboBox_DayTime_TimeZone);
                currentValueDialog.DataDictionary["bc00"].Value = timezone[0].ToString(CultureInfo.InvariantCulture.NumberFormat);
                currentValueDialog.DataDictionary["bc31"].Value = timezone[1].ToString(CultureInfo.InvariantCulture.NumberFormat);
                // SetFlag follows IsEnabled here and below, so a disabled control's value is still
                // written, but with SetFlag false.
                currentValueDialog.DataDictionary["bc00"].SetFlag = Control_ComboBox_DayTime_TimeZone.IsEnabled;
                currentValueDialog.DataDictionary["bc31"].SetFlag = Control_ComboBox_DayTime_TimeZone.IsEnabled;
            }
            else
            {
                // When bc00 offers no restrictions, the zone is kept as the Tag string alone under
                // bc34. This branch must agree with AddComboBoxItem and UpdateDialogItem, which
                // make the same bc00 test to fill and select the combo.
                string countryValue = GetComboBoxValueTimeZoneCountry(Control_ComboBox_DayTime_TimeZone);
                currentValueDialog.DataDictionary["bc34"].Value = countryValue;
                currentValueDialog.DataDictionary["bc34"].SetFlag = Control_ComboBox_DayTime_TimeZone.IsEnabled;
            }

            //NTPサーバーアドレス
            currentValueDialog.DataDictionary["bc10"].Value = Control_TextBox_DayTime_NTPServer.Text;
            //日時取得方法
            currentValueDialog.DataDictionary["bc01"].Value = this.GetComboBoxValue(Control_ComboBox_DayTime_Method, canDataDictionary["bc01"]).ToString();
            //NTPサーバーアドレス取得設定
            currentValueDialog.DataDictionary["bc11"].Value = this.GetComboBoxValue(Control_ComboBox_DayTime_NTP, canDataDictionary["bc11"]).ToString();
            //サマータイム
            currentValueDialog.DataDictionary["bc30"].Value = this.GetComboBoxValue(Control_ComboBox_DayTime_SummerTime, canDataDictionary["bc30"]).ToString();

            //PC時刻の取り込む機能を使用しない場合は、実際の時刻を取得する
            this.GetEditCameraDayTime(Control_TextBox_DayTime_Day.Text, Control_TextBox_DayTime_Time.Text, ref currentValueDialog);

            // bc20 has just been filled from the typed date and time even if those boxes are
            // disabled. Its SetFlag is changed only in the PC clock branch below.
            currentValueDialog.DataDictionary["bc10"].SetFlag = Control_TextBox_DayTime_NTPServer.IsEnabled;
            currentValueDialog.DataDictionary["bc01"].SetFlag = Control_ComboBox_DayTime_Method.IsEnabled;
            currentValueDialog.DataDictionary["bc11"].SetFlag = Control_ComboBox_DayTime_NTP.IsEnabled;
            currentValueDialog.DataDictionary["bc30"].SetFlag = Control_ComboBox_DayTime_SummerTime.IsEnabled;

            // PC時刻取り込み有効場合はカメラの現在時刻はPC時刻
            if (Control_CheckBox_DayTime_From_PC.IsChecked.Value)
            {
                // Produces the same yyyyMMdd and HHmmss shapes that GetEditCameraDayTime gets
                // after stripping separators, so the PC time overwrites bc20 in the same
                // yyyyMMdd:HHmmss form. Utils.CultureInfoUS fixes the formatting culture instead
                // of using the PC's current one.
                DateTime now = DateTime.Now;
                string datastr = now.ToString("yyyyMMdd", Utils.CultureInfoUS);
                string timestr = now.ToString("HHmmss", Utils.CultureInfoUS);
                // bc20 is flagged whenever the PC clock is taken, even though the date and time
                // boxes are then disabled.
                currentValueDialog.DataDictionary["bc20"].SetFlag = true;
                this.GetEditCameraDayTime(datastr, timestr, ref currentValueDialog);
            }
        }

        /// <summary>
        /// パラメータを調整
        /// </summary>
        /// <param name="day">日付</param>
        /// <param name="time">時刻</param>
        /// <param name="currentValueDialog">設定項目パラメータ</param>
        private void GetEditCameraDayTime(string day, string time, ref AdminDataDictionary currentValueDialog)
        {
            // Removes the separators and joins date and time with a colon: "yyyy/MM/dd" and
            // "HH:mm:ss" become "yyyyMMdd:HHmmss".
            string setValue = day.Replace("/", "") + ":" + time.Replace(":", "");
            if (!CheckData.CheckDayTimeString(setValue))
            {
                // If CheckData.CheckDayTimeString rejects the joined form, the day and time are
                // stored concatenated exactly as given, separators included, so bc20 still carries
                // the typed text.
                currentValueDialog.DataDictionary["bc20"].Value = day + time;
            }
            else
            {
                currentValueDialog.DataDictionary["bc20"].Value = setValue;
            }
        }
        #endregion

        #region カスタムビューコントロール個別関数

        /// <summary>
        /// ComboBoxを初期化する。
        /// </summary>
        public override void InitComboBox()
        {
            try
            {
                // Each combo is reset to a single blank item at index 0. Elsewhere, index 0 means
                // no value was loaded and Items.Count <= 1 means no choices were offered, so this
                // blank entry must stay first.
                int selectIndex = 0;
                this.Control_ComboBox_DayTime_TimeZone.Items.Clear();
                this.Control_ComboBox_DayTime_SummerTime.Items.Clear();
                this.Control_ComboBox_DayTime_Method.Items.Clear();
                this.Control_ComboBox_DayTime_NTP.Items.Clear();

                //各ドロップダウンリストをクリアする
                this.Control_ComboBox_DayTime_TimeZone.Items.Add("");
                this.Control_ComboBox_DayTime_SummerTime.Items.Add("");
                this.Control_ComboBox_DayTime_Method.Items.Add("");
                this.Control_ComboBox_DayTime_NTP.Items.Add("");

                //インデックスを[0]に設定し、表示
                this.Control_ComboBox_DayTime_TimeZone.SelectedIndex = selectIndex;
                this.Control_ComboBox_DayTime_SummerTime.SelectedIndex = selectIndex;
                // Moving the method and NTP combos to index 0 raises their SelectionChanged
                // handlers, which recompute enable states and error icons for the empty state.
                this.Control_ComboBox_DayTime_Method.SelectedIndex = selectIndex;
                this.Control_ComboBox_DayTime_NTP.SelectedIndex = selectIndex;
            }
            catch (Exception ex)
            {
                // Failures are reported through ExceptionHandling.OnException and are not
                // rethrown.
                ExceptionHandling.OnException(ex);
            }
        }

        /// <summary>
        /// ComboBoxの選択された項目からタイムゾーンと国・地域）を取得する。
        /// </summary>
        /// <param name="cBox">存在対象のビューコントロール</param>
        /// <returns>ビューコントロールにセットしたデータ</returns>
        private double[] GetComboBoxValueTimeZone(ComboBox cBox)
        {
            // -99 in both slots is the result whenever no offset and country can be read.
            double[] valueTimeZone = { -99, -99 };
            if (cBox.SelectedItem == null)
            {
                return valueTimeZone;
            }

            try
            {
                // The blank string added by InitComboBox is not a ComboBoxItem, so the cast yields
                // null and reading Tag throws. The empty catch turns that into the -99 result.
                string itemTag = (cBox.SelectedItem as ComboBoxItem).Tag as string;

                if (!string.IsNullOrEmpty(itemTag))
                {
                    // Tags have the form offset_country: "9_3" gives zone 9 and country 3, and
                    // "-5.5_12" gives -5.5 and 12. The match is not anchored, so the first such
                    // run in the Tag is used.
                    Regex tzPattern = new Regex(@"(?<zone>-?[0-9.]+)_(?<country>[0-9]+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    Match mathch = tzPattern.Match(itemTag);
                    // If the pattern did not match, the groups are empty and double.Parse throws
                    // FormatException. The empty catch absorbs that too, leaving -99.
                    double timezone = double.Parse(mathch.Groups["zone"].Value, CultureInfo.InvariantCulture);
                    double country = double.Parse(mathch.Groups["country"].Value, CultureInfo.InvariantCulture);
                    valueTimeZone = new double[] { timezone, country };
                }
            }
            catch (Exception)
            {
            }
            return valueTimeZone;
        }

        /// <summary>
        /// ComboBoxの選択された項目から国・地域を取得する。
        /// </summary>
        /// <param name="cBox">存在対象のビューコントロール</param>
        /// <returns>国・地域</returns>
        private string GetComboBoxValueTimeZoneCountry(ComboBox cBox)
        {
            // Returns the selected ComboBoxItem's Tag as a string, or empty text when nothing or the
            // blank first item (a plain string) is selected. A Tag that is not a string comes back as null.
            string timeZoneCountry = "";
            if (cBox.SelectedItem == null)
            {
                return timeZoneCountry;
            }
            ComboBoxItem selectedItem = cBox.SelectedItem as ComboBoxItem;
            if (selectedItem == null)
            {
                return timeZoneCountry;
            }
            timeZoneCountry = selectedItem.Tag as string;
            return timeZoneCountry;
        }

        /// <summary>
        /// ＡＰＩにより更新されたカメラパラメータを、画面に表示データを更新する。
        /// </summary>
        /// <param name="currentValueDialog">設定項目名称</param>
        public override void AddComboBoxItem(AdminDataDictionary currentValueDialog)
        {
            // Each combo is handed to SetComboBox with the key whose restriction list it presents.
            // The time zone combo takes bc00 when that key has restrictions and bc34 otherwise,
            // the same split that SaveParameter uses.
            try
            {
                //タイムゾーン
                if (currentValueDialog.DataDictionary["bc00"].RestrictionDictionary.Count >= 1)
                {
                    this.SetComboBox(Control_ComboBox_DayTime_TimeZone, "bc00");
                }
                else
                {
                    this.SetComboBox(Control_ComboBox_DayTime_TimeZone, "bc34");
                }

                //サマータイム
                this.SetComboBox(Control_ComboBox_DayTime_SummerTime, "bc30");
                //日時取得方法
                this.SetComboBox(Control_ComboBox_DayTime_Method, "bc01");
                //NTPサーバーアドレス取得設定
                this.SetComboBox(Control_ComboBox_DayTime_NTP, "bc11");
            }
            catch (Exception ex)
            {
                ExceptionHandling.OnException(ex);
            }
        }

        /// <summary>
        /// カメラから取得したパラメータで画面項目をを更新する
        /// </summary>
        /// <param name="currentValueDialog">パラメータ値</param>
        public override void UpdateDialogItem(ref AdminDataDictionary currentValueDialog)
        {
            try
            {
                // Fields are filled in a fixed order. The date, time and NTP address text come
                // before the method and NTP combos, because selecting in those combos runs
                // handlers that enable controls and validate that text. The method combo is set
                // before the NTP combo because the NTP handler reads the method.
                Dictionary<string, AdminDataSet> dataDictionary = currentValueDialog.DataDictionary;

                //日時
                this.EditCameraDayTime(dataDictionary["bc20"].Value);

                //タイムゾーン
                if (dataDictionary["bc00"].RestrictionDictionary.Count >= 1)
                {
                    // With restrictions, the zone is matched from the offset in bc00 plus the
                    // country in bc31; otherwise it is matched from bc34 alone. Both helpers
                    // return -1 when nothing matches, which leaves the combo with no selection.
                    this.Control_ComboBox_DayTime_TimeZone.SelectedIndex = this.SetComboBoxItemValueTimeZone(this.Control_ComboBox_DayTime_TimeZone, dataDictionary["bc00"].Value, dataDictionary["bc31"].Value);
                }
                else
                {
                    this.Control_ComboBox_DayTime_TimeZone.SelectedIndex = this.GetComboBoxItemValueTimeZone(this.Control_ComboBox_DayTime_TimeZone, dataDictionary["bc34"]);
                }
                //NTPサーバーアドレス
                this.Control_TextBox_DayTime_NTPServer.Text = dataDictionary["bc10"].Value;

                //サマータイム
                this.Control_ComboBox_DayTime_SummerTime.SelectedIndex = this.SetComboBoxItemValue(this.Control_ComboBox_DayTime_SummerTime, dataDictionary["bc30"]);
                //日時取得方法
                this.Control_ComboBox_DayTime_Method.SelectedIndex = this.SetComboBoxItemValue(this.Control_ComboBox_DayTime_Method, dataDictionary["bc01"]);
                //NTPサーバー取得設定
                this.Control_ComboBox_DayTime_NTP.SelectedIndex = this.SetComboBoxItemValue(this.Control_ComboBox_DayTime_NTP, dataDictionary["bc11"]);
            }
            catch (Exception ex)
            {
                // A throw in any step stops the remaining fields from being filled.
                ExceptionHandling.OnException(ex);
            }
        }

        /// <summary>
        /// ComboBoxの設定値に対応するインデックスを取得する（指定したデータ通り）
        /// </summary>
        /// <param name="cBox">存在対象のビューコントロール</param>
        /// <param name="data">指定したデータ</param>
        /// <returns>指定したデータ</returns>
        public override int SetComboBoxItemValue(ComboBox cBox, AdminDataSet data)
        {
            // With no restriction entries there is nothing to map, so -1 (no selection) is
            // returned.
            if (data.RestrictionDictionary.Count <= 0)
            {
                return -1;
            }

            // Maps the stored value back to its restriction key, then finds the combo entry for
            // that key. First throws InvalidOperationException when no entry carries the value,
            // and the callers' catch blocks handle that.
            string restrictionKey = data.RestrictionDictionary.First(x => x.Value == data.Value).Key;
            return this.GetComboBoxIndex(cBox, restrictionKey);
        }

        /// <summary>
        ///  設定値確定する前のデータ確認
        /// </summary>
        /// <param name="currentValueDialog">設定値ディクタショナリー</param>
        /// <returns>データ確認</returns>
        public override bool CheckDialogParam(ref AdminDataDictionary currentValueDialog)
        {
            // All three checks must pass, and evaluation stops at the first failure. Only the NTP
            // address check also sets its error icon here.
            if ((!Control_TextBox_DayTime_Day_Check()) || (!Control_TextBox_DayTime_Time_Check()) || (!Control_TextBox_DayTime_NTPServer_Check()))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// カスタムビューコントロールロード時UIを更新する。
        /// </summary>
        public override void ControlLoaded()
        {
            try
            {
                //NTPサーバーアドレスのテキストボックスの最大文字数を設定する
                int tempLength = this.canSetValueDialog.DataDictionary["bc10"].GetDataTypeSizeInt();
                // The length limit and range label are applied only when bc10 reports a nonzero
                // size and its SetFlag is true. Otherwise the label is cleared and MaxLength keeps
                // its current value.
                if ((tempLength != 0) && (this.canSetValueDialog.DataDictionary["bc10"].SetFlag))
                {
                    Control_Label_DayTime_NTPServer_Length.Content = canSetValueDialog.DataDictionary["bc10"].GetDataRangeString(true);
                    this.Control_TextBox_DayTime_NTPServer.MaxLength = tempLength;
                }
                else
                {
                    Control_Label_DayTime_NTPServer_Length.Content = "";
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.OnException(ex);
            }
        }

        /// <summary>
        /// 日時取得方法より、取得方法が変える
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント引数</param>
        private void Control_ComboBox_DayTime_Method_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Enable states follow the selected method, decoded against bc01. The steps after the
            // switch can still override what it sets.
            switch (this.GetComboBoxValue(Control_ComboBox_DayTime_Method, this.canSetValueDialog.DataDictionary["bc01"]))
            {
                // Under DateTimeGetMethodCheckBox the PC clock box becomes usable, and
                // Control_CheckBox_DayTime_From_PC_Checked decides from its checked state whether
                // the date and time can be edited. Both NTP inputs are locked.
                case (int)CameraConfigurationResource.DateTimeGetMethod.DateTimeGetMethodCheckBox:
                    Control_CheckBox_DayTime_From_PC.IsEnabled = true;
                    this.Control_CheckBox_DayTime_From_PC_Checked();
                    Control_TextBox_DayTime_NTPServer.IsEnabled = false;
                    Control_ComboBox_DayTime_NTP.IsEnabled = false;
                    break;

                // Under NTP the date, time and PC clock controls are locked and both NTP inputs
                // are opened. Control_ComboBox_DayTime_NTP_Check below may lock the address box
                // again, depending on the address setting.
                case (int)CameraConfigurationResource.DateTimeGetMethod.DateTimeGetMethodNTP:
                    Control_CheckBox_DayTime_From_PC.IsEnabled = false;
                    Control_TextBox_DayTime_Day.IsEnabled = false;
                    Control_TextBox_DayTime_Time.IsEnabled = false;
                    Control_TextBox_DayTime_NTPServer.IsEnabled = true;
                    Control_ComboBox_DayTime_NTP.IsEnabled = true;
                    break;

                // Locks the PC clock, date, time and both NTP inputs; the time zone and summer
                // time combos are not touched.
                case (int)CameraConfigurationResource.DateTimeGetMethod.DateTimeGetMethodHand:
                    Control_CheckBox_DayTime_From_PC.IsEnabled = false;
                    Control_TextBox_DayTime_Day.IsEnabled = false;
                    Control_TextBox_DayTime_Time.IsEnabled = false;
                    Control_TextBox_DayTime_NTPServer.IsEnabled = false;
                    Control_ComboBox_DayTime_NTP.IsEnabled = false;
                    break;

                default:
                    // Only the blank item at index 0 resets the inputs; any other unmatched value
                    // leaves the enable states as they were. The explicit disables that follow
                    // override anything the checkbox helper enabled.
                    if (this.Control_ComboBox_DayTime_Method.SelectedIndex == 0)//ない場合
                    {
                        this.Control_CheckBox_DayTime_From_PC.IsEnabled = false;
                        this.Control_CheckBox_DayTime_From_PC_Checked();
                        Control_TextBox_DayTime_Day.IsEnabled = false;
                        Control_TextBox_DayTime_Time.IsEnabled = false;
                        Control_TextBox_DayTime_NTPServer.IsEnabled = false;
                        Control_ComboBox_DayTime_NTP.IsEnabled = false;
                    }
                    break;
            }

            //ないあるの場合
            if (Control_ComboBox_DayTime_NTP.Items.Count <= 1)
            {
                // An NTP combo holding only the blank item offers nothing to pick, so it stays
                // disabled whatever the method.
                Control_ComboBox_DayTime_NTP.IsEnabled = false;
            }

            // カメラから取得した日付が間違った場合はエラーアイコンを表示
            Control_TextBox_DayTime_TextChanged();

            // The date and time icons are refreshed first. Then the order matters: the NTP check
            // settles whether the address box is enabled, and the address check validates only if
            // it is.
            Control_ComboBox_DayTime_NTP_Check();
            Control_TextBox_DayTime_NTPServer_Check();
        }

        /// <summary>
        /// PC日時取り込み機能のチェックボックスのチェクス状態変化時
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント引数</param>
        private void Control_CheckBox_DayTime_From_PC_Click(object sender, RoutedEventArgs e)
        {
            // Click is raised by user interaction, not by setting IsChecked in code.
            this.Control_CheckBox_DayTime_From_PC_Checked();
        }

        /// <summary>
        /// 日付フィールド、時刻フィールドの値を変化する時、
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント引数</param>
        private void Control_TextBox_DayTime_Day_TextChanged(object sender, RoutedEventArgs e)
        {
            // Date and time are always revalidated together, because each check depends on the
            // enable state of both boxes.
            Control_TextBox_DayTime_TextChanged();
        }

        /// <summary>
        /// 時刻フィールドの値を変化する時
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント引数</param>
        private void Control_TextBox_DayTime_Time_TextChanged(object sender, RoutedEventArgs e)
        {
            Control_TextBox_DayTime_TextChanged();
        }

        /// <summary>
        /// コンボボックス変化時のイベント
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント引数</param>
        private void Control_ComboBox_DayTime_NTP_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A new address setting can change which fields need checking, so the enable state is
            // settled before the address is validated.
            Control_TextBox_DayTime_TextChanged();
            Control_ComboBox_DayTime_NTP_Check();
            Control_TextBox_DayTime_NTPServer_Check();
        }

        /// <summary>
        /// NTPサーバーアドレスフィールドの値を変化する時、
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント引数</param>
        private void Control_TextBox_DayTime_NTPServer_TextChanged(object sender, RoutedEventArgs e)
        {
            // Only shows or hides the icon here; CheckDialogParam uses the same check again before
            // saving.
            Control_TextBox_DayTime_NTPServer_Check();
        }

        /// <summary>
        /// PC日時取り込み機能のチェックボックスの有効を判断する
        /// </summary>
        private void Control_CheckBox_DayTime_From_PC_Checked()
        {
            // A checked box locks the date and time, because SaveParameter replaces them with the
            // PC clock. Unchecking reopens them only under DateTimeGetMethodCheckBox and otherwise
            // leaves them as they are. The icon refresh afterwards hides both icons once both
            // boxes are disabled.
            if (Control_CheckBox_DayTime_From_PC.IsChecked.Value)
            {
                Control_TextBox_DayTime_Day.IsEnabled = false;
                Control_TextBox_DayTime_Time.IsEnabled = false;
            }
            else
            {
                if (this.GetComboBoxValue(Control_ComboBox_DayTime_Method, this.canSetValueDialog.DataDictionary["bc01"]) == (int)CameraConfigurationResource.DateTimeGetMethod.DateTimeGetMethodCheckBox)
                {
                    Control_TextBox_DayTime_Day.IsEnabled = true;
                    Control_TextBox_DayTime_Time.IsEnabled = true;
                }
            }

            // カメラから取得した日付が間違った場合はエラーアイコンを表示
            Control_TextBox_DayTime_TextChanged();
        }

        /// <summary>
        /// 日付フィールド値のチェック
        /// </summary>
        /// <returns>チェック結果</returns>
        private bool Control_TextBox_DayTime_Day_Check()
        {
            // 日付、時刻が無効状態にはデータをチェックしない
            if (!Control_TextBox_DayTime_Day.IsEnabled && !Control_TextBox_DayTime_Time.IsEnabled)
            {
                // Validation is skipped only when both boxes are disabled. Every enable change in
                // this class sets both boxes together.
                return true;
            }

            // The pattern is unanchored and "." matches any character, so it only requires a run
            // shaped like "yyyy/MM/dd" somewhere in the text. The value itself is judged by
            // CheckData.CheckDayTimeStringDay, which receives the text without slashes, such as
            // "yyyyMMdd".
            Regex regex = new Regex("....\\/..\\/..");
            if (!regex.Match(Control_TextBox_DayTime_Day.Text).Success)
            {
                return false;
            }

            if (CheckData.CheckDayTimeStringDay(Control_TextBox_DayTime_Day.Text.Replace("/", "")))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// コンテンツ時刻フィールドの値のチェック
        /// </summary>
        /// <returns>チェック結果</returns>
        private bool Control_TextBox_DayTime_Time_Check()
        {
            // 日付、時刻が無効状態にはデータをチェックしない
            if (!Control_TextBox_DayTime_Day.IsEnabled && !Control_TextBox_DayTime_Time.IsEnabled)
            {
                return true;
            }

            // Any "xx:xx:xx" run passes this shape test. The text without colons, such as
            // "HHmmss", then goes to CheckData.CheckDayTimeStringTime.
            Regex regex = new Regex("..:..:..");
            if (!regex.Match(Control_TextBox_DayTime_Time.Text).Success)
            {
                return false;
            }

            if (CheckData.CheckDayTimeStringTime(Control_TextBox_DayTime_Time.Text.Replace(":", "")))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// フィールドお値は変わらないのチェック
        /// </summary>
        private void Control_TextBox_DayTime_TextChanged()
        {
            // Only sets the icons' visibility; whether saving is allowed is decided in
            // CheckDialogParam.
            if (!Control_TextBox_DayTime_Time_Check())
            {
                Control_Image_DayTime_Time_ErrorIcon.Visibility = Visibility.Visible;
            }
            else
            {
                Control_Image_DayTime_Time_ErrorIcon.Visibility = Visibility.Collapsed;
            }

            if (!Control_TextBox_DayTime_Day_Check())
            {
                Control_Image_DayTime_Day_ErrorIcon.Visibility = Visibility.Visible;
            }
            else
            {
                Control_Image_DayTime_Day_ErrorIcon.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// NTPサーバーアドレス取得設定より、取得方法
        /// </summary>
        private void Control_ComboBox_DayTime_NTP_Check()
        {
            // Only NTPSettingSetting can open the address box, and only when the method is NTP.
            // Under NTPSettingSetting with another method, the box keeps its state. The DHCP,
            // DHCPV6, OtherName and unmatched settings all lock it.
            switch (this.GetComboBoxValue(Control_ComboBox_DayTime_NTP, this.canSetValueDialog.DataDictionary["bc11"]))
            {
                case (int)CameraConfigurationResource.NTPAddereessSetting.NTPSettingSetting:
                    if (this.GetComboBoxValue(Control_ComboBox_DayTime_Method, this.canSetValueDialog.DataDictionary["bc01"]) == (int)CameraConfigurationResource.DateTimeGetMethod.DateTimeGetMethodNTP)//設定する
                    {
                        Control_TextBox_DayTime_NTPServer.IsEnabled = true;
                    }
                    break;

                case (int)CameraConfigurationResource.NTPAddereessSetting.NTPSettingDHCP:
                    Control_TextBox_DayTime_NTPServer.IsEnabled = false;
                    break;

                case (int)CameraConfigurationResource.NTPAddereessSetting.NTPSettingDHCPV6:
                    Control_TextBox_DayTime_NTPServer.IsEnabled = false;
                    break;

                case (int)CameraConfigurationResource.NTPAddereessSetting.NTPSettingOtherName:
                    Control_TextBox_DayTime_NTPServer.IsEnabled = false;
                    break;

                default:
                    Control_TextBox_DayTime_NTPServer.IsEnabled = false;
                    break;
            }

            //ないある場合
            if (this.Control_ComboBox_DayTime_NTP.Items.Count <= 1)
            {
                if (this.GetComboBoxValue(Control_ComboBox_DayTime_Method, this.canSetValueDialog.DataDictionary["bc01"]) == (int)CameraConfigurationResource.DateTimeGetMethod.DateTimeGetMethodNTP)
                {
                    Control_TextBox_DayTime_NTPServer.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// NTPサーバーアドレスフィールドのチェック
        /// </summary>
        /// <returns>チェック結果</returns>
        private bool Control_TextBox_DayTime_NTPServer_Check()
        {
            // The address is validated with CheckData.CheckAdminDataTypeHostString only when the
            // method is NTP and the box is enabled. In every other case the icon is hidden and the
            // field counts as valid.
            if ((this.GetComboBoxValue(Control_ComboBox_DayTime_Method, this.canSetValueDialog.DataDictionary["bc01"]) == (int)CameraConfigurationResource.DateTimeGetMethod.DateTimeGetMethodNTP))// NTPから設定
            {
                if ((Control_TextBox_DayTime_NTPServer.IsEnabled) && (!CheckData.CheckAdminDataTypeHostString(Control_TextBox_DayTime_NTPServer.Text)))
                {
                    Control_Image_DayTime_NTPServer_ErrorIcon.Visibility = Visibility.Visible;
                    return false;
                }
            }

            Control_Image_DayTime_NTPServer_ErrorIcon.Visibility = Visibility.Collapsed;
            return true;
        }

        /// <summary>
        /// カメラから取得した日付時刻によって、月、時番号、秒を区切り取る
        /// </summary>
        /// <param name="dayTime">カメラから取得した日付時刻</param>
        private void EditCameraDayTime(string dayTime)
        {
            try
            {
                // The camera value is URL-decoded. The first 8 characters become the date and the
                // last 6 the time, whatever lies between: "yyyyMMdd:HHmmss" gives "yyyy/MM/dd" and
                // "HH:mm:ss". A value shorter than 8 characters makes Substring throw, which is
                // reported and leaves both boxes unchanged.
                string cameraDayTimeString = HttpUtility.UrlDecode(dayTime);
                StringBuilder cameraDayString = new StringBuilder(cameraDayTimeString.Substring(0, 8));
                StringBuilder cameraTimeString = new StringBuilder(cameraDayTimeString.Substring(cameraDayTimeString.Length - 6, 6));

                // Separators are inserted from right to left, so the insert at 6 is done before
                // the insert at 4 would shift that position. The time is handled the same way, at
                // 4 then 2.
                cameraDayString.Insert(6, "/");
                cameraDayString.Insert(4, "/");
                cameraTimeString.Insert(4, ":");
                cameraTimeString.Insert(2, ":");
                Control_TextBox_DayTime_Day.Text = cameraDayString.ToString();
                Control_TextBox_DayTime_Time.Text = cameraTimeString.ToString();
            }
            catch (Exception ex)
            {
                ExceptionHandling.OnException(ex);
            }
        }

        /// <summary>
        /// カメラから取得したタイムゾーンでちょうど項目名称を返回
        /// </summary>
        /// <param name="cBox">ビューコントロールのComboBOX</param>
        /// <param name="timezone">カメラから取得したタイムゾーン</param>
        /// <param name="country">カメラから取得した国・地域。エラー時はnull</param>
        /// <returns>戻り値</returns>
        private int SetComboBoxItemValueTimeZone(ComboBox cBox, string timezone, string country)
        {
            try
            {
                int index = -1;

                // An empty offset, or one that fails to parse, yields -1, meaning no selection.
                if (timezone == "")
                {
                    return index;
                }

                double tempTimeZone = 0;
                if (!double.TryParse(timezone, Utils.TryParseStyle, Utils.CultureInfoUS, out tempTimeZone))
                {
                    return index;
                }

                // The offset becomes an unsigned count of hundredths of at least three digits,
                // with the sign as a separate flag. 9 gives "900" with "0_", -5.5 gives "-550"
                // stripped to "550" with "1_", and 0 gives "000" with "0_".
                string zoneTime = (tempTimeZone * 100).ToString("000", NumberFormatInfo.InvariantInfo);
                string negative = "0_";
                if (tempTimeZone < 0)
                {
                    negative = "1_";
                    zoneTime = zoneTime.Replace("-", "");
                }

                // A missing country is treated as country 0.
                if (string.IsNullOrEmpty(country))
                {
                    country = "0";
                }

                // Offset 9, country 3 and a tzType of value 2 build the key "TimeZone_2_0_900_3".
                string tzString = "_" + negative + zoneTime + "_" + country;
                string restrictionKey = "TimeZone_" + ((int)this.tzType).ToString() + tzString;

                // Combo entries are found by their resource display text, so the combo must hold
                // those same strings for a match.
                if (CameraConfigurationResource.ResourceDic.Keys.Contains(restrictionKey))
                {
                    index = this.GetComboBoxIndex(cBox, Utils.GetResourceString(CameraConfigurationResource.ResourceDic[restrictionKey]));
                }

                // When the tzType key is missing or its text is not in the combo, the same suffix
                // is retried under type 1, for example "TimeZone_1_0_900_3".
                if (index == -1)
                {
                    restrictionKey = "TimeZone_1" + tzString;
                    index = this.GetComboBoxIndex(cBox, Utils.GetResourceString(CameraConfigurationResource.ResourceDic[restrictionKey]));
                }

                return index;
            }
            catch (Exception ex)
            {
                // Any failure is reported and yields -1, which leaves the combo unselected.
                ExceptionHandling.OnException(ex);
                return -1;
            }
        }

        /// <summary>
        /// リモートレリーズから取得したタイムゾーンでComboBoxのインデックスを取得
        /// </summary>
        /// <param name="cBox">コンボボックス</param>
        /// <param name="dataset">リモートレリーズから取得したタイムゾーン＋国・地域</param>
        /// <returns>コンボボックスのインデックス（有効のインデックスは-1以上、無効の場合は-1）</returns>
        private int GetComboBoxItemValueTimeZone(ComboBox cBox, AdminDataSet dataset)
        {
            // Finds the restriction entry whose value equals the dataset's value, then selects the
            // combo entry showing that key's resource text. When no entry matches, First throws
            // and the bare catch returns -1 without reporting.
            try
            {
                // 取得できない場合はinvalid
                var target = dataset.RestrictionDictionary.First(
                    pair => (pair.Value == dataset.Value));

                // キー文字列を取得
                var restrictionKey = target.Key;

                return this.GetComboBoxIndex(cBox, Utils.GetResourceString(CameraConfigurationResource.ResourceDic[restrictionKey]));
            }
            catch
            {
                return -1;
            }
        }
        #endregion
    }
}
