/*
 * Filters the camera list rows against terms typed into an editable combo box and keeps a
 * most-recent list of those terms in the registry. FilterControl reads the box on Apply into one
 * FilterInfo instance that it reuses, splitting the text into plain text terms and "start-end"
 * IPv4 ranges. It then raises FilterRunEvent with that instance, and the handler is expected to
 * call IsSucceedSearchInCameraValue for each row with the visible columns. That method combines
 * IsSucceedSearchByStr and IsSucceedSearchByIPv4Address according to Format. Clear empties both
 * lists and raises the same event, so every row passes again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Win32;

using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.Log;

namespace Selnevel.CameraMgr.CameraListCtrl.View
{
    /// <summary>
    /// フィルター処理情報
    /// </summary>
    public class FilterInfo
    {
        /// <summary>
        /// フィルタリングする文字列のリスト
        /// リストになっているのは複数の文字列でフィルタリングするため
        /// </summary>
        public List<string> SearchStrList { get; set; }

        /// <summary>
        /// 大文字小文字を区別してフィルタリングするかどうか
        /// </summary>
        public bool MatchCase { get; set; }

        /// <summary>
        /// フィルタリングの対象となるIPアドレス範囲
        /// </summary>
        public List<List<System.Net.IPAddress>> IPv4AddressRangeList { get; set; }

        /// <summary>
        /// フィルタフォーマットの設定
        /// </summary>
        public FilterFormat Format { get; set; }

        /// <summary>
        /// フィルタフォーマットの定義
        /// </summary>
        public enum FilterFormat
        {
            /// <summary>
            /// 未設定
            /// </summary>
            None = -1,

            /// <summary>
            /// filterのいずれかを含む
            /// </summary>
            ContainsAny = 0,

            /// <summary>
            /// filterの全てを含む
            /// </summary>
            ContainsAll = 1,

            /// <summary>
            /// filterで完全一致
            /// </summary>
            PerfectMatch = 2
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FilterInfo()
        {
            // Empty lists and Format None make IsSucceedSearchInCameraValue pass every row until
            // GetFilterValue fills them.
            this.SearchStrList = new List<string>();
            this.MatchCase = false;
            this.IPv4AddressRangeList = new List<List<System.Net.IPAddress>>();
            this.Format = FilterFormat.None;
        }

        /// <summary>
        /// カメラリストのアイテムのフィルタ結果取得
        /// </summary>
        /// <param name="camValue">カメラ情報</param>
        /// <param name="columnList">カメラリスト列情報</param>
        /// <returns>true:表示, false:非表示</returns>
        public bool IsSucceedSearchInCameraValue(CameraListView.CameraListValues camValue, List<GridViewColumn> columnList)
        {
            // With no text terms and no IP ranges there is nothing to test, so the row is shown;
            // this is the state after Clear.
            if (this.SearchStrList.Count == 0 && this.IPv4AddressRangeList.Count == 0)
            {
                return true;
            }

            bool ans = true;

            // For ContainsAny a text hit returns true at once, and a miss falls through to the IP
            // ranges. For ContainsAll a text miss returns false at once, and a hit still needs the
            // IP check. PerfectMatch and None return the text result directly.
            if (this.SearchStrList.Count > 0)
            {
                if (this.IsSucceedSearchByStr(camValue, columnList))
                {
                    ans = true;
                    if (this.Format == FilterFormat.ContainsAll)
                    {
                        //何もしない
                    }
                    else
                    {
                        return ans;
                    }
                }
                else
                {
                    ans = false;
                    if (this.Format == FilterFormat.ContainsAny)
                    {
                        //何もしない
                    }
                    else
                    {
                        return ans;
                    }
                }
            }

            // Reached for ContainsAll after a text hit, for ContainsAny after a text miss, or when
            // there are no text terms. ContainsAll returns false on an IP miss, while ContainsAny
            // keeps ans false and returns it below.
            if (this.IPv4AddressRangeList.Count > 0)
            {
                if (this.IsSucceedSearchByIPv4Address(camValue))
                {
                    ans = true;
                    if (this.Format == FilterFormat.ContainsAll)
                    {
                        //何もしない
                    }
                    else
                    {
                        return ans;
                    }
                }
                else
                {
                    ans = false;
                    if (this.Format == FilterFormat.ContainsAll)
                    {
                        return ans;
                    }
                    else
                    {
                        //何もしない
                    }
                }
            }
            return ans;
        }

        /// <summary>
        /// 文字列検索のフィルタ結果取得
        /// </summary>
        /// <param name="camValue">カメラ情報</param>
        /// <param name="columnList">カメラリスト列情報</param>
        /// <returns>true:表示, false:非表示</returns>
        public bool IsSucceedSearchByStr(CameraListView.CameraListValues camValue, List<GridViewColumn> columnList)
        {
            // Starts true, so an empty term list passes; callers only reach here when
            // SearchStrList has entries.
            bool ans = true;

            try
            {
                // ContainsAll stops with false at the first term that matches no column.
                // ContainsAny stops with true at the first term that matches. PerfectMatch holds a
                // single term, so it breaks after one test either way.
                foreach (var searchStr in this.SearchStrList)
                {
                    string filterValue = string.Empty;
                    string groupName = string.Empty;    //camValue.GroupName
                    string cameraName = string.Empty;   //camValue.CameraName
                    string cameraStatus = string.Empty; //camValue.CameraStatus
                    string settingStatus= string.Empty; //camValue.SettingStatus
                    string ip = string.Empty;           //camValue.IPV4Address
                    string autoIp = string.Empty;       //camValue.AutoIP
                    string modelName = string.Empty;    //camValue.ModelName
                    string firmVersion = string.Empty;  //camValue.FirmVersion
                    string serialNumber = string.Empty; //camValue.SerialNumber
                    string macAddress = string.Empty;   //camValue.MacAddress
                    string notes = string.Empty;        //camValue.Notes
                    string ipv6Address = string.Empty;  //camValue.IPv6Address
                    string portNum = string.Empty;      //camValue.PortNum
                    string user = string.Empty;         //camValue.User

                    // Without MatchCase both the term and every field are lowered for each term,
                    // so "ONLINE" and "online" compare equal.
                    if (!this.MatchCase)
                    {
                        //大文字小文字を区別しない（すべてを小文字に変換して比較）
                        filterValue = searchStr.ToLower();
                        groupName = camValue.GroupName.ToLower();
                        cameraName = camValue.CameraName.ToLower();
                        cameraStatus = camValue.CameraStatusString.ToLower();
                        settingStatus = camValue.SettingStatusString.ToLower();
                        ip = camValue.IPv4Address.ToLower();
                        autoIp = camValue.AutoIP.ToLower();
                        modelName = camValue.ModelNameString.ToLower();
                        firmVersion = camValue.FirmVersionString.ToLower();
                        serialNumber = camValue.SerialNumber.ToLower();
                        macAddress = camValue.MacAddress.ToLower();
                        notes = camValue.Notes.ToLower();
                        ipv6Address = camValue.IPv6Address.ToLower();
                        portNum = camValue.PortNum.ToLower();
                        user = camValue.User.ToLower();
                    }
                    else
                    {
                        //大文字小文字を区別する（すべてを小文字に変換しない）
                        filterValue = searchStr;
                        groupName = camValue.GroupName;
                        cameraName = camValue.CameraName;
                        cameraStatus = camValue.CameraStatusString;
                        settingStatus = camValue.SettingStatusString;
                        ip = camValue.IPv4Address;
                        autoIp = camValue.AutoIP;
                        modelName = camValue.ModelNameString;
                        firmVersion = camValue.FirmVersionString;
                        serialNumber = camValue.SerialNumber;
                        macAddress = camValue.MacAddress;
                        notes = camValue.Notes;
                        ipv6Address = camValue.IPv6Address;
                        portNum = camValue.PortNum;
                        user = camValue.User;
                    }
                    #region GroupName
                    // A field counts only when it contains the term and the column whose header
                    // Uid names that field is in columnList. A hit in a column that is not listed
                    // is ignored. An empty term, such as PerfectMatch with a blank box, is
                    // contained in every field, so any listed column matches.
                    if (groupName.Contains(filterValue) && columnList.FirstOrDefault(x => ((UIElement)x.Header).Uid == "GroupName") != null
                        || cameraName.Contains(filterValue) && columnList.FirstOrDefault(x => ((UIElement)x.Header).Uid == "CameraName") != null
                        || cameraStatus.Contains(filterValue) && columnList.FirstOrDefault(x => ((UIElement)x.Header).Uid == "CameraStatus") != null
                        || settingStatus.Contains(filterValue) && columnList.FirstOrDefault(x => ((UIElement)x.Header).Uid == "SettingStatus") != null
                        || ip.Contains(filterValue) && columnList.FirstOrDefault(x => ((UIElement)x.Header).Uid == "IPv4Address") != null
                        || autoIp.Contains(filterValue) && columnList.FirstOrDefault(x => ((UIElement)x.Header).Uid == "AutoIP") != null
                        || modelName.Contains(filterValue) && columnList.FirstOrDefault(x => ((UIElement)x.Header).Uid == "ModelName") != null
                        || firmVersion.Contains(filterValue) && columnList.FirstOrDefault(x => ((UIElement)x.Header).Uid == "FirmVersion") != null
                        || serialNumber.Contains(filterValue) && columnList.FirstOrDefault(x => ((UIElement)x.Header).Uid == "SerialNumber") != null
                        || macAddress.Contains(filterValue) && columnList.FirstOrDefault(x => ((UIElement)x.Header).Uid == "MacAddress") != null
                        || notes.Contains(filterValue) && columnList.FirstOrDefault(x => ((UIElement)x.Header).Uid == "Notes") != null
                        || ipv6Address.Contains(filterValue) && columnList.FirstOrDefault(x => ((UIElement)x.Header).Uid == "IPv6Address") != null
                        || portNum.Contains(filterValue) && columnList.FirstOrDefault(x => ((UIElement)x.Header).Uid == "PortNum") != null
                        || user.Contains(filterValue) && columnList.FirstOrDefault(x => ((UIElement)x.Header).Uid == "User") != null)
                    #endregion
                    {
                        ans = true;
                        if (this.Format == FilterFormat.ContainsAll)
                        {
                            //何もしない
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        ans = false;
                        if (this.Format == FilterFormat.ContainsAny)
                        {
                            //何もしない
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Any exception in the loop, for example from a null field or a header that is not a
            // UIElement, ends the search with ans as it stood.
            return ans;
        }

        /// <summary>
        /// IPアドレス検索のフィルタ結果取得
        /// </summary>
        /// <param name="camValue">カメラ情報</param>
        /// <returns>true:表示, false:非表示</returns>
        public bool IsSucceedSearchByIPv4Address(CameraListView.CameraListValues camValue)
        {
            bool ans = true;

            try
            {
                // A camera without an IPv4 address never falls in a range, whatever the format.
                if (string.IsNullOrEmpty(camValue.IPv4Address))
                {
                    return false;
                }
                foreach (var camIp in this.IPv4AddressRangeList)
                {
                    // Each entry is the two-item list {start, end} built by GetFilterValue.
                    var ipStart = camIp[0];
                    var ipEnd = camIp[1];

                    // ConvertIPAddress returns the IPAddress.None instance itself on failure, and
                    // this check skips such entries.
                    if (ipStart != System.Net.IPAddress.None && ipEnd != System.Net.IPAddress.None)
                    {
                        bool tempResult = true;
                        string[] orgIp = camValue.IPv4Address.Split('.');
                        string[] startIp = ipStart.ToString().Split('.');
                        string[] endIp = ipEnd.ToString().Split('.');
                        string ipStr = string.Empty;
                        string ipsStr = string.Empty;
                        string ipeStr = string.Empty;
                        orgIp.ToList().ForEach(x => { ipStr += $"{Convert.ToInt32(x.ToString()):D3}"; });
                        startIp.ToList().ForEach(x => { ipsStr += $"{Convert.ToInt32(x.ToString()):D3}"; });
                        endIp.ToList().ForEach(x => { ipeStr += $"{Convert.ToInt32(x.ToString()):D3}"; });

                        // Twelve digits exceed Int32, hence Int64; a part that is not a number
                        // throws and is caught below.
                        var iOrgIp = Convert.ToInt64(ipStr);
                        var iStartIp = Convert.ToInt64(ipsStr);
                        var iEndIp = Convert.ToInt64(ipeStr);

                        if (iOrgIp < iStartIp || iOrgIp > iEndIp)
                        {
                            tempResult = false;
                        }

                        // Ranges combine the same way as text terms: ContainsAll needs every
                        // range, while ContainsAny stops at the first range that holds the
                        // address.
                        if (tempResult)
                        {
                            ans = true;
                            if (this.Format == FilterFormat.ContainsAll)
                            {
                                //何もしない
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            ans = false;
                            if (this.Format == FilterFormat.ContainsAny)
                            {
                                //何もしない
                            }
                            else
                            {
                                break;
                            }

                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // An exception from a part that is not a number returns ans as it stood; with no
            // usable ranges the loop never runs and the result is true.
            return ans;
        }

    }

    /// <summary>
    /// FilterControl.xaml の相互作用ロジック
    /// </summary>
    public partial class FilterControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Subscribers receive the shared filterInfo instance, which the next Apply or Clear
        /// mutates in place.
        /// </summary>
        public delegate void FilterRunEventHandler(FilterInfo filterInfo);
        public event FilterRunEventHandler FilterRunEvent;
        /// <summary>
        /// Created once and refilled by GetFilterValue or emptied by ClearFilterValue; it is never
        /// replaced.
        /// </summary>
        private FilterInfo filterInfo;
        private const string REGISTRY_RECENT_FILTERING = "RecentFiltering";

        /// <summary>
        /// Holds the combo box SelectedIndex seen at the last text change, so the TextChanged
        /// handler can tell typing apart from picking an item.
        /// </summary>
        private int currentIndex = -1;

        public FilterControl()
        {
            InitializeComponent();
            // Must exist before any button event, because both GetFilterValue and Filter use it.
            this.filterInfo = new FilterInfo();
            //前回フィルタリング文字列の読み込み
            LoadRecentFilteringFromRegistry();
            //フィルター条件はデフォルトで[を含む]にしておく
            Control_ComboBox_FilterFormat.SelectedIndex = 0;
            //フィルター解除ボタンを使用不可にしておく
            Control_Button_FilterClear.IsEnabled = false;

            currentIndex = -1;
        }

        #region ボタンイベント
        /// <summary>
        /// フィルター適用ボタンクリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_FilterApply_Click(object sender, RoutedEventArgs e)
        {
            // Disabled during the run so a second click cannot start a filter pass before this one
            // finishes.
            this.Control_Button_FilterApply.IsEnabled = false;

            //マウスカーソル（待ち）を表示
            Cursor oldCursol = this.Cursor;
            this.Cursor = Cursors.Wait;
            // Pumps pending messages so the wait cursor appears before the work, which runs on the
            // UI thread.
            System.Windows.Forms.Application.DoEvents();

            // Reads the box before the history is reordered below, so the terms come from the text
            // the user applied.
            this.GetFilterValue();

            var filterString = this.Control_ComboBox_SearchStr.Text;    //フィルタリング文字列を取得
            // Only a non-empty text is kept in the history and enables Clear; a blank Apply still
            // runs the filter and, for ContainsAny or ContainsAll, passes every row.
            if (!String.IsNullOrEmpty(filterString))
            {
                //フィルタリング文字列保持
                if (this.Control_ComboBox_SearchStr.Items.Contains(filterString))
                {
                    // Index 0 means the term is already first, so nothing moves.
                    int i = this.Control_ComboBox_SearchStr.Items.IndexOf(filterString);
                    if (i > 0)
                    {//先頭以外、既存の文字列の場合、先頭に移動する
                        this.Control_ComboBox_SearchStr.Items.RemoveAt(i);
                        this.Control_ComboBox_SearchStr.Items.Insert(0, filterString);
                        // Set again after the move so the edit box still shows the applied term.
                        this.Control_ComboBox_SearchStr.Text = filterString;
                    }
                }
                else
                {
                    this.Control_ComboBox_SearchStr.Items.Insert(0, filterString);
                }
                //最大件数を超えていたら、末尾の文字列を削除
                if (this.Control_ComboBox_SearchStr.Items.Count > 10)
                {
                    // At most one entry is added per Apply, so dropping index 10 keeps the history
                    // at ten entries.
                    this.Control_ComboBox_SearchStr.Items.RemoveAt(10);
                }

                // Saved on every non-empty Apply, so the reordered list survives a restart.
                SaveRecentFilteringToRegistry();
                this.Control_Button_FilterClear.IsEnabled = true;
            }
            else
            {
                this.Control_Button_FilterClear.IsEnabled = false;
            }

            // Raises FilterRunEvent so the list applies the new filterInfo.
            this.Filter();

            //待機中・・・を解除
            System.Windows.Forms.Application.DoEvents();

            //マウスカーソルを元に戻す
            this.Cursor = oldCursol;

            this.Control_Button_FilterApply.IsEnabled = true;
        }

        /// <summary>
        /// フィルター解除ボタンクリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_FilterClear_Click(object sender, RoutedEventArgs e)
        {
            //マウスカーソル（待ち）を表示
            Cursor oldCursol = this.Cursor;
            this.Cursor = Cursors.Wait;

            // Emptying both lists makes every row pass; Format and MatchCase are left as the user
            // set them.
            this.ClearFilterValue();

            System.Windows.Forms.Application.DoEvents();

            // Raises the event with the emptied filterInfo so all rows show again.
            this.Filter();

            System.Windows.Forms.Application.DoEvents();

            //マウスカーソルを元に戻す
            this.Cursor = oldCursol;

        }

        #endregion

        #region その他
        /// <summary>
        /// フィルター値未設定初期化
        /// </summary>
        private void ClearFilterValue()
        {
            this.filterInfo.SearchStrList.Clear();
            this.filterInfo.IPv4AddressRangeList.Clear();
            this.Control_ComboBox_SearchStr.Text = string.Empty;
            // Resets currentIndex with the selection so the next keystroke is treated as typing.
            this.Control_ComboBox_SearchStr.SelectedIndex = currentIndex = -1;

            //フィルター解除ボタンを使用不可にしておく
            this.Control_Button_FilterClear.IsEnabled = false;
        }

        /// <summary>
        /// フィルター実行
        /// </summary>
        public void Filter()
        {
            // Without a subscriber, Apply and Clear change filterInfo but nothing is filtered.
            if (this.FilterRunEvent != null)
            {
                this.FilterRunEvent(this.filterInfo);
            }
        }

        /// <summary>
        /// フィルター情報からの値取得
        /// </summary>
        private void GetFilterValue()
        {
            // Both lists are cleared first because filterInfo is reused and would otherwise
            // collect terms from earlier runs.
            this.filterInfo.SearchStrList.Clear();
            this.filterInfo.IPv4AddressRangeList.Clear();
            this.filterInfo.Format = FilterInfo.FilterFormat.None;

            // The combo box order maps straight onto the enum: 0 ContainsAny, 1 ContainsAll, 2
            // PerfectMatch; no selection gives -1, None, which adds no terms and so passes every
            // row.
            this.filterInfo.Format = (FilterInfo.FilterFormat)this.Control_ComboBox_FilterFormat.SelectedIndex;
            this.filterInfo.MatchCase = this.Control_ToggleButton_MatchCase.IsChecked.Value;

            string searchStr = this.Control_ComboBox_SearchStr.Text;
            switch (this.filterInfo.Format)
            {
                case FilterInfo.FilterFormat.ContainsAny:
                case FilterInfo.FilterFormat.ContainsAll:
                    // Outer spaces are trimmed only for the split formats; PerfectMatch keeps the
                    // text exactly as typed.
                    searchStr = searchStr.TrimStart();
                    searchStr = searchStr.TrimEnd();

                    var searchStrList = new List<string>(searchStr.Split(new char[] { ' ', '　' }, StringSplitOptions.RemoveEmptyEntries));  //必須

                    foreach (var s in searchStrList)
                    {
                        System.Net.IPAddress start;
                        System.Net.IPAddress end;

                        if (IsValidIPFilterSetting(s, out start, out end))
                        {
                            this.filterInfo.IPv4AddressRangeList.Add(new List<System.Net.IPAddress>() { start, end });
                        }
                        else
                        {
                            this.filterInfo.SearchStrList.Add(s);
                        }
                    }
                    break;

                // The whole text becomes a single term, with no IP range parsing.
                case FilterInfo.FilterFormat.PerfectMatch:
                    this.filterInfo.SearchStrList.Add(searchStr);
                    break;
            }
        }

        private void Control_ComboBox_SearchStr_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only changes from the combo box inner TextBox are handled; other sources are
            // ignored.
            var txtChg = e.OriginalSource as TextBox;
            if (txtChg != null)
            {
                ((ComboBox)sender).Text = txtChg.Text;
                // An unchanged SelectedIndex since the last change means the user typed. The
                // selection is then dropped to -1, with the text and caret saved and restored
                // around that change so the typed text survives.
                if (this.currentIndex == this.Control_ComboBox_SearchStr.SelectedIndex)
                {
                    //一時変数に入力してた文字を退避
                    var tempText = txtChg.Text;
                    var selStart = txtChg.SelectionStart;

                    //完全一致の時に、コンボボックスのItemsSourceが変更されると、コンボボックスのTextが書き換わってしまう
                    //致し方ないのでSelectedIndexに-1をセットして回避
                    this.Control_ComboBox_SearchStr.SelectedIndex = this.currentIndex = -1;
                    this.Control_ComboBox_SearchStr.Text = tempText;
                    //文字の挿入箇所を再度設定
                    txtChg.SelectionStart = selStart;
                }
                else
                {
                    // A changed index means an item was picked from the list, so it is remembered
                    // as the new baseline.
                    this.currentIndex = this.Control_ComboBox_SearchStr.SelectedIndex;
                }
            }
        }

        /// <summary>
        /// IPフィルター文字列formatチェック
        /// 一致してるならIP開始・終了を返却
        /// </summary>
        /// <param name="ipString"></param>
        /// <param name="ipStart"></param>
        /// <param name="ipEnd"></param>
        /// <returns></returns>
        private bool IsValidIPFilterSetting(string ipString, out System.Net.IPAddress ipStart, out System.Net.IPAddress ipEnd)
        {
            // Both outputs start as IPAddress.None, so a false result leaves the caller with no
            // valid range.
            ipStart = System.Net.IPAddress.None;
            ipEnd = System.Net.IPAddress.None;

            bool ret = false;

            // Exactly one dash is required. "Camera-01" splits into two parts but fails
            // conversion, and "a-b-c" has three parts; both stay text terms.
            string[] strIpList = ipString.Split('-');
            if (strIpList.Length == 2)
            {
                ipStart = ConvertIPAddress(strIpList[0]);
                ipEnd = ConvertIPAddress(strIpList[1]);
                // Both ends must convert, or the piece is treated as a text term.
                if (ipStart != System.Net.IPAddress.None && ipEnd != System.Net.IPAddress.None)
                {
                    ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// IPアドレスの0埋めをなくす（バッファオーバーランで変換できない対策）
        /// </summary>
        /// <param name="ip">IPアドレス</param>
        /// <returns>文字列</returns>
        private System.Net.IPAddress ConvertIPAddress(string ip)
        {
            System.Net.IPAddress ret = System.Net.IPAddress.None;

            string[] str = ip.Split('.');
            // Only four dotted parts are tried; anything else returns None without parsing.
            if (str.Length == 4)
            {
                try
                {
                    for (int i = 0; i < str.Length; i++)
                    {
                        str[i] = Convert.ToInt32(str[i]).ToString();
                    }
                    // A part above 255 or an empty part makes Parse or Convert throw, which ends
                    // in the catch.
                    ret = System.Net.IPAddress.Parse(string.Join(".", str));
                }
                catch
                {
                    // The IPAddress.None instance itself is returned, and callers compare against
                    // it.
                    ret = System.Net.IPAddress.None;
                }
            }

            return ret;
        }

        /// <summary>
        /// 前回フィルタリング文字列の読み込み
        /// </summary>
        private void LoadRecentFilteringFromRegistry()
        {
            // A multi-string registry value comes back as string[]; any other type or a missing
            // value takes the defaults.
            object regvalue = RegistryControl.ReadRegistryValue(REGISTRY_RECENT_FILTERING);

            List<string> filterlist = new List<string>();
            if (regvalue != null && regvalue is string[])
            {
                filterlist.AddRange((string[])regvalue);
            }
            else
            {
                //未定義か壊れてる時
                filterlist.Add(Utils.GetResourceString("Other_CameraStatus_Online"));   //ステータス名を聞く
                // The defaults show one example of each kind: a status word, a camera name, and an
                // IP range followed by a status.
                filterlist.Add("Camera");   //カメラ名を聞く
                //IP範囲指定
                filterlist.Add(string.Format("{0}{1}{2}", "192.168.100.1-192.168.100.100", " ", Utils.GetResourceString("Other_CameraStatus_Online"))); //ステータス名
            }

            //コンボボックスに保持数分表示
            filterlist.ForEach(x => { this.Control_ComboBox_SearchStr.Items.Add(x); });
        }

        /// <summary>
        /// 前回フィルタリング文字列の保存
        /// </summary>
        private void SaveRecentFilteringToRegistry()
        {
            try
            {
                // Items are copied one by one because the combo box holds loose items, not a bound
                // string array.
                var saveArrayList = new System.Collections.ArrayList();    //保存用配列
                //ItemsSourceがstring配列ではないため、コンボボックスのアイテムは1つづつ登録
                foreach (string item in Control_ComboBox_SearchStr.Items)
                {
                    saveArrayList.Add(item);
                }

                // An empty history is not written, so the stored list is never replaced by
                // nothing.
                if (saveArrayList.Count > 0)
                {
                    RegistryControl.WriteRegistryValue(REGISTRY_RECENT_FILTERING, (string[])saveArrayList.ToArray(typeof(string)), RegistryValueKind.MultiString);
                }
            }
            catch (Exception ex)
            {
                // A failed save is only logged, and the filter still runs.
                Log.PutLog(Log.LogLevel.ERROR, 0, "COM", string.Empty, string.Format("SaveRecentFilteringToRegistry Exception!! {0}", ex.Message));
            }
        }
        #endregion



    }
}
