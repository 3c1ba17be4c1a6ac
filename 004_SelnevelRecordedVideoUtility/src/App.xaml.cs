/*
 * Runs the single-instance WPF shell of the recorded-video utility and holds state shared across
 * the program: connection data, camera communicator, index manager and download root. The
 * constructor applies the registry language and the H.264 level flag. It then either sets HTTP
 * connection limits, TLS and the certificate prompt, or, when exclusive start fails, brings the
 * earlier instance forward and shuts down. Suspend calls the Disconnect delegate and resume
 * schedules a restart notice. Unhandled exceptions go to the main window's reconnect or to
 * ShowMessageAndShutdown, which shows at most one message. Exit disconnects, frees the decoder
 * library and ends exclusive start.
 */
using Selnevel.Common.NetWork;
using Selnevel.Common.Tools;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Selnevel.RecordedVideoUtility
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : System.Windows.Application
    {

        /// <summary>
        /// Set by other code to tear down the camera session; App calls it on exit and on suspend,
        /// checking it for null first.
        /// </summary>
        public delegate void DisconnectDelegate();
        /// <summary>
        /// 異常切断用のデリゲート
        /// </summary>
        public DisconnectDelegate Disconnect;

        /// <summary>
        /// コネクション中かを判断するための変数
        /// </summary>
        public bool hasConnection = false;

        /// <summary>
        /// 再接続を試したかどうか
        /// </summary>
        public bool hadTriedReconnecting = false;

        /// <summary>
        /// / 対象カメラのHWID
        /// </summary>
        public string CurrentHWID;

        /// <summary>
        /// Set once by ShowMessageAndShutdown and never cleared here, so only the first call in a
        /// run shows a message and shuts down; later calls do nothing.
        /// </summary>
        private bool isShowMessage = false; // ツールバーのMessageBox表示済み状態

        /// <summary>
        /// Registry path holding this tool's parameters; the constructor reads the LangMode value
        /// from it.
        /// </summary>
        private const string RECORDEDVIDEOUTILITY_SUB_KEY = @"SOFTWARE\Selnevel\WebView\RecordedVideoUtility\1.0\Parameter";
        /// <summary>
        /// The H.264 level flag is read from this separate key under the value name below, not from
        /// RECORDEDVIDEOUTILITY_SUB_KEY.
        /// </summary>
        private const string H264LEVELREWRITE_SUB_KEY = @"SOFTWARE\Selnevel\WebView\CameraViewer";
        private static readonly string H264LEVELREWRITE_KEY = "H264LevelRewriting";


        /// <summary>
        /// ツールバーからMessageを表示しつつDisabledにする
        /// </summary>
        private delegate void ShowMessageAndDisabledDelegate(RecordedVideoUtilityMessageBox.MessageCode msgCode);


        /// <summary>
        /// アプリケーションの名前
        /// </summary>
        private const string APP_NAME = "RecordedVideoUtility";

        /// <summary>
        /// Used to raise the window of an already running instance when a second launch is refused.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImportAttribute("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

 
        /// <summary>
        /// このアプをアラートボックス
        /// </summary>
        public Selnevel.Common.Tools.MessageBoxEx MsgBoxEx { get; set; }

        /// <summary>
        /// SSL警告を閉じる
        /// </summary>
        public bool IsSSLChecked { get; set; }

        /// <summary>
        /// 留りダウンロードを表示する
        /// </summary>
        public bool IsShowOverWritingMessage { get; set; }

        /// <summary>
        /// 接続情報
        /// </summary>
        public Selnevel.Common.NetWork.ConnectionData ConnectionData { get; set; }

        /// <summary>
        /// カメラと通信時に使用するCommunicatorオブジェクト
        /// </summary>
        public Network.CameraCommunicator CameraCommunicator { get; set; }

        /// <summary>
        /// 録画データリストXMLインデックスファイルIndexManagerオブジェクト
        /// 自分では作成せずApp.csで作ったやつを何処からでも使えるように保持しておく
        /// </summary>
        public Tool.IndexManager IndexMng { get; set; }


        // 再描画時にローカルの一覧がリセットされる事象の対応
        public string DownloadRootFolderPath { get; set; }

        // 再描画時にローカルの一覧がリセットされる事象の対応
        public string HostDownloadFolderPath
        {
            // Builds the per-host download folder as DownloadRootFolderPath plus a host name made
            // safe for a folder name, and returns an empty string when the root, ConnectionData or
            // its HostName is missing.
            get
            {
                string folderPath = string.Empty;

                if (!string.IsNullOrEmpty(DownloadRootFolderPath) && ConnectionData != null && !string.IsNullOrEmpty(ConnectionData.HostName))
                {
                    string hostName = string.Empty;
                    IPAddress address = null;
                    // A host that parses as an IP address, IPv6 included, is used in its
                    // normalized form with nothing stripped.
                    if (IPAddress.TryParse(ConnectionData.HostName, out address))
                    {
                        // IPアドレスの場合はそのまま使用する
                        hostName = address.ToString();
                    }
                    else
                    {
                        // ドメインやIPv6アドレスで指定された場合はポート番号を除外して使用する
                        string[] host = ConnectionData.HostName.Split(new char[] { ':' });
                        // Drops the last colon-separated part as a port and joins the rest with no
                        // separator, e.g. "cam01:8080" splits into "cam01" and "8080" and becomes
                        // "cam01"; a name with no colon is kept whole.
                        hostName = (host.Length > 1) ? string.Join(string.Empty, host, 0, host.Length - 1) : ConnectionData.HostName;
                    }
                    // 使用できない文字を除外する
                    foreach (char c in System.IO.Path.GetInvalidFileNameChars())
                    {
                        // Removing file-name-invalid characters, then path-invalid ones, keeps the
                        // host to a single folder level under the root; on Windows the colons of
                        // an IPv6 address are removed here too.
                        hostName = hostName.Replace(c.ToString(), string.Empty);
                    }
                    foreach (char c in System.IO.Path.GetInvalidPathChars())
                    {
                        hostName = hostName.Replace(c.ToString(), string.Empty);
                    }
                    folderPath = System.IO.Path.Combine(DownloadRootFolderPath, hostName);
                }
                return folderPath;
            }
        }

        /// <summary>
        /// H.265を扱えるカメラ機種か
        /// </summary>
        public bool IsH265Available { get; set; }

        /// <summary>
        /// H.264のLevelを14に書き換えて再生するか
        /// </summary>
        public bool IsH264LevelRewrite { get; set; }


        /// <summary>
        /// Start in the constructor decides which branch runs, and End on exit releases it.
        /// </summary>
        private ExclusiveStartControl exclusiveStartControl = new ExclusiveStartControl();


        public bool canUseOldSessionID = true;

        /// <summary>
        /// A DispatcherTimer belongs to the dispatcher of the thread that creates it, so its Tick,
        /// and the restart notice it triggers, run on the UI thread.
        /// </summary>
        DispatcherTimer resumeTimer = new DispatcherTimer();


        /// <summary>
        /// 接続済みのカメラ名
        /// </summary>
        List<string> connectedList = new List<string>();


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public App()
        {
            //言語設定反映
            object langModeObj = RegistryControlForVBAdminTools.ReadRegistryValue(RECORDEDVIDEOUTILITY_SUB_KEY, "LangMode");
            // The value is applied only when it is a string; a missing value leaves the system UI
            // culture in place.
            if (langModeObj != null && langModeObj is string)
            {
                string langMode = (string)langModeObj;
                // The plain Chinese code is mapped to the Simplified Chinese name before the
                // culture is built.
                if (langMode.Equals(ViewLanguage.ZH, StringComparison.CurrentCultureIgnoreCase))
                {
                    langMode = ViewLanguage.ZH_HANS;
                }
                try
                {
                    //View Parameterに設定された言語を適用する
                    CultureInfo langCulture = CultureInfo.GetCultureInfo(langMode);
                    // Only the UI culture of the constructing thread changes, which decides the
                    // localized resources loaded; number and date formatting follow CurrentCulture
                    // and stay as they were.
                    System.Threading.Thread.CurrentThread.CurrentUICulture = langCulture;
                }
                catch
                {
                    //RegistTry設置ミスによりCultureInfoが生成できなかった場合は無視
                }
            }

            // A zero interval makes the timer fire at the next dispatcher pass after Start, so
            // resume handling is deferred onto the UI thread instead of running inside the power
            // event.
            resumeTimer.Interval = TimeSpan.FromMilliseconds(0);
            resumeTimer.Tick += ResumeTimerEvent;
            // Created before Application_Startup, which sets its caption from resources.
            this.MsgBoxEx = new MessageBoxEx(); // デフォルト：程々に生成しておく
            IsSSLChecked = false; // 初期化しておく
            this.IsH264LevelRewrite = IsH264IDCLevelRewrite(); //H264のLevelを14に書き換えて再生するか
            this.exclusiveStartControl.MutexName = APP_NAME;
            // Only the first instance subscribes to power events and configures networking; a
            // refused launch skips all of it.
            if(this.exclusiveStartControl.Start()){

                // イベントハンドラを追加
                SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);

                // 同時接続数を増やす
                ServicePointManager.DefaultConnectionLimit = 16;


                // 静的なコンストラクタが呼ばれる前にDefaultConnectionLimitが増やされていないと
                // 再生に使用する事ができるコネクションの数が足りなくなり動画がちらつく

                // TLS1.2通信
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(OnRemoteCertificateValidationCallback);
                // Enables TLS 1.0, 1.1 and 1.2 together for every later ServicePointManager
                // connection in the process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                //アプリケーション変数初期化
                this.ConnectionData = null;
                this.CameraCommunicator = null;
                this.IndexMng = new Tool.IndexManager();
            }
            else
            {
                //多重起動
		        Process currentProcess = GetPreviousProcess();
		        // When no matching process is found, or it has no main window yet, this launch
		        // just ends without raising anything.
		        if(currentProcess != null)
		        {
		            if(currentProcess.MainWindowHandle != IntPtr.Zero)
		            {	
		                SetForegroundWindow(currentProcess.MainWindowHandle);
		            }
            	}
	            Shutdown();
            }

        }

        private static Process GetPreviousProcess()
        {
            // Looks for another process with the same name whose executable path matches this one
            // exactly (case-sensitive), leaving out the current process by Id.
            Process curr = Process.GetCurrentProcess();
            Process[] procs = Process.GetProcessesByName(curr.ProcessName);
            foreach(Process p in procs)
            {
                // MainModule can throw for processes that have exited or deny access; such
                // processes are skipped, the first match is returned, and null if none.
                try
                {
                    if((p.Id != curr.Id) && (string.Compare(p.MainModule.FileName,curr.MainModule.FileName) == 0))
                    {
                        return p;
                    }
                }
                catch
                {
                }
            }
            return null;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The caption is set before any message can appear, so the .NET check below already
            // shows the application name.
            MsgBoxEx.Caption = (string)this.FindResource("Other_ApplicationName");
            if(!CheckDotNetFrameworkVersion.IsInstalled3_5SP1Later())
            {
                ShowMessageAndShutdown(RecordedVideoUtilityMessageBox.MessageCode.Warning_NotInstalledDotNetFramework3_5);
            }
        }


        /// <summary>
        /// アプリケーション終了時
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            //デフォルトのAppDomainの解放時にイベントは通知される
            SystemEvents.PowerModeChanged -= new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);

            // サーバとの接続を切る
            if(Disconnect != null)
            {
                Disconnect();
            }

            // C#のdll沢山使用している場合はDispatcherThread周りでおかしくなるタイミングがあるのでexitに入れた。

            Selnevel.RecordedVideoUtility.Tool.H264DeoderUtility.FreeDecLib();

            // Runs last, after disconnecting and freeing the decoder, so exclusive start is held
            // until teardown finishes.
            exclusiveStartControl.End();
        }


        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            PowerModes powerModes = e.Mode;

	        // サスペンドがきた場合はサーバとの接続を切る
        	switch (powerModes) {
		    // Resume only starts the timer; the restart notice and shutdown happen later in
		    // ResumeTimerEvent on the UI thread.
		    case PowerModes.Resume:
                resumeTimer.Start();

		        break;
	
	        case PowerModes.Suspend:
		        // Dispatcher.Invoke runs Disconnect synchronously on the UI thread and blocks the
		        // power event until it returns; nothing happens when no main window exists yet.
		        this.Dispatcher.Invoke(new Action(() =>
                {
                    // リソース解放
                    if (MainWindow != null)
                    {
                        if (Disconnect != null)
                        {
                            Disconnect();
                        }
                    }
                }));
		        break;
	        }
        }


        void ResumeTimerEvent(object sender, EventArgs e)
        {
            // Stopped first so the zero-interval timer fires once per resume.
            resumeTimer.Stop();

            if (MainWindow != null)
            {
                this.MainWindow.IsEnabled = false;
                this.MainWindow.IsEnabled = true;
            }
            // If a message was already shown this run, this call neither shows anything nor shuts
            // down again.
            ShowMessageAndShutdown(RecordedVideoUtilityMessageBox.MessageCode.Warning_UrgedRestart);
            if (MainWindow != null)
            {
                this.MainWindow.IsEnabled = false;
                this.MainWindow.IsEnabled = true;
            }
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                //複数のハンドリングされない例外が起きた場合
                //前回のハンドリングされない例外処理が終了するまで（ウィンドウが閉じられるまで）
                //次のハンドリングされない例外処理の内部のDipatcher.Invokeが実行待機になり、それが終了する
                //→処理が終わっているのにMessageBoxが表示されると言う不具合が起きてしまう。

                if (MainWindow != null)
                {
                    // The window stays disabled while the exception is handled; only the
                    // WebException path with a main window turns it back on.
                    this.MainWindow.IsEnabled = false;
                }

                // A WebException with a main window becomes a reconnect attempt and the app keeps
                // running; without a window it ends with a connection error.
                if (e.Exception is WebException)
                {
                    // 再接続実施
                    if (MainWindow != null)
                    {
                        //Windowから再接続作業開始
                        ((MainWindow)((App)System.Windows.Application.Current).MainWindow).TryReconnecting();
                        //断線検知中に再接続しないため
                        //再接続中にconnectionStatusStripLabelClicked()が呼ばれると最大同時接続数を超えてしまう。
                        //起動時接続が正常にできていない場合も再接続処理を行わない
                        this.MainWindow.IsEnabled = true;
                    }
                    else
                    {
                        ShowMessageAndShutdown(RecordedVideoUtilityMessageBox.MessageCode.Error_Connection);
                    }
                }
                else if (e.Exception is OutOfMemoryException)
                {
                    ShowMessageAndShutdown(RecordedVideoUtilityMessageBox.MessageCode.Error_OutOfMemory);
                }
                else
                {
                    // Any other exception type ends the app, with its full text passed as error
                    // details.
                    ShowMessageAndShutdown(RecordedVideoUtilityMessageBox.MessageCode.Error_Other, e.Exception.ToString());
                }
            }));
            // Shutdown is called here as well because ShowMessageAndShutdown does nothing once a
            // message has been shown, so every exception outside the reconnect path still ends the
            // app.
            if (!(e.Exception is WebException && MainWindow != null))
            {
                Shutdown();
            }
            // Marks the exception handled so WPF does not apply its default crash handling on top
            // of the above.
            e.Handled = true;
        }

        public void ShowMessageAndShutdown(RecordedVideoUtilityMessageBox.MessageCode msgCode)
        {
            ShowMessageAndShutdown(msgCode, null);
        }

        /// <summary>
        /// MessageBoxを表示して、Shutdown
        /// </summary>
        /// <param name="msgCode"></param>
        public void ShowMessageAndShutdown(RecordedVideoUtilityMessageBox.MessageCode msgCode, String errorInfo)
        {
            // The flag is set before the dialog, so a second call arriving while the dialog is
            // open returns at once instead of stacking another message.
            if (!isShowMessage)
            {
                isShowMessage = true;
                // The dialog is shown synchronously on the UI thread; Shutdown follows only after
                // it returns.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (MainWindow != null)
                    {
                        MainWindow.IsEnabled = false;
                    }
                    if (MsgBoxEx != null)
                    {
                        // Without errorInfo the plain message for the code is shown; with it, the
                        // variant carrying the details is used.
                        if (errorInfo == null)
                        {
                            RecordedVideoUtilityMessageBox.ShowMessage(MsgBoxEx, msgCode);
                        }
                        else
                        {
                            RecordedVideoUtilityMessageBox.ShowMessageWithErrorInfo(MsgBoxEx, msgCode, errorInfo);
                        }
                        MsgBoxEx.HideAll();
                    }
                }));
                Shutdown();
            }
        }


        /// <summary>
        /// Called by ServicePointManager for each TLS server certificate; an error-free certificate
        /// passes without asking.
        /// </summary>
        private bool OnRemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                // 証明書のエラーなし
                return (true);
            }
            // The prompt is keyed on ConnectionData.HostName, the current connection's host, not
            // on the certificate's subject.
            string hostName = ConnectionData.HostName;
            bool accepted = false;
            // Runs on the UI thread so the dialog can show and connectedList is touched only
            // there; the network call waits for the answer.
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (connectedList.Contains(hostName))
                {
                    // SSL警告済み
                    accepted = true;
                    return;
                }
            	accepted = (MessageBoxResult.Yes == RecordedVideoUtilityMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Error_ConnectionDestinationNotSafe));
                // Only accepted hosts are remembered, so a refused host is asked again on its next
                // certificate error, while an accepted host is not asked again this run.
                if (accepted) { connectedList.Add(hostName); }
            }));
            // Records the outcome of the latest check that had certificate errors.
            IsSSLChecked = accepted;

            return (accepted);
        }


        private bool IsH264IDCLevelRewrite()
        {
            // Rewriting defaults to on; only a stored integer value of 0 turns it off.
            bool isH264IDCLevelRewrite = true;
            object key = RegistryControlForVBAdminTools.ReadRegistryValue(H264LEVELREWRITE_SUB_KEY, H264LEVELREWRITE_KEY);
            // Unboxing a missing (null) or non-integer value throws, and the catch keeps the
            // default true, e.g. a string value "0" still leaves rewriting on.
            try
            {
                // 値なしは書き換えする
                if ((int)key == 0)
                {
                    isH264IDCLevelRewrite = false;
                }
            }
            catch
            {
                // （起こりえる）例外発生時はそのまま書き換える処理を入れておく
                isH264IDCLevelRewrite = true;
            }
            return isH264IDCLevelRewrite;
        }
    }
}
