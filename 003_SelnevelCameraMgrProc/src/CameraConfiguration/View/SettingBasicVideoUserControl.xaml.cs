/*
 * Shows and saves a camera's video settings as combo boxes, each tied to a data key through the
 * combobox map. AddComboBoxItem fills each box from the allowed values in canSetValueDialog.
 * UpdateDialogItem selects the entry that matches each current value. SaveParameter writes the
 * chosen values and enabled states back into the caller's AdminDataDictionary. InitComboBox resets
 * every box to one empty entry at index 0, which the selection handlers and ComboBoxNoItems rely
 * on. The handlers keep boxes linked: the size set refills both streams' size lists, the
 * second-stream choice shows or hides its tab, and each bit-rate mode enables either bit rate or
 * quality.
 */
using Selnevel.CameraMgrProc.Camera.Data;
using Selnevel.CameraMgrProc.CameraConfiguration.Tools;
using Selnevel.CameraMgrProc.Utilities.ExceptionHandling;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Selnevel.CameraMgrProc.CameraConfiguration.View
{
    /// <summary>
    /// SettingBasicVideoUserControl.xaml 的互動邏輯
    /// </summary>
    public partial class SettingBasicVideoUserControl : SettingBasicUserControl
    {
        /// <summary>
        /// Maps each data key to the combo box that shows it. SaveParameter, AddComboBoxItem and
        /// UpdateDialogItem all walk this map. A key listed here must therefore exist in both
        /// canSetValueDialog and the current dictionary, or the indexer throws and the rest of that
        /// pass is skipped.
        /// </summary>
        Dictionary<string, ComboBox> combobox;// 新建list，用以換取objectName

        public SettingBasicVideoUserControl()
        {
            // Must run before the map below is built, because it assigns the named controls; built
            // earlier, the map would hold nulls.
            InitializeComponent();

            combobox = new Dictionary<string, ComboBox>()
            {
                { "dp00", Control_ComboBox_Video_SizeSet },
                { "dh10", Control_ComboBox_Video_H264_1_2 },
                { "dh00-0", Control_ComboBox_Video_H264_1_BitControl },
                { "dh01-0", Control_ComboBox_Video_H264_1_Level },
                { "dh02-0", Control_ComboBox_Video_H264_1_BitRate },
                { "dh03-0", Control_ComboBox_Video_H264_1_Size },
                { "dh04-0", Control_ComboBox_Video_H264_1_FrameRate },
                { "dh05-0", Control_ComboBox_Video_H264_1_IFrame },
                { "dh00-1", Control_ComboBox_Video_H264_2_BitControl },
                { "dh01-1", Control_ComboBox_Video_H264_2_Level },
                { "dh02-1", Control_ComboBox_Video_H264_2_BitRate },
                { "dh03-1", Control_ComboBox_Video_H264_2_Size },
                { "dh04-1", Control_ComboBox_Video_H264_2_FrameRate },
                { "dh05-1", Control_ComboBox_Video_H264_2_IFrame }
            };
        }

        #region 事件
        /// <summary>
        /// 按下[OK]時執行，儲存所有設定值
        /// </summary>
        public override void SaveParameter(ref AdminDataDictionary currentValueDialog)
        {
            try
            {
                var canSetValueDictionary = canSetValueDialog.DataDictionary;
                foreach (var keyValuePair in combobox)
                {
                    // Each value is the box's choice turned into a number through the key's
                    // allowed values and stored as text; for example, picking the entry whose
                    // allowed value is 1 stores "1".
                    currentValueDialog.DataDictionary[keyValuePair.Key].Value = GetComboBoxValue(keyValuePair.Value, canSetValueDictionary[keyValuePair.Key]).ToString();
                    // SetFlag follows IsEnabled. Boxes disabled by the bit-control handlers (bit
                    // rate under VBR, quality under CBR) or locked by ComboBoxNoItems are
                    // therefore saved as not set.
                    currentValueDialog.DataDictionary[keyValuePair.Key].SetFlag = keyValuePair.Value.IsEnabled;
                }
                // dh05 is not in the map. It takes the first stream's I-frame choice, converted
                // through dh05's own allowed values.
                currentValueDialog.DataDictionary["dh05"].Value = GetComboBoxValue(Control_ComboBox_Video_H264_1_IFrame, canSetValueDictionary["dh05"]).ToString();
                currentValueDialog.DataDictionary["dh05"].SetFlag = Control_ComboBox_Video_H264_1_IFrame.IsEnabled;

                // The second tab is Hidden when the second stream is off. In that case every -1
                // key is flagged as not set, overriding the enabled states the loop above copied.
                if (Control_TabItem_Setting_H264_1_2_Select_2.Visibility != System.Windows.Visibility.Visible)
                {
                    currentValueDialog.DataDictionary["dh03-1"].SetFlag = false;
                    currentValueDialog.DataDictionary["dh00-1"].SetFlag = false;
                    currentValueDialog.DataDictionary["dh01-1"].SetFlag = false;
                    currentValueDialog.DataDictionary["dh02-1"].SetFlag = false;
                    currentValueDialog.DataDictionary["dh04-1"].SetFlag = false;
                    currentValueDialog.DataDictionary["dh05-1"].SetFlag = false;
                }
            }
            catch (Exception ex)
            {
                // A key lookup or conversion that throws ends the save here; keys written earlier
                // in the loop keep their new values.
                ExceptionHandling.OnException(ex);
            }
        }

        public override void InitComboBox()
        {
            try
            {
                // Stays 0, so every box ends with its empty entry selected.
                int index = 0;
                var comboBoxList = new List<ComboBox>()
                {
                    Control_ComboBox_Video_SizeSet,
                    Control_ComboBox_Video_H264_1_2,
                    Control_ComboBox_Video_H264_1_Size,
                    Control_ComboBox_Video_H264_1_BitControl,
                    Control_ComboBox_Video_H264_1_BitRate,
                    Control_ComboBox_Video_H264_1_FrameRate,
                    Control_ComboBox_Video_H264_1_IFrame,
                    Control_ComboBox_Video_H264_1_Level,
                    Control_ComboBox_Video_H264_2_Size,
                    Control_ComboBox_Video_H264_2_BitControl,
                    Control_ComboBox_Video_H264_2_Level,
                    Control_ComboBox_Video_H264_2_BitRate,
                    Control_ComboBox_Video_H264_2_FrameRate,
                    Control_ComboBox_Video_H264_2_IFrame,
                };
                foreach (var cBox in comboBoxList)
                {
                    // Leaves one empty entry at index 0; when AddComboBoxItem runs later, the real
                    // choices are appended after it and start at index 1.
                    cBox.Items.Clear();
                    cBox.Items.Add("");
                    // Setting the index raises each box's SelectionChanged handler. The size-set
                    // handler returns early for this lone empty entry, and the other handlers have
                    // branches for SelectedIndex 0.
                    cBox.SelectedIndex = index;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.OnException(ex);
            }
        }

        /// <summary>
        /// 根據canSetValueDialog的Dictionary，去把ComboBox塞值進去
        /// </summary>
        public override void AddComboBoxItem(AdminDataDictionary currentValueDialog)
        {
            try
            {
                foreach (var keyValuePair in combobox)
                {
                    // SetComboBox appends the key's allowed values to its box, then locks the box
                    // if it is left with at most one real choice.
                    SetComboBox(keyValuePair.Value, keyValuePair.Key);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.OnException(ex);
            }
        }

        /// <summary>
        /// 根據AdminDataDictionary的DataDictionary，更新 SettingBasicVideoUserControl 對應 ComboBox 的值。
        /// </summary>
        /// <param name="currentValueDialog"></param>
        public override void UpdateDialogItem(ref AdminDataDictionary currentValueDialog)
        {
            try
            {
                var dictionary = currentValueDialog.DataDictionary;
                foreach (var keyValuePair in combobox)
                {
                    // Copies the allowed values from canSetValueDialog first, because
                    // SetComboBoxItemValue looks up display text in the current entry's own
                    // RestrictionDictionary. The copy also carries entries that SetComboBox or
                    // ComboBoxNoItems added.
                    dictionary[keyValuePair.Key].RestrictionDictionary = canSetValueDialog.DataDictionary[keyValuePair.Key].RestrictionDictionary;
                    // Setting SelectedIndex raises the linked handlers, so the size lists, the
                    // second tab and the bit-rate boxes follow the loaded values.
                    keyValuePair.Value.SelectedIndex = SetComboBoxItemValue(keyValuePair.Value, dictionary[keyValuePair.Key]);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.OnException(ex);
            }
        }

        /// <summary>
        /// 取得ComboBox對應int
        /// </summary>
        /// <returns></returns>
        public override int SetComboBoxItemValue(ComboBox cBox, AdminDataSet data)
        {
            try
            {
                if (data.RestrictionDictionary.Count >= 1)
                {
                    // Finds the display text whose allowed value equals the stored value. For
                    // example, with {"VBR":"0","CBR":"1"} and Value "1" it takes "CBR", and
                    // GetComboBoxIndex gives that entry's position. If nothing matches, First
                    // throws and the catch returns -1.
                    var keyVal = System.Linq.Enumerable.First(data.RestrictionDictionary, x => x.Value == data.Value).Key;
                    return GetComboBoxIndex(cBox, keyVal);
                }
                else if (!string.IsNullOrEmpty(data.Value))
                {
                    // Without allowed values, the stored text is used as the index itself, so "3"
                    // selects the fourth entry; non-numeric text throws and ends in -1.
                    return int.Parse(data.Value);
                }
                // -1 leaves the box with nothing selected.
                return -1;
            }
            catch (Exception ex)
            {
                ExceptionHandling.OnException(ex);
                return -1;
            }
        }

        /// <summary>
        /// Overall Control 設定好後做連動(主要在解決顯示問題)，由next preview -> ControlLoaded()，及SettingBasicAdvance -> ControlLoaded()
        /// </summary>
        public override void ControlLoaded()
        {

        }
        /// <summary>
        /// 連動 H264(1) (2) Select 內的 Size 行為
        /// </summary>
        private void Control_ComboBox_Video_SizeSet_SelectedIndex(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Returns while the box holds only InitComboBox's empty entry or nothing is
                // selected, so resets and clears don't rebuild the size lists.
                if (Control_ComboBox_Video_SizeSet.Items.Count <= 1 || Control_ComboBox_Video_SizeSet.SelectedValue == null)
                {
                    return;
                }

                var dictionary = canSetValueDialog.DataDictionary;
                var dp00 = dictionary["dp00"];
                // The chosen size set as its allowed value; the switch below uses it to pick a
                // group of sizes.
                var dp00Value = GetComboBoxValue(Control_ComboBox_Video_SizeSet, dp00);

                // Both streams take their size names from dh03-0's allowed values.
                var dh03_0 = dictionary["dh03-0"];
                // Indexes are saved before clearing, since Clear drops the selection. Restoring
                // them keeps the same position in the new list; for example, index 2 then picks
                // the second size of the new set.
                var Control_ComboBox_Video_H264_1_Size_SelectedIndex = Control_ComboBox_Video_H264_1_Size.SelectedIndex;
                var Control_ComboBox_Video_H264_2_Size_SelectedIndex = Control_ComboBox_Video_H264_2_Size.SelectedIndex;
                Control_ComboBox_Video_H264_1_Size.Items.Clear();
                Control_ComboBox_Video_H264_2_Size.Items.Clear();

                // Each case adds the empty entry, then the three sizes whose allowed values belong
                // to that set: 1 to 3 for set 0, 7 to 9 for set 1, and 4 to 6 for set 2. A set
                // value outside 0 to 2 leaves both lists empty. If dh03-0 has no key with one of
                // these values, First throws and the catch stops the rebuild partway.
                switch (dp00Value)
                {
                    case 0:
                        {
                            Control_ComboBox_Video_H264_1_Size.Items.Add("");
                            Control_ComboBox_Video_H264_1_Size.Items.Add(System.Linq.Enumerable.First(dh03_0.RestrictionDictionary, x => x.Value == "1").Key);
                            Control_ComboBox_Video_H264_1_Size.Items.Add(System.Linq.Enumerable.First(dh03_0.RestrictionDictionary, x => x.Value == "2").Key);
                            Control_ComboBox_Video_H264_1_Size.Items.Add(System.Linq.Enumerable.First(dh03_0.RestrictionDictionary, x => x.Value == "3").Key);
                            Control_ComboBox_Video_H264_2_Size.Items.Add("");
                            Control_ComboBox_Video_H264_2_Size.Items.Add(System.Linq.Enumerable.First(dh03_0.RestrictionDictionary, x => x.Value == "1").Key);
                            Control_ComboBox_Video_H264_2_Size.Items.Add(System.Linq.Enumerable.First(dh03_0.RestrictionDictionary, x => x.Value == "2").Key);
                            Control_ComboBox_Video_H264_2_Size.Items.Add(System.Linq.Enumerable.First(dh03_0.RestrictionDictionary, x => x.Value == "3").Key);
                        }
                        break;

                    // ComboBoxNoItems assigns set 1 when dh03-0's first key is "320 x 180" or
                    // "320x180", so such a camera lists the sizes with values 7, 8 and 9.
                    case 1:
                        {
                            Control_ComboBox_Video_H264_1_Size.Items.Add("");
                            Control_ComboBox_Video_H264_1_Size.Items.Add(System.Linq.Enumerable.First(dh03_0.RestrictionDictionary, x => x.Value == "7").Key);
                            Control_ComboBox_Video_H264_1_Size.Items.Add(System.Linq.Enumerable.First(dh03_0.RestrictionDictionary, x => x.Value == "8").Key);
                            Control_ComboBox_Video_H264_1_Size.Items.Add(System.Linq.Enumerable.First(dh03_0.RestrictionDictionary, x => x.Value == "9").Key);
                            Control_ComboBox_Video_H264_2_Size.Items.Add("");
                            Control_ComboBox_Video_H264_2_Size.Items.Add(System.Linq.Enumerable.First(dh03_0.RestrictionDictionary, x => x.Value == "7").Key);
                            Control_ComboBox_Video_H264_2_Size.Items.Add(System.Linq.Enumerable.First(dh03_0.RestrictionDictionary, x => x.Value == "8").Key);
                            Control_ComboBox_Video_H264_2_Size.Items.Add(System.Linq.Enumerable.First(dh03_0.RestrictionDictionary, x => x.Value == "9").Key);
                        }
                        break;

                    case 2:
                        {
                            Control_ComboBox_Video_H264_1_Size.Items.Add("");
                            Control_ComboBox_Video_H264_1_Size.Items.Add(System.Linq.Enumerable.First(dh03_0.RestrictionDictionary, x => x.Value == "4").Key);
                            Control_ComboBox_Video_H264_1_Size.Items.Add(System.Linq.Enumerable.First(dh03_0.RestrictionDictionary, x => x.Value == "5").Key);
                            Control_ComboBox_Video_H264_1_Size.Items.Add(System.Linq.Enumerable.First(dh03_0.RestrictionDictionary, x => x.Value == "6").Key);
                            Control_ComboBox_Video_H264_2_Size.Items.Add("");
                            Control_ComboBox_Video_H264_2_Size.Items.Add(System.Linq.Enumerable.First(dh03_0.RestrictionDictionary, x => x.Value == "4").Key);
                            Control_ComboBox_Video_H264_2_Size.Items.Add(System.Linq.Enumerable.First(dh03_0.RestrictionDictionary, x => x.Value == "5").Key);
                            Control_ComboBox_Video_H264_2_Size.Items.Add(System.Linq.Enumerable.First(dh03_0.RestrictionDictionary, x => x.Value == "6").Key);
                        }
                        break;
                }
                Control_ComboBox_Video_H264_1_Size.SelectedIndex = Control_ComboBox_Video_H264_1_Size_SelectedIndex;
                Control_ComboBox_Video_H264_2_Size.SelectedIndex = Control_ComboBox_Video_H264_2_Size_SelectedIndex;
            }
            catch (Exception ex)
            {
                ExceptionHandling.OnException(ex);
            }
        }
        /// <summary>
        /// 連動Select tabControll 提供給使用者的操作介面顯示隱藏
        /// </summary>
        private void Control_ComboBox_Video_H264_1_2_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Reads the second-stream choice as its allowed value from dh10. Value 1 hides the
            // second tab and switches to the first, so a hidden tab is never left selected; value
            // 2 shows the second tab.
            var Control_ComboBox_Video_H264_1_2_SelectedIndex = GetComboBoxValue(Control_ComboBox_Video_H264_1_2, canSetValueDialog.DataDictionary["dh10"]);
            switch (Control_ComboBox_Video_H264_1_2_SelectedIndex)
            {
                case 1:
                    Control_TabItem_Setting_H264_1_2_Select_2.Visibility = System.Windows.Visibility.Hidden;
                    Control_TabControl_Video_H264_1_2_Select.SelectedIndex = 0;
                    return;

                case 2:
                    Control_TabItem_Setting_H264_1_2_Select_2.Visibility = System.Windows.Visibility.Visible;
                    return;
            }
            // Reached for any other value; the empty entry at index 0 shows the second tab again.
            if (Control_ComboBox_Video_H264_1_2.SelectedIndex == 0)
            {
                Control_TabItem_Setting_H264_1_2_Select_2.Visibility = System.Windows.Visibility.Visible;
            }
        }
        //連動tabControll的顯示
        private void Control_TabControl_Video_H264_1_2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Does nothing until canSetValueDialog is assigned, since the tab selection can change
            // before any data is loaded.
            if (canSetValueDialog == null)
            {
                return;
            }

            //H264_1 
            if (Control_TabControl_Video_H264_1_2_Select.SelectedIndex == 0)
            {
                // Only the selected stream's panel is shown. The other is Hidden rather than
                // Collapsed, so it keeps its layout space.
                Control_StackPanel_Video_H264_1_Select.Visibility = System.Windows.Visibility.Visible;
                Control_StackPanel_Video_H264_2_Select.Visibility = System.Windows.Visibility.Hidden;
            }
            //H264_2
            if (Control_TabControl_Video_H264_1_2_Select.SelectedIndex == 1)
            {
                Control_StackPanel_Video_H264_1_Select.Visibility = System.Windows.Visibility.Hidden;
                Control_StackPanel_Video_H264_2_Select.Visibility = System.Windows.Visibility.Visible;
            }
        }
        /// <summary>
        /// 連動Level 和 BitRate 提供給使用者的操作介面顯示隱藏
        /// </summary>
        private void Control_ComboBox_Video_H264_1_BitControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Bit-rate mode 0 (VBR) disables the target bit rate and enables quality; mode 1 (CBR)
            // does the reverse. Because SaveParameter saves IsEnabled as SetFlag, only the active
            // setting is sent as set.
            var Control_ComboBox_Video_H264_1_BitControl_SelectedIndex = GetComboBoxValue(Control_ComboBox_Video_H264_1_BitControl, canSetValueDialog.DataDictionary["dh00-0"]);
            switch (Control_ComboBox_Video_H264_1_BitControl_SelectedIndex)
            {
                case 0: //VBR
                    Control_ComboBox_Video_H264_1_BitRate.IsEnabled = false;
                    Control_ComboBox_Video_H264_1_Level.IsEnabled = true;
                    break;

                case 1: //CBR
                    Control_ComboBox_Video_H264_1_BitRate.IsEnabled = true;
                    Control_ComboBox_Video_H264_1_Level.IsEnabled = false;
                    break;

                default:
                    // For any other value, only the empty entry at index 0 enables both boxes;
                    // otherwise their states stay as they were.
                    if (Control_ComboBox_Video_H264_1_BitControl.SelectedIndex == 0)
                    {
                        Control_ComboBox_Video_H264_1_BitRate.IsEnabled = true;
                        Control_ComboBox_Video_H264_1_Level.IsEnabled = true;
                    }
                    break;
            }
        }

        private void Control_ComboBox_Video_H264_2_BitControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same rule as the first stream's handler, applied to dh00-1 and the second stream's
            // bit rate and quality boxes.
            var Control_ComboBox_Video_H264_2_BitControl_SelectedIndex = GetComboBoxValue(Control_ComboBox_Video_H264_2_BitControl, canSetValueDialog.DataDictionary["dh00-1"]);
            switch (Control_ComboBox_Video_H264_2_BitControl_SelectedIndex)
            {
                case 0: //VBR
                    Control_ComboBox_Video_H264_2_BitRate.IsEnabled = false;
                    Control_ComboBox_Video_H264_2_Level.IsEnabled = true;
                    break;

                case 1: //CBR
                    Control_ComboBox_Video_H264_2_BitRate.IsEnabled = true;
                    Control_ComboBox_Video_H264_2_Level.IsEnabled = false;
                    break;

                default:
                    if (Control_ComboBox_Video_H264_2_BitControl.SelectedIndex == 0)
                    {
                        Control_ComboBox_Video_H264_2_BitRate.IsEnabled = true;
                        Control_ComboBox_Video_H264_2_Level.IsEnabled = true;
                    }
                    break;
            }
        }


        protected override void SetComboBox(ComboBox box, string setName)
        {
            try
            {
                // Keys absent from the allowed values get no entries and go straight to
                // ComboBoxNoItems, which locks the box.
                if (!canSetValueDialog.DataDictionary.ContainsKey(setName))
                {
                    ComboBoxNoItems(box);
                    return;
                }
                AdminDataSet adminDataSet = canSetValueDialog.DataDictionary[setName];

                if (adminDataSet != null && adminDataSet.RestrictionDictionary.Count >= 1) 
                {
                    // Adds one ComboBoxItem per allowed-value key, in the dictionary's order. Each
                    // item is named after the box with its position appended, for example
                    // Control_ComboBox_Video_H264_1_Size_0.
                    for (int i = 0; i <= adminDataSet.RestrictionDictionary.Count - 1; i++)
                    {
                        box.Items.Add(new ComboBoxItem
                        {
                            Name = string.Format(box.Name + "_{0}", i),
                            Content = System.Linq.Enumerable.ToList(adminDataSet.RestrictionDictionary.Keys)[i],
                            HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left,
                            VerticalContentAlignment = System.Windows.VerticalAlignment.Center
                        });
                    }
                }
                else if (adminDataSet != null && adminDataSet.DataType.StartsWith("int") && adminDataSet.Name.StartsWith("dh01"))
                {
                    // For int dh01 keys that have no allowed values, builds the range from the
                    // data type's limits. Each number is recorded as its own allowed value so
                    // later lookups by value work; for example, limits 1 and 5 give entries and
                    // allowed values "1" to "5".
                    for (int i = adminDataSet.GetDataTypeMinInt(); i <= adminDataSet.GetDataTypeMaxInt(); i++)
                    {
                        adminDataSet.RestrictionDictionary.Add(i.ToString(), i.ToString());
                        box.Items.Add(new ComboBoxItem
                        {
                            Name = string.Format(box.Name + "_{0}", i),
                            Content = i.ToString(),
                            HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left,
                            VerticalContentAlignment = System.Windows.VerticalAlignment.Center
                        });
                    }
                }

                // Runs for every key; ComboBoxNoItems changes nothing when the box has more than
                // two entries.
                ComboBoxNoItems(box);
            }
            catch (Exception ex)
            {
                ExceptionHandling.OnException(ex);
            }
        }

        /// <summary>
        /// 若comboBox只有兩個Item，且該Item為無時，將其Enable設為false，並將選中項selectedIndex設為1
        /// </summary>
        /// <param name="box"></param>
        private void ComboBoxNoItems(ComboBox box)
        {
            //資料異常處理
            if (box.Items.Count <= 2)
            {
                // With at most two entries, which means at most one real choice after
                // InitComboBox's empty entry, the size-set box gets one entry derived from
                // dh03-0's first size name.
                if (box == Control_ComboBox_Video_SizeSet)
                {
                    var dp00 = canSetValueDialog.DataDictionary["dp00"];
                    var dh03_0 = canSetValueDialog.DataDictionary["dh03-0"];
                    if (dh03_0.RestrictionDictionary.Keys.Count > 0)
                    {
                        // The first size name picks both the entry text, in the same spacing
                        // style, and the set value 0, 1 or 2 that the size-set handler switches
                        // on. For example, "480x270" adds "1920x1080 / 960x540 / 480x270" with
                        // value "2".
                        switch (System.Linq.Enumerable.ToList(dh03_0.RestrictionDictionary.Keys)[0])
                        {
                            case "320 x 240":
                                if (!dp00.RestrictionDictionary.ContainsKey("1280 x 960 / 640 x 480 / 320 x 240"))
                                {
                                    box.Items.Add("1280 x 960 / 640 x 480 / 320 x 240");
                                    dp00.RestrictionDictionary.Add("1280 x 960 / 640 x 480 / 320 x 240", "0");
                                }
                                // Returning here leaves the size-set box enabled with its
                                // selection unchanged, skipping the steps below that lock it.
                                return;

                            case "320x240":
                                if (!dp00.RestrictionDictionary.ContainsKey("1280x960 / 640x480 / 320x240"))
                                {
                                    box.Items.Add("1280x960 / 640x480 / 320x240");
                                    dp00.RestrictionDictionary.Add("1280x960 / 640x480 / 320x240", "0");
                                }
                                return;

                            case "320 x 180":
                                if (!dp00.RestrictionDictionary.ContainsKey("1280 x 720 / 640 x 360 / 320 x 180"))
                                {
                                    box.Items.Add("1280 x 720 / 640 x 360 / 320 x 180");
                                    dp00.RestrictionDictionary.Add("1280 x 720 / 640 x 360 / 320 x 180", "1");
                                }
                                return;

                            case "320x180":
                                if (!dp00.RestrictionDictionary.ContainsKey("1280x720 / 640x360 / 320x180"))
                                {
                                    box.Items.Add("1280x720 / 640x360 / 320x180");
                                    dp00.RestrictionDictionary.Add("1280x720 / 640x360 / 320x180", "1");
                                }
                                return;

                            case "480 x 270":
                                if (!dp00.RestrictionDictionary.ContainsKey("1920 x 1080 / 960 x 540 / 480 x 270"))
                                {
                                    box.Items.Add("1920 x 1080 / 960 x 540 / 480 x 270");
                                    dp00.RestrictionDictionary.Add("1920 x 1080 / 960 x 540 / 480 x 270", "2");
                                }
                                return;

                            case "480x270":
                                // The ContainsKey check means a second pass adds neither a
                                // duplicate box entry nor a duplicate key, which Add would reject.
                                if (!dp00.RestrictionDictionary.ContainsKey("1920x1080 / 960x540 / 480x270"))
                                {
                                    box.Items.Add("1920x1080 / 960x540 / 480x270");
                                    dp00.RestrictionDictionary.Add("1920x1080 / 960x540 / 480x270", "2");
                                }
                                return;

                            default:
                                // An unrecognized first size name disables the first stream's
                                // frame rate and I-frame boxes; the size-set box is then locked
                                // below.
                                Control_ComboBox_Video_H264_1_FrameRate.IsEnabled = Control_ComboBox_Video_H264_1_IFrame.IsEnabled = false;
                                break;
                        }
                    }
                    else
                    {
                        // The same happens when dh03-0 has no sizes at all.
                        Control_ComboBox_Video_H264_1_FrameRate.IsEnabled = Control_ComboBox_Video_H264_1_IFrame.IsEnabled = false;
                    }
                }
                if (box == Control_ComboBox_Video_H264_1_2)
                {
                    // A second-stream box with at most one choice hides the second tab, so
                    // SaveParameter then flags every -1 key as not set.
                    Control_TabItem_Setting_H264_1_2_Select_2.Visibility = System.Windows.Visibility.Hidden;
                }
                // Locks the box and selects index 1, the first entry after the empty one; setting
                // the index raises the box's SelectionChanged handler.
                box.IsEnabled = false;
                box.SelectedIndex = 1;
            }
        }

        #endregion 事件
    }
}
