/*
 * Sends setting values to a set of cameras on a new thread and closes the settings window once
 * that run signals completion. Before the thread starts, the progress panel is shown and CloseCtrl
 * is called with false. When BasicSetting raises CloseEvent, a per-camera message is shown, then
 * CloseCtrl is called with true and the window is closed. The returned BasicSetting is the
 * caller's handle on the running job.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Camera.TaskManagement;
using Selnevel.CameraMgrProc.CameraConfiguration.Tools;
using Selnevel.CameraMgrProc.Utilities.Msg;
using Selnevel.CameraMgrProc.Utilities.WindowBase;

namespace Selnevel.CameraMgrProc.CameraConfiguration.View
{
    /// <summary>
    /// 設定画面(基本設定・詳細設定・管理者設定)からBasicSettingで設定値をカメラへ送信する。
    /// </summary>
    internal static class SettingExecution
    {
        /// <summary>
        /// 設定を別スレッドで開始する。完了すると結果メッセージを表示し、画面を閉じる。
        /// </summary>
        /// <param name="window">設定画面</param>
        /// <param name="processor">処理中に表示する進捗パネル</param>
        /// <param name="sendData">送信する設定値</param>
        /// <param name="cameras">設定対象のカメラ</param>
        /// <param name="taskName">カメラに記録するタスク</param>
        /// <returns>実行中のBasicSetting(中止はIsEditCancel)</returns>
        public static BasicSetting Start(Window window, UIElement processor, Dictionary<string, AdminDataSet> sendData, List<CameraBase> cameras, TaskData.EnumTaskName taskName)
        {
            TaskList.SetTaskForCameraList(taskName, cameras);

            // 設定対象のカメラ辞書(key = MACアドレス)
            Dictionary<string, CameraBase> cameraDictionary = new Dictionary<string, CameraBase>();
            // Cameras are keyed by MAC address, and a camera whose MAC matches an earlier one is
            // skipped, so only the first of such a pair is passed to the setting run.
            foreach (CameraBase camera in cameras)
            {
                if (!cameraDictionary.ContainsKey(camera.CamData.MacAddress))
                {
                    cameraDictionary.Add(camera.CamData.MacAddress, camera);
                }
            }

            BasicSetting basicSetting = new BasicSetting();
            basicSetting.CloseEvent += () =>
            {
                CameraMgrMessageBox.ShowCamMsgFromCameraList(cameras);
                // BeginInvoke queues the unlock and Close onto the window's dispatcher, whatever
                // thread raised CloseEvent.
                window.Dispatcher.BeginInvoke(new Action(() =>
                {
                    new CloseCtrl().CtrlWindow(window, true);
                    window.Close();
                }));
            };

            processor.Visibility = Visibility.Visible;
            new CloseCtrl().CtrlWindow(window, false);
            // CloseEvent was subscribed above, before this thread starts, so a completion raised
            // early still reaches the handler.
            Thread thread = new Thread(() => { basicSetting.StartAutoIPSetting(sendData, ref cameraDictionary, null); });
            thread.Start();
            return basicSetting;
        }
    }
}
