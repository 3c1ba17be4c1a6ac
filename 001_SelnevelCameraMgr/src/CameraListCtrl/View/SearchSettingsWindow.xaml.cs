/*
 * Runs a modal WPF dialog where the user edits an ordered list of camera login users, each a name
 * and password, before a camera search. The caller sets TempPriority, TempCommonUsers and
 * IsSettingAtSearch, then calls InitializeSetting. That call builds one list-view row per named
 * slot and a parallel tempPriorityValues list of [id, in-use] pairs. The up, down, add and remove
 * handlers keep the rows and those pairs in step. On OK, IsValidUsers must pass; then TempPriority
 * and TempCommonUsers are rewritten in place from the pairs and rows, and the window closes with
 * DialogResult true. The password-box handlers decide through IsPassChanged and PasswordNew
 * whether a row's effective password is its original or a newly typed one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Selnevel.CameraMgrProc.Data.AppData;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.Msg;
using System.ComponentModel;

namespace Selnevel.CameraMgr.CameraListCtrl.View
{
    /// <summary>
    /// SearchSettingsWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SearchSettingsWindow : Window
    {

        #region ユーザログイン情報
        /// <summary>
        /// One list-view row. It keeps the stored password (PasswordOriginal) apart from the typed
        /// one (PasswordNew), and IsPassChanged selects which one Password returns. PasswordString
        /// is the masked text for display, and PropertyChanged notifies bound controls.
        /// </summary>
        public class UserListValues : INotifyPropertyChanged
        {
            #region "Variables"
            /// <summary>ユーザ名</summary>
            private string _userName;
            /// <summary>パスワード原本</summary>
            private string _passwordOriginal;
            /// <summary>パスワード新規入力/変更</summary>
            private string _passwordNew;
            /// <summary>パスワードコンテキストメニュー</summary>
            private bool _isContextMenuOpen;

            #endregion

            /// <summary>ユーザID</summary>
            public CommonUserID UserID { get; set; }
            /// <summary>ユーザ名</summary>
            public string UserName
            {
                get
                {
                    return _userName;
                }
                set
                {
                    _userName = value;
                    // Raised on every set, even when the value is unchanged.
                    OnPropertyChanged("UserName");
                }
            }
            /// <summary>ユーザ名入力エリア編集許可</summary>
            public bool UserNameEnabled
            {
                get
                {
                    // False only for the default user, so only that row's name can be made
                    // non-editable through this property.
                    return (this.IsDefaultUser ? false : true);
                }
            }
            /// <summary>ユーザ名最大文字数</summary>
            public int UserNameLength
            {
                get
                {
                    // The default user gets 4, which is the length of "root". Other users get 15,
                    // the same upper bound IsValidUsers enforces.
                    if (this.IsDefaultUser)
                    {
                        return 4;
                    }
                    else
                    {
                        return 15;
                    }
                }
            }

            /// <summary>パスワード原本</summary>
            public string PasswordOriginal
            {
                get
                {
                    return _passwordOriginal;
                }
                set
                {
                    _passwordOriginal = value;
                    // PasswordString is derived from PasswordOriginal, so both names are notified.
                    OnPropertyChanged("PasswordOriginal");
                    OnPropertyChanged("PasswordString");
                }
            }
            /// <summary>パスワード新規入力/変更</summary>
            public string PasswordNew
            {
                get
                {
                    return _passwordNew;
                }
                set
                {
                    _passwordNew = value;
                    // PasswordString counts the characters of PasswordNew, so it is notified as
                    // well.
                    OnPropertyChanged("PasswordNew");
                    OnPropertyChanged("PasswordString");
                }
            }

            /// <summary>パスワード出力</summary>
            public string Password
            {
                get
                {
                    // Example: original "abc" and new "xyz" give "abc" while IsPassChanged is
                    // false and "xyz" once it is true. IsPassChanged raises no notification of its
                    // own, so bound displays refresh only when PasswordNew or PasswordOriginal is
                    // next set.
                    string password = this.PasswordOriginal;
                    if (this.IsPassChanged)
                    {
                        password = this.PasswordNew;
                    }

                    return password;
                }
            }

            /// <summary>パスワードの最大文字数</summary>
            public int PasswordLength
            {
                get
                {
                    // Fixed at 32, matching the 1 to 32 password check in IsValidUsers.
                    return 32;
                }
            }

            /// <summary>パスワード変更有無</summary>
            public bool IsPassChanged { get; set; }

            /// <summary>パスワード表示文字列</summary>
            public string PasswordString
            {
                get
                {
                    // Starts from a resource placeholder, which is what remains when an original
                    // password exists and nothing new has been typed.
                    string passString = Utils.GetResourceString("Other_NotUse_GeneralPassword");

                    // With no stored password there is nothing to hint at, so the display is
                    // empty.
                    if (string.IsNullOrEmpty(this.PasswordOriginal))
                    {
                        passString = string.Empty;
                    }

                    if (this.IsPassChanged)
                    {
                        passString = string.Empty;
                        // A changed password shows one copy of this mask character per character
                        // of PasswordNew. For example, a 5-character new password gives 5 mask
                        // characters, and the original's length is never revealed.
                        Char zen = Convert.ToChar(Convert.ToInt32("25CF", 16));
                        string zenkaku = zen.ToString();
                        for (int i = 0; i < this.PasswordNew.Length; i++)
                        {
                            passString += zenkaku;
                        }
                    }

                    //コンテキストメニュー処理中は空文字を返す
                    if (this.IsContextMenuOpen)
                    {
                        // Checked last, so an open context menu overrides both cases above with an
                        // empty string.
                        passString = string.Empty;
                    }

                    return passString;
                }
            }

            /// <summary>パスワードコンテキストメニュー状態</summary>
            public bool IsContextMenuOpen
            {
                get
                {
                    return this._isContextMenuOpen;
                }
                set
                {
                    this._isContextMenuOpen = value;
                    // Only PasswordString is notified, because that is the only value this flag
                    // affects.
                    OnPropertyChanged("PasswordString");
                }
            }

            /// <summary>デフォルトユーザ</summary>
            public bool IsDefaultUser { get; set; }

            /// <summary>プロパティ変更通知イベント</summary>
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>プロパティ変更通知</summary>
            /// <param name="propertyName">プロパティ名</param>
            protected virtual void OnPropertyChanged(string propertyName)
            {
                // Copies the delegate to a local so the null check and the call use the same
                // handler list.
                var handler = this.PropertyChanged;

                if (handler != null)
                {
                    handler(this,
                        new PropertyChangedEventArgs(propertyName));
                }
            }

            /// <summary>コンストラクタ</summary>
            public UserListValues()
            {
                // Strings start empty rather than null, so PasswordString, Password and the length
                // checks in IsValidUsers can read them. Notifications raised here have no
                // subscribers yet.
                this.UserName = string.Empty;
                this.PasswordOriginal = string.Empty;
                this.PasswordNew = string.Empty;
                this.IsPassChanged = false;
                this.IsDefaultUser = false;
                this.IsContextMenuOpen = false;
            }

            /// <summary>コピーコンストラクタ</summary>
            /// <param name="value">ｺﾋﾟｰ元</param>
            public UserListValues(UserListValues value)
            {
                // Copies every field, including UserID and both password states, so the copy
                // yields the same Password and PasswordString.
                UserID = value.UserID;
                UserName = value.UserName;
                PasswordOriginal = value.PasswordOriginal;
                PasswordNew = value.PasswordNew;
                IsPassChanged = value.IsPassChanged;
                IsDefaultUser = value.IsDefaultUser;
                IsContextMenuOpen = value.IsContextMenuOpen;
            }
        }
        #endregion

        #region プロパティ
        /// <summary>優先順</summary>
        public List<CommonUserID> TempPriority { get; set; }

        /// <summary>優先順情報</summary>
        private List<List<object>> tempPriorityValues { get; set; }

        /// <summary>カメラのログイン情報</summary>
        public List<List<string>> TempCommonUsers { get; set; }

        /// <summary>ログイン情報を設定するか</summary>
        public bool IsSettingAtSearch { get; set; }
        #endregion

        #region 初期化メソッド
        /// <summary>コンストラクタ</summary>
        public SearchSettingsWindow()
        {
            // The three Temp values stay null until the caller assigns them, and InitializeSetting
            // needs TempPriority and TempCommonUsers set before it runs.
            InitializeComponent();
            this.TempPriority = null;
            this.tempPriorityValues = null;
            this.TempCommonUsers = null;
            this.IsSettingAtSearch = false;
            //グリッドカラムはstyle継承がされないので
            ((Control_ListView_AdminUser.View as GridView).Columns).ToList()
                .ForEach(x => (x.Header as GridViewColumnHeader).Style = (Style)Application.Current.FindResource("GridViewColumnHeader"));
        }

        /// <summary>表示初期化</summary>
        public void InitializeSetting()
        {
            // Preconditions: TempCommonUsers is indexed by (int)CommonUserID, each inner list
            // holds [name, password], and TempPriority lists ids in priority order. Rows are only
            // added here, never cleared.
            int max = TempCommonUsers.Count;

            //ユーザリストクリア
            if (tempPriorityValues != null)
            {
                tempPriorityValues.Clear();
                tempPriorityValues = null;
            }
            // Each entry is a two-element list [CommonUserID, bool], where the bool tells whether
            // that id currently has a row in the list view.
            tempPriorityValues = new List<List<object>>();

            //優先順に沿ってユーザリスト初期化
            foreach (CommonUserID id in TempPriority)
            {
                List<string> user = TempCommonUsers[(int)id];
                // An empty name marks an unused slot. It gets an entry flagged false but no row,
                // and Add can reuse it later.
                if (!string.IsNullOrEmpty(user[0]))
                {
                    UserListValues item = new UserListValues();
                    item.UserID = id;
                    item.UserName = user[0];
                    item.PasswordOriginal = user[1];
                    // A name of exactly "root" marks the default user. That user's name is not
                    // editable, the row cannot be removed, and the name-length and password checks
                    // skip it.
                    if (item.UserName == "root")
                    {
                        item.IsDefaultUser = true;
                    }
                    Control_ListView_AdminUser.Items.Add(item);
                    // Entries follow TempPriority order, with used and unused ids interleaved as
                    // they appear there.
                    tempPriorityValues.Add(new List<object>{id, true});
                }
                else
                {
                    tempPriorityValues.Add(new List<object> { id, false });
                }
            }

            //空の場合は初期値設定
            if (Control_ListView_AdminUser.Items.Count == 0)
            {
                // When no slot has a name, a default root row with an empty password is created as
                // User1. The pairs are reset to exactly [User1 in use, User2 free, User3 free], so
                // Add can offer two more rows.
                UserListValues item = new UserListValues();
                item.UserID = CommonUserID.User1;
                item.UserName = "root";
                item.PasswordOriginal = string.Empty;
                item.IsDefaultUser = true;
                Control_ListView_AdminUser.Items.Add(item);

                tempPriorityValues.Clear();
                tempPriorityValues.Add(new List<object> { CommonUserID.User1, true });
                tempPriorityValues.Add(new List<object> { CommonUserID.User2, false });
                tempPriorityValues.Add(new List<object> { CommonUserID.User3, false });
            }

            //選択状態初期化
            this.Control_ListView_AdminUser.SelectedIndex = 0;

            //ユーザフォーカス設定
            this.Control_ListView_AdminUser.Focus();

            //ログイン情報を設定
            this.Control_CheckBox_SettingToSearchedCamera.IsChecked = this.IsSettingAtSearch;
            // Enables the settings button to match the checkbox, the same rule its click handler
            // applies.
            if (this.IsSettingAtSearch)
            {
                this.Control_Button_SettingToSearchedCamera.IsEnabled = true;
            }

            //ボタン
            SetUserButtonsEnable();
            return;
        }
        #endregion

        #region ボタンメソッド
        /// <summary>[OK] ボタンクリック</summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生時引数</param>
        private void Control_Button_SearchStart_Click(object sender, RoutedEventArgs e)
        {
            //入力値チェック
            CameraMgrMessageBox.MessageCode result = IsValidUsers();
            // Validation comes first. On failure a message is shown, neither TempPriority nor
            // TempCommonUsers is touched, and the dialog stays open.
            if (result != CameraMgrMessageBox.MessageCode.None)
            {
                Selnevel.CameraMgrProc.CameraMgrProc.MessageBox.Show(result, false);
                return;
            }

            //リストのリセット
            TempPriority.Clear();

            //登録済みUserの情報を取得
            List<UserListValues> listItems = new List<UserListValues>(Control_ListView_AdminUser.Items.Cast<UserListValues>());

            //優先順情報(非空リストを含んだindex順に決定されたリスト)を取得し、新しい優先順リストを作る
            foreach (List<object> item in tempPriorityValues)
            {
                // TempPriority, cleared just above, is rebuilt in tempPriorityValues order, so up,
                // down and remove moves become the new priority, and every id in the pairs is
                // added, used or not.
                CommonUserID userID = (CommonUserID)item[0];
                bool nonEmpty = (bool)item[1];
                TempPriority.Add(userID);

                //非空ならユーザデータを上書き保存
                if (nonEmpty)
                {
                    // Rows are matched by UserID, not by position, because list order and slot
                    // index differ.
                    UserListValues findItem = listItems.FirstOrDefault(x => x.UserID == userID);
                    if (findItem != null)
                    {
                        // RemoveAt followed by Insert at the same index replaces the slot, so list
                        // length and every other index stay put. The stored password is the
                        // effective one, new if changed and original otherwise.
                        TempCommonUsers.RemoveAt((int)userID);
                        TempCommonUsers.Insert((int)userID, new List<string> { findItem.UserName, findItem.Password });
                    }
                }
                //空ならブランクを代入(未入力の場合)
                else
                {
                    // Freed slots are blanked to [empty, empty], so a later InitializeSetting
                    // treats them as unused.
                    TempCommonUsers.RemoveAt((int)userID);
                    TempCommonUsers.Insert((int)userID, new List<string> { string.Empty, string.Empty });
                }
            }

            //ログイン情報を起動時に設定
            if (Control_CheckBox_SettingToSearchedCamera.IsChecked.HasValue &&
                Control_CheckBox_SettingToSearchedCamera.IsChecked.Value)
            {
                // IsChecked is nullable; a null (indeterminate) state counts as unchecked.
                this.IsSettingAtSearch = true;
            }
            else
            {
                this.IsSettingAtSearch = false;
            }

            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return true. The caller reads the rewritten Temp properties afterwards.
            this.DialogResult = true;
        }

        /// <summary>[Cancel] ボタンクリック</summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生時引数</param>
        private void Control_Button_SettingCancel_Click(object sender, RoutedEventArgs e)
        {
            // Only the OK path writes TempPriority, TempCommonUsers and IsSettingAtSearch, so
            // cancelling leaves the caller's values as they were.
            this.DialogResult = false;
        }
        #endregion

        #region ウィンドウメソッド
        /// <summary>ウィンドウ作成前</summary>
        /// <param name="e">イベント発生時引数</param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // OnSourceInitialized runs once the native window handle exists and before the window
            // is shown.
            IconHelper.RemoveIcon(this, true);
        }
        #endregion

        #region IPチェック検索後起動時_宛先とユーザ設定
        /// <summary>[カメラに情報を設定する] チェックボックスクリック</summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生時引数</param>
        private void Control_CheckBox_SettingToSearchedCamera_Click(object sender, RoutedEventArgs e)
        {
            //チェックオン
            if (this.Control_CheckBox_SettingToSearchedCamera.IsChecked.HasValue &&
                this.Control_CheckBox_SettingToSearchedCamera.IsChecked.Value)
            {
                //ログイン情報の設定を許可
                this.Control_Button_SettingToSearchedCamera.IsEnabled = true;
            }
            //チェックオフ
            else
            {
                //ログイン情報の設定を禁止
                this.Control_Button_SettingToSearchedCamera.IsEnabled = false;
            }
        }

        /// <summary>[カメラに情報を設定する] ボタン</summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生時引数</param>
        private void Control_Button_Control_Button_SettingToSearchedCamera_Click(object sender, RoutedEventArgs e)
        {
            //入力チェック
            CameraMgrMessageBox.MessageCode result = IsValidUsers();
            // Uses the same validation as OK, so the settings window only receives values that
            // pass the same rules.
            if (result != CameraMgrMessageBox.MessageCode.None)
            {
                Selnevel.CameraMgrProc.CameraMgrProc.MessageBox.Show(result, false);
                return;
            }

            // Collects the non-default rows in list-view order as [name, effective password]
            // pairs. TempCommonUsers and TempPriority are left unchanged here.
            List<List<string>> tempCommonUsers = new List<List<string>>();
            //リストのセットアップ(登録済みの非デフォルトユーザセット)
            foreach (UserListValues item in this.Control_ListView_AdminUser.Items)
            {
                //初期以外の登録済みユーザのみ
                if (!item.IsDefaultUser)
                {
                    tempCommonUsers.Add(new List<string> { item.UserName, item.Password });
                }
            }

            ((App)Application.Current).MgrProc.ShowSettingAtSearchWindow(tempCommonUsers);
        }
        #endregion

        #region ユーザボタンメソッド
        /// <summary>ユーザボタンの状態セット</summary>
        private void SetUserButtonsEnable()
        {
            // All four buttons are disabled first, then each is re-enabled only by its own rule
            // below.
            this.Control_Button_AddUser.IsEnabled =
            this.Control_Button_RemoveUser.IsEnabled =
            this.Control_Button_Down.IsEnabled =
            this.Control_Button_Up.IsEnabled = false;

            //ユーザ追加ボタン
            if (this.Control_ListView_AdminUser.Items.Count < this.TempCommonUsers.Count)
            {
                // Add stays available while there are fewer rows than slots. For example, 3 slots
                // and 2 rows enable it, and 3 rows disable it.
                this.Control_Button_AddUser.IsEnabled = true;
            }
            //削除ユーザボタン
            if (this.Control_ListView_AdminUser.SelectedItems.Count > 0 &&
                !(this.Control_ListView_AdminUser.SelectedItem as UserListValues).IsDefaultUser)
            {
                // Remove needs a selected row that is not the default user, so the root row can
                // never be removed.
                this.Control_Button_RemoveUser.IsEnabled = true;
            }
            // Reordering needs at least two rows.
            if (this.Control_ListView_AdminUser.Items.Count > 1)
            {
                //先頭
                if (this.Control_ListView_AdminUser.SelectedIndex == (int)CommonUserID.User1)
                {
                    // The integer value of CommonUserID.User1 is used as the first row index here,
                    // so only Down is offered for the top row.
                    this.Control_Button_Down.IsEnabled = true;
                }
                //中間
                else if (this.Control_ListView_AdminUser.SelectedIndex > (int)CommonUserID.User1 &&
                         this.Control_ListView_AdminUser.SelectedIndex < this.Control_ListView_AdminUser.Items.Count - 1)
                {
                    this.Control_Button_Up.IsEnabled = true;
                    this.Control_Button_Down.IsEnabled = true;
                }
                //末尾
                else
                {
                    this.Control_Button_Up.IsEnabled = true;
                }
            }
        }
        #endregion

        #region ユーザリストイベントメソッド
        /// <summary>リストView選択変更</summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生時引数</param>
        private void Control_ListView_AdminUser_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Runs on every selection change, including those made in code by the move, add,
            // remove and focus handlers.
            SetUserButtonsEnable();
        }

        /// <summary>ユーザ上ボタンクリック</summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生時引数</param>
        private void Control_Button_Up_Click(object sender, RoutedEventArgs e)
        {
            // Up is only enabled below the first row, so newIndex points at the row above.
            int newIndex = this.Control_ListView_AdminUser.SelectedIndex - 1;
            //移動フォーカスのあるユーザを退避
            UserListValues selectItem = (UserListValues)this.Control_ListView_AdminUser.SelectedItem;
            UserListValues otherItem = (UserListValues)this.Control_ListView_AdminUser.Items[newIndex];
            //優先順の変更
            List<object> key = this.tempPriorityValues.FirstOrDefault(x => (CommonUserID)x[0] == selectItem.UserID);
            List<object> other = this.tempPriorityValues.FirstOrDefault(x => (CommonUserID)x[0] == otherItem.UserID);
            if (key != null && other != null)
            {
                this.tempPriorityValues.Remove(key);
                // The moved entry is removed first, so IndexOf(other) is taken from the shortened
                // list and the re-added entry lands just before the neighbour's entry. Example:
                // [A, B, C(free)] moving B up gives [A, C] and then [B, A, C]. The entry is
                // rebuilt with true because only in-use ids have rows.
                this.tempPriorityValues.Insert(this.tempPriorityValues.IndexOf(other), new List<object> { selectItem.UserID, true});
            }
            //移動前のユーザを削除
            this.Control_ListView_AdminUser.Items.Remove(selectItem);
            //退避したユーザを移動後に追加
            this.Control_ListView_AdminUser.Items.Insert(newIndex, selectItem);
            //追加した要素を選択
            this.Control_ListView_AdminUser.SelectedIndex = newIndex;

            // The selected row has moved, so the button states are recomputed for its new
            // position.
            SetUserButtonsEnable();
        }

        /// <summary>ユーザ下ボタンクリック</summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生時引数</param>
        private void Control_Button_Down_Click(object sender, RoutedEventArgs e)
        {
            // Down is only enabled above the last row, so newIndex points at the row below.
            int newIndex = this.Control_ListView_AdminUser.SelectedIndex + 1;
            //移動フォーカスのあるユーザを退避
            UserListValues selectItem = (UserListValues)this.Control_ListView_AdminUser.SelectedItem;
            UserListValues otherItem = (UserListValues)this.Control_ListView_AdminUser.Items[newIndex];
            //優先順の変更
            List<object> key = this.tempPriorityValues.FirstOrDefault(x => (CommonUserID)x[0] == selectItem.UserID);
            List<object> other = this.tempPriorityValues.FirstOrDefault(x => (CommonUserID)x[0] == otherItem.UserID);
            if (key != null && other != null)
            {
                this.tempPriorityValues.Remove(key);
                // Inserting at IndexOf(other) + 1 puts the entry right after the neighbour's.
                // Example: [A, B, C] moving A down gives [B, C] and then [B, A, C]. Any free
                // entries between them keep their positions.
                this.tempPriorityValues.Insert(this.tempPriorityValues.IndexOf(other) + 1, new List<object> { selectItem.UserID, true});
            }
            //移動前のユーザを削除
            this.Control_ListView_AdminUser.Items.Remove(selectItem);
            //退避したユーザを移動後に追加
            this.Control_ListView_AdminUser.Items.Insert(newIndex, selectItem);
            //追加した要素を選択
            this.Control_ListView_AdminUser.SelectedIndex = newIndex;

            SetUserButtonsEnable();
        }

        /// <summary>ユーザ追加ボタンクリック</summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生時引数</param>
        private void Control_Button_AddUser_Click(object sender, RoutedEventArgs e)
        {
            //優先順情報から未設定ユーザを探す
            List<object> key = this.tempPriorityValues.FirstOrDefault(x => (bool)x[1] == false);
            // The first free entry in priority order supplies the new row's id. When none is free,
            // nothing is added, though the Add button normally prevents this case.
            if (key != null)
            {
                CommonUserID newID = (CommonUserID)key[0];
                UserListValues item = new UserListValues();
                item.UserID = newID;
                // The new row has an empty name and password. Its name box takes focus when it
                // loads (see Control_UserTextBox_ListView_Loaded).
                this.Control_ListView_AdminUser.Items.Add(item);

                //選択状態に追加したアイテムを設定
                this.Control_ListView_AdminUser.SelectedItem = item;

                //未設定を設定済みにマーク
                key[1] = true;
            }

            // One more row exists, so the Add limit and the move buttons may change.
            SetUserButtonsEnable();
        }

        /// <summary>ユーザ削除ボタンクリック</summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生時引数</param>
        private void Control_Button_RemoveUser_Click(object sender, RoutedEventArgs e)
        {
            // Remove is only enabled with a non-default row selected, so a selection exists here.
            UserListValues selectItem = (UserListValues)this.Control_ListView_AdminUser.SelectedItem;

            //存在の有無にかかわらず削除要求されているものの入力があるか、存在情報があれば確認ダイアログ対象
            if (!string.IsNullOrEmpty(selectItem.UserName) || !string.IsNullOrEmpty(selectItem.PasswordNew))
            {
                // A confirmation is asked only when the row has a name or a newly typed password.
                // A blank, freshly added row is removed without asking.
                if (Selnevel.CameraMgrProc.CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Information_ConfirmRemoveUser, false)
                    != MessageBoxResult.Yes)
                {
                    // Any answer other than Yes leaves the row and the pairs untouched.
                    return;
                }
            }

            // The position is taken before removal, so the neighbouring row can be selected
            // afterwards.
            int newIndex = this.Control_ListView_AdminUser.SelectedIndex;
            //優先順の変更
            List<object> key = this.tempPriorityValues.FirstOrDefault(x => (CommonUserID)x[0] == selectItem.UserID);
            if (key != null)
            {
                this.tempPriorityValues.Remove(key);
                // The entry moves to the end, flagged free, so Add reuses it last and OK blanks
                // its slot. Example: removing A from [A, B, C] gives [B, C, A(free)].
                this.tempPriorityValues.Add(new List<object> { selectItem.UserID, false});
            }
            //削除
            this.Control_ListView_AdminUser.Items.Remove(this.Control_ListView_AdminUser.SelectedItem);

            if (this.Control_ListView_AdminUser.Items.Count > 0)
            {
                //削除した要素の前の要素を選択する
                newIndex = (newIndex - 1) < 0 ? 0 : (newIndex - 1);
                // Selects the row above the removed one, or the first row when the top row was
                // removed. For example, index 2 becomes 1, and 0 stays 0.
                this.Control_ListView_AdminUser.SelectedIndex = newIndex;
            }

            SetUserButtonsEnable();
        }
        #endregion

        #region リストビューのユーザ名テキストボックスのイベント
        /// <summary>リストビューのユーザ名テキストボックスにフォーカスが当たった時の処理</summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生時引数</param>
        private void Control_UserTextBox_ListView_GotFocus(object sender, RoutedEventArgs e)
        {
            //フォーカスの当たったテキストボックスのタグから元の情報を取り出して
            UserListValues listItem = (UserListValues)(e.OriginalSource as TextBox).Tag;
            //リストの選択状態に設定する
            this.Control_ListView_AdminUser.SelectedItem = listItem;
        }
        #endregion

        #region リストビューのパスワードボックスのイベント
        /// <summary>
        /// リストビューのパスワードボックスにフォーカスが当たった時の処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生時引数</param>
        private void Control_PasswordBox_ListView_GotFocus(object sender, RoutedEventArgs e)
        {
            // The box's Tag is taken as the row object for the password box.
            PasswordBox pb = e.OriginalSource as PasswordBox;
            UserListValues listItem = (UserListValues)pb.Tag;

            // Focusing a row's password box selects that row, so the remove and move buttons act
            // on it.
            this.Control_ListView_AdminUser.SelectedItem = listItem;

            if (string.IsNullOrEmpty(listItem.PasswordNew))
            {
                // When no new password has been typed, the box, which was filled with the
                // effective password on load, is emptied so typing starts fresh. PasswordOriginal
                // stays the effective value unless a change is flagged.
                pb.Password = string.Empty;
            }
        }

        /// <summary>
        /// リストビューのパスワードボックスのフォーカスが外れた時の処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生時引数</param>
        private void Control_PasswordBox_ListView_LostFocus(object sender, RoutedEventArgs e)
        {
            PasswordBox pb = e.OriginalSource as PasswordBox;
            UserListValues listItem = (UserListValues)pb.Tag;

            // Only a flagged change is copied back, so leaving an untouched, cleared box keeps the
            // original password.
            if (listItem.IsPassChanged)
            {
                listItem.PasswordNew = pb.Password;
            }
            //フォーカスが外れたらコンテキストメニューは解除
            listItem.IsContextMenuOpen = false;
        }

        /// <summary>パスワードボックスキー入力完了</summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生時引数</param>
        private void Control_PasswordBox_ListView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //パスワードボックスで行われたのでなければ不要
            if (!(e.OriginalSource is PasswordBox))
            {
                return;
            }

            // Enter moves focus to the OK button without clicking it, which also fires LostFocus
            // on the box first.
            if (e.Key == Key.Return)
            {
                this.Control_Button_SearchStart.Focus();
            }
        }

        /// <summary>パスワードボックスキー入力完了後</summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生時引数</param>
        private void Control_PasswordBox_ListView_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            PasswordBox pb = e.OriginalSource as PasswordBox;
            UserListValues listItem = (UserListValues)pb.Tag;

            if (pb == null)
            {
                return;
            }

            //これ以前の変更がなく、変更後トランザクションのテキストボックスでKeyUpした場合は異なる値になるので判定が成立する
            if (listItem.PasswordNew != pb.Password)
            {
                // Any key-up where the box differs from PasswordNew flags a change. Example:
                // typing "a" then deleting it sets PasswordNew to "a" and then to "", so Password
                // becomes empty and fails the 1 to 32 check for non-default users.
                listItem.IsPassChanged = true;
                listItem.PasswordNew = pb.Password;
            }
        }

        /// <summary>パスワードボックスのコンテキストメニュー表示</summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生時引数</param>
        private void Control_PasswordBox_ListView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                // This handler uses sender, not OriginalSource, to find the box.
                PasswordBox pb = sender as PasswordBox;

                if (pb == null)
                {
                    return;
                }

                // Setting the flag blanks PasswordString while the menu is open. The empty catch
                // keeps any failure here from leaving the handler.
                UserListValues listItem = (UserListValues)pb.Tag;

                //コンテキストメニュー表示状態を保持
                listItem.IsContextMenuOpen = true;
            }
            catch
            {
            }
        }

        /// <summary>パスワードボックスのコンテキストメニュー表示終了</summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生時引数</param>
        private void Control_PasswordBox_ListView_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            try
            {
                PasswordBox pb = sender as PasswordBox;

                if (pb == null)
                {
                    return;
                }

                // Clearing the flag restores PasswordString. LostFocus also clears it in case this
                // event does not arrive.
                UserListValues listItem = (UserListValues)pb.Tag;

                //コンテキストメニュー表示状態を解除
                listItem.IsContextMenuOpen = false;
            }
            catch
            {
            }
        }

        /// <summary>パスワードボックスのペースト処理(ペースト時は変更有りとする)</summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生時引数</param>
        private void Control_PasswordBox_ListView_OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            try
            {
                PasswordBox pb = sender as PasswordBox;
                if (pb == null)
                {
                    return;
                }

                // The true argument also accepts data that can be auto-converted to Unicode text.
                // Pastes with no usable text leave the change flag alone.
                if (!e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
                {
                    return;    // ペーストに利用できる文字列が存在しない場合  
                }
                System.String pasteData = (System.String)e.SourceDataObject.GetData(DataFormats.UnicodeText);

                UserListValues listItem = (UserListValues)pb.Tag;

                // A non-empty paste only sets the flag, and the paste itself goes ahead.
                // PasswordNew picks up the pasted text on the next key-up or on LostFocus.
                if (!string.IsNullOrEmpty(pasteData))
                {
                    listItem.IsPassChanged = true;
                }
            }
            catch
            {
            }
        }
        #endregion

        #region リソース
        /// <summary>パスワードボックスがロードされた時の処理</summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生時引数</param>
        private void Control_PasswordBox_ListView_Loaded(object sender, RoutedEventArgs e)
        {
            PasswordBox pb = e.OriginalSource as PasswordBox;
            UserListValues listItem = (UserListValues)pb.Tag;

            // Fills the box with the effective password, and further down registers the paste
            // handler for that box.
            pb.Password = listItem.Password;

            // For the root row, an empty password puts focus in the box to invite input; otherwise
            // the row is only selected.
            if (listItem.UserName == "root")
            {
                if (string.IsNullOrEmpty(listItem.Password))
                {
                    pb.Focus();
                }
                else
                {
                    this.Control_ListView_AdminUser.SelectedItem = listItem;
                }
            }

            //ペーストを監視
            DataObject.AddPastingHandler(pb, Control_PasswordBox_ListView_OnPaste);

        }

        /// <summary>リストビューのユーザ名テキストボックスがロードされた時の処理</summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生時引数</param>
        private void Control_UserTextBox_ListView_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox tb = e.OriginalSource as TextBox;
            UserListValues listItem = (UserListValues)tb.Tag;
            // An empty name means a newly added row, so its name box takes focus for immediate
            // typing.
            if (string.IsNullOrEmpty(listItem.UserName))
            {
                tb.Focus();
            }
        }
        #endregion

        #region 子メソッド
        /// <summary>ユーザの本登録チェック</summary>
        /// <returns>結果</returns>
        private CameraMgrMessageBox.MessageCode IsValidUsers()
        {
            // Rows are checked in list order, and the first failure wins: its row is selected and
            // its code returned. Within a row, the name length is checked first, then duplicates,
            // then the password length.
            List<string> users = new List<string>();

            foreach (UserListValues item in Control_ListView_AdminUser.Items)
            {
                string username = item.UserName;
                // The effective password is checked, new if changed and original otherwise.
                string password = item.Password;

                //デフォルトユーザ以外はユーザ設定の可能な文字列かチェック
                if (!(username == "root" && item.IsDefaultUser))
                {
                    //ユーザ名文字数が4~15
                    if (username.Length < 4 ||
                        username.Length > 15)
                    {
                        //入力値有りエラーならユーザリストを選択状態に
                        this.Control_ListView_AdminUser.SelectedItem = item;
                        // Every row except the default root row needs a name of 4 to 15
                        // characters. For example, "abc" (3) and a blank new row both fail here.
                        return CameraMgrMessageBox.MessageCode.Warning_InvalidUser;
                    }
                }

                //ユーザ名重複
                users.Add(username);
                //重複でユーザ名エラーならユーザリストを選択状態に
                if (users.Count(x => x == username) > 1)
                {
                    // Each name is added before counting, so the second row with a name already
                    // seen fails, and that later row is the one selected. The comparison is
                    // case-sensitive, so "Admin" and "admin" both pass.
                    this.Control_ListView_AdminUser.SelectedItem = item;
                    return CameraMgrMessageBox.MessageCode.Warning_DuplicateUser;
                }

                //ユーザ名Default以外は
                if (!(item.IsDefaultUser))
                {
                    //パスワード文字数が1~32
                    if (password.Length < 1 ||
                        password.Length > 32)
                    {
                        //入力値有りエラーならユーザリストを選択状態に
                        this.Control_ListView_AdminUser.SelectedItem = item;
                        // Non-default users need a password of 1 to 32 characters. The default
                        // user's password is not checked and may be empty.
                        return CameraMgrMessageBox.MessageCode.Warning_InvalidPassword_From1to32;
                    }
                }
            }

            // Returned when every row passes, including the case of a list with no rows.
            return CameraMgrMessageBox.MessageCode.None;
        }
        #endregion
    }
}
