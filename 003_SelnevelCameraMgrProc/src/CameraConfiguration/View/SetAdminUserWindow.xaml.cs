/*
 * Sets the administrator entries aa00, aa01 and aa02 on all cameras passed in. The constructor
 * turns the dictionary into a list and starts from fresh AdminSetting data. It primes the admin
 * control with a clone of the first camera's data, if any camera was passed. OK saves the
 * control's values, requires them to pass the control's check and to have non-empty aa00 and aa01,
 * then starts SettingExecution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Camera.Data;
using Selnevel.CameraMgrProc.Camera.TaskManagement;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.Msg;

namespace Selnevel.CameraMgrProc.CameraConfiguration.View
{
    /// <summary>
    /// SetAdminUserWindow.xaml の相互作用ロジック
    /// 選択したカメラ(工場出荷状態のカメラなど)に管理者名とパスワード(aa00/aa01/aa02)を設定する。
    /// </summary>
    public partial class SetAdminUserWindow : Window
    {
        /// <summary>
        /// 設定対象のカメラ
        /// </summary>
        private List<CameraBase> cameraList;

        /// <summary>
        /// 画面の設定値
        /// </summary>
        private AdminDataDictionary adminData;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="selectedCameraList">設定対象のカメラ</param>
        public SetAdminUserWindow(Dictionary<string, CameraBase> selectedCameraList)
        {
            InitializeComponent();
            this.cameraList = selectedCameraList.Values.ToList();
            this.adminData = new AdminDataDictionary(AdminDataDictionary.AdminDataInitCode.AdminSetting);
            // With an empty dictionary the control keeps its own canSetValueDialog, but
            // ControlLoaded still runs.
            if (this.cameraList.Count > 0)
            {
                this.Control_UserControl_Admin.canSetValueDialog = this.cameraList[0].CamAdminData.Clone(AdminDataDictionary.AdminDataInitCode.BasicSetting, this.cameraList[0]);
            }
            this.Control_UserControl_Admin.ControlLoaded();
        }

        /// <summary>
        /// OKボタン：管理者名・パスワードを確認し、設定を開始する
        /// </summary>
        private void Control_Button_OK_Click(object sender, RoutedEventArgs e)
        {
            // Here the values are saved before they are checked, which is the reverse of
            // BasicSettingWindow. adminData therefore already holds the typed values even when the
            // check fails.
            this.Control_UserControl_Admin.SaveParameter(ref this.adminData);
            if (!this.Control_UserControl_Admin.CheckDialogParam(ref this.adminData) ||
                string.IsNullOrEmpty(this.adminData.DataDictionary["aa00"].Value) ||
                string.IsNullOrEmpty(this.adminData.DataDictionary["aa01"].Value))
            {
                CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_InvalidSettingValues, false);
                return;
            }
            this.Control_StackPanel_SetAdminUser.IsEnabled = false;
            // The returned setting object is not kept, and this window has no progress-cancel
            // handler.
            SettingExecution.Start(this, this.Control_Grid_SetAdminUser_Processor,
                this.adminData.DataDictionary, this.cameraList, TaskData.EnumTaskName.SetAdminUserWindow);
        }

        /// <summary>
        /// キャンセルボタン
        /// </summary>
        private void Control_Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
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
