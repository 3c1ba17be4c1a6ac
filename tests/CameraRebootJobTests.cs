// Camera-manager jobs (003) that end with the camera's reboot, through the camera objects as the maintenance views
// run them, against the camera stand-in. Each waits the fixed minute (and more) that the code gives a camera to reboot,
// which no setting shortens, so each stands in a class of its own: xunit runs them side by side.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Selnevel.CameraMgrProc.Camera.Base;
using Xunit;

namespace Selnevel.Tests
{
    // FirmUp as FWView runs it: a file for another model and an older firmware are refused; a newer one is put on
    // the camera after its image service is stopped, and the camera reboots with it
    public class FirmUpJobTests
    {
        /// <summary>A firmware file: the HWID list at 64, the version "x.y.z build F" at 144.</summary>
        private static string FirmFile(CameraStandInFixture cam, string hwids, string version)
        {
            var data = new byte[256];
            Encoding.ASCII.GetBytes(hwids).CopyTo(data, 64);
            Encoding.ASCII.GetBytes(version).CopyTo(data, 144);
            string file = Path.Combine(cam.Camera.DataFolder, "netcam.bin");
            File.WriteAllBytes(file, data);
            return file;
        }

        [Fact]
        public void FirmUpPutsTheFirmwareOnTheCameraAndRebootsIt()
        {
            using (var cam = CameraJobTests.StartCamera("hwid=4F"))
            {
                File.WriteAllBytes(Path.Combine(cam.Camera.DataFolder, "image.jpg"), new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
                cam.Camera.Versions["FIRM_VERSION"] = "1.2.0";
                cam.Camera.Versions["FONTS_VERSION"] = "1.0.0";
                CameraBase camera = cam.CreateCamera();
                camera.CamData.FirmPath = FirmFile(cam, "7A:84", "1.3.0 130 F");
                Assert.False(camera.FirmUp());
                Assert.Equal(212, camera.ErrorCode);
                camera.CamData.FirmPath = FirmFile(cam, "4F:50", "1.1.0 110 F");
                Assert.False(camera.FirmUp());
                Assert.Equal(204, camera.ErrorCode);

                camera.CamData.FirmPath = FirmFile(cam, "4F:50", "1.3.0 130 F");
                Assert.True(camera.FirmUp());
                Assert.Equal(0, camera.ErrorCode);
                Assert.Equal(new[] { "4" }, cam.Camera.RebootRequests);
                Assert.Equal("Ver. 1.3.0", cam.Camera.Settings["ra01"]);
                Assert.Equal("130", cam.Camera.Settings["ra13"]);
                Assert.Equal("1.3.0", camera.CamData.FirmVersion);
                Assert.Equal("130", camera.CamData.BuildNo);
            }
        }
    }

    // the settings backed up into a file (params_backup) and restored from it as RSView runs Restore: image
    // service stopped, the file uploaded (params_restore), the camera rebooted and back with the backup's settings; a
    // camera on another firmware refuses the file
    public class BackupAndRestoreJobTests
    {
        [Fact]
        public void BackupAndRestoreRoundTrip()
        {
            using (var cam = CameraJobTests.StartCamera())
            {
                File.WriteAllBytes(Path.Combine(cam.Camera.DataFolder, "image.jpg"), new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
                CameraJobTests.PutFile(cam, "/mnt_flash/set/onvif.conf", "onv_app_inst_id=5\n");
                CameraBase camera = cam.CreateCamera();
                camera.CamData.BackupPath = Path.Combine(cam.Camera.DataFolder, "backup.dat");
                Assert.True(camera.Backup());

                cam.Camera.Settings["db01-0"] = "Gate";
                camera.CamData.RestorePath = camera.CamData.BackupPath;
                camera.Restore();
                Assert.Equal(0, camera.ErrorCode);
                Assert.Equal("Camera", cam.Camera.Settings["db01-0"]);
                Assert.Equal("0", cam.Camera.RebootRequests.Last());
                Assert.False(cam.Camera.ImageServiceStopped);

                cam.Camera.Settings["ra01"] = "Ver. 1.3.0";
                using (var file = new FileStream(camera.CamData.BackupPath, FileMode.Open))
                {
                    Assert.Equal(212, camera.Upload(file));
                }
            }
        }

        // the files a backup takes (HWID_0D series): a missing password file fails the check, a missing folder of
        // optional files does not
        [Fact]
        public void BackupCheckNeedsThePasswordFileButNoOptionalFolder()
        {
            using (var cam = CameraJobTests.StartCamera("hwid=0D"))
            {
                CameraJobTests.PutFile(cam, "/mnt_flash/etc/net.conf", "");
                CameraJobTests.PutFile(cam, "/mnt_flash/set/onvif.conf", "onv_app_inst_id=5\n");
                CameraBase camera = cam.CreateCamera();
                Assert.Equal(202, camera.CheckCameraServer());

                CameraJobTests.PutFile(cam, "/mnt_flash/etc/passwd", "root:x:0:0\n");
                Assert.Equal(0, camera.CheckCameraServer());
            }
        }
    }

    // the mobile viewer's build read as SupportFunc(MOB) reads it; MobileUp as MOBView runs it refuses a package for
    // another model; one for this series (HWID_201), newer than the camera's build, is put on the camera, which reboots
    // with it and reports its build, which MobileUp hands to the view
    public class MobileUpJobTests
    {
        /// <summary>A mobile viewer package: the payload's SHA-1, "HWIDs firmwares", the build and the payload, each set
        /// as 00 01 &lt;set&gt; 00, a 4-byte big-endian length and the data.</summary>
        private static string MobileFile(CameraStandInFixture cam, string models, string build, byte[] payload)
        {
            string file = Path.Combine(cam.Camera.DataFolder, "mobile.bin");
            using (var stream = File.Create(file))
            {
                byte set = 1;
                foreach (byte[] data in new[] { SHA1.Create().ComputeHash(payload), Encoding.ASCII.GetBytes(models), Encoding.ASCII.GetBytes(build), payload })
                {
                    stream.Write(new byte[] { 0, 1, set++, 0 }, 0, 4);
                    stream.Write(BitConverter.GetBytes(data.Length).Reverse().ToArray(), 0, 4);
                    stream.Write(data, 0, data.Length);
                }
            }
            return file;
        }

        [Fact]
        public void MobileUpPutsThePackageOnTheCameraAndRebootsIt()
        {
            using (var cam = CameraJobTests.StartCamera("hwid=201"))
            {
                File.WriteAllBytes(Path.Combine(cam.Camera.DataFolder, "image.jpg"), new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
                cam.Camera.Versions["FIRM_VERSION"] = "1.0.0";
                cam.Camera.Versions["mobile_id"] = "2.1.0";
                CameraBase camera = cam.CreateCamera();
                Assert.Equal(0, camera.ChkAuth());
                var build = new List<string>();
                Assert.Equal(0, camera.GetAppVersion(build));
                Assert.Equal(new[] { "2.1.0" }, build);
                camera.GetMobileBuidNoNotice = uuid => build[0];
                string notified = null;
                camera.MobileBuidNoNotice = (uuid, buildNo) => notified = buildNo;

                byte[] payload = Encoding.ASCII.GetBytes("mobile_id=2.2.0\n").Concat(Enumerable.Range(0, 200).Select(i => (byte)i)).ToArray();
                camera.CamData.MobilePath = MobileFile(cam, "79 1.2.0", "2.2.0", payload);
                Assert.False(camera.MobileUp());
                Assert.Equal(CameraBase.ErrorDefine.FIMRWA_NOTMATCH_MODEL, camera.ErrorCode);
                camera.CamData.MobilePath = MobileFile(cam, "201 1.2.0", "2.2.0", payload);
                Assert.True(camera.MobileUp());
                Assert.Equal(0, camera.ErrorCode);
                Assert.Equal(payload, File.ReadAllBytes(cam.Camera.FileFolder + "/filetype/mobileviewer"));
                Assert.Equal(new[] { "4", "0" }, cam.Camera.RebootRequests);
                Assert.Equal("2.2.0", notified);
            }
        }
    }
}
