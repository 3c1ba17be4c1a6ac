/*
 * Base window for maintenance views that holds the list of supported cameras and warns, at most
 * once per window, when any camera ended with an error. A flag set by the first warning makes
 * later calls to the error check return at once. A timer handler keeps the system awake by
 * requesting the system-required execution state each time it fires.
 */
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Utilities;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Selnevel.CameraMgrProc.Maintenance.View
{
    public class ProcViewBase : Window
    {
        /// <summary>
        /// 取消フラグ
        /// </summary>
        protected bool isCanceld;

        /// <summary>
        /// タイマー処理用のタイマーID
        /// </summary>
        protected const int TIMER_ELAPSE_MAINACTION = 30000;
        protected DispatcherTimer timerIdMainAction = new DispatcherTimer();

        /// <summary>
        /// 対応機種リスト。
        /// </summary>
        public List<CameraBase> SupportCameraList
        {
            get;
            set;
        }

        protected List<string> uuidList
        {
            get;
            set;
        }

        public int ParallelCnt
        {
            get;
            set;
        }

        protected Cursor cur
        {
            set;
            get;
        }

        /// <summary>
        /// スリープ抑止処理のタイマーイベント処理用のフラグ。
        /// </summary>
        protected int stopNum;
        /// <summary>
        /// Set after the first failure popup so that later checks on this window show no further
        /// warning.
        /// </summary>
        protected bool isDisplaySupportOperationFailed;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ProcViewBase() : base()
        {
            // The list is null until a caller assigns it, and ShowMsgAtErr reads Count without a
            // null check, so the list must be set before that method runs.
            this.SupportCameraList = null;
            this.ParallelCnt = 0;
            cur = this.Cursor;
        }

        /// <summary>
        /// スリープ抑止処理のタイマーイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void MainActionTimerEvent(object sender, System.EventArgs e)
        {
            // スリープ抑止
            Utils.SetThreadExecutionState(Utils.ExecutionState.SystemRequired);
        }

        /// <summary>
        /// 処理の途中でエラーが発生した場合の処理。
        /// </summary>
        protected void ShowMsgAtErr()
        {
            if (this.isDisplaySupportOperationFailed)
            {
                return;
            }

            for (int i = 0; i < SupportCameraList.Count; i++)
            {
                // A cancelled camera is not treated as failed here: RV_CANCEL and RV_NOERROR both
                // pass this test, and only the detail code is checked next.
                if (SupportCameraList[i].ErrorCode != (int)Utils.returnValue.RV_NOERROR && SupportCameraList[i].ErrorCode != (int)Utils.returnValue.RV_CANCEL)
                {
                    // ポップアップで通知
                    MessageBoxButton msgbtn = MessageBoxButton.OK;
                    MessageBoxImage msgico = MessageBoxImage.Exclamation;
                    string caption = Utils.GetResourceString("Other_ApplicationName");
                    string message = Utils.GetResourceString("Warning_SupportOperationFailed");
                    // The resource text marks its line break with "{0}", which is replaced by a
                    // newline here.
                    message = message.Replace("{0}", "\n");
                    MessageBox.Show(this, message, caption, msgbtn, msgico);
                    this.isDisplaySupportOperationFailed = true;

                    // One popup covers all cameras, so the scan stops at the first failing one.
                    break;
                }

                // Detail codes from 201 to 999 count as a failure even when ErrorCode is clean.
                // For example, ErrorCode RV_NOERROR with DetailErrorCode 500 shows the warning,
                // while 200 or 1000 do not.
                if (SupportCameraList[i].DetailErrorCode > 200 && SupportCameraList[i].DetailErrorCode < 1000)
                {
                    // ポップアップで通知
                    MessageBoxButton msgbtn = MessageBoxButton.OK;
                    MessageBoxImage msgico = MessageBoxImage.Exclamation;
                    string caption = Utils.GetResourceString("Other_ApplicationName");
                    string message = Utils.GetResourceString("Warning_SupportOperationFailed");
                    message = message.Replace("{0}", "\n");
                    MessageBox.Show(this, message, caption, msgbtn, msgico);
                    this.isDisplaySupportOperationFailed = true;

                    break;
                }
            }
        }
    }
}
