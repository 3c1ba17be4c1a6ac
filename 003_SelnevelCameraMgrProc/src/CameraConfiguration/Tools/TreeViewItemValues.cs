/*
 * A WPF view-model for one configuration item in a tree. It wraps an AdminDataSet and exposes that
 * item's value, check flag and attribute letters as bindable properties for a text box, combo box,
 * check box or password box. Edits made through TextBoxValue, IsChecked and SelectedIndex are
 * written straight into the wrapped AdminDataSet, and PropertyChanged tells the bound view to
 * refresh. Attaching a Parent carries the reboot-icon state upward. Each of the Get...String
 * methods turns one attribute letter into a localized label.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Utils = Selnevel.CameraMgrProc.Utilities.Utils;

namespace Selnevel.CameraMgrProc.CameraConfiguration.Tools
{
    public class TreeViewItemValues : INotifyPropertyChanged
    {
        private TreeViewItemValues _parent = null;
        /// <summary>
        /// Set on a parent once any child with a reboot attribute is attached, and never cleared
        /// here, so a later child without that attribute cannot hide the parent's reboot icon
        /// again.
        /// </summary>
        private bool _hasRbootChild = false;
        public string ID { get; set; }
        public TreeViewItemValues Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                if(_parent == null && value != null)
                {
                    _parent = new TreeViewItemValues();
                }
                _parent = value;
                // IsRboot reads DataSet, so DataSet must be assigned before Parent for this to see
                // the attribute. A reboot child marks the parent and shows its icon. A non-reboot
                // child hides the parent's icon only while no reboot child has been seen.
                // Otherwise this item's own icon is hidden.
                if (IsRboot && null != Parent)
                {
                    Parent._hasRbootChild = true;
                    Parent.RebootIconVisibility = Visibility.Visible;
                }
                else if(null != Parent && !Parent._hasRbootChild)
                {
                    Parent.RebootIconVisibility = Visibility.Hidden;
                }
                else
                {
                    RebootIconVisibility = Visibility.Hidden;
                }
            }
        }

        private TreeViewItemNode<TreeViewItemValues> _child = null;
        /// <summary>
        /// Each assignment appends the value to a node collection rather than replacing it; the
        /// collection is created on the first non-null assignment, and the getter returns the whole
        /// collection.
        /// </summary>
        public TreeViewItemNode<TreeViewItemValues> Child
        {
            get
            {
                return _child;
            }
            set
            {
                if (_child == null && value != null)
                {
                    _child = new TreeViewItemNode<TreeViewItemValues>();
                }
                _child.Add(value);
            }
        }

        private TreeViewItemValues _childData = null;
        public TreeViewItemValues ChildData
        {
            get
            {
                return _childData;
            }
            set
            {
                if (_childData == null && value != null)
                {
                    _childData = new TreeViewItemValues();
                }
                _childData = value;
            }
        }
        private AdminDataSet _dataSet = null;
        public AdminDataSet DataSet
        {
            get
            {
                return _dataSet;
            }
            set
            {
                _dataSet = value;
                OnPropertyChanged("DataSet");
            }
        }
        public string DataName { get; set; }
        public string DataNameForSearch { get; set; }
        /// <summary>
        /// Reads and writes go straight through to DataSet.Value. Without a DataSet the getter
        /// yields an empty string, and the setter drops the value but still raises the
        /// notification.
        /// </summary>
        public string TextBoxValue
        {
            get
            {
                if (_dataSet != null)
                {
                    return _dataSet.Value;
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                if (_dataSet != null)
                {
                    _dataSet.Value = value;
                }
                OnPropertyChanged("TextBoxValue");
            }
        }
        public string DataType { get; set; }
        public string InitValue { get; set; }
        public List<ComboBoxItem> ComboItems { get; set; }

        private bool? _isChecked = false;
        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                // A null (indeterminate) state is stored for display but is not copied into
                // SetFlag.
                if (this._dataSet != null && value.HasValue)
                {
                    this._dataSet.SetFlag = value.Value;
                }
                OnPropertyChanged("IsChecked");
            }
        }
        public string DataPath { get; set; }
        public string DataPathForSearch { get; set; }
        public string MinValue { get; set; }
        public string MaxValue { get; set; }
        public string MaxDataSize { get; set; }
        public int MaxLength
        {
            get
            {
                // Gives the input length limit from the range and type strings. The first match
                // wins, so the tests are ordered from the most specific to the most general.
                if (!string.IsNullOrEmpty(MaxValue))
                {
                    // A "-" maximum with no data size falls back to the widest text of the type:
                    // 11 for int ("-2147483648"), 10 for uint ("4294967295"), or else 256.
                    if ("-" == MaxValue && string.IsNullOrEmpty(MaxDataSize))
                    {
                        if (DataType.StartsWith("int"))
                        {
                            int x = int.MinValue;
                            return x.ToString().Length;
                        }
                        else if (DataType.StartsWith("uint"))
                        {
                            uint x = uint.MaxValue;
                            return x.ToString().Length;
                        }
                        else
                        {
                            return 256;
                        }
                    }
                    else if (string.IsNullOrEmpty(MaxDataSize))
                    {
                        // Without a data size, the limit is the longer of the two bound strings.
                        // For example, MinValue "-100" and MaxValue "255" give 4.
                        return Math.Max(MaxValue.Length, MinValue == null ? 0 : MinValue.Length);
                    }
                    else
                    {
                        int maxLength = Convert.ToInt32(MaxDataSize);
                        if (DataType.StartsWith("hex") || DataType.StartsWith("hpass"))
                        {
                            // Doubled because these types are entered as two characters per byte.
                            // For example, MaxDataSize "4" gives 8.
                            maxLength = maxLength * 2;
                        }
                        if (DataType.Contains("<"))
                        {
                            int arrayCount = Convert.ToInt32(DataType.Substring(DataType.IndexOf("<") + 1, DataType.IndexOf(">") - (DataType.IndexOf("<") + 1)));
                            // A "<n>" suffix means n elements with one separator between each
                            // pair. For example, "hex<3>" with size 4 gives 8*3+2 = 26.
                            maxLength = maxLength * arrayCount + (arrayCount - 1);
                        }
                        return maxLength;
                    }
                }
                else if (DataType.StartsWith("uaccent"))
                {
                    //途中でdataFormatがnessesaryなため
                    int ascentDataMaxLength = 15;
                    int dotDataMaxLength = 15;
                    if(null != _dataSet && null != _dataSet.DataFomat)
                    {
                        // DataFomat is expected to hold two type names joined by "=". Each part is
                        // measured through a temporary AdminDataSet. Any other shape keeps both
                        // defaults of 15.
                        var array = _dataSet.DataFomat.Split('=');
                        if (array.Count() == 2)
                        {
                            AdminDataSet dataSetAscent = new AdminDataSet();
                            AdminDataSet dataSetDot = new AdminDataSet();

                            dataSetAscent.DataType = array[0];
                            dataSetDot.DataType = array[1];

                            ascentDataMaxLength = dataSetAscent.GetDataTypeMaxInt();
                            dotDataMaxLength = dataSetDot.GetDataTypeMaxInt();
                        }
                    }

                    // The two part widths plus one character between them. With the defaults this
                    // is 15+1+15 = 31, and "<2>" makes it 31*2+1 = 63.
                    int maxLength = ascentDataMaxLength + 1 + dotDataMaxLength;
                    if (DataType.Contains("<"))
                    {
                        int arrayCount = Convert.ToInt32(DataType.Substring(DataType.IndexOf("<") + 1, DataType.IndexOf(">") - (DataType.IndexOf("<") + 1)));
                        maxLength = maxLength * arrayCount + (arrayCount - 1);
                    }
                    return maxLength;
                }
                else if (DataType.StartsWith("inaddr6") ||
                    DataType.StartsWith("inaddrx") ||
                    DataType.StartsWith("mcaddrx"))
                {
                    return 39;
                }
                else if (DataType.StartsWith("inaddr"))
                {
                    return 15;
                }
                else
                {
                    return 256;
                }
            }
        }

        /// <summary>
        /// 設定不可を示すフラグ．
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                bool isEnable = true;   // デフォルトは書き込み不可
                // Without a DataSet the item counts as read-only. With one, it is read-only
                // exactly when Attribute lacks "W".
                if (this.DataSet != null)
                {
                    isEnable = !(DataSet.Attribute.Contains("W"));
                }
                return isEnable;
            }
        }
        /// <summary>
        /// 設定可を示すフラグ．
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                // The exact inverse of IsReadOnly, computed with the same "W" test.
                bool isReadOnly = true;   // デフォルトは誤って利用できないように触れない
                if (this.DataSet != null)
                {
                    isReadOnly = !(DataSet.Attribute.Contains("W"));
                }
                return !isReadOnly;//触れないであればfalse
            }
        }

        /// <summary>
        /// ComboBoxの選択を表す．設定可でパラメータが２つ以上あれば有効．
        /// </summary>
        public bool IsSelectable
        {
            get
            {
                bool isSelectable = true;
                // If either DataSet or ComboItems is missing, the result stays true. Otherwise the
                // item needs both the "W" attribute and at least two items to pick from.
                if (this.DataSet != null && this.ComboItems != null)
                {
                    //書き込みでき　かつ　パラメータが２つ以上であれば有効
                    isSelectable = (DataSet.Attribute.Contains("W") && this.ComboItems.Count > 1);
                }
                return isSelectable;
            }
        }
        public bool IsRboot
        {
            get
            {
                bool isRboot = false;   // デフォルトは再起動不要
                if (this.DataSet != null)
                {
                    // Either letter case of "B" marks a setting that needs a reboot;
                    // GetIsNeedRebootString uses the same test.
                    isRboot = (DataSet.Attribute.Contains("B") || DataSet.Attribute.Contains("b"));
                }
                return isRboot;
            }
        }
        public int SelectedIndex
        {
            get
            {
                // Stays -1 when there are no items or nothing matches. Once ComboItems is set,
                // _dataSet must be non-null, because it is read here without a check.
                int selectedIndex = -1;
                if (this.ComboItems != null)
                {
                    //リストの内容からタグにあう値を探す
                    for (int i = 0; i < this.ComboItems.Count; i++)
                    {
                        //TimeZone以外
                        if (TimeZoneOffset < 0)
                        {
                            if (_dataSet.Value == (string)this.ComboItems[i].Tag)
                            {
                                selectedIndex = i;
                                break;
                            }
                        }
                        //TimeZone
                        else
                        {
                            // Time-zone tags have the form "value_offset". Value is parsed with US
                            // culture and re-printed with invariant culture, which makes the form
                            // uniform. For example, Value "9.0" becomes "9", which matches the tag
                            // "9_0" when TimeZoneOffset is 0.
                            string dat = (string)this.ComboItems[i].Tag;
                            double val = 0.0;
                            if (double.TryParse(_dataSet.Value, Utils.TryParseStyle, Utils.CultureInfoUS, out val))
                            {
                                if ((val.ToString(CultureInfo.InvariantCulture.NumberFormat) == dat.Split('_')[0]) &&
                                    (TimeZoneOffset.ToString(CultureInfo.InvariantCulture.NumberFormat) == dat.Split('_')[1]))
                                {
                                    selectedIndex = i;
                                    break;
                                }
                            }
                            else
                            {
                                // An unparsable Value fails the same way on every pass, so the
                                // result stays -1.
                                selectedIndex = -1;
                            }
                        }
                    }
                }
                return selectedIndex;
            }

            set
            {
                if (this.ComboItems != null)
                {
                    //TimeZone以外
                    if (TimeZoneOffset < 0)
                    {
                        _dataSet.Value = (string)this.ComboItems[value].Tag;
                    }
                    //TimeZone
                    else
                    {
                        string dat = (string)this.ComboItems[value].Tag;
                        // A time-zone choice writes both halves back: the number goes to Value and
                        // the offset goes to TimeZoneOffset. This keeps the getter's two-part
                        // match consistent.
                        _dataSet.Value = dat.Split('_')[0];
                        TimeZoneOffset = Convert.ToInt32(dat.Split('_')[1]);
                    }
                    OnPropertyChanged("SelectedIndex");
                }
            }
        }
        public Visibility CheckBoxVisibility { get; set; }
        public Visibility PasswordBoxVisibility { get; set; }
        private string _passwordOriginal = string.Empty;
        public string PasswordOriginal
        {
            get
            {
                return _passwordOriginal;
            }
            set
            {
                _passwordOriginal = value;
                // Only the derived PasswordString is notified, because that is the text the view
                // shows for the password.
                OnPropertyChanged("PasswordString");
            }
        }
        private string _passwordNew = string.Empty;
        public string PasswordNew
        {
            get
            {
                return _passwordNew;
            }
            set
            {
                _passwordNew = value;
                OnPropertyChanged("PasswordString");
            }
        }
        public string PasswordString
        {
            get 
            {
                // Shows nothing unless the password box is visible. When an original password
                // exists and no new one has been typed, the resource text is shown. When a new one
                // has been typed, the text is one mark per character.
                if (Visibility.Visible != this.PasswordBoxVisibility)
                {
                    return string.Empty;
                }

                string str = Utils.GetResourceString("Other_NotUse_GeneralPassword");

                if (string.IsNullOrEmpty(PasswordOriginal))
                {
                    str = string.Empty;
                }

                if(!string.IsNullOrEmpty(PasswordNew))
                {
                    str = string.Empty;
                    // Builds the mark from code point 0x25CF. For example, a 5-character new
                    // password shows 5 marks.
                    Char dot = Convert.ToChar(Convert.ToInt32("25CF", 16));//●
                    string dotStr = dot.ToString();

                    for (int i = 0; i < PasswordNew.Length; i++)
                    {
                        str = str + dotStr;
                    }
                }

                //コンテクストメニューが開いているときは全部隠す
                if(this.IsContextMenuOpen)
                {
                    str = string.Empty;
                }
                return str;
            }
        }
        private bool _isContextMenuOpen = false;
        public bool IsContextMenuOpen
        {
            get
            {
                return _isContextMenuOpen;
            }
            set
            {
                _isContextMenuOpen = value;
                // Raises PasswordString so that opening the menu immediately blanks the shown
                // mask, and closing it brings the mask back.
                OnPropertyChanged("PasswordString");
            }
        }
        public Visibility TextBoxVisibility { get; set; }
        public Visibility ComboBoxVisibility { get; set; }
        public Visibility RebootIconVisibility { get; set; }
        public int TimeZoneOffset { get; set; }
        public ToolTip CheckBoxToolTip { get; set; }
        public bool IsStartingTextComposition { get; set; }

        public TreeViewItemValues()
        {
            // All state is set through Initialize, so every instance starts with the same
            // defaults.
            Initialize();
        }
        private void Initialize()
        {
            ID = string.Empty;
            DataSet = null;
            DataName = string.Empty;
            DataType = string.Empty;
            MinValue = string.Empty;
            MaxValue = string.Empty;
            MaxDataSize = string.Empty;
            InitValue = string.Empty;
            ComboItems = null;
            DataPath = string.Empty;
            // Goes through the property setter. DataSet is still null at this point, so no SetFlag
            // is written.
            IsChecked = false;
            DataNameForSearch = string.Empty;
            DataPathForSearch = string.Empty;
            CheckBoxToolTip = new ToolTip();
            // The tooltip exists from the start but stays collapsed until code shows it.
            CheckBoxToolTip.Visibility = Visibility.Collapsed;

            CheckBoxVisibility = Visibility.Visible;
            PasswordBoxVisibility = Visibility.Collapsed;
            TextBoxVisibility = Visibility.Collapsed;
            ComboBoxVisibility = Visibility.Collapsed;
            // -1 marks the item as not a time zone, which selects the plain tag-matching path in
            // SelectedIndex.
            TimeZoneOffset = -1;

            PasswordOriginal = string.Empty;
            PasswordNew = string.Empty;
            IsStartingTextComposition = false;

            IsContextMenuOpen = false;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Checked because nothing may be subscribed yet, as during Initialize.
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
        public string GetIsNotReadOnlyString()
        {
            // Empty without a DataSet. With one, it returns the enable or disable label for the
            // "W" attribute.
            string aStr = string.Empty;
            if(null != this.DataSet)
            {
                try
                {
                    if (this.DataSet.Attribute.Contains("W"))
                    {
                        aStr = Utils.GetResourceString("Other_CameraSetting_Enable");
                    }
                    else
                    {
                        aStr = Utils.GetResourceString("Other_CameraSetting_Disable");
                    }
                }
                catch { }
            }

            return aStr;
        }

        public string GetCanSetEmptyString()
        {
            string aStr = string.Empty;
            if (null != this.DataSet)
            {
                try
                {
                    // The "O" attribute selects the enable label, and its absence selects the
                    // disable label.
                    if (this.DataSet.Attribute.Contains("O"))
                    {
                        aStr = Utils.GetResourceString("Other_CameraSetting_Enable");
                    }
                    else
                    {
                        aStr = Utils.GetResourceString("Other_CameraSetting_Disable");
                    }
                }
                catch { }
            }

            return aStr;
        }

        public string GetIsRestoreDefaultString()
        {
            string aStr = string.Empty;
            if(null != this.DataSet)
            {
                try
                {
                    // Inverted sense: the presence of "P" yields the not-target label, and its
                    // absence yields the target label.
                    if (this.DataSet.Attribute.Contains("P"))
                    {
                        aStr = Utils.GetResourceString("Other_CameraSetting_NotTarget");
                    }
                    else
                    {
                        aStr = Utils.GetResourceString("Other_CameraSetting_Target");
                    }
                }
                catch { }
                
            }
            return aStr;
        }

        public string GetIsNeedRebootString()
        {
            string aStr = string.Empty;
            if (null != this.DataSet)
            {
                try
                {
                    if (this.DataSet.Attribute.Contains("B") || this.DataSet.Attribute.Contains("b"))
                    {
                        aStr = Utils.GetResourceString("Other_CameraSetting_Reboot");
                    }
                    else
                    {
                        aStr = Utils.GetResourceString("Other_CameraSetting_NoReboot");
                    }
                }
                catch { }
            }
            return aStr;
        }
    }
}
