/*
 * Shows the basic settings of the first selected camera and, on OK, sends the edited values to
 * every selected camera. GetCameraList must run after construction and before OK. It fills
 * cameraList, currentValueDialog and settingControls, which the button handlers rely on. It also
 * loads the first camera's data, limits the values that can be sent to keys that camera has,
 * chooses which video tab to show, and prepares each tab control. OK validates every tab before
 * saving any of them, then hands the values and cameras to SettingExecution. The progress panel's
 * cancel sets IsEditCancel on the BasicSetting that call returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Camera.Data;
using Selnevel.CameraMgrProc.Camera.Network;
using Selnevel.CameraMgrProc.Camera.TaskManagement;
using Selnevel.CameraMgrProc.CameraConfiguration.Tools;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.ExceptionHandling;
using Selnevel.CameraMgrProc.Utilities.Msg;

namespace Selnevel.CameraMgrProc.CameraConfiguration.View
{
    /// <summary>
    /// BasicSettingWindow.xaml の相互作用ロジック
    /// 選択したカメラの基本設定(ネットワーク、管理者、カメラ名、日時、映像)。
    /// 先頭のカメラの設定値を表示し、OKでBasicSettingにより全カメラへ送信する。
    /// </summary>
    public partial class BasicSettingWindow : Window
    {
        /// <summary>
        /// 設定対象のカメラ
        /// </summary>
        private List<CameraBase> cameraList;

        /// <summary>
        /// 画面の設定値
        /// </summary>
        private AdminDataDictionary currentValueDialog;

        /// <summary>
        /// 表示している設定タブのコントロール
        /// </summary>
        private List<SettingBasicUserControl> settingControls;

        /// <summary>
        /// 実行中の設定
        /// </summary>
        private BasicSetting basicSetting;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BasicSettingWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 設定対象のカメラを受け取り、先頭のカメラから取得した設定値を画面に表示する。
        /// </summary>
        /// <param name="allCameraList">登録カメラ(key = UUID)</param>
        /// <param name="cameraKeyList">選択したカメラのキー</param>
        /// <returns>false:カメラから設定値を取得できない(画面は閉じる)</returns>
        public bool GetCameraList(Dictionary<string, CameraBase> allCameraList, List<string> cameraKeyList)
        {
            try
            {
                // Keys not found in allCameraList are dropped, and the order of cameraKeyList is
                // kept. Keys [A, X, B] with X unregistered give [A, B], so A becomes the template
                // camera. A repeated key yields the same camera twice.
                this.cameraList = cameraKeyList.Where(x => allCameraList.ContainsKey(x)).Select(x => allCameraList[x]).ToList();
                if (this.cameraList.Count == 0)
                {
                    return false;
                }

                // 先頭のカメラの設定値を取得する
                CameraBase camera = this.cameraList[0];
                // The connection configuration is built only when missing. The call takes camera
                // by ref, so it may replace the local variable, and the next lines use whatever it
                // holds afterwards.
                if (camera.CamConfig == null)
                {
                    AdminSetManagerForCameraConfiguration.SetCameraConnection(ref camera, null, true);
                }
                // If the first camera's data cannot be read, message code 301 is shown and the
                // window reports failure. 301 is the same number ReturnCode uses for no answer.
                if (!camera.CamConfig.GetCameraData(ref camera, null))
                {
                    CameraMgrMessageBox.ShowCamMsgFromCode(301, "");
                    return false;
                }

                // 先頭のカメラにない項目は送信しない
                this.currentValueDialog = camera.CamAdminData.Clone(AdminDataDictionary.AdminDataInitCode.BasicSetting, camera);
                // An item keeps SetFlag only if it was already set and its key also exists in the
                // first camera's own data. Items that camera lacks are never sent to any camera.
                foreach (var item in this.currentValueDialog.DataDictionary)
                {
                    item.Value.SetFlag = item.Value.SetFlag && camera.CamAdminData.DataDictionary.ContainsKey(item.Key);
                }

                // 映像設定は機種のテンプレートが持つ方を表示する
                bool isAfterNE = camera.CamAdminData.DataDictionary.ContainsKey("dc02-0");
                bool isVideo = camera.CamAdminData.DataDictionary.ContainsKey("dh00-0");
                this.Control_TabItem_BasicSetting_VideoAfterNE.Visibility = isAfterNE ? Visibility.Visible : Visibility.Collapsed;
                this.Control_TabItem_BasicSetting_Video.Visibility = isVideo ? Visibility.Visible : Visibility.Collapsed;

                // This list order is the order in which tabs are validated and saved on OK.
                this.settingControls = new List<SettingBasicUserControl>()
                {
                    this.Control_UserControl_NetWork,
                    this.Control_UserControl_Admin,
                    this.Control_UserControl_CameraName,
                    this.Control_UserControl_DayAndTime,
                };
                if (isAfterNE)
                {
                    this.settingControls.Add(this.Control_UserControl_VideoAfterNE);
                }
                if (isVideo)
                {
                    this.settingControls.Add(this.Control_UserControl_Video);
                }

                // All controls receive the same dictionary instance, which holds the full list of
                // selected cameras, not just the first.
                Dictionary<string, object> infoTable = new Dictionary<string, object>()
                {
                    { SettingBasicUserControl.AdditionalInfoKeySelectedCameras, this.cameraList }
                };
                // Each control gets its own fresh clone as canSetValueDialog. The later calls then
                // run in a fixed order ending with UpdateDialogItem on the shared
                // currentValueDialog, so a later control sees currentValueDialog as left by the
                // earlier ones.
                foreach (SettingBasicUserControl control in this.settingControls)
                {
                    control.canSetValueDialog = camera.CamAdminData.Clone(AdminDataDictionary.AdminDataInitCode.BasicSetting, camera);
                    control.SetAdditionalInformation(infoTable);
                    control.InitComboBox();
                    control.AddComboBoxItem(this.currentValueDialog);
                    control.ControlLoaded();
                    control.UpdateDialogItem(ref this.currentValueDialog);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception during setup is handled and returned as false, just like a camera
                // with no data, so the caller takes the same path in both cases.
                ExceptionHandling.OnException(ex);
                return false;
            }
        }

        /// <summary>
        /// OKボタン：入力値を確認し、設定を開始する
        /// </summary>
        private void Control_Button_OK_Click(object sender, RoutedEventArgs e)
        {
            // Every control is checked before any SaveParameter runs. One invalid tab stops the
            // whole OK, and no tab's values are saved.
            foreach (SettingBasicUserControl control in this.settingControls)
            {
                if (!control.CheckDialogParam(ref this.currentValueDialog))
                {
                    CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_InvalidSettingValues, false);
                    return;
                }
            }
            foreach (SettingBasicUserControl control in this.settingControls)
            {
                control.SaveParameter(ref this.currentValueDialog);
            }
            // Disabling the panel keeps OK from being pressed again while the setting runs.
            this.Control_StackPanel_BasicSetting.IsEnabled = false;
            this.basicSetting = SettingExecution.Start(this, this.Control_Grid_BasicSetting_Processor,
                this.currentValueDialog.DataDictionary, this.cameraList, TaskData.EnumTaskName.BasicSettingWindow);
        }

        /// <summary>
        /// キャンセルボタン
        /// </summary>
        private void Control_Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 進捗パネルのキャンセルボタン：未送信のカメラへの設定を中止する
        /// </summary>
        private void Control_Button_Processor_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // This relies on basicSetting having been set by an earlier OK. Cameras the setting
            // has not reached yet are skipped once IsEditCancel is true.
            this.basicSetting.IsEditCancel = true;
            this.Control_Button_Processor_Cancel.IsEnabled = false;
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
