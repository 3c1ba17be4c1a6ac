/*
 * Edits a small set of shared connection accounts in a modal WPF dialog, and Add stops at three
 * rows. Before the dialog is used, the caller sets TempPriority (account ids in priority order)
 * and TempCommonUsers ([name, password] pairs indexed by id), then calls InitializeSetting.
 * InitializeSetting builds one list row per configured account plus a parallel working list,
 * tempPriorityValues, of [id, in-use] pairs. Up, Down, Add and Remove edit the rows and that
 * working list together, and the password box handlers keep each row's stored and newly typed
 * passwords apart. OK validates the rows, writes the id order and account pairs back into both
 * caller lists and closes with DialogResult true; Cancel writes nothing.
 */
using static Selnevel.CameraMgrProc.CameraMgrProc;
using Selnevel.CameraMgrProc.Data;
using static Selnevel.CameraMgrProc.Data.AppData;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.Msg;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MessageCode = Selnevel.CameraMgrProc.Utilities.Msg.CameraMgrMessageBox.MessageCode;

namespace Selnevel.CameraMgr.FileCtrl.View
{
    /// <summary>
    /// Dialog for editing the shared connection accounts.
    /// </summary>
    public partial class CommonConnectionInfoWindow : Window
    {
        /// <summary>
        /// Working list of [user id, in use] pairs in priority order.
        /// </summary>
        private List<List<object>> tempPriorityValues;
        /// <summary>
        /// Priority order of the accounts.
        /// </summary>
        public List<CommonUserID> TempPriority { get; set; }
        /// <summary>
        /// Account settings ([user name, password]) indexed by user id.
        /// </summary>
        public List<List<string>> TempCommonUsers { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public CommonConnectionInfoWindow()
        {
            InitializeComponent();

            // All three stay null until the caller assigns TempPriority and TempCommonUsers and
            // calls InitializeSetting, which builds the working list.
            TempPriority = null;
            tempPriorityValues = null;
            // Next, every column header of the list's GridView takes the application resource
            // style named GridViewColumnHeader; FindResource throws if that resource is missing.
            TempCommonUsers = null;

            (Control_ListView_AdminUser.View as GridView).Columns.ToList().ForEach(col =>
            {
                (col.Header as GridViewColumnHeader).Style = (Style)Application.Current.FindResource("GridViewColumnHeader");
            }
            );
        }

        /// <summary>
        /// Fills the list from TempPriority and TempCommonUsers.
        /// </summary>
        public void InitializeSetting()
        {
            // Both TempCommonUsers and TempPriority must be set before this call, and each id in
            // TempPriority is used as an index into TempCommonUsers.
            int TempCommonUsersCount = TempCommonUsers.Count;

            // A working list from an earlier call is dropped and rebuilt from the caller lists.
            if (tempPriorityValues != null)
            {
                tempPriorityValues.Clear();
                tempPriorityValues = null;
            }

            tempPriorityValues = new List<List<object>>();

            // Walks ids in priority order. Ids whose stored user name is non-empty become rows and
            // are marked in use; the others stay as unused slots at the same position. Example:
            // TempPriority [User2, User1, User3] where only User1 has a name gives one row and
            // pairs [[User2,false],[User1,true],[User3,false]].
            foreach (CommonUserID value in TempPriority)
            {
                List<string> userSetting = TempCommonUsers[(int)value];

                if (!string.IsNullOrEmpty(userSetting[0]))
                {
                    UserListValues item = new UserListValues();
                    item.UserID = value;
                    item.UserName = userSetting[0];
                    item.PasswordOriginal = userSetting[1];
                    // A row named exactly root becomes the default account. Its name can't be
                    // edited, it can't be removed, and validation skips its name length and
                    // password checks.
                    if (item.UserName == "root")
                    {
                        item.IsDefaultUser = true;
                    }

                    this.Control_ListView_AdminUser.Items.Add(item);

                    tempPriorityValues.Add(new List<object>
                    {
                        value,
                        true
                    });
                }
                else
                {
                    tempPriorityValues.Add(new List<object>
                    {
                        value,
                        false
                    });
                }
            }

            // No account configured: start with the default account only
            if (Control_ListView_AdminUser.Items.Count == 0)
            {
                // The fallback row uses User1 with an empty password. Clear then throws away the
                // unused pairs built above, so User1 is in use and User2 and User3 are free for
                // Add whatever TempPriority held.
                UserListValues values = new UserListValues();
                values.UserID = CommonUserID.User1;
                values.UserName = "root";
                values.PasswordOriginal = string.Empty;
                values.IsDefaultUser = true;

                Control_ListView_AdminUser.Items.Add(values);

                tempPriorityValues.Clear();
                tempPriorityValues.Add(new List<object>()
                    {
                        CommonUserID.User1,
                        true
                    }
                );
                tempPriorityValues.Add(new List<object>()
                    {
                        CommonUserID.User2,
                        false
                     }
                );
                tempPriorityValues.Add(new List<object>()
                    {
                        CommonUserID.User3,
                        false
                     }
                );
            }

            // The first row is selected before the button states are computed, so Remove, Up and
            // Down reflect that row.
            Control_ListView_AdminUser.SelectedIndex = 0;
            Control_ListView_AdminUser.Focus();
            SetUserButtonsEnable();
        }

        /// <summary>
        /// OK button: validates and writes back the accounts.
        /// </summary>
        private void Control_Button_ConnectionInfoSettingOK_Click(object sender, RoutedEventArgs e)
        {
            // On any failure the message is shown and the dialog stays open; IsValidUsers has
            // already selected the offending row.
            MessageCode msg = IsValidUsers();
            if (msg != MessageCode.None)
            {
                CameraMgrProc.CameraMgrProc.MessageBox.Show(msg, false);
                return;
            }

            // TempPriority is rebuilt in the order of tempPriorityValues, which Up, Down and
            // Remove keep in step with the rows. Unused ids stay in it too.
            TempPriority.Clear();
            List<UserListValues> users = new List<UserListValues>(Control_ListView_AdminUser.Items.Cast<UserListValues>());

            foreach (List<object> values in tempPriorityValues)
            {
                CommonUserID userID = (CommonUserID)values[0];
                bool userStatus = (bool)values[1];

                TempPriority.Add(userID);

                if (userStatus == true)
                {
                    // Rows are matched by id, not by position. Password is the effective value:
                    // the newly typed one when the row's password changed, otherwise the stored
                    // one.
                    UserListValues target = users.FirstOrDefault(x => x.UserID == userID);

                    if (target != null)
                    {
                        // RemoveAt followed by Insert at the same index replaces the pair in
                        // place, so every other id keeps its slot.
                        TempCommonUsers.RemoveAt((int)userID);
                        TempCommonUsers.Insert((int)userID, new List<string>
                        {
                            target.UserName,
                            target.Password
                        });
                    }
                }
                else
                {
                    // An unused id, including one removed in this dialog, is written as an empty
                    // name and password, which InitializeSetting treats as not configured.
                    TempCommonUsers.RemoveAt((int)userID);
                    TempCommonUsers.Insert((int)userID, new List<string>
                    {
                        string.Empty,
                        string.Empty
                    });
                }
            }

            // Setting DialogResult closes a window shown with ShowDialog and returns true to the
            // caller.
            this.DialogResult = true;
        }

        /// <summary>
        /// Cancel button.
        /// </summary>
        private void Control_Button_ConnectionInfoSettingCancel_Click(object sender, RoutedEventArgs e)
        {
            // The caller lists were never touched, so cancelling discards every edit.
            this.DialogResult = false;
            return;
        }

        /// <summary>
        /// Removes the window icon.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this, true);
        }

        /// <summary>
        /// Enables the list buttons according to the list state.
        /// </summary>
        private void SetUserButtonsEnable()
        {
            // All four buttons start disabled and are re-enabled case by case, so no state from
            // the previous selection survives.
            Control_Button_AddUser.IsEnabled
                = Control_Button_RemoveUser.IsEnabled
                = Control_Button_Down.IsEnabled
                = Control_Button_Up.IsEnabled
                = false;

            // Add stays available while fewer than three rows exist, matching the three ids of the
            // fallback working list.
            if (Control_ListView_AdminUser.Items.Count < 3)
            {
                Control_Button_AddUser.IsEnabled = true;
            }
            // The default account cannot be removed
            if (Control_ListView_AdminUser.SelectedItems.Count > 0 &&
                (Control_ListView_AdminUser.SelectedItem as UserListValues).IsDefaultUser == false)
            {
                Control_Button_RemoveUser.IsEnabled = true;
            }

            // With two or more rows, the first row can only go down, a middle row can go both ways
            // and the last row can only go up. Example: with three rows, index 1 enables both
            // buttons and index 2 enables only Up.
            if (Control_ListView_AdminUser.Items.Count > 1)
            {
                if (Control_ListView_AdminUser.SelectedIndex == 0)
                {
                    Control_Button_Down.IsEnabled = true;
                }
                else if (Control_ListView_AdminUser.SelectedIndex > 0 && Control_ListView_AdminUser.SelectedIndex < Control_ListView_AdminUser.Items.Count - 1)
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

        /// <summary>
        /// List selection changed.
        /// </summary>
        private void Control_ListView_AdminUser_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every selection change refreshes the buttons, including selections set from code by
            // the move, add and remove handlers.
            SetUserButtonsEnable();
        }

        /// <summary>
        /// Moves the selected account up one place.
        /// </summary>
        private void Control_Button_Up_Click(object sender, RoutedEventArgs e)
        {
            // Up is enabled only when the selected index is above 0, so newIndex is at least 0.
            int newIndex = Control_ListView_AdminUser.SelectedIndex - 1;

            UserListValues selectedItem = (UserListValues)Control_ListView_AdminUser.SelectedItem;
            UserListValues otherItem = (UserListValues)Control_ListView_AdminUser.Items[newIndex];

            // The selected id's pair moves to just before the neighbour's pair, and IndexOf is
            // evaluated after Remove. Example: pairs [A,B,C] with B moved up: removing B leaves
            // [A,C], IndexOf(A) is 0, and the result is [B,A,C]. The reinserted pair is marked in
            // use.
            var value = tempPriorityValues.FirstOrDefault(x => (CommonUserID)x[0] == selectedItem.UserID);
            var other = tempPriorityValues.FirstOrDefault(x => (CommonUserID)x[0] == otherItem.UserID);
            if (value != null && other != null)
            {
                tempPriorityValues.Remove(value);

                tempPriorityValues.Insert(tempPriorityValues.IndexOf(other), new List<object>()
                {
                    selectedItem.UserID,
                    true
                });
            }

            // The row is taken out, reinserted at the new index and selected again there, so the
            // list order matches the pair order.
            Control_ListView_AdminUser.Items.Remove(selectedItem);
            Control_ListView_AdminUser.Items.Insert(newIndex, selectedItem);

            Control_ListView_AdminUser.SelectedIndex = newIndex;

            SetUserButtonsEnable();
        }

        /// <summary>
        /// Moves the selected account down one place.
        /// </summary>
        private void Control_Button_Down_Click(object sender, RoutedEventArgs e)
        {
            // Down is enabled only when the selected row is not the last, so Items[newIndex]
            // exists.
            int newIndex = Control_ListView_AdminUser.SelectedIndex + 1;

            UserListValues selectedItem = (UserListValues)Control_ListView_AdminUser.SelectedItem;
            UserListValues otherItem = (UserListValues)Control_ListView_AdminUser.Items[newIndex];

            // The selected id's pair moves to just after the neighbour's pair. Example: pairs
            // [A,B,C] with A moved down: removing A leaves [B,C], IndexOf(B) is 0, and inserting
            // at 1 gives [B,A,C].
            var value = tempPriorityValues.FirstOrDefault(x => (CommonUserID)x[0] == selectedItem.UserID);
            var other = tempPriorityValues.FirstOrDefault(x => (CommonUserID)x[0] == otherItem.UserID);
            if (value != null && other != null)
            {
                tempPriorityValues.Remove(value);

                tempPriorityValues.Insert(tempPriorityValues.IndexOf(other) + 1, new List<object>()
                {
                    selectedItem.UserID,
                    true
                });
            }

            Control_ListView_AdminUser.Items.Remove(selectedItem);
            Control_ListView_AdminUser.Items.Insert(newIndex, selectedItem);

            Control_ListView_AdminUser.SelectedIndex = newIndex;

            SetUserButtonsEnable();
        }

        /// <summary>
        /// Adds a new account using the first unused user id.
        /// </summary>
        private void Control_Button_AddUser_Click(object sender, RoutedEventArgs e)
        {
            // Takes the first unused pair in working-list order, and its id names the new row,
            // which starts with an empty name and password. If no pair is unused, nothing is
            // added.
            var value = tempPriorityValues.FirstOrDefault(x => (bool)x[1] == false);
            if (value != null)
            {
                var newUserID = (CommonUserID)value[0];

                UserListValues item = new UserListValues();
                item.UserID = newUserID;

                // The new row is appended to the end of the list and selected, while its pair
                // keeps its position in the working list.
                Control_ListView_AdminUser.Items.Add(item);

                Control_ListView_AdminUser.SelectedItem = item;
                // Marking the pair in use makes OK write this row's values under that id.
                value[1] = true;
            }

            SetUserButtonsEnable();
        }

        /// <summary>
        /// Removes the selected account after confirmation.
        /// </summary>
        private void Control_Button_RemoveUser_Click(object sender, RoutedEventArgs e)
        {
            // A blank row (empty name and no newly typed password) is removed without asking.
            // Otherwise any answer but Yes cancels the removal.
            UserListValues item = (UserListValues)Control_ListView_AdminUser.SelectedItem;

            if (!string.IsNullOrEmpty(item.UserName) || !string.IsNullOrEmpty(item.PasswordNew))
            {
                if (CameraMgrProc.CameraMgrProc.MessageBox.Show(MessageCode.Information_ConfirmRemoveUser, false) != System.Windows.MessageBoxResult.Yes)
                {
                    return;
                }
            }

            int newIndex = Control_ListView_AdminUser.SelectedIndex;

            // The removed id goes to the end as unused
            var value = tempPriorityValues.FirstOrDefault(x => (CommonUserID)x[0] == item.UserID);
            if (value != null)
            {
                // Moving the pair to the end keeps the id free for a later Add, behind any other
                // unused pairs.
                tempPriorityValues.Remove(value);
                tempPriorityValues.Add(new List<object>()
                {
                    item.UserID,
                    false
                });
            }

            // After removal the row above becomes selected, or the new first row when row 0 was
            // removed. Example: removing index 2 selects 1, and removing index 0 selects 0.
            Control_ListView_AdminUser.Items.Remove(Control_ListView_AdminUser.SelectedItem);
            if (Control_ListView_AdminUser.Items.Count > 0)
            {
                newIndex = newIndex - 1 < 0 ? 0 : newIndex - 1;
                Control_ListView_AdminUser.SelectedIndex = newIndex;
            }
            SetUserButtonsEnable();
        }

        /// <summary>
        /// Selects the row of the focused user name box.
        /// </summary>
        private void Control_UserTextBox_ListView_GotFocus(object sender, RoutedEventArgs e)
        {
            // The box's Tag is expected to hold its row. Selecting that row lets Up, Down and
            // Remove act on the row being edited.
            UserListValues item = (UserListValues)((TextBox)e.OriginalSource).Tag;

            Control_ListView_AdminUser.SelectedItem = item;
        }

        /// <summary>
        /// Selects the row of the focused password box and clears an unchanged password.
        /// </summary>
        private void Control_PasswordBox_ListView_GotFocus(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = e.OriginalSource as PasswordBox;
            UserListValues item = (UserListValues)passwordBox.Tag;

            Control_ListView_AdminUser.SelectedItem = item;

            // While nothing new has been typed, the box is emptied on focus so the user enters a
            // fresh password rather than editing the stored one. If nothing is then typed,
            // IsPassChanged stays false and the stored password is kept.
            if (string.IsNullOrEmpty(item.PasswordNew))
            {
                passwordBox.Password = string.Empty;
            }
        }

        /// <summary>
        /// Stores the entered password when the box loses focus.
        /// </summary>
        private void Control_PasswordBox_ListView_LostFocus(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = (e.OriginalSource as PasswordBox);
            UserListValues item = (UserListValues)passwordBox.Tag;

            // Only a changed password is copied into PasswordNew. This also picks up text pasted
            // through the context menu, since pasting sets IsPassChanged without any key event.
            // Clearing IsContextMenuOpen refreshes PasswordString.
            string passNewTemp = passwordBox.Password;
            if (item.IsPassChanged)
            {
                item.PasswordNew = passNewTemp;
            }
            item.IsContextMenuOpen = false;
        }

        /// <summary>
        /// Enter in a password box moves the focus to the OK button.
        /// </summary>
        private void Control_PasswordBox_ListView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            PasswordBox passwordBox = e.OriginalSource as PasswordBox;
            if (passwordBox == null)
            {
                return;
            }

            // Enter only moves the focus. Leaving the box runs the LostFocus handler that stores
            // the password, and the user must still press OK.
            if (e.Key == Key.Return)
            {
                Control_Button_ConnectionInfoSettingOK.Focus();
            }
        }

        /// <summary>
        /// Tracks password changes while typing.
        /// </summary>
        private void Control_PasswordBox_ListView_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            PasswordBox passwordBox = e.OriginalSource as PasswordBox;
            UserListValues item = (UserListValues)passwordBox.Tag;

            if (passwordBox == null)
            {
                return;
            }

            // A key that leaves the text equal to PasswordNew, such as an arrow key, does not mark
            // the password as changed. Once IsPassChanged is set, nothing in this dialog resets
            // it.
            if (item.PasswordNew != passwordBox.Password)
            {
                item.IsPassChanged = true;
                item.PasswordNew = passwordBox.Password;
            }
        }

        /// <summary>
        /// Context menu of a password box opens.
        /// </summary>
        private void Control_PasswordBox_ListView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Opening the menu sets the row flag that makes PasswordString return an empty string.
            // Any exception, such as a Tag that is not a row, is ignored so the event does not
            // fail.
            try
            {
                PasswordBox passBox = sender as PasswordBox;
                if (passBox == null)
                {
                    return;
                }

                ((UserListValues)passBox.Tag).IsContextMenuOpen = true;
            }
            catch
            {
                ;
            }
        }

        /// <summary>
        /// Context menu of a password box closes.
        /// </summary>
        private void Control_PasswordBox_ListView_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            // Clears the flag so PasswordString shows its masked text again; exceptions are
            // ignored as when opening.
            try
            {
                PasswordBox passBox = sender as PasswordBox;
                if (passBox == null)
                {
                    return;
                }

                ((UserListValues)passBox.Tag).IsContextMenuOpen = false;
            }
            catch
            {
                ;
            }
        }

        /// <summary>
        /// Marks the password as changed when text is pasted.
        /// </summary>
        private void Control_PasswordBox_ListView_OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            try
            {
                PasswordBox passBox = sender as PasswordBox;
                if (passBox == null)
                {
                    return;
                }

                // Only Unicode text is considered, including text that can be converted to it.
                if (!e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
                {
                    return;
                }
                string pasteData = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;

                UserListValues item = (UserListValues)passBox.Tag;

                // A non-empty paste marks the password as changed so that LostFocus will copy the
                // box's content. The pasted text itself is not stored here.
                if (!string.IsNullOrEmpty(pasteData))
                {
                    item.IsPassChanged = true;
                }
            }
            catch
            {
                ;
            }
        }

        /// <summary>
        /// Initializes a password box when it is loaded.
        /// </summary>
        private void Control_PasswordBox_ListView_Loaded(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = e.OriginalSource as PasswordBox;
            UserListValues item = (UserListValues)passwordBox.Tag;
            // The box starts with the row's effective password.
            passwordBox.Password = item.Password;

            // For a row named root, an empty password moves focus into the box to prompt for one;
            // otherwise the row is just selected.
            if (item.UserName == "root")
            {
                if (string.IsNullOrEmpty(item.Password))
                {
                    passwordBox.Focus();
                }
                else
                {
                    Control_ListView_AdminUser.SelectedItem = item;
                }
            }

            // The paste handler is attached to each password box as it loads.
            DataObject.AddPastingHandler(passwordBox, new DataObjectPastingEventHandler(Control_PasswordBox_ListView_OnPaste));
        }

        /// <summary>
        /// Focuses an empty user name box when it is loaded.
        /// </summary>
        private void Control_UserTextBox_ListView_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox textBox = e.OriginalSource as TextBox;
            // An empty name, as on a row just created by Add, puts the cursor in that row's name
            // box.
            if (string.IsNullOrEmpty((textBox.Tag as UserListValues).UserName))
            {
                textBox.Focus();
            }
        }

        /// <summary>
        /// Checks user names and passwords of all listed accounts.
        /// </summary>
        private MessageCode IsValidUsers()
        {
            // Rows are checked in display order. The first failure selects its row and returns,
            // and later rows are not checked.
            List<string> usernameList = new List<string>();
            foreach (UserListValues users in Control_ListView_AdminUser.Items)
            {
                string username = users.UserName;
                string password = users.Password;
                // The name length rule (4 to 15) is skipped only for the default row that is still
                // named root. Example: a second row named abc fails with Warning_InvalidUser.
                if (username != "root" || users.IsDefaultUser == false)
                {
                    if (username.Length < 4 || username.Length > 15)
                    {
                        Control_ListView_AdminUser.SelectedItem = users;

                        return MessageCode.Warning_InvalidUser;
                    }
                }

                // Duplicates are found by counting the name after adding it, so the second row
                // that carries a name is the one reported. The comparison is exact and
                // case-sensitive.
                usernameList.Add(username);
                if (usernameList.Count(x => x == username) > 1)
                {
                    Control_ListView_AdminUser.SelectedItem = users;

                    return MessageCode.Warning_DuplicateUser;
                }

                // The default account may keep an empty password. Every other row needs an
                // effective password of 1 to 32 characters.
                if (users.IsDefaultUser == false)
                {
                    if (password.Length < 1 || password.Length > 32)
                    {
                        Control_ListView_AdminUser.SelectedItem = users;

                        return MessageCode.Warning_InvalidPassword_From1to32;
                    }
                }
            }

            return MessageCode.None;
        }
    }

    public partial class CommonConnectionInfoWindow
    {
        /// <summary>
        /// One row of the account list.
        /// </summary>
        public class UserListValues : INotifyPropertyChanged
        {
            /// <summary>
            /// User id.
            /// </summary>
            public CommonUserID UserID { get; set; }
            /// <summary>
            /// User name.
            /// </summary>
            private string _userName;
            /// <summary>
            /// Each set raises PropertyChanged, so listeners see names changed from code as well as
            /// from input.
            /// </summary>
            public string UserName
            {
                get
                {
                    return this._userName;
                }
                set
                {
                    this._userName = value;
                    this.OnPropertyChanged("UserName");
                }
            }
            /// <summary>
            /// Whether the user name can be edited.
            /// </summary>
            public bool UserNameEnabled
            {
                // Editable for every row except the default account.
                get
                {
                    return !this.IsDefaultUser;
                }
            }
            /// <summary>
            /// Maximum user name length.
            /// </summary>
            public int UserNameLength
            {
                get
                {
                    // The default account's limit of 4 equals the length of root. Other rows allow
                    // 15, the same upper bound IsValidUsers checks.
                    if (this.IsDefaultUser)
                    {
                        return 4;
                    }
                    return 15;
                }
            }
            /// <summary>
            /// Stored password.
            /// </summary>
            private string _passwordOriginal;
            public string PasswordOriginal
            {
                get
                {
                    return this._passwordOriginal;
                }
                set
                {
                    // PasswordString depends on this value, so its change is announced too.
                    this._passwordOriginal = value;
                    this.OnPropertyChanged("PasswordOriginal");
                    this.OnPropertyChanged("PasswordString");
                }
            }
            /// <summary>
            /// Newly entered password.
            /// </summary>
            private string _passwordNew;
            public string PasswordNew
            {
                get
                {
                    return this._passwordNew;
                }
                set
                {
                    this._passwordNew = value;
                    this.OnPropertyChanged("PasswordNew");
                    this.OnPropertyChanged("PasswordString");
                }
            }
            /// <summary>
            /// Effective password.
            /// </summary>
            public string Password
            {
                get
                {
                    // The stored password is returned until IsPassChanged is set, even when
                    // PasswordNew already holds text.
                    string pass = this.PasswordOriginal;
                    if (this.IsPassChanged)
                    {
                        pass = this.PasswordNew;
                    }
                    return pass;
                }
            }
            /// <summary>
            /// Maximum password length.
            /// </summary>
            public int PasswordLength
            {
                get
                {
                    // Matches the 32-character bound that IsValidUsers checks for non-default
                    // rows.
                    return 32;
                }
            }
            /// <summary>
            /// Whether the password was changed.
            /// </summary>
            public bool IsPassChanged { get; set; }
            /// <summary>
            /// Masked display text of the password.
            /// </summary>
            public string PasswordString
            {
                get
                {
                    // Starts from a resource text shown for a stored, unchanged password, and an
                    // empty stored password shows nothing. After a change, the text is one copy of
                    // the character built from hex code point 25CF per character of PasswordNew;
                    // for example, a 5-character new password gives 5 copies. An open context menu
                    // blanks the text. IsPassChanged raises no notification of its own, so the
                    // text refreshes only on the next set of PasswordNew, PasswordOriginal or
                    // IsContextMenuOpen.
                    string temp = Utils.GetResourceString("Other_NotUse_GeneralPassword");
                    if (string.IsNullOrEmpty(this.PasswordOriginal))
                    {
                        temp = string.Empty;
                    }
                    if (this.IsPassChanged)
                    {
                        temp = string.Empty;
                        Char c = Convert.ToChar(Convert.ToInt32("25CF", 16));
                        string str = c.ToString();
                        for (int i = 0; i < this.PasswordNew.Length; i++)
                        {
                            temp += str;
                        }
                    }
                    if (this.IsContextMenuOpen)
                    {
                        temp = string.Empty;
                    }
                    return temp;
                }
            }
            /// <summary>
            /// Whether the context menu of the password box is open.
            /// </summary>
            private bool _isContextMenuOpen;
            public bool IsContextMenuOpen
            {
                get
                {
                    return this._isContextMenuOpen;
                }
                set
                {
                    // Only PasswordString is announced, since that is the only value this flag
                    // affects.
                    this._isContextMenuOpen = value;
                    this.OnPropertyChanged("PasswordString");
                }
            }
            /// <summary>
            /// Whether this is the default account.
            /// </summary>
            public bool IsDefaultUser { get; set; }

            /// <summary>
            /// Property changed event.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Raises PropertyChanged.
            /// </summary>
            protected virtual void OnPropertyChanged(string propertyName)
            {
                // Copying the delegate first means a handler removed between the null check and
                // the call cannot cause a null reference.
                PropertyChangedEventHandler handler = this.PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            /// <summary>
            /// Constructor.
            /// </summary>
            public UserListValues()
            {
                // The strings start empty so the length and emptiness checks elsewhere never see
                // null. UserID keeps the enum's default until it is set.
                this.UserName = string.Empty;
                this.PasswordOriginal = string.Empty;
                this.PasswordNew = string.Empty;
                this.IsPassChanged = false;
                this.IsDefaultUser = false;
                this.IsContextMenuOpen = false;
            }

            /// <summary>
            /// Copy constructor.
            /// </summary>
            public UserListValues(UserListValues value)
            {
                // Copies every value; subscribers of the source's PropertyChanged are not carried
                // over.
                this.UserID = value.UserID;
                this.UserName = value.UserName;
                this.PasswordOriginal = value.PasswordOriginal;
                this.PasswordNew = value.PasswordNew;
                this.IsPassChanged = value.IsPassChanged;
                this.IsDefaultUser = value.IsDefaultUser;
                this.IsContextMenuOpen = value.IsContextMenuOpen;
            }
        }
    }
}
