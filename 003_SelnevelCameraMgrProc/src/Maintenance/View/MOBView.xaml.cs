/*
 * Mobile app upload screen built on ProcRunViewBase. Each row carries an app file, which
 * StartCamera copies into the camera data before MobileUp runs on a worker. Build numbers live in
 * SupportBuildNoList, keyed by UUID. Each camera is handed GetBuildNo and SetBuildNo as delegates
 * so it can query and report them, and FinishCamera reads the number back into the row.
 */
using System.Collections.Generic;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Camera.Data;
using Selnevel.CameraMgrProc.Utilities.Log;

namespace Selnevel.CameraMgrProc.Maintenance.View
{
    /// <summary>
    /// MOBView.xaml の相互作用ロジック
    /// 一覧のカメラ毎に指定したモバイル連携アプリをアップロードする(CameraBase.MobileUp)。
    /// </summary>
    public partial class MOBView : ProcRunViewBase
    {
        /// <summary>
        /// カメラのモバイル連携アプリのビルド番号。更新に成功すると新しい番号になる。
        /// </summary>
        public List<MobileBuildNo> SupportBuildNoList { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MOBView()
        {
            InitializeComponent();
            this.LogFuncName = Log.FUNC_MOBILE_UP;
            this.ExecAppResourceKey = "Other_MobileUpdate";
            this.SupportBuildNoList = new List<MobileBuildNo>();
        }

        /// <summary>
        /// 行の初期値：カメラのアプリファイルと現在のビルド番号。ビルド番号の問合せ・通知をこの画面で受ける。
        /// </summary>
        protected override void InitItem(ProcListItem item)
        {
            item.FilePath = item.Camera.CamData.MobilePath;
            item.BuildNo = this.GetBuildNo(item.Uuid);
            item.Camera.GetMobileBuidNoNotice = this.GetBuildNo;
            item.Camera.MobileBuidNoNotice = this.SetBuildNo;
        }

        protected override bool CheckItems()
        {
            return this.CheckFilePaths();
        }

        protected override void StartCamera(ProcListItem item)
        {
            item.Camera.CamData.MobilePath = item.FilePath;
        }

        protected override void RunCamera(CameraBase camera)
        {
            camera.MobileUp();
        }

        protected override void FinishCamera(ProcListItem item)
        {
            item.BuildNo = this.GetBuildNo(item.Uuid);
            // BuildNo is a plain property with no change notification, so Refresh is needed for
            // the list to show the new value.
            item.Refresh();
        }

        /// <summary>
        /// カメラの現在のビルド番号(不明なら空)
        /// </summary>
        private string GetBuildNo(string uuid)
        {
            // Both accessors lock the list itself, so a lookup never sees the gap between
            // RemoveAll and Add in SetBuildNo.
            lock (this.SupportBuildNoList)
            {
                MobileBuildNo buildNo = this.SupportBuildNoList.Find(x => x.Uuid == uuid);
                return (buildNo == null) ? string.Empty : buildNo.BuildNo;
            }
        }

        /// <summary>
        /// 更新後のビルド番号の通知
        /// </summary>
        private void SetBuildNo(string uuid, string buildNo)
        {
            lock (this.SupportBuildNoList)
            {
                // Removing before adding keeps one entry per UUID. SetBuildNo("A", "101") over an
                // entry A/100 leaves just A/101, at the end of the list.
                this.SupportBuildNoList.RemoveAll(x => x.Uuid == uuid);
                this.SupportBuildNoList.Add(new MobileBuildNo { Uuid = uuid, BuildNo = buildNo });
            }
        }
    }
}
