using System;
using System.Collections.Generic;
using Selnevel.RecordedVideoUtility.Network;
using Selnevel.RecordedVideoUtility.Network.WVData;
using Selnevel.RecordedVideoUtility.Network.WVHttp;
using Xunit;
using MessageCode = Selnevel.RecordedVideoUtility.RecordedVideoUtilityMessageBox.MessageCode;

namespace Selnevel.Tests
{
    // 004 の CameraCommunicator をカメラの代役に対して: SD カードの警告と、録画一覧の二つの取り方
    public class CameraCommunicatorTests
    {
        [Fact]
        public void SdCardWarningsComeFromCardctrlAndInfo()
        {
            using (var cam = CameraStandInFixture.Start("hwid=2D"))
            {
                var communicator = new CameraCommunicator(cam.Connection);
                Assert.Equal(MessageCode.None, communicator.CheckSDCardStatus(true));

                cam.Camera.Card["wp"] = "1";
                Assert.Equal(MessageCode.Warning_WriteProtectionOnSD, communicator.CheckSDCardStatus(true));
                // 書き込み禁止は削除の前（確認するとき）だけ見る
                Assert.Equal(MessageCode.None, communicator.CheckSDCardStatus(false));
                cam.Camera.Card["wp"] = "0";

                // The card fields are set one after another and never reset. sdmi stays unusual
                // when sdac is set, and both stay when sdst is set. The results therefore show
                // precedence: the camera-action warning wins over the managed-info one, and the
                // no-card warning wins over both.
                cam.Camera.Card["sdmi"] = "000100";
                Assert.Equal(MessageCode.Warning_SDManagedInfoUnusual, communicator.CheckSDCardStatus(false));

                cam.Camera.Card["sdac"] = "4";
                Assert.Equal(MessageCode.Warning_CameraAction, communicator.CheckSDCardStatus(false));

                cam.Camera.Card["sdst"] = "0";
                Assert.Equal(MessageCode.Warning_NoSD, communicator.CheckSDCardStatus(false));
            }
        }

        [Fact]
        public void RecordingListComesFromExmemEnumAndExFileList()
        {
            using (var cam = CameraStandInFixture.Start("hwid=1C"))
            {
                // Each list line is "ID codec yyyyMMddHHmmss flag". For example, 2024-05-01
                // 00:40:10 with false becomes "E0000000001 JPEG 20240501004010 0", and the true
                // flag of the R recording becomes a trailing 1.
                cam.Camera.AddRecording("E0000000001", "JPEG", new DateTime(2024, 5, 1, 0, 40, 10), false, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
                cam.Camera.AddRecording("R0000000002", "JPEG", new DateTime(2024, 5, 1, 0, 50, 0), true, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
                cam.Camera.AddRecording("E0000000003", "H264", new DateTime(2024, 5, 2, 8, 0, 0), false, new byte[16]);
                var communicator = new CameraCommunicator(cam.Connection);

                // 旧プロトコルの機種(1C)はストリーム記録を exmem.cgi の enum で取る
                Assert.Equal(Exmem.ErrorCode.CODE_NORMAL, communicator.LockExMem());
                List<string> exmem;
                // The day range keeps both May 1 recordings, whether E or R, and drops the May 2
                // one.
                Assert.Equal(Exmem.ErrorCode.CODE_NORMAL, communicator.GetFileListExMem(out exmem, new DateTime(2024, 5, 1, 0, 0, 0), new DateTime(2024, 5, 1, 23, 59, 59)));
                Assert.Equal(new[] { "E0000000001 JPEG 20240501004010 0", "R0000000002 JPEG 20240501005000 1" }, exmem);
                communicator.UnlockExMem();

                // With only the type set, every E recording on any day is listed. Adding fromDate
                // of May 2 drops the May 1 one.
                List<string> events = communicator.GetExFileList(new ExFileParameter { type = ExFileParameter.ExFileType.E });
                Assert.Equal(new[] { "E0000000001 JPEG 20240501004010 0", "E0000000003 H264 20240502080000 0" }, events);
                events = communicator.GetExFileList(new ExFileParameter { type = ExFileParameter.ExFileType.E, fromDate = new DateTime(2024, 5, 2, 0, 0, 0) });
                Assert.Equal(new[] { "E0000000003 H264 20240502080000 0" }, events);
            }
        }

        [Fact]
        public void ModelsWithoutTheRecordToolAreRefused()
        {
            using (var cam = CameraStandInFixture.Start("hwid=0D"))
            {
                Assert.Equal(Exmem.ErrorCode.CODE_ERROR_HWID, new CameraCommunicator(cam.Connection).LockExMem());
                Assert.Empty(cam.Camera.Sessions);
            }
        }
    }
}
