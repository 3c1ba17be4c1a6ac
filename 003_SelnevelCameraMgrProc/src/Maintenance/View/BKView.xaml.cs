/*
 * Backs up the settings of the cameras passed into SupportCameraList, one file per camera, through
 * a modal window with a camera list, an execute button, a stop button and a close button. InitData
 * fills in default file paths and the list before the window is used. The execute handler checks
 * paths, file names and passwords, asks for confirmation, then starts up to ParallelCnt
 * BackgroundWorkers, each calling Camera.Backup(). Each completion shows and logs the camera's
 * result, starts the next camera in uuidList, or restores the window once finishNum reaches the
 * number of selected cameras. execNum, finishNum, stopNum, isCanceld and uuidList are shared by
 * the execute, completion and stop handlers, all of which run on the UI thread.
 */
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.Log;
using Selnevel.CameraMgrProc.Utilities.Msg;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Selnevel.CameraMgrProc.Utilities.WindowBase;

namespace Selnevel.CameraMgrProc.Maintenance.View
{
   /// <summary>
   /// BKView.xaml の相互作用ロジック
   /// </summary>
   public partial class BKView : ProcViewBase
   {
      #region 定数
      // ウィンドウが自動スクロールする台数
      // Auto scrolling count
      protected const int NEED_SCROLL_COUNT = 27;
      // スクロールバーが表示された時の魔法数
      // Magic number that is displayed the scroll bar
      protected const int RIGHT_SCROLL_WIDTH = 24;
      #endregion
      /// <summary>
      /// Execute_BK sets this to the uuidList index of the camera it most recently started, so it
      /// is an index and not a count. The completion handler starts camera execNum + 1 next, and
      /// the stop handler marks every camera after execNum as stopped.
      /// </summary>
      private int execNum = 0;//Bk実行中のカメラ数
      /// <summary>
      /// Counts both finished cameras and cameras marked as stopped, so a run ends when this
      /// reaches uuidList.Count even if some cameras never started.
      /// </summary>
      private int finishNum = 0;//Bk完了のカメラ数
      public BKView()
      {
         InitializeComponent();
         // キャンセルされていないことにする
         isCanceld = false;
         (this.Control_UserControl_BKListView.Control_ListView_BKCameraList.View as GridView)
            .Columns.ToList().ForEach(x =>
            {
               // Clears the sort arrow on every column so that a newly opened dialog shows no sort
               // order.
               BKCameraGridViewColumn.ResetSortDirectionArrow(x as BKCameraGridViewColumn);
            });
      }
      /// <summary>
      /// The close button stays disabled for the whole run, so its state doubles as the "no backup
      /// running" flag that blocks closing the window.
      /// </summary>
      private void Window_Closing(object sender, CancelEventArgs e)
      {
         // キャンセルボタンからEnableの判断とする
         e.Cancel = !Control_Button_Cancel.IsEnabled;
         if (e.Cancel)
         {
            return;
         }

         for (int i = 0; i < SupportCameraList.Count; i++)
         {
            // A nonzero ErrorCode means the last attempt failed, so the path shown in the list
            // goes back to the one saved in BeforePath before that attempt.
            if (SupportCameraList[i].ErrorCode != 0)
            {
               SupportCameraList[i].CamData.BackupPath = SupportCameraList[i].CamData.BeforePath;
            }
            // A path still equal to the generated default is cleared, so an untouched default does
            // not remain in the camera's data after the dialog closes.
            if (SupportCameraList[i].CamData.BackupPath == SupportCameraList[i].CamData.DefaultBackupPath)
            {
               SupportCameraList[i].CamData.BackupPath = string.Empty;
            }
         }
      }
      /// <summary>
      /// 初期化
      /// </summary>
      public void InitData()
      {
         // BK対象のカメラを受け取り、
         // 画面初期表示を行う
         string getprepath = CameraMgrProc.GetPreservationDirPath();
         // With no preservation folder configured, Utils.GetDefaultDirPath supplies the folder.
         if (string.IsNullOrEmpty(getprepath))
         {
            getprepath = Utils.GetDefaultDirPath("", false);
         }
         // Makes sure the folder ends with a backslash so a file name can be appended. For example
         // "D:\Data" becomes "D:\Data\". An empty string is left as it is, because LastIndexOf
         // returns -1 and so does Length - 1.
         if (getprepath.LastIndexOf("\\") != getprepath.Length - 1)
         {
            getprepath = getprepath + "\\";
         }
         for (int i = 0; i < SupportCameraList.Count; i++)
         {
            // バックアップ復元前のファイルパスは初期化
            SupportCameraList[i].CamData.BeforePath = string.Empty;
            // システム情報を更新取得しているエラーコードは初期化
            SupportCameraList[i].ErrorCode = 0;
            // With no folder at all, no default path is built and BackupPath keeps whatever it
            // already held.
            if (getprepath != "")
            {
               // デフォルトのバックアップファイルパスを保持する
               string defaultPath = (SupportCameraList[i].CamData.MacAddress) + ".dat";
               // Colons in the MAC address are not allowed in Windows file names. For example
               // "AA:BB:CC:DD:EE:FF" becomes "AA-BB-CC-DD-EE-FF.dat", giving
               // "D:\Data\AA-BB-CC-DD-EE-FF.dat".
               defaultPath = defaultPath.Replace(':', '-');
               defaultPath = getprepath + defaultPath;

               // A path the camera already holds wins over the default. The default is still
               // recorded so Window_Closing can recognise and clear it.
               if (string.IsNullOrEmpty(SupportCameraList[i].CamData.BackupPath))
               {
                  SupportCameraList[i].CamData.BackupPath = defaultPath;
               }
               SupportCameraList[i].CamData.DefaultBackupPath = defaultPath;
            }
            // The encryption password is always cleared when the dialog opens, so it never carries
            // over from a previous run.
            SupportCameraList[i].BKRSEncryptPassword = "";
            Control_UserControl_BKListView.AddCamera(SupportCameraList[i]);
         }
         // The counter shows cameras processed out of all cameras in the dialog. It starts at
         // zero, for example " 0 / 4".
         Support_Label_ExecNum.Content = " 0 / " + SupportCameraList.Count.ToString();
         Support_Button_Stop.IsEnabled = false;
         // Gives the list view a reference back to this window.
         this.Control_UserControl_BKListView.BKwindow = this;

         // Setting the height raises SizeChanged, which sizes the list view to fit.
         this.Height = 728;

      }
      /// <summary>
      /// カメラリスト更新
      /// </summary>
      public void UpdateCameraList()
      {
         // カメラリスト更新が必要ない
      }
      /// <summary>
      /// ＢＫ実行ボタンクリック
      /// </summary>
      private void Control_Button_Execute_Click(object sender, RoutedEventArgs e)
      {
         // All exceptions are swallowed, so a failure part way through leaves already started
         // workers running and the buttons in their running state.
         try
         {
            List<String> backupPathList = Control_UserControl_BKListView.GetSelectedCameraFilePath();
            // A null list is treated as "no file entered" and only shows a warning.
            if (backupPathList == null)
            {
               CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_File_notInput, false);
               return;
            }

            // Every camera in the dialog must have a file path. For example, with 4 cameras and
            // only 3 paths returned, a warning is shown and nothing starts.
            if (backupPathList.Count < SupportCameraList.Count)
            {
               CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_File_notInput, false);
               return;
            }
            // An empty selection returns silently. This can only be reached when SupportCameraList
            // is also empty.
            if (backupPathList.Count < 1)
            {
               return;
            }
            //パスチェック
            if (!Control_UserControl_BKListView.ChkPath()) return;
            //ファイルネームチェック
            for (int i = 0; i < backupPathList.Count; i++)
            {
               // Only the first existing file triggers a question. Answering Yes breaks out of the
               // loop, so that one answer covers every file that would be overwritten.
               if (System.IO.File.Exists(backupPathList[i]))
               {
                  // 既に存在する場合は確認メッセージを表示する
                  const MessageBoxButton mbuttons = MessageBoxButton.YesNo;
                  const MessageBoxImage micons = MessageBoxImage.Information;
                  string strMsg = Utils.GetResourceString("Information_BackupInvalidConfirm");
                  // The resource text uses "{0}" as a line-break marker.
                  strMsg = strMsg.Replace("{0}", "\n");
                  string strTitle = Utils.GetResourceString("Other_ApplicationName");
                  if (System.Windows.MessageBox.Show(strMsg, strTitle, mbuttons, micons) == MessageBoxResult.No)
                  {
                     return;
                  }
                  else
                  {
                     break;
                  }
               }
            }
            // ファイル名重複チェック
            for (int i = 0; i < backupPathList.Count; i++)
            {
               for (int j = i+1; j < backupPathList.Count; j++)
               {
                  // Paths are compared ignoring case, so "A.dat" and "a.dat" count as the same
                  // file here.
                  if (string.Equals(backupPathList[i], backupPathList[j], StringComparison.OrdinalIgnoreCase))
                  {
                     CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_FilenameDuplicated, false);
                     return;
                  }
               }
            }
            // 暗号化パスワード検査
            var encPwList = Control_UserControl_BKListView.GetSelectedCameraEncryptPasswd();
            // A password must be empty or made only of printable ASCII characters 0x20 to 0x7E,
            // space included. For example "my pass" passes, while a tab or an accented letter
            // rejects the whole run.
            if (!encPwList.All(x => string.IsNullOrEmpty(x) || Regex.IsMatch(x, "^[\\x20-\\x7E]+$")))
            {
               CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_InvalidEncryptionPassword, false);
               return;
            }

            const MessageBoxButton buttons = MessageBoxButton.YesNo;
            const MessageBoxImage icons = MessageBoxImage.Information;
            int rebootCameraCount = 0;
            // The reboot count is only gathered when the event has a source. It counts over all
            // cameras in the dialog, not just the selected ones.
            if (e.Source != null)
            {
               for (int j = 0; j < SupportCameraList.Count; j++)
               {
                  if (SupportCameraList[j].IsBKNeedReboot)
                  {
                     rebootCameraCount++;
                  }
               }
            }
            string msg = Utils.GetResourceString("Information_RebootConfirm");
            string comName = Utils.GetResourceString("Other_BackUpSettings");
            msg = msg.Replace("{0}", comName);
            // If every camera needs a reboot, one sentence is appended, and if only some do,
            // another. With none, only the base confirmation text is shown.
            if (SupportCameraList.Count == rebootCameraCount)
            {
               msg += "\n";
               msg += Utils.GetResourceString("Information_RebootCamera");
            }
            else if (rebootCameraCount != 0)
            {
               msg += "\n";
               msg += Utils.GetResourceString("Information_RebootSomeCamera");
            }
            string title = Utils.GetResourceString("Other_ApplicationName");
            // 再起動確認メッセージ表示
            if (System.Windows.MessageBox.Show(msg, title, buttons, icons) == MessageBoxResult.No)
            {
               return;
            }

            // 選択したカメラのuuidを保持しておく
            uuidList = Control_UserControl_BKListView.GetSelectedCameraUuid();

            // Counters and flags are reset before the first worker starts, because every
            // completion handler reads them.
            execNum = 0;
            finishNum = 0;
            // ＳＴＯＰとなった台数
            stopNum = 0;
            // Cleared at the start of each run, before ShowMsgAtErr reads it once the run
            // finishes.
            isDisplaySupportOperationFailed = false;
            string excuterNum = " " + execNum.ToString() + " / " + SupportCameraList.Count.ToString();
            this.Support_Label_ExecNum.Content = excuterNum;
            // キャンセルフラグをクリアする
            isCanceld = false;

            // True while the starting batch is being filled. Once ParallelCnt cameras have been
            // started it becomes false, and later cameras are started one by one from the
            // completion handler.
            bool SelectExec = true;
            //カーソル変更
            this.cur = this.Cursor;
            // Disables the list view's controls for the run. ControlEnableVisualTreeStart
            // re-enables them once the last camera finishes.
            this.Control_UserControl_BKListView.ControlDisableVisualTreeStart();
            this.timerIdMainAction.Interval = TimeSpan.FromMilliseconds(30 * 1000);
            // Each run subscribes MainActionTimerEvent again. The matching unsubscribe at the end
            // of the run removes it, because delegates to the same target and method compare
            // equal.
            this.timerIdMainAction.Tick += new EventHandler(MainActionTimerEvent);
            this.timerIdMainAction.Start();
            // Walks the selected cameras in list order and matches each uuid to its camera in
            // SupportCameraList. The list position ListCnt becomes the camera's index in uuidList,
            // backupPathList and encPwList.
            for (int ListCnt = 0; ListCnt < backupPathList.Count; ListCnt++)
            {
               for (int SupportCount = 0; SupportCount < SupportCameraList.Count; SupportCount++ )
               {
                  // Clears the stopped flag on every camera. This is repeated on each outer pass,
                  // before any stop can happen.
                  SupportCameraList[SupportCount].IsStoped = false;
                  if (SupportCameraList[SupportCount].CamData.Uuid == uuidList[ListCnt])
                  {
                     // BeforePath is only updated after a successful previous attempt. After a
                     // failure it keeps the path from before that attempt, which Window_Closing
                     // restores.
                     if (SupportCameraList[SupportCount].ErrorCode == 0)
                     {
                        // バックアップ設定保存前のパス
                        SupportCameraList[SupportCount].CamData.BeforePath = SupportCameraList[SupportCount].CamData.BackupPath;
                     }
                    
                     // The list view is refreshed with an empty message and progress -1 after the
                     // path change, before the start message is shown.
                     SupportCameraList[SupportCount].CamData.BackupPath = backupPathList[ListCnt];
                     // リスト情報更新
                     Control_UserControl_BKListView.ModifyCamera(SupportCameraList[SupportCount], "", -1);
                     // 暗号化パスワード
                     SupportCameraList[SupportCount].BKRSEncryptPassword = encPwList[ListCnt];
                     if (SelectExec)
                     {
                        //実行
                        Control_UserControl_BKListView.ModifyCamera(SupportCameraList[SupportCount], Utils.GetResourceString("Support_ProcStartMsg"), -1);
                        Log.PutLog(Log.LogLevel.INFO, 1, "BK", SupportCameraList[SupportCount].CamData.GetValidIPAddress(false, false), "Staing BackUp");

                        // Execute_BK runs for each camera in the starting batch.
                        Execute_BK(ListCnt);
                     }
                     // For example, with ParallelCnt 2 and 5 cameras, indices 0 and 1 start here.
                     // Indices 2 to 4 wait until a running camera completes.
                     if (ListCnt + 1 >= ParallelCnt)
                     {
                        SelectExec = false;
                     }
                  }
               }
            }
         }
         catch
         {
         }
      }
      /// <summary>
      /// 実行する
      /// </summary>
      private void Execute_BK(int cnt)
      {
         // Any exception while setting up the worker is swallowed.
         try
         {
            // BK処理用のBGWorker生成
            BackgroundWorker bgWorker = new BackgroundWorker();
            // バックグラウンドタスク: 実行多重度・キャンセル可否設定
            bgWorker.WorkerReportsProgress = true;
            bgWorker.WorkerSupportsCancellation = true;
            // バックグラウンドタスク: 実行イベントハンドラ追加
            bgWorker.DoWork += new DoWorkEventHandler(BgWorker_DoWork);
            bgWorker.ProgressChanged +=
               new ProgressChangedEventHandler(BgWorker_ProgressChanged);
            bgWorker.RunWorkerCompleted +=
               new RunWorkerCompletedEventHandler(BgWorker_RunWorkerCompleted);
            // 実行ボタン無効化
            execNum = cnt;
            // Disables execute and close and enables stop on every start, so the window stays
            // locked until the completion handler finishes the last camera.
            Support_Button_Execute.IsEnabled = false;
            // OKボタン無効化
            Control_Button_Cancel.IsEnabled = false;
            // Cancelボタン有効化
            Support_Button_Stop.IsEnabled = true;
            // カーソルをビジー(Wait)に設定
            this.Cursor = Cursors.Wait;

            // Paired with CtrlWindow(this, true) at the end of the run in the completion handler.
            CloseCtrl closeCtrl = new CloseCtrl();
            if (closeCtrl != null)
            {
               closeCtrl.CtrlWindow(this, false);
            }
            //カメラリストから、DoWorkに必要なカメラを取得する。
            for (int i = 0; i < SupportCameraList.Count; i++)
            {
               // Searches for the camera whose uuid is at position cnt and hands that CameraBase
               // instance to the worker as its argument.
               if (SupportCameraList[i].CamData.Uuid == uuidList[cnt])
               {
                  // Called from the UI thread, Invoke runs the lambda at once, so the loop
                  // variable i still points to the matched camera.
                  this.Dispatcher.Invoke(new Action(() =>
                  {
                     Control_UserControl_BKListView.ModifyCamera(SupportCameraList[i], Utils.GetResourceString("Support_ProcStartMsg"), -1);
                  }));
                  // バックグラウンドタスク実行依頼
                  bgWorker.RunWorkerAsync(SupportCameraList[i]);
               }
            }
         }
         catch
         {
         }
      }
      /// <summary>
      /// ＢＫ処理（UserControl用）
      /// バックグラウンドタスク実行本体
      /// </summary>
      private void BgWorker_DoWork(object sender, DoWorkEventArgs e)
      {
         // A null argument produces no result, and the completion handler then does nothing for
         // that worker.
         if (e.Argument != null)
         {
            // The worker is stored on the camera so that code running during Backup, and the
            // progress handler's null check, can reach it.
            CameraBase Camera = e.Argument as CameraBase;
            try
            {
               // BackgroundWorkerを登録しておく
               Camera.BgWorker = (BackgroundWorker)sender;
               // BK処理を実行
               Camera.Backup();
            }
            catch
            {
               // Any exception thrown by Backup is reported as code 301, which the completion
               // handler shows as a connection failure.
               Camera.ErrorCode = 301;
            }
            // BK処理完了パラメータ設定
            e.Result = Camera;
         }
      }


      /// <summary>
      /// BK処理完了（UserControl用）
      /// </summary>
      private void BgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
      {
         // Does nothing when DoWork received no camera. In that case the counters are not
         // advanced.
         if (e.Result != null)
         {
            CameraBase Camera = e.Result as CameraBase;

            // Clears the camera's TempIPaddr once its backup has finished.
            Camera.TempIPaddr = "";
            try
            {
               // 処理結果を設定する
               if (Camera.ErrorCode == 0)
               {
                  // Records the result under the backup operation's name: success only for
                  // ErrorCode 0, failure for any other code.
                  Camera.SetExecAppResult(Utils.GetResourceString("Other_BackUpSettings"), true);
               }
               else
               {
                  Camera.SetExecAppResult(Utils.GetResourceString("Other_BackUpSettings"), false);
               }

               Camera.CallModifyCameraToList();
               // Maps the camera's ErrorCode to the message shown in its list row and to a log
               // entry at INFO level. Code 3 comes from the stop handler and 301 from an exception
               // in DoWork.
               switch (Camera.ErrorCode)
               {
                  case 0:
                     Control_UserControl_BKListView.ModifyCamera(Camera, Utils.GetResourceString("Support_ProcCompleteMsg"), -1);
                     // ログ出力
                     string BKPath = "(" + Camera.CamData.BackupPath + ")";
                     Log.PutLog(Log.LogLevel.INFO, 2, "BK", Camera.CamData.GetValidIPAddress(false, false), "BackUp finished " + BKPath);
                     break;

                  // スキャンで見つけて、検索で確認できるにも関わらず、Cameraにが接続できないケース
                  case 301:
                     Control_UserControl_BKListView.ModifyCamera(Camera, Utils.GetResourceString("Warning_CouldNotConnect"), -1);
                     // ログ出力
                     Log.PutLog(Log.LogLevel.INFO, 301, "BK", Camera.CamData.GetValidIPAddress(false, false), "Cannot connect at BackUp");
                     break;

                  // 型式が違うケース
                  case 206:
                     Control_UserControl_BKListView.ModifyCamera(Camera, Utils.GetResourceString("Support_ModelErrMsg"), -1);
                     // ログ出力
                     Log.PutLog(Log.LogLevel.INFO, 206, "BK", Camera.CamData.GetValidIPAddress(false, false), "Invalid model at BackUp");
                     break;

                  // 送信データのフォーマットが間違っている場合
                  case 202:
                     Control_UserControl_BKListView.ModifyCamera(Camera, Utils.GetResourceString("Support_FormatErrMsg"), -1);
                     // ログ出力
                     Log.PutLog(Log.LogLevel.INFO, 202, "BK", Camera.CamData.GetValidIPAddress(false, false), "Invalid format at BackUp");
                     break;

                  // 旧バージョンの場合
                  case 204:
                     Control_UserControl_BKListView.ModifyCamera(Camera, Utils.GetResourceString("Support_VersionErrMsg"), -1);
                     // ログ出力
                     Log.PutLog(Log.LogLevel.INFO, 204, "BK", Camera.CamData.GetValidIPAddress(false, false), "Invalid Version at BackUp");
                     break;
                  // ユーザー操作による中断
                  case 3:
                     Control_UserControl_BKListView.ModifyCamera(Camera, Utils.GetResourceString("Support_ProcStopMsg"), -1);
                     // ログ出力
                     Log.PutLog(Log.LogLevel.INFO, 3, "BK", Camera.CamData.GetValidIPAddress(false, false), "Cancel at BackUp");
                     break;

                  case 310:
                     Control_UserControl_BKListView.ModifyCamera(Camera, Utils.GetResourceString("Warning_CouldNotConnect"), -1);
                     // ログ出力
                     Log.PutLog(Log.LogLevel.INFO, 310, "BK", Camera.CamData.GetValidIPAddress(false, false), "UpdateFinishedErr at BackUp");
                     break;

                  case 309:
                     // This message text is formatted with the camera's FirmUpTimeOutMinute as its
                     // first placeholder.
                     string msgStr = string.Format(Utils.GetResourceString("Warning_CouldNotConnect"), Camera.FirmUpTimeOutMinute);
                     Control_UserControl_BKListView.ModifyCamera(Camera, msgStr, -1);
                     // ログ出力
                     Log.PutLog(Log.LogLevel.INFO, 309, "BK", Camera.CamData.GetValidIPAddress(false, false), "NotComplete at BackUp");
                     break;

                  case 304:
                     //ファイルが見つからないエラー
                     Control_UserControl_BKListView.ModifyCamera(Camera, Utils.GetResourceString("Error_NotFoundMsg"), -1);
                     // ログ出力
                     Log.PutLog(Log.LogLevel.INFO, 304, "BK", Camera.CamData.GetValidIPAddress(false, false), "NotFound some file at BackUp");
                     break;
                  case 302:
                     Control_UserControl_BKListView.ModifyCamera(Camera, Utils.GetResourceString("Warning_CameraAuthentication"), -1);
                     // ログ出力
                     Log.PutLog(Log.LogLevel.INFO, 302, "BK", Camera.CamData.GetValidIPAddress(false, false), "CameraAuthentication error at BackUp");
                     break;
                  case 215:
                     Control_UserControl_BKListView.ModifyCamera(Camera, Utils.GetResourceString("Error_CameraServiceStopMsg"), -1);
                     // ログ出力
                     Log.PutLog(Log.LogLevel.INFO, 215, "BK", Camera.CamData.GetValidIPAddress(false, false), "CameraServiceStop error at BackUp");
                     break;
                  case 410:
                     Control_UserControl_BKListView.ModifyCamera(Camera, Utils.GetResourceString("Error_MemAllocErrMsg"), -1);
                     // ログ出力
                     Log.PutLog(Log.LogLevel.INFO, 410, "BK", Camera.CamData.GetValidIPAddress(false, false), "MemAlloc error");
                     break;
                  //ファイルの作成ができなかった
                  case 405:
                     Control_UserControl_BKListView.ModifyCamera(Camera, Utils.GetResourceString("Support_FileNotCreateErrMsg"), -1);
                     // ログ出力
                     Log.PutLog(Log.LogLevel.INFO, 405, "BK", Camera.CamData.GetValidIPAddress(false, false), "Create error");
                     break;
                  // Any unlisted code shows the connection-failure message and writes no log
                  // entry.
                  default:
                     // それ以外の場合はカメラ接続エラー
                     Control_UserControl_BKListView.ModifyCamera(Camera, Utils.GetResourceString("Warning_CouldNotConnect"), -1);
                     break;
               }

               // Stopped cameras were already counted in finishNum by the stop handler, so
               // subtracting stopNum shows only cameras that actually ran. For example, 3 finished
               // and 2 stopped out of 5 shows " 3 / 5".
               this.Dispatcher.Invoke(new Action(() =>
               {
                  finishNum++;
                  int visualNum = finishNum - stopNum;
                  string excuterNum = " " + visualNum.ToString() + " / " + SupportCameraList.Count.ToString();
                  this.Support_Label_ExecNum.Content = excuterNum;
               }));
               
               // Starts the next camera in uuidList unless the last one has already started or
               // stop was pressed. A cancelled run falls through to the end-of-run check.
               if(execNum+1 < uuidList.Count && !isCanceld)
               {
                  // Blocks a new start until the starting batch has reached ParallelCnt cameras,
                  // so at most ParallelCnt workers are running at a time.
                  if (execNum + 1 >= ParallelCnt)
                  {
                     Execute_BK(execNum + 1);
                  }
               }
               else if (finishNum >= uuidList.Count)
               {
                  //ここに来た時点で処理は全て実行し終わっている。
                  this.timerIdMainAction.Stop();
                  // The run is over: the timer is stopped and its handler removed, so the next run
                  // subscribes only once.
                  this.timerIdMainAction.Tick -= new EventHandler(MainActionTimerEvent);

                  // ボタン押下可否設定
                  Support_Button_Execute.IsEnabled = true;
                  Control_Button_Cancel.IsEnabled = true;
                  Support_Button_Stop.IsEnabled = false;

                  // Re-enables the list controls and then shows the completion dialog or the error
                  // message through ShowMsgAtErr.
                  this.Dispatcher.Invoke(new Action(() =>
                  {
                     this.Control_UserControl_BKListView.ControlEnableVisualTreeStart();

                     //完了ダイアログか、エラーメッセージを表示する。
                     ShowMsgAtErr();
                  }));
                  // カーソルを矢印に戻す
                  this.Cursor = cur;

                  // 画面を操作可にする
                  CloseCtrl closeCtrl = new CloseCtrl();
                  if (closeCtrl != null)
                  {
                     closeCtrl.CtrlWindow(this, true);
                  }

               }


            }
            catch
            {
            }
         }
      }



      /// <summary>
      /// BK処理実行中イベント（UserControl用）
      /// </summary>
      private void BgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
      {
         // Negative percentages are ignored.
         if (e.ProgressPercentage >= 0)
         {
            CameraBase Camera = (CameraBase)e.UserState;

            this.Dispatcher.Invoke(new Action(() =>
            {
               if (Camera.BgWorker != null)
               {
                  // Once a camera has an error, progress updates stop so they do not overwrite the
                  // failure shown in its row.
                  if (Camera.ErrorCode != 0)
                  {
                     return;
                  }
                  // Passes an empty message with the percentage, so only the progress in the row
                  // changes.
                  Control_UserControl_BKListView.ModifyCamera(Camera, string.Empty, e.ProgressPercentage);
               }
            }));
         }
      }

      /// <summary>
      /// 停止クリック
      /// </summary>
      private void Control_Button_Stop_Click(object sender, RoutedEventArgs e)
      {
         // Running workers are not cancelled. The flag only stops the completion handler from
         // starting further cameras.
         isCanceld = true;
         Support_Button_Stop.IsEnabled = false;
         Log.PutLog(Log.LogLevel.INFO, 1, "BK", "", "Cancel Backup");

          // 停止が可能なクラスに対して、停止を通知する。
          for (int uuidCount = execNum + 1; uuidCount < uuidList.Count; uuidCount++)
         {
            // Marks every camera after execNum in uuidList, the ones not yet started, with code 3
            // and a stop message. For example, with 5 cameras, ParallelCnt 2 and execNum 1,
            // cameras 2 to 4 are marked.
            for (int SupportCount = 0; SupportCount < SupportCameraList.Count; SupportCount++)
            {
               if (SupportCameraList[SupportCount].CamData.Uuid == uuidList[uuidCount])
               {
                  //キャンセル中と判定する
                  SupportCameraList[SupportCount].IsStoped = true;
                  SupportCameraList[SupportCount].ErrorCode = 3;
                  Control_UserControl_BKListView.ModifyCamera(SupportCameraList[SupportCount], Utils.GetResourceString("Support_ProcStopMsg"), -1);
                  // Stopped cameras count as finished, so finishNum can still reach uuidList.Count
                  // when the running workers complete, and the run then ends normally.
                  finishNum++;
                  stopNum++;
                  break;
               }
            }
         }
      }

      /// <summary>
      /// ストップボタンカーソル（くるくる）処理
      /// </summary>
      private void Control_Button_Stop_Enter(object sender, RoutedEventArgs e)
      {
         // While stop is clickable or the window is idle, the cursor saved at the start of the run
         // is restored.
         if (Support_Button_Stop.IsEnabled)
         {
            this.Cursor = cur;
            return;
         }

         if (Control_Button_Cancel.IsEnabled)
         {
            this.Cursor = cur;
            return;
         }

         // After stop has been pressed but before the running cameras finish, both buttons are
         // disabled, so hovering shows the wait cursor.
         this.Cursor = Cursors.Wait;
      }

      /// <summary>
      /// ストップボタンカーソル（くるくる）処理
      /// </summary>
      private void Control_Button_Stop_Leave(object sender, RoutedEventArgs e)
      {
         // On leaving, only the idle state restores the cursor. During a run the wait cursor
         // stays.
         if (Control_Button_Cancel.IsEnabled)
         {
            this.Cursor = cur;
            return;
         }

         this.Cursor = Cursors.Wait;
      }

      /// <summary>
      /// 閉じるボタンクリック
      /// </summary>
      private void Control_Button_Cancel_Click(object sender, RoutedEventArgs e)
      {
         // Setting DialogResult closes the modal window, which raises Window_Closing and its path
         // clean-up.
         this.DialogResult = false;
      }

      /// <summary>
      /// 全選択チェックボックスクリック
      /// </summary>
      private void Control_CheckBox_All_Click(object sender, RoutedEventArgs e)
      {
      }

      #region ウィンドウサイズ変更

      /// <summary>
      /// ソース初期化
      /// </summary>
      /// <param name="e"></param>
      protected override void OnSourceInitialized(EventArgs e)
      {
         // ウィンドウからアイコンを取り除く
         IconHelper.RemoveIcon(this, false);
      }

      /// <summary>
      /// ウィンドウサイズ
      /// </summary>
      private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
      {
         // Reserves room for the scroll bar in the list height. The width depends on
         // SystemParameters.MinimumWindowHeight.
         double scrollWidth = 0;

         // システムで使用する横スクロールバーの高さを取得する
         if (SystemParameters.MinimumWindowHeight <= 30)
         {
            // With 24 here, the fixed part below is 24 + 36 + 2 + 4 + 40 = 106, so a 728-pixel
            // window gives a list view 622 pixels high.
            scrollWidth = RIGHT_SCROLL_WIDTH;
         }
         else
         {
            // With 34 the fixed part is 116, so the same 728-pixel window gives 612.
            scrollWidth = 34;
         }

         // サポートする台数が超えてる場合はスクロールバーtが表示されるので、
         int fixedHeight = (int)scrollWidth
                              + 36
                              + 2
                              + 4
                              + 40;

         // Listviewの高さを計算する
         double wListHeight = e.NewSize.Height - fixedHeight;

         // ListViewの高さがマイナスの場合、windowのHeightの最小値が100の為、ListViewの高さがマイナスになると
         // ウィンドウのHeightの最大値が100になってしまう
         if (wListHeight < 60)
         {
            // The list height never goes below 60. For example, a 150-pixel window would give 44,
            // which is raised to 60.
            wListHeight = 60;
         }

         this.Control_UserControl_BKListView.Control_ListView_BKCameraList.Height = wListHeight;
      }
      #endregion
   }
}
