/*
 * Lets the user enter, or pick from common users, the administrator name and password to apply to
 * cameras found by a search. InitializeSetting must be called before the window is shown. It sets
 * CurrentAdminDataDictionary to a clone of the given value, or to a new default when none is
 * given. It also lists the common user names and loads the value into the admin control. Only a
 * successful OK replaces CurrentAdminDataDictionary and sets DialogResult to true. Cancel leaves
 * the value InitializeSetting set.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Selnevel.CameraMgrProc.Camera.Data;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.Msg;

namespace Selnevel.CameraMgrProc.CameraConfiguration.View
{
    /// <summary>
    /// SettingAtSearchWindow.xaml の相互作用ロジック
    /// 検索で見つかった工場出荷状態のカメラに設定する管理者名・パスワードを入力する。
    /// 登録済みの共通ユーザから選ぶこともできる。
    /// </summary>
    public partial class SettingAtSearchWindow : Window
    {
        /// <summary>
        /// 共通ユーザ(ユーザ名, パスワード)
        /// </summary>
        private List<List<string>> commonUsers;

        /// <summary>
        /// 検索時に設定する値(OKで入力値になる。キャンセル時は初期化時の値のまま)
        /// </summary>
        public AdminDataDictionary CurrentAdminDataDictionary { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SettingAtSearchWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="users">共通ユーザ(ユーザ名, パスワード)</param>
        /// <param name="adminDataDictionary">現在の検索時設定(未設定ならnull)</param>
        public void InitializeSetting(List<List<string>> users, AdminDataDictionary adminDataDictionary)
        {
            this.commonUsers = users;
            // A non-null argument is replaced by its Clone, not used as is, so the value the
            // caller passed in is not itself edited here.
            this.CurrentAdminDataDictionary = (adminDataDictionary == null) ?
                new AdminDataDictionary(AdminDataDictionary.AdminDataInitCode.AdminSetting) :
                adminDataDictionary.Clone(AdminDataDictionary.AdminDataInitCode.AdminSetting, null);

            // Names are added in list order, so combo index i matches commonUsers[i]. The
            // selection handler reads indexes 0 and 1, so each inner list needs at least two
            // entries.
            foreach (List<string> user in users)
            {
                this.Control_ComboBox_SettingAtSearch_User.Items.Add(user[0]);
            }
            AdminDataDictionary currentValue = this.CurrentAdminDataDictionary;
            this.Control_UserControl_Admin.ControlLoaded();
            this.Control_UserControl_Admin.UpdateDialogItem(ref currentValue);
        }

        /// <summary>
        /// 共通ユーザを選ぶと、その名前とパスワードを入力する
        /// </summary>
        private void Control_ComboBox_SettingAtSearch_User_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and then there is nothing to copy.
            int index = this.Control_ComboBox_SettingAtSearch_User.SelectedIndex;
            if (index < 0)
            {
                return;
            }
            AdminDataDictionary userValue = new AdminDataDictionary(AdminDataDictionary.AdminDataInitCode.AdminSetting);
            // For the entry ["op", "pw"], aa00 becomes "op" while aa01 and aa02 both become "pw".
            // Only the control is updated; CurrentAdminDataDictionary changes only on OK.
            userValue.DataDictionary["aa00"].Value = this.commonUsers[index][0];
            userValue.DataDictionary["aa01"].Value = this.commonUsers[index][1];
            userValue.DataDictionary["aa02"].Value = this.commonUsers[index][1];
            this.Control_UserControl_Admin.UpdateDialogItem(ref userValue);
        }

        /// <summary>
        /// OKボタン：入力値を検索時設定にする
        /// </summary>
        private void Control_Button_OK_Click(object sender, RoutedEventArgs e)
        {
            // Checking and saving work on a clone, so a failed check leaves
            // CurrentAdminDataDictionary as it was. Here the check runs before the save.
            AdminDataDictionary currentValue = this.CurrentAdminDataDictionary.Clone(AdminDataDictionary.AdminDataInitCode.AdminSetting, null);
            if (!this.Control_UserControl_Admin.CheckDialogParam(ref currentValue))
            {
                CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_InvalidSettingValues, false);
                return;
            }
            this.Control_UserControl_Admin.SaveParameter(ref currentValue);
            this.CurrentAdminDataDictionary = currentValue;
            // Setting DialogResult closes a window opened with ShowDialog, and ShowDialog returns
            // true.
            this.DialogResult = true;
        }

        /// <summary>
        /// キャンセルボタン
        /// </summary>
        private void Control_Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // False leaves CurrentAdminDataDictionary as InitializeSetting set it.
            this.DialogResult = false;
        }

        /// <summary>
        /// ウインドウのアイコンを削除
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this, true);
        }
    }
}
