/*
 * Runs one command file against every listed camera using the run loop of ProcRunViewBase, then
 * shows the per-command results in a modal window. CheckItems requires the shared CmdFilePath to
 * exist, StartCamera clears each camera's earlier results, RunCamera stores the command outcome in
 * ErrorCode for the base to report, and FinishRun opens the result window after the last camera.
 */
using System.IO;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Utilities.Log;
using Selnevel.CameraMgrProc.Utilities.Msg;

namespace Selnevel.CameraMgrProc.Maintenance.View
{
    /// <summary>
    /// CmdExecView.xaml の相互作用ロジック
    /// 一覧のカメラ毎にコマンドファイルを実行し(CameraBase.Execute)、結果をCmdExecResultWindowで表示する。
    /// </summary>
    public partial class CmdExecView : ProcRunViewBase
    {
        private string cmdFilePath = string.Empty;

        /// <summary>
        /// 実行するコマンドファイル
        /// </summary>
        public string CmdFilePath
        {
            get { return this.cmdFilePath; }
            // The setter also copies the path into the label, so assign through the property
            // rather than the field to keep the screen in step.
            set
            {
                this.cmdFilePath = value;
                this.Control_Label_EXEC_CmdFilePath.Content = value;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CmdExecView()
        {
            InitializeComponent();
            this.LogFuncName = Log.FUNC_EXECUTE_COMMAND;
            this.ExecAppResourceKey = "Other_CmdExec";
        }

        protected override bool CheckItems()
        {
            if (File.Exists(this.CmdFilePath))
            {
                return true;
            }
            CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Information_NotExistFileUpload, false);
            return false;
        }

        protected override void StartCamera(ProcListItem item)
        {
            // Cleared on the UI thread before the worker starts, so results from an earlier run do
            // not mix into this one.
            item.Camera.CmdExecResultList.Clear();
        }

        protected override void RunCamera(CameraBase camera)
        {
            camera.ErrorCode = camera.Execute(this.CmdFilePath);
        }

        /// <summary>
        /// 全カメラの実行後、コマンド毎の結果を表示する
        /// </summary>
        protected override void FinishRun()
        {
            CmdExecResultWindow resultWindow = new CmdExecResultWindow { Owner = this, SupportCameraList = this.SupportCameraList };
            resultWindow.InitData();
            resultWindow.ShowInTaskbar = false;
            resultWindow.ShowDialog();
        }
    }
}
