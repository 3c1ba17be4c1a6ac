/*
 * Base window that runs one operation over every listed camera with a bounded number of
 * BackgroundWorker jobs. InitData turns SupportCameraList into rows. The execute click validates
 * through CheckItems, resets the shared counters and starts the first jobs. Each job goes
 * StartCamera on the UI thread, RunCamera on the worker, then Completed back on the UI thread,
 * which calls FinishCamera and starts the next unstarted row. When finishNum reaches the row
 * count, the window is unlocked and FinishRun is called.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.Log;
using Selnevel.CameraMgrProc.Utilities.Msg;
using Selnevel.CameraMgrProc.Utilities.WindowBase;

namespace Selnevel.CameraMgrProc.Maintenance.View
{
    /// <summary>
    /// 一覧の全カメラを、ParallelCnt台ずつBackgroundWorkerで処理する保守画面(FW/MOB/EXEC)の基底。
    /// 派生画面のXAMLは Support_Label_ExecNum、Control_ListView_CameraList、Support_Button_Execute、
    /// Support_Button_Stop、Control_Button_Cancel を持つ。
    /// </summary>
    public class ProcRunViewBase : ProcViewBase
    {
        /// <summary>
        /// 最後に開始したカメラのuuidList上の位置
        /// </summary>
        private int execNum;

        /// <summary>
        /// 完了したカメラ数(停止したカメラを含む)
        /// </summary>
        private int finishNum;

        /// <summary>
        /// 一覧の行
        /// </summary>
        protected ObservableCollection<ProcListItem> Items = new ObservableCollection<ProcListItem>();

        /// <summary>
        /// ログ出力の機能名(Log.FUNC_*)
        /// </summary>
        protected string LogFuncName = string.Empty;

        /// <summary>
        /// 実行結果(SetExecAppResult)に記録する機能名のリソースキー
        /// </summary>
        protected string ExecAppResourceKey = string.Empty;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ProcRunViewBase() : base()
        {
            // The Closing hook is attached once here, so the close guard in Window_Closing applies
            // for the window's whole life.
            isCanceld = false;
            this.Closing += this.Window_Closing;
        }

        /// <summary>
        /// 初期化。SupportCameraListを一覧に表示する。
        /// </summary>
        public void InitData()
        {
            foreach (CameraBase camera in this.SupportCameraList)
            {
                camera.ErrorCode = 0;
                ProcListItem item = new ProcListItem(camera);
                this.InitItem(item);
                this.Items.Add(item);
            }
            this.FindControl<ListView>("Control_ListView_CameraList").ItemsSource = this.Items;
            this.FindControl<Label>("Support_Label_ExecNum").Content = " 0 / " + this.SupportCameraList.Count.ToString();
            this.FindControl<Button>("Support_Button_Stop").IsEnabled = false;
        }

        /// <summary>
        /// 行の初期値を設定する
        /// </summary>
        protected virtual void InitItem(ProcListItem item)
        {
        }

        /// <summary>
        /// 実行前の入力確認
        /// </summary>
        protected virtual bool CheckItems()
        {
            return true;
        }

        /// <summary>
        /// 行の入力をカメラへ設定する(UIスレッド)
        /// </summary>
        protected virtual void StartCamera(ProcListItem item)
        {
        }

        /// <summary>
        /// カメラの処理本体(バックグラウンド)
        /// </summary>
        protected virtual void RunCamera(CameraBase camera)
        {
        }

        /// <summary>
        /// カメラの処理完了(UIスレッド)
        /// </summary>
        protected virtual void FinishCamera(ProcListItem item)
        {
        }

        /// <summary>
        /// 全カメラの処理完了(UIスレッド)
        /// </summary>
        protected virtual void FinishRun()
        {
        }

        /// <summary>
        /// 実行ボタンクリック
        /// </summary>
        protected void Control_Button_Execute_Click(object sender, RoutedEventArgs e)
        {
            // With no rows, for instance when InitData was not called, the click does nothing.
            // CheckItems may show its own message before returning false.
            if (this.Items.Count < 1 || !this.CheckItems())
            {
                return;
            }

            // All per-run state is reset here, so a second click after a finished run starts over
            // from row 0.
            uuidList = this.Items.Select(x => x.Uuid).ToList();
            this.execNum = 0;
            this.finishNum = 0;
            stopNum = 0;
            isDisplaySupportOperationFailed = false;
            isCanceld = false;
            this.FindControl<Label>("Support_Label_ExecNum").Content = " 0 / " + this.SupportCameraList.Count.ToString();

            // スリープ抑止
            this.timerIdMainAction.Interval = TimeSpan.FromMilliseconds(TIMER_ELAPSE_MAINACTION);
            // Completed removes this handler when the run ends, so repeated runs do not stack
            // subscriptions on the timer.
            this.timerIdMainAction.Tick += MainActionTimerEvent;
            this.timerIdMainAction.Start();

            this.FindControl<Button>("Support_Button_Execute").IsEnabled = false;
            this.FindControl<Button>("Control_Button_Cancel").IsEnabled = false;
            this.FindControl<Button>("Support_Button_Stop").IsEnabled = true;
            this.Cursor = Cursors.Wait;
            new CloseCtrl().CtrlWindow(this, false);

            // ParallelCnt台(最低1台)を開始し、残りは完了毎に1台ずつ開始する
            for (int i = 0; i < uuidList.Count && (i == 0 || i < ParallelCnt); i++)
            {
                // With 5 rows and ParallelCnt 2, this starts rows 0 and 1, and each completion
                // then starts execNum + 1, so at most two run at once.
                this.Execute(i);
            }
        }

        /// <summary>
        /// uuidList上の位置cntのカメラを開始する
        /// </summary>
        private void Execute(int cnt)
        {
            // execNum always holds the highest index started so far, because rows start in order
            // and Completed runs on the UI thread one call at a time.
            this.execNum = cnt;
            ProcListItem item = this.Items[cnt];
            item.Camera.IsStoped = false;
            item.Camera.ErrorCode = 0;
            // StartCamera runs before the worker exists, so overrides can copy row input into the
            // camera on the UI thread.
            this.StartCamera(item);
            item.Progress = 0;
            item.Status = Utils.GetResourceString("Support_ProcStartMsg");
            Log.PutLog(Log.LogLevel.INFO, 1, this.LogFuncName, item.Camera.CamData.GetValidIPAddress(false, false), "Starting");

            BackgroundWorker bgWorker = new BackgroundWorker();
            bgWorker.WorkerReportsProgress = true;
            bgWorker.DoWork += (s, args) =>
            {
                CameraBase camera = (CameraBase)args.Argument;
                try
                {
                    // The camera is given its worker, and WorkerReportsProgress is on, so progress
                    // reported through it arrives in ProgressChanged.
                    camera.BgWorker = (BackgroundWorker)s;
                    this.RunCamera(camera);
                }
                catch
                {
                    // Any exception becomes error code 301, which GetResultMessage maps to the
                    // default could-not-connect message.
                    camera.ErrorCode = 301;
                }
            };
            bgWorker.ProgressChanged += (s, args) =>
            {
                // Negative values and reports after an error are ignored, so a failed row keeps
                // the last progress it showed.
                if (args.ProgressPercentage >= 0 && item.Camera.ErrorCode == 0)
                {
                    item.Progress = args.ProgressPercentage;
                }
            };
            bgWorker.RunWorkerCompleted += (s, args) => this.Completed(item);
            bgWorker.RunWorkerAsync(item.Camera);
        }

        /// <summary>
        /// カメラの処理完了。結果を表示し、次のカメラを開始するか、全体を終了する。
        /// </summary>
        private void Completed(ProcListItem item)
        {
            CameraBase camera = item.Camera;
            // The result, Progress and Status are all set before FinishCamera runs, so overrides
            // see the final values.
            camera.SetExecAppResult(Utils.GetResourceString(this.ExecAppResourceKey), camera.ErrorCode == 0);
            camera.CallModifyCameraToList();
            if (camera.ErrorCode == 0)
            {
                item.Progress = 100;
            }
            item.Status = GetResultMessage(camera.ErrorCode);
            Log.PutLog(Log.LogLevel.INFO, camera.ErrorCode, this.LogFuncName, camera.CamData.GetValidIPAddress(false, false), "Finished");
            this.FinishCamera(item);

            this.finishNum++;
            // Stopped rows count toward finishNum but are left out of the label. Example: 5 rows,
            // ParallelCnt 1, Stop pressed while row 1 runs marks rows 2 to 4 (finishNum 4, stopNum
            // 3). When row 1 finishes, finishNum is 5 and the label reads 2 / 5.
            this.FindControl<Label>("Support_Label_ExecNum").Content = " " + (this.finishNum - stopNum).ToString() + " / " + this.SupportCameraList.Count.ToString();

            // The next row starts only when one remains and Stop was not pressed. Otherwise the
            // run ends only once finishNum covers every row, so the last job to finish does the
            // cleanup, while an earlier one does nothing here.
            if (this.execNum + 1 < uuidList.Count && !isCanceld)
            {
                this.Execute(this.execNum + 1);
            }
            else if (this.finishNum >= uuidList.Count)
            {
                this.timerIdMainAction.Stop();
                this.timerIdMainAction.Tick -= MainActionTimerEvent;
                this.FindControl<Button>("Support_Button_Execute").IsEnabled = true;
                this.FindControl<Button>("Control_Button_Cancel").IsEnabled = true;
                this.FindControl<Button>("Support_Button_Stop").IsEnabled = false;
                this.Cursor = cur;
                new CloseCtrl().CtrlWindow(this, true);
                // ShowMsgAtErr comes before FinishRun, so any error message appears before a
                // derived screen opens its own window, such as the command result window.
                ShowMsgAtErr();
                this.FinishRun();
            }
        }

        /// <summary>
        /// エラーコードに対応する一覧の状態メッセージ
        /// </summary>
        protected static string GetResultMessage(int errorCode)
        {
            // Codes without a case, including 301 from a worker exception, fall to the
            // could-not-connect message. 206 and 212 share the model message, and 3 is the code
            // Stop assigns.
            switch (errorCode)
            {
                case 0: return Utils.GetResourceString("Support_ProcCompleteMsg");
                case 3: return Utils.GetResourceString("Support_ProcStopMsg");
                case 202: return Utils.GetResourceString("Support_FormatErrMsg");
                case 204: return Utils.GetResourceString("Support_VersionErrMsg");
                case 206:
                case 212: return Utils.GetResourceString("Support_ModelErrMsg");
                case 215: return Utils.GetResourceString("Error_CameraServiceStopMsg");
                case 302: return Utils.GetResourceString("Warning_CameraAuthentication");
                case 304: return Utils.GetResourceString("Error_NotFoundMsg");
                case 405: return Utils.GetResourceString("Support_FileNotCreateErrMsg");
                case 410: return Utils.GetResourceString("Error_MemAllocErrMsg");
                default: return Utils.GetResourceString("Warning_CouldNotConnect");
            }
        }

        /// <summary>
        /// 停止クリック。未開始のカメラを停止扱いにする(実行中のカメラは完了を待つ)。
        /// </summary>
        protected void Control_Button_Stop_Click(object sender, RoutedEventArgs e)
        {
            isCanceld = true;
            this.FindControl<Button>("Support_Button_Stop").IsEnabled = false;
            Log.PutLog(Log.LogLevel.INFO, 1, this.LogFuncName, "", "Cancel");
            // Only rows after execNum have not started. Running rows are left to finish through
            // Completed. Each stopped row is counted here because it never reaches Completed,
            // which is what lets finishNum still reach the row count.
            for (int i = this.execNum + 1; i < uuidList.Count; i++)
            {
                this.Items[i].Camera.IsStoped = true;
                this.Items[i].Camera.ErrorCode = 3;
                this.Items[i].Status = Utils.GetResourceString("Support_ProcStopMsg");
                this.finishNum++;
                stopNum++;
            }
        }

        /// <summary>
        /// 全行のファイルパスの確認(FW/MOB)。未入力・存在しないファイルはメッセージを表示してfalseを返す。
        /// </summary>
        protected bool CheckFilePaths()
        {
            // Empty paths are checked first so their message takes priority over the missing-file
            // message.
            if (this.Items.Any(x => string.IsNullOrEmpty(x.FilePath)))
            {
                CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_File_notInput, false);
                return false;
            }
            if (!this.Items.All(x => File.Exists(x.FilePath)))
            {
                CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Information_NotExistFileUpload, false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 参照ボタン：ファイルダイアログで行のファイルパスを選ぶ(FW/MOB)
        /// </summary>
        protected void Control_Button_FilePath_Click(object sender, RoutedEventArgs e)
        {
            ProcListItem item = (sender as FrameworkElement).DataContext as ProcListItem;
            // Unlike the version in ProcFileListViewBase, this always opens the load dialog owned
            // by this window and ignores the row's current path.
            string path = ProcListItem.SelectOpenFilePath(this);
            if (path != null)
            {
                item.FilePath = path;
            }
        }

        /// <summary>
        /// 閉じるボタンクリック
        /// </summary>
        protected void Control_Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog. While a run keeps Cancel
            // disabled, the button cannot be clicked, and Window_Closing also refuses the close.
            this.DialogResult = false;
        }

        /// <summary>
        /// 実行中(閉じるボタン無効)は閉じない
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The Cancel button serves as the running flag: it is disabled from the execute click
            // until the run ends, so a title-bar close is refused for that span.
            e.Cancel = !this.FindControl<Button>("Control_Button_Cancel").IsEnabled;
        }

        /// <summary>
        /// ソース初期化：ウィンドウからアイコンを取り除く
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // The icon is removed once the window's native handle exists.
            IconHelper.RemoveIcon(this, false);
        }

        /// <summary>
        /// 派生画面のXAMLで名前を付けたコントロール
        /// </summary>
        protected T FindControl<T>(string name) where T : class
        {
            // A name missing from the derived XAML, or a control of another type, yields null
            // here.
            return this.FindName(name) as T;
        }
    }
}
