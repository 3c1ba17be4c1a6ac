/*
 * Firmware update screen built on ProcRunViewBase. Each row carries a firmware file and a reset
 * flag; StartCamera copies them, with the chosen timeout, into the camera before FirmUp runs on a
 * worker. Two UUID-keyed dictionaries start with the values the cameras had when the rows were
 * built. They are overwritten only for cameras whose ErrorCode is 0 after the run, so a caller can
 * read back what each camera actually succeeded with.
 */
using System.Collections.Generic;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Utilities.Log;

namespace Selnevel.CameraMgrProc.Maintenance.View
{
    /// <summary>
    /// FWView.xaml の相互作用ロジック
    /// 一覧のカメラ毎に指定したファームウェアファイルでファームウェアを更新する(CameraBase.FirmUp)。
    /// </summary>
    public partial class FWView : ProcRunViewBase
    {
        /// <summary>
        /// 更新に成功したファームウェアファイル(key = UUID)。失敗したカメラは画面を開いた時のパス。
        /// </summary>
        public Dictionary<string, string> FwupSucceedPathList { get; private set; }

        /// <summary>
        /// 更新に成功した時の初期化指定(key = UUID)。失敗したカメラは画面を開いた時の指定。
        /// </summary>
        public Dictionary<string, bool> FwupSucceedIsResetList { get; private set; }

        /// <summary>
        /// 更新後の再起動待ちのタイムアウト(分、30～60)
        /// </summary>
        public int TimeoutValue
        {
            // SelectedItem is a boxed int from the 30 to 60 list. With nothing selected, the
            // getter falls back to 30.
            get { return (this.Control_ComboBox_FWUP_Timeout.SelectedItem is int) ? (int)this.Control_ComboBox_FWUP_Timeout.SelectedItem : 30; }
            set { this.Control_ComboBox_FWUP_Timeout.SelectedItem = value; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FWView()
        {
            InitializeComponent();
            this.LogFuncName = Log.FUNC_FIRM_UP;
            this.ExecAppResourceKey = "Other_FirmUpdate";
            this.FwupSucceedPathList = new Dictionary<string, string>();
            this.FwupSucceedIsResetList = new Dictionary<string, bool>();
            for (int minute = 30; minute <= 60; minute++)
            {
                this.Control_ComboBox_FWUP_Timeout.Items.Add(minute);
            }
        }

        /// <summary>
        /// 行の初期値：カメラのファームウェアファイルと初期化指定
        /// </summary>
        protected override void InitItem(ProcListItem item)
        {
            item.FilePath = item.Camera.CamData.FirmPath;
            item.IsChecked = item.Camera.CamData.IsFirmReset;
            this.FwupSucceedPathList[item.Uuid] = item.Camera.CamData.FirmPath;
            this.FwupSucceedIsResetList[item.Uuid] = item.Camera.CamData.IsFirmReset;
        }

        protected override bool CheckItems()
        {
            return this.CheckFilePaths();
        }

        protected override void StartCamera(ProcListItem item)
        {
            item.Camera.CamData.FirmPath = item.FilePath;
            item.Camera.CamData.IsFirmReset = item.IsChecked;
            // Read as each camera starts, so changing the combo box during a run affects only
            // cameras that have not started yet.
            item.Camera.FirmUpTimeOutMinute = this.TimeoutValue;
        }

        protected override void RunCamera(CameraBase camera)
        {
            // The outcome is not taken from a return value here. Completed and FinishCamera read
            // camera.ErrorCode instead.
            camera.FirmUp();
        }

        protected override void FinishCamera(ProcListItem item)
        {
            // A failed camera keeps its at-open path and flag in the dictionaries, even though
            // StartCamera already changed CamData.FirmPath and IsFirmReset.
            if (item.Camera.ErrorCode == 0)
            {
                this.FwupSucceedPathList[item.Uuid] = item.FilePath;
                this.FwupSucceedIsResetList[item.Uuid] = item.Camera.CamData.IsFirmReset;
            }
        }
    }
}
