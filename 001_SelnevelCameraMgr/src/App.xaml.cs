/*
 * WPF application object that prepares the process before any window appears and tears it down at
 * exit. The constructor applies the UI culture stored in the registry and stops with a warning
 * when .NET Framework 3.5 SP1 or later is not found. It then asks ExclusiveStartControl whether
 * this is the first instance: a first instance subscribes to power-mode events and sets network
 * and log defaults, while a later one brings the earlier instance's window forward and shuts down.
 * The startup handler merges the shared resource dictionaries, logs version and machine details,
 * turns command-line switches into static flags or registry values, and launches the connector
 * executable found beside the program. The exit handler unsubscribes the event and calls
 * ExclusiveStartControl.End, and unhandled dispatcher exceptions show an error message and end the
 * application.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Reflection;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using Selnevel.CameraMgrProc;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.Log;
using Selnevel.Common.Tools;
using CommonUtil = Selnevel.CameraMgrProc.Utilities.Utils;

namespace Selnevel.CameraMgr
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Win32 ShowWindow command value that restores a minimized window to its previous size and
        /// position.
        /// </summary>
        private const int SW_RESTORE = 9;

        /// <summary>
        /// Win32 calls used only when a second instance hands focus to the instance already
        /// running.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        /// <summary>
        /// Registry value names written when a .csv path is passed on the command line.
        /// </summary>
        private const string REGISTRY_CAMERALIST_FILEPATH = "ListPath";
        private const string REGISTRY_USE_CAMERALIST = "UseList";
        /// <summary> CameraManagementToolProc </summary>
        public CameraMgrProc.CameraMgrProc MgrProc = new CameraMgrProc.CameraMgrProc();
        /// <summary> アプリケーションの重複起動制御 </summary>
        public Tools.ExclusiveStartControlForCameraMgr ExclusiveStartControl = new Tools.ExclusiveStartControlForCameraMgr();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public App()
        {
            // アプリケーションでの多言語対応設定
            object obj = RegistryControl.ReadRegistryValue("LangMode") as string;
            // The "as string" cast already yields null for a non-string value, so only a string
            // language setting reaches the culture code.
            if ((obj != null) && (obj is string))
            {
                string langMode = (string)obj;

                // A setting equal to ViewLanguage.ZH, compared ignoring case, is replaced with
                // ViewLanguage.ZH_HANS before the culture lookup.
                if (langMode.Equals(ViewLanguage.ZH, StringComparison.CurrentCultureIgnoreCase))
                {
                    langMode = ViewLanguage.ZH_HANS;
                }

                // GetCultureInfo throws for a name it does not recognise; the exception is
                // swallowed, so the thread keeps its default UI culture.
                try
                {
                    Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(langMode);
                }
                catch
                {
                    // 何もしない
                }
            }

            // .NET Frameworkのバージョンチェック
            if (!CheckDotNetFrameworkVersion.IsInstalled3_5SP1Later())
            {
                // The dictionaries are merged here because Application_StartUp has not run yet,
                // and GetResourceString below needs them to find the title and warning text.
                Resources.MergedDictionaries.Add(
                            new ResourceDictionary() { Source = new Uri("pack://application:,,,/CCMTResources;component/Resources.xaml", UriKind.Absolute) });
                Resources.MergedDictionaries.Add(
                            new ResourceDictionary() { Source = new Uri("pack://application:,,,/CCMTCommon;component/CommonResources.xaml", UriKind.Absolute) });

                string title = CommonUtil.GetResourceString("Other_ApplicationName");
                MessageBoxButton button = MessageBoxButton.OK;
                MessageBoxImage icon = MessageBoxImage.Exclamation;
                string message = CommonUtil.GetResourceString("Warning_NotInstalledDotNetFramework3_5");

                // メッセージの「{0}」を改行に置き換える
                message = message.Replace("{0}", "\n");

                MessageBox.Show(message, title, button, icon);

                Log.PutLog(Log.LogLevel.ERROR, (int)ApplicationLogArea.OTHER, "END", string.Empty, "========= Not Installed .NET Framework 3.5. =========");
                ((App)Application.Current).Shutdown();
                return;
            }

            // Start returning false is handled as a duplicate launch by the else branch.
            if (ExclusiveStartControl.Start())
            {
                // Windowsイベント登録
                SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;

                // 環境設定：HTTP通信数を増やす
                ServicePointManager.DefaultConnectionLimit = 16;

                // IEのプロキシを無効にする
                WebRequest.DefaultWebProxy = null;

                // ログの管理
                Log.ManagementLogFile();
            }
            else
            {
                // 二重起動の場合
                var proc = GetPreviousProcess();
                // Null when no other process with the same name runs from the same executable
                // path.
                if (proc != null)
                {
                    // The handle is zero when the earlier process has no main window yet, in which
                    // case there is nothing to restore or focus.
                    if (IntPtr.Zero != proc.MainWindowHandle)
                    {
                        // 最小化されていればウィンドウを元に戻す
                        if (IsIconic(proc.MainWindowHandle))
                        {
                            ShowWindowAsync(proc.MainWindowHandle, SW_RESTORE);
                        }

                        // 最前面に表示する
                        SetForegroundWindow(proc.MainWindowHandle);
                    }
                }

                // 現在のプロセスを終了する
                Shutdown();
            }
        }

        /// <summary>
        /// Looks for a process with the same process name and a different Id whose main module has
        /// the same full file path, and returns the first one found. Reading MainModule can throw
        /// for a process this one is not allowed to inspect; that candidate is skipped. A copy of
        /// the program started from another folder is therefore not returned.
        /// </summary>
        private static Process GetPreviousProcess()
        {
            var current = Process.GetCurrentProcess();

            foreach (var process in Process.GetProcessesByName(current.ProcessName))
            {
                if (process.Id != current.Id)
                {
                    try
                    {
                        // string.Compare is case-sensitive here, so paths that differ only in
                        // letter case are treated as different executables.
                        if (string.Compare(process.MainModule.FileName, current.MainModule.FileName) == 0)
                        {
                            return process;
                        }
                    }
                    catch
                    {
                        // 何もしない
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// アプリケーションが開始した場合に発生
        /// </summary>
        /// <param name="sender">イベント発行元</param>
        /// <param name="e">イベントデータ</param>
        private void Application_StartUp(object sender, StartupEventArgs e)
        {
            // Resourceファイルの参照先を定義ファイルに追加
            Resources.MergedDictionaries.Add(
                new ResourceDictionary() { Source = new Uri("pack://application:,,,/CCMTResources;component/Resources.xaml", UriKind.Absolute) });
            Resources.MergedDictionaries.Add(
                new ResourceDictionary() { Source = new Uri("pack://application:,,,/CCMTCommon;component/CommonResources.xaml", UriKind.Absolute) });

            // 起動をログに出力
            Log.PutLog(Log.LogLevel.INFO, (int)ApplicationLogArea.OTHER, "START", string.Empty, "========= CameraManagementTool Start. =========");

            // バージョン情報をログに出力
            var fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            Log.PutLog(Log.LogLevel.INFO, (int)ApplicationLogArea.OTHER, "START", string.Empty, "------- Ver. " + fileVersion.ProductVersion + " -------");

            // OS/.NetFrameworkのバージョン情報をログに出力
            Log.PutLog(Log.LogLevel.INFO, (int)ApplicationLogArea.OTHER, "START", string.Empty, "------- PC Information -------");
            // Application.Current is this App instance, so this is the same MgrProc field used
            // later in the method.
            string osVerInfo = ((App)Application.Current).MgrProc.GetOSVersion();
            // Example: a runtime whose major version is 2 is logged as "3.5"; version 4 or higher
            // is logged as "4.5".
            string netFwVer = CLRInfo.GetRuntimeMajorVersion() < 4 ? "3.5" : "4.5";
            Log.PutLog(Log.LogLevel.INFO, (int)ApplicationLogArea.OTHER, "START", string.Empty,
                              osVerInfo + " : .NET Framework " + netFwVer);

            // HDD・CPU情報をログに出力
            ((App)Application.Current).MgrProc.GetPCInfo();

            Log.PutLog(Log.LogLevel.INFO, (int)ApplicationLogArea.OTHER, "START", string.Empty, "------------------------------");

            // コマンドライン引数のチェック
            foreach (string arg in Environment.GetCommandLineArgs())
            {
                // The switch must begin the argument, so "-debugX" also sets IsDev. The flags are
                // only ever set to true and never cleared here.
                if (0 == arg.IndexOf("-admin"))
                {
                    CommonUtil.IsAdmin = true;
                }

                if (0 == arg.IndexOf("-debug"))
                {
                    CommonUtil.IsDev = true;
                }

                if (0 == arg.IndexOf("-down"))
                {
                    CommonUtil.IsVerDown = true;
                }

                // Needs ".csv" after the first character: "C:\list.csv" gives index 7 and is
                // stored, while an argument of exactly ".csv" gives 0 and is ignored.
                if (0 < arg.IndexOf(".csv"))
                {
                    // Stored in the registry, so the list path and its UseList flag of 1 stay in
                    // place after this run ends.
                    RegistryControl.WriteRegistryValue(REGISTRY_CAMERALIST_FILEPATH, arg, Microsoft.Win32.RegistryValueKind.String);
                    RegistryControl.WriteRegistryValue(REGISTRY_USE_CAMERALIST, 1, Microsoft.Win32.RegistryValueKind.DWord);
                }
            }

            MgrProc.IsServerOS();

            // AutoIPConnectorが存在すれば、引数にプロセスIDを与えて、プロセスをバックグラウンドで起動する。
            ExecAutoIPConnector();
        }

        /// <summary>
        /// AutoIPConnectorの実行処理
        /// </summary>
        private void ExecAutoIPConnector()
        {
            ProcessStartInfo pInfo = new ProcessStartInfo();
            // The connector is looked up in the application's base directory; when the file is
            // absent, nothing is started or logged.
            string connectorPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AutoIPConnector.exe");
            var ret = System.IO.File.Exists(connectorPath);
            if (ret)
            {
                pInfo.FileName = connectorPath;
                // The only argument passed is this process's Id.
                pInfo.Arguments = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();   // プロセスIDを引数に与える
                pInfo.CreateNoWindow = true;    // コンソール窓を開かない
                pInfo.UseShellExecute = false;  // シェル経由で実行しない
                // Process.Start can return null when no new process is created; Dispose only
                // releases this side's handle and leaves the child running.
                Process p = Process.Start(pInfo);
                if (p != null)
                {
                    p.Dispose();
                }
                Log.PutLog(Log.LogLevel.INFO, (int)ApplicationLogArea.OTHER, "TOOL", string.Empty, "AutoIPConnector Start.");
            }
        }

        /// <summary>
        /// アプリケーションが終了した場合に発生
        /// </summary>
        /// <param name="sender">イベント発行元</param>
        /// <param name="e">イベントデータ</param>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Windowsイベント解放
            SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
            
            // Pairs with the Start call made in the constructor.
            ExclusiveStartControl.End();

            // 終了をログに出力
            Log.PutLog(Log.LogLevel.INFO, (int)ApplicationLogArea.OTHER, "END", string.Empty, "========= CameraManagementTool End. =========");
        }

        /// <summary>
        /// AppDomainで実行された未処理の例外のハンドラ
        /// </summary>
        /// <param name="sender">イベントを発行したオブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // A missing resource key is marked handled and the application keeps running without
            // the shutdown below.
            if (e.Exception is ResourceReferenceKeyNotFoundException)
            {
                // Resourceファイル取得失敗（ハンドル済み）
                e.Handled = true;
                return;
            }

            // MainWindow can still be null if the failure happens before a window has been
            // created.
            if ((MainWindow != null))
            {
                // アプリケーションを終了するためMainWindowを操作不可に設定
                MainWindow.IsEnabled = false;
            }

            // 予期しないエラー発生
            if (e.Exception is OutOfMemoryException)
            {
                // メモリ不足系
                CameraMgrProc.CameraMgrProc.MessageBox.Show(CameraMgrProc.Utilities.Msg.CameraMgrMessageBox.MessageCode.Error_OutOfMemory, false);
            }
            else
            {
                // 予期しないエラー
                CameraMgrProc.CameraMgrProc.MessageBox.Show(CameraMgrProc.Utilities.Msg.CameraMgrMessageBox.MessageCode.Error_Other, false);
            }

            // アプリケーションのシャットダウン
            Shutdown();

            // ハンドル済み
            e.Handled = true;
        }

        /// <summary> システムの電源モードが変更されたときに発生する </summary>
        /// <param name="sender">イベント発行元</param>
        /// <param name="e">イベントデータ</param>
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Registered only by a first instance in the constructor and removed in
            // Application_Exit.
            switch (e.Mode)
            {
                // システムの稼働状態が回復する
                case PowerModes.Resume:
                    // なし
                    break;
                // 電源の状態が変更される
                case PowerModes.StatusChange:
                    // なし
                    break;
                // システムがサスペンド状態に入ろうとしている
                case PowerModes.Suspend:
                    // なし
                    break;
                default:
                    // 不明なパワーイベント
                    break;
            }
        }
    }
}
