/*
 * This test checks that ControlSDCard.GetSDCardInformation reads the card values and recordings
 * set on the in-process camera. It maps them into SDCardInformation's status, operating state,
 * per-folder states, capacity and used size.
 */
using System;
using Selnevel.Common.NetWork.CardCtrl;
using Xunit;

namespace Selnevel.Tests
{
    public class ControlSDCardTests
    {
        [Fact]
        public void SDCardInformationIsReadPerFolderFromTheCamera()
        {
            using (var cam = CameraStandInFixture.Start())
            {
                // The card values are plain strings. The per-folder result arrays are indexed by
                // casting SDCardInformation.DirectoryList to int.
                cam.Camera.Card["sdmi"] = "001000";
                cam.Camera.Card["sddr"] = "010000";
                cam.Camera.Card["sdcc"] = "30436";
                // This recording of 3 × 1024 × 1024 bytes is expected to appear as Used == 3.
                cam.Camera.AddRecording("E0000000001", "H264", new DateTime(2024, 1, 1, 9, 30, 0), false, new byte[3 * 1024 * 1024]);

                SDCardInformation info = new ControlSDCard(cam.Connection).GetSDCardInformation(null);

                Assert.Equal(SDCardInformation.StatusList.Mount, info.Status);
                Assert.Equal(SDCardInformation.OperatingStateList.Other, info.OperatingState);
                Assert.Equal(SDCardInformation.ImageManagementInfoStateList.Abnormal, info.ImageManagementInfoStates[(int)SDCardInformation.DirectoryList.Event]);
                Assert.Equal(SDCardInformation.ImageManagementInfoStateList.Normal, info.ImageManagementInfoStates[(int)SDCardInformation.DirectoryList.Timer]);
                Assert.Equal(SDCardInformation.UsingStateList.PreservationImpossible, info.UsingStates[(int)SDCardInformation.DirectoryList.Upload]);
                Assert.Equal(SDCardInformation.UsingStateList.PreservationPossible, info.UsingStates[(int)SDCardInformation.DirectoryList.Rec]);
                Assert.Equal(30436, info.Capacity);
                Assert.Equal(3, info.Used);
            }
        }
    }
}
