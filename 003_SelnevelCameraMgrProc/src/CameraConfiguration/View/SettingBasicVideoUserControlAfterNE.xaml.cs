/*
 * Links the sixteen video-stream combo boxes, eight per tab, to property-code keys and moves
 * values between them and AdminDataDictionary objects. InitComboBox resets every box to one blank
 * entry, AddComboBoxItem fills the options through SetComboBox, UpdateDialogItem selects the
 * stored values, and SaveParameter writes the selections back. The combobox map and the inherited
 * canSetValueDialog, which holds the allowed values and restriction tables, are the state all of
 * these share. The selection handlers switch fields on and off, and SaveParameter records that
 * enabled state as each entry's SetFlag.
 */
using Selnevel.CameraMgrProc.CameraConfiguration.Tools;
using Selnevel.CameraMgrProc.Camera.Data;
using Selnevel.CameraMgrProc.Utilities.ExceptionHandling;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Selnevel.CameraMgrProc.CameraConfiguration.View
{
    /// <summary>
    /// SettingBasicVideoUserControlAfterNE.xaml の相互作用ロジック
    /// </summary>
    public partial class SettingBasicVideoUserControlAfterNE : SettingBasicUserControl
    {
        /// <summary>
        /// 設定画面項目のコントロール
        /// </summary>
        private Dictionary<string, ComboBox> combobox;

        /// <summary>
        /// 各動画項目の設定画面画面のComboBoxを、コードから触れるようにするためのコードを生成する。
        /// </summary>
        public SettingBasicVideoUserControlAfterNE()
        {
            // InitializeComponent must run first, because the named control fields read in the map
            // below are only assigned by it.
            InitializeComponent();
            // Keys pair a property code with a stream suffix, -0 for the first tab's boxes and -1
            // for the second. SaveParameter, AddComboBoxItem and UpdateDialogItem all walk this
            // map, and each key must exist in canSetValueDialog and in the dictionary passed in,
            // or the dictionary indexer throws KeyNotFoundException.
            combobox = new Dictionary<string, ComboBox>() {
            { "dc02-0",  Control_ComboBox_Video_Stream1_Compression_Method },
            { "dc22-0",  Control_ComboBox_Video_Stream1_Size },
            { "dc06-0",  Control_ComboBox_Video_Stream1_FrameRate },
            { "dc10-0", Control_ComboBox_Video_Stream1_Profile_H264 },
            { "dc08-0",  Control_ComboBox_Video_Stream1_BitrateControl },
            { "dc05-0",  Control_ComboBox_Video_Stream1_Level },
            { "dc09-0",  Control_ComboBox_Video_Stream1_Target_Max_BitRate },
            { "dc07-0",  Control_ComboBox_Video_Stream1_IFrame },
            { "dc02-1",  Control_ComboBox_Video_Stream2_Compression_Method },
            { "dc22-1",  Control_ComboBox_Video_Stream2_Size },
            { "dc06-1",  Control_ComboBox_Video_Stream2_FrameRate },
            { "dc10-1", Control_ComboBox_Video_Stream2_Profile_H264 },
            { "dc08-1",  Control_ComboBox_Video_Stream2_BitrateControl },
            { "dc05-1",  Control_ComboBox_Video_Stream2_Level },
            { "dc09-1",  Control_ComboBox_Video_Stream2_Target_Max_BitRate },
            { "dc07-1",  Control_ComboBox_Video_Stream2_IFrame } };
        }
        /// <summary>
        /// 動画設定画面のパラメータを保存する
        /// </summary>
        /// <param name="currentValueDialog">設定画面の現在値</param>
        public override void SaveParameter(ref AdminDataDictionary currentValueDialog)
        {
            // One try covers the whole loop, so an exception on any key skips every key after it,
            // while entries already written stay changed.
            try
            {

                // Dictionary<プロパティコード、コンバートデータクラス>を呼び込む
                Dictionary<string, AdminDataSet> canSetValueDictionary = this.canSetValueDialog.DataDictionary;
                // 引数で渡されたAdminDataDictionaryに入れる
                foreach (KeyValuePair<string, ComboBox> dc in combobox)
                {
                    // The two size boxes are saved as their displayed text instead of being
                    // converted through GetComboBoxValue.
                    if (dc.Key == "dc22-0" || dc.Key == "dc22-1")
                    {
                        if (dc.Value.SelectedIndex != -1)
                        {
                            // For a ComboBoxItem, ToString returns the type name, a colon and a
                            // space before the content, so that prefix is stripped to leave only
                            // the content; a plain string item, such as the blank one added by
                            // InitComboBox, comes back unchanged.
                            currentValueDialog.DataDictionary[dc.Key].Value = dc.Value.SelectedItem.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", "");
                        }
                        else
                        {
                            // With nothing selected (index -1) an empty string is stored, which
                            // avoids calling ToString on a null item.
                            currentValueDialog.DataDictionary[dc.Key].Value = "";
                        }
                    }
                    else
                    {
                        // Other boxes are turned back into a value by GetComboBoxValue, using the
                        // allowed-value entry with the same key.
                        currentValueDialog.DataDictionary[dc.Key].Value = GetComboBoxValue(dc.Value, canSetValueDictionary[dc.Key]).ToString();
                    }
                    // A box disabled by the selection handlers is recorded with SetFlag false; for
                    // example, the level box of a stream whose bitrate control evaluates to 0 is
                    // saved as not set.
                    currentValueDialog.DataDictionary[dc.Key].SetFlag = dc.Value.IsEnabled;
                }
            }
            catch (Exception e)
            {
                // 例外発生時の処理を呼び出す
                ExceptionHandling.OnException(e);
            }
        }
        /// <summary>
        /// 各項目のコンボボックスにデフォルトで空欄を追加（その値はnullではなく""なのでカメラはメニューは追加されずに通常どおり動く）
        /// </summary>
        public override void InitComboBox()
        {
            try
            {
                // コンボボックスの初期Indexの決定
                int index = 0;
                // When an index changes, setting SelectedIndex raises the handlers on the stream-1
                // compression box and both bitrate-control boxes. The compression handler copies
                // its index onto the stream-2 compression box, which this list reaches and resets
                // afterwards.
                List<ComboBox> comboBoxList = new List<ComboBox>() { Control_ComboBox_Video_Stream1_Compression_Method, Control_ComboBox_Video_Stream1_Size, Control_ComboBox_Video_Stream1_FrameRate, Control_ComboBox_Video_Stream1_Profile_H264, Control_ComboBox_Video_Stream1_BitrateControl, Control_ComboBox_Video_Stream1_Level, Control_ComboBox_Video_Stream1_Target_Max_BitRate, Control_ComboBox_Video_Stream1_IFrame, Control_ComboBox_Video_Stream2_Compression_Method, Control_ComboBox_Video_Stream2_Size, Control_ComboBox_Video_Stream2_FrameRate, Control_ComboBox_Video_Stream2_Profile_H264, Control_ComboBox_Video_Stream2_BitrateControl, Control_ComboBox_Video_Stream2_Level, Control_ComboBox_Video_Stream2_Target_Max_BitRate, Control_ComboBox_Video_Stream2_IFrame };
                foreach (ComboBox cb in comboBoxList)
                {
                    // コンボボックスの初期化
                    cb.Items.Clear();
                    // Each box is left with a single blank string item, selected at index 0
                    // because index stays 0; the handlers' default branches treat index 0 as this
                    // blank item.
                    cb.Items.Add("");
                    cb.SelectedIndex = index;
                }
            }
            catch (Exception e)
            {
                // 例外発生時の処理を呼び出す
                ExceptionHandling.OnException(e);
            }
        }
        /// <summary>
        /// コンボボックスに値を入れる。
        /// </summary>
        public override void AddComboBoxItem(AdminDataDictionary currentValueDialog)
        {
            try
            {
                // Items for each box come from SetComboBox, keyed by the property code from the
                // map.
                foreach (KeyValuePair<string, ComboBox> dc in combobox)
                {
                    SetComboBox(dc.Value, dc.Key);
                }
            }
            catch (Exception e)
            {
                // 例外発生時の処理を呼び出す
                ExceptionHandling.OnException(e);
            }
        }
        /// <summary>
        /// コンボボックスのアイテムの決定
        /// </summary>
        /// <param name="currentValueDialog">設定画面の現在値</param>
        public override void UpdateDialogItem(ref AdminDataDictionary currentValueDialog)
        {
            try
                {
                    Dictionary<string, AdminDataSet> dictionary = currentValueDialog.DataDictionary;
                    foreach (KeyValuePair<string, ComboBox> dc in combobox)
                    {
                        // The restriction table must be copied onto the current entry before
                        // SetComboBoxItemValue runs, because that method looks up the displayed
                        // key through data.RestrictionDictionary.
                        dictionary[dc.Key].RestrictionDictionary = canSetValueDialog.DataDictionary[dc.Key].RestrictionDictionary;
                        // When the index changes, this assignment fires the compression and
                        // bitrate handlers, so enabled state and label visibility follow the
                        // loaded values; -1 leaves the box with no selection.
                        dc.Value.SelectedIndex = SetComboBoxItemValue(dc.Value, dictionary[dc.Key]);
                    }
                }

            catch (Exception e)
            {
                // 例外発生時の処理を呼び出す
                ExceptionHandling.OnException(e);
            }
        }
        /// <summary>
        /// コンボボックスのアイテムに値を入れる
        /// </summary>
        /// <param name="cBox">コンボボックスのインスタンス</param>
        /// <param name="data">変換したデータ</param>
        /// <returns></returns>
        public override int SetComboBoxItemValue(ComboBox cBox, AdminDataSet data)
        {

            try
            {
                // With a restriction table, the stored value is matched against the table's
                // values, and the key of the first match is looked up by GetComboBoxIndex. For
                // example, a table mapping "A" to "1" and "B" to "2" with a stored value "2" gives
                // key "B". If nothing matches, First throws InvalidOperationException, which is
                // caught below and gives -1.
                if (data.RestrictionDictionary.Count >= 1)
                {
                    string key = data.RestrictionDictionary.First(x => x.Value == data.Value).Key;
                    return GetComboBoxIndex(cBox, key);
                }
                else if (!string.IsNullOrEmpty(data.Value))
                {
                    // Without restrictions the stored value is used directly as the item index, so
                    // "3" selects the fourth item; a non-numeric value makes int.Parse throw
                    // FormatException, which also ends in -1.
                    return int.Parse(data.Value);
                }
                else
                {
                    // A null or empty value gives -1, meaning no selection.
                    return -1;
                }
            }
            catch (Exception e)
            {
                // 例外発生時の処理を呼び出す
                ExceptionHandling.OnException(e);
                // Errors are reported and turned into -1, so the caller still gets a usable
                // SelectedIndex that clears the box.
                return -1;
            }
        }
        /// <summary>
        /// 初期化作業
        /// </summary>
        public override void ControlLoaded()
        {
        }

        /// <summary>
        /// 動画設定のSelectTabのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_TabControl_Video_Stream1_2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //ビデオストリーム１が選択された時
            if (Control_TabControl_Video_Stream1_2_Select.SelectedIndex == 0)
            {
                // Hidden, unlike Collapsed, keeps the panel's layout space. A selected index other
                // than 0 or 1 leaves both panels as they are.
                Control_StackPanel_Video_Stream1_Select.Visibility = Visibility.Visible;
                Control_StackPanel_Video_Stream2_Select.Visibility = Visibility.Hidden;
            }
            //ビデオストリーム２が選択された時
            if (Control_TabControl_Video_Stream1_2_Select.SelectedIndex == 1)
            {
                Control_StackPanel_Video_Stream1_Select.Visibility = Visibility.Hidden;
                Control_StackPanel_Video_Stream2_Select.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 圧縮方式変更時のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_ComboBox_Video_Stream1_Compression_Method_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The stream-1 compression value returned by GetComboBoxValue drives both H.264
            // profile boxes: value 1 enables them and value 2 disables them. After the switch, the
            // stream-2 compression box is forced to the same index; that box has no handler, so
            // the copy does not cascade.
            switch (GetComboBoxValue(Control_ComboBox_Video_Stream1_Compression_Method, canSetValueDialog.DataDictionary["dc02-0"]))
            {
                case 1:
                    Control_ComboBox_Video_Stream1_Profile_H264.IsEnabled = true;
                    //Main800対応（タブレット）
                    Control_ComboBox_Video_Stream2_Profile_H264.IsEnabled = true;
                    break;
                case 2:
                    Control_ComboBox_Video_Stream1_Profile_H264.IsEnabled = false;
                    //Main800対応（タブレット）
                    Control_ComboBox_Video_Stream2_Profile_H264.IsEnabled = false;
                    break;
                default:
                    // For any other value, only the blank item at index 0 re-enables both profile
                    // boxes; any other index leaves their state unchanged.
                    if (Control_ComboBox_Video_Stream1_Compression_Method.SelectedIndex == 0)
                    {
                        Control_ComboBox_Video_Stream1_Profile_H264.IsEnabled = true;
                        //Main800対応（タブレット）
                        Control_ComboBox_Video_Stream2_Profile_H264.IsEnabled = true;
                    }
                    break;
            }
            //Main800対応（タブレット）
            Control_ComboBox_Video_Stream2_Compression_Method.SelectedIndex = Control_ComboBox_Video_Stream1_Compression_Method.SelectedIndex;
        }
        /// <summary>
        /// ビットレート制御方式変更時のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_ComboBox_Video_Stream1_BitrateControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // One target/maximum bitrate box serves two labels, and Collapsed removes the unused
            // label from the layout so the visible one stays in place. Value 0 disables the level
            // box, 1 disables the bitrate box, and 2 switches to the maximum label. In each case
            // the disabled box is later saved with SetFlag false.
            switch (GetComboBoxValue(Control_ComboBox_Video_Stream1_BitrateControl, canSetValueDialog.DataDictionary["dc08-0"]))
            {
                case 0:
                    Control_ComboBox_Video_Stream1_Level.IsEnabled = false;
                    Control_Label_Video_Stream1_BitRate.Visibility = Visibility.Visible;
                    Control_Label_Video_Stream1_Max_BitRate.Visibility = Visibility.Collapsed;
                    Control_ComboBox_Video_Stream1_Target_Max_BitRate.IsEnabled = true;
                    break;
                case 1:
                    Control_ComboBox_Video_Stream1_Level.IsEnabled = true;
                    Control_Label_Video_Stream1_BitRate.Visibility = Visibility.Visible;
                    Control_Label_Video_Stream1_Max_BitRate.Visibility = Visibility.Collapsed;
                    Control_ComboBox_Video_Stream1_Target_Max_BitRate.IsEnabled = false;
                    break;
                case 2:
                    Control_ComboBox_Video_Stream1_Level.IsEnabled = true;
                    Control_Label_Video_Stream1_BitRate.Visibility = Visibility.Collapsed;
                    Control_Label_Video_Stream1_Max_BitRate.Visibility = Visibility.Visible;
                    Control_ComboBox_Video_Stream1_Target_Max_BitRate.IsEnabled = true;
                    break;
                default:
                    // Other values change nothing unless the blank item at index 0 is selected,
                    // which enables both boxes and shows the target label.
                    if (Control_ComboBox_Video_Stream1_BitrateControl.SelectedIndex == 0)
                    {
                        Control_ComboBox_Video_Stream1_Level.IsEnabled = true;
                        Control_Label_Video_Stream1_BitRate.Visibility = Visibility.Visible;
                        Control_Label_Video_Stream1_Max_BitRate.Visibility = Visibility.Collapsed;
                        Control_ComboBox_Video_Stream1_Target_Max_BitRate.IsEnabled = true;
                    }
                    break;
            }
        }
        /// <summary>
        /// ビットレート制御方式変更時のイベント（テーブル用）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_ComboBox_Video_Stream2_BitrateControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same rules as the stream-1 handler, applied to the stream-2 boxes through the dc08-1
            // allowed values. Unlike compression, the two streams' bitrate settings are not
            // mirrored.
            switch (GetComboBoxValue(Control_ComboBox_Video_Stream2_BitrateControl, canSetValueDialog.DataDictionary["dc08-1"]))
            {
                case 0:
                    Control_ComboBox_Video_Stream2_Level.IsEnabled = false;
                    Control_Label_Video_Stream2_BitRate.Visibility = Visibility.Visible;
                    Control_Label_Video_Stream2_Max_BitRate.Visibility = Visibility.Collapsed;
                    Control_ComboBox_Video_Stream2_Target_Max_BitRate.IsEnabled = true;
                    break;
                case 1:
                    Control_ComboBox_Video_Stream2_Level.IsEnabled = true;
                    Control_Label_Video_Stream2_BitRate.Visibility = Visibility.Visible;
                    Control_Label_Video_Stream2_Max_BitRate.Visibility = Visibility.Collapsed;
                    Control_ComboBox_Video_Stream2_Target_Max_BitRate.IsEnabled = false;
                    break;
                case 2:
                    Control_ComboBox_Video_Stream2_Level.IsEnabled = true;
                    Control_Label_Video_Stream2_BitRate.Visibility = Visibility.Collapsed;
                    Control_Label_Video_Stream2_Max_BitRate.Visibility = Visibility.Visible;
                    Control_ComboBox_Video_Stream2_Target_Max_BitRate.IsEnabled = true;
                    break;
                default:
                    if (Control_ComboBox_Video_Stream2_BitrateControl.SelectedIndex == 0)
                    {
                        Control_ComboBox_Video_Stream2_Level.IsEnabled = true;
                        Control_Label_Video_Stream2_BitRate.Visibility = Visibility.Visible;
                        Control_Label_Video_Stream2_Max_BitRate.Visibility = Visibility.Collapsed;
                        Control_ComboBox_Video_Stream2_Target_Max_BitRate.IsEnabled = true;
                    }
                    break;
            }
        }
    }
}
