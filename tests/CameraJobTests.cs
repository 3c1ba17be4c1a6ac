// Camera-manager jobs (003) through the camera objects the program makes (CameraFactory → CameraBase + HWID_*
// series), against the camera stand-in.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using Selnevel.CameraMgr.FileCtrl;
using Selnevel.CameraMgrProc.Camera;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Camera.Data;
using Selnevel.CameraMgrProc.Camera.Network;
using Selnevel.CameraMgrProc.Camera.TaskManagement;
using Selnevel.CameraMgrProc.CameraConfiguration;
using Selnevel.CameraMgrProc.CameraConfiguration.Tools;
using Selnevel.CameraMgrProc.Data;
using Selnevel.CameraMgrProc.Maintenance.Tools;
using Selnevel.CameraMgrProc.Search;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.Msg;
using Xunit;

namespace Selnevel.Tests
{
    // one at a time with the other tests of the camera manager's static state (AppData's common users, the search flags)
    [Collection("Camera manager state")]
    public class CameraJobTests
    {
        /// <summary>A camera of the HWID_79 series (HTTP for every job) as the stand-in answers it.</summary>
        internal static CameraStandInFixture StartCamera(params string[] more)
        {
            var settings = new List<string> { "hwid=79", "ra00=VB-S30D Mk II", "ra01=Ver. 1.2.0", "ra02=00:00:5E:00:53:01", "ra11=en",
                "ca02=127.0.0.1", "ca03=255.0.0.0", "cc01=127.0.0.254", "aa00=root", "aa01=", "aa02=", "aa05=1", "db01-0=Camera" };
            settings.AddRange(more);
            return CameraStandInFixture.Start(settings.ToArray());
        }

        /// <summary>Sends the setting window's values to one camera as SettingExecution.Start does, without the window.</summary>
        private static void StartSetting(CameraBase camera, TaskData.EnumTaskName task, Dictionary<string, AdminDataSet> sendData)
        {
            TaskList.SetTaskForCameraList(task, new List<CameraBase> { camera });
            var cameras = new Dictionary<string, CameraBase> { { camera.CamData.MacAddress, camera } };
            new BasicSetting().StartAutoIPSetting(sendData, ref cameras, null);
        }

        /// <summary>Puts a file into the stand-in camera's file system.</summary>
        internal static void PutFile(CameraStandInFixture cam, string path, string text)
        {
            string file = cam.Camera.FileFolder + path;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        // the setting template that gives a camera its settable items ships for every model CameraFactory makes a
        // camera for, and for no other (xml\setting_<HWID as X2>.xml, as XmlFileCtrl looks for it)
        [Fact]
        public void EveryModelTheFactoryMakesHasItsSettingTemplate()
        {
            var models = Enumerable.Range(0, 0x1000)
                .Where(hwid => CameraMgrProc.CameraMgrProc.CamFactory.CreateCameraInstance(hwid, "1.0.0") != null)
                .Select(hwid => Path.GetFileName(CameraStandInFixture.TemplatePath(hwid)));
            var templates = Directory.GetFiles(Path.GetDirectoryName(CameraStandInFixture.TemplatePath(0))).Select(Path.GetFileName);
            Assert.Equal(models.OrderBy(name => name), templates.OrderBy(name => name));
        }

        /// <summary>The camera manager as 001 holds it (App.MgrProc), with its searcher at hand: CameraMgrProc.CameraFound,
        /// where a found camera joins the list, cannot run under Mono (it names Dispatcher.Invoke(Action), which Mono's
        /// WindowsBase lacks), so the searcher is one of the manager's own kind without that handler, and the test takes its
        /// camera-found event.</summary>
        private class SearchingManager : CameraMgrProc.CameraMgrProc
        {
            public SearchingManager(bool isCameraFoundTaken)
            {
                if (isCameraFoundTaken)
                {
                    camSearcher = new CameraSearcher();
                }
            }

            public CameraSearcher Searcher { get { return camSearcher; } }
        }

        /// <summary>A camera manager (see SearchingManager) with the list size 001 MainWindow gives it and the stand-ins'
        /// login as the search settings window stores it for the common user tried first; its search's Probe goes to the
        /// cameras' WS-Discovery ports (CAMERADISCOVERY_PROBE_ADDRESS, the setting of the CameraDiscovery stand-in).</summary>
        private static SearchingManager StartManager(bool isCameraFoundTaken, params CameraStandInFixture[] cameras)
        {
            Environment.SetEnvironmentVariable("CAMERADISCOVERY_PROBE_ADDRESS", string.Join(",", cameras.Select(cam =>
            {
                cam.Camera.Settings["ia00"] = cam.Camera.Port.ToString(); // its HTTP port setting: where it listens
                cam.Camera.StartDiscovery();
                return "127.0.0.1:" + cam.Camera.DiscoveryPort;
            })));
            var manager = new SearchingManager(isCameraFoundTaken);
            AppData.SetCommonUsers(new List<AppData.CommonUserID> { AppData.CommonUserID.User1, AppData.CommonUserID.User2, AppData.CommonUserID.User3 },
                new List<List<string>> { new List<string> { CameraStandInFixture.User, CameraStandInFixture.Password }, new List<string> { "", "" }, new List<string> { "", "" } });
            CameraMgrProc.CameraMgrProc.CAMERA_LIST_COUNT_MAX = 256;
            return manager;
        }

        // a search as the Search menu starts it (CameraMgrProc.SearchCameraByWsDiscovery → CameraSearcher →
        // WsDiscoverySearcher → CameraDiscovery) reaches both cameras that answer its Probe; each is made as its model's
        // series, with the model and firmware its HWID probe read
        [Fact]
        public void SearchFindsTwoCamerasAndReadsTheirModelAndFirmware()
        {
            using (var first = StartCamera())
            using (var second = StartCamera("ra00=VB-S800D Mk II", "ra01=Ver. 1.3.1", "ra02=00:00:5E:00:53:02"))
            {
                SearchingManager manager = StartManager(true, first, second);
                var found = new BlockingCollection<CameraBase>();
                manager.Searcher.CameraFound += (camera, isOverWrite) => found.Add(camera);
                var cameras = new List<CameraBase>();
                try
                {
                    manager.SearchCameraByWsDiscovery(false);
                    CameraBase found1, found2;
                    Assert.True(found.TryTake(out found1, 30000));
                    cameras.Add(found1);
                    Assert.True(found.TryTake(out found2, 30000));
                    cameras.Add(found2);

                    Assert.Equal(new[] { first.Camera.Settings["ra02"], second.Camera.Settings["ra02"] },
                        cameras.Select(camera => camera.CamData.MacAddress).OrderBy(mac => mac));
                    foreach (CameraBase camera in cameras)
                    {
                        CameraStandInFixture cam = camera.CamData.MacAddress == first.Camera.Settings["ra02"] ? first : second;
                        Assert.IsType<HWID_79_Series>(camera);
                        Assert.Equal(cam.Camera.Settings["ra00"], camera.CamData.ModelName);
                        Assert.Equal(cam.Camera.Settings["ra01"].Replace("Ver. ", string.Empty), camera.CamData.FirmVersion);
                        Assert.Equal("127.0.0.1", camera.CamData.IPv4Address);
                        Assert.Equal(cam.Camera.Port, camera.CamData.HttpPortNum);
                        Assert.Equal(CameraBase.CameraStatusType.Online, camera.CameraStatus);
                    }
                }
                finally
                {
                    manager.SearchCameraByWsDiscoveryStopped();
                    cameras.ForEach(camera => camera.Cleanup());
                }
            }
        }

        // a camera whose ProbeMatch has no hardware scope (no model) is still found; the search does not end the program
        [Fact]
        public void SearchFindsACameraThatAnswersWithoutAHardwareScope()
        {
            using (var cam = StartCamera("ra00="))
            {
                SearchingManager manager = StartManager(true, cam);
                var found = new BlockingCollection<CameraBase>();
                manager.Searcher.CameraFound += (camera, isOverWrite) => found.Add(camera);
                CameraBase foundCamera = null;
                try
                {
                    manager.SearchCameraByWsDiscovery(false);
                    Assert.True(found.TryTake(out foundCamera, 30000));
                    Assert.Equal(cam.Camera.Settings["ra02"], foundCamera.CamData.MacAddress);
                }
                finally
                {
                    manager.SearchCameraByWsDiscoveryStopped();
                    foundCamera?.Cleanup();
                }
            }
        }

        // a cancelled search tells the main window that it has ended (SearchCameraComplated, where 001 MainWindow clears
        // IsCameraSearching and IsCanceledCameraSearching). That handler is a WPF window's and cannot run under Mono, nor
        // can the end of a search that is not cancelled (WsDiscoverySearcher.SearchCompleted names Dispatcher.Invoke(Action))
        [Fact]
        public void CancelledSearchReportsItsEnd()
        {
            using (var cam = StartCamera())
            {
                SearchingManager manager = StartManager(false, cam);
                var ended = new ManualResetEvent(false);
                manager.SearchCameraComplated += count => ended.Set();
                try
                {
                    manager.SearchCameraByWsDiscovery(false);
                    manager.SearchCameraByWsDiscoveryCanceled();
                    Assert.True(ended.WaitOne(20000));
                }
                finally
                {
                    manager.SearchCameraByWsDiscoveryStopped();
                }
            }
        }

        // an address-only camera list (address and HTTP port) read as 001 reads it and imported: the camera is asked on
        // the file's port with the common user, and is found with the information read from it
        [Fact]
        public void AddressOnlyListAsksTheCameraOnTheFilesPort()
        {
            using (var cam = StartCamera("db01-0=Gate"))
            {
                SearchingManager manager = StartManager(true);
                var found = new BlockingCollection<CameraBase>();
                manager.Searcher.CameraFound += (camera, isOverWrite) => found.Add(camera);
                string path = Path.Combine(cam.Camera.DataFolder, "list.csv");
                File.WriteAllLines(path, new[] { "Version,2.5", ",,,,,127.0.0.1,,,,,,,," + cam.Camera.Port });
                List<string[]> rows;
                int containsPassword;
                List<List<string>> users;
                string version;
                Assert.Equal(CameraMgrMessageBox.MessageCode.None, CameraListFile.Read(path, out rows, out containsPassword, out users, out version));
                Assert.True(manager.UpdateCameraListFromFile(rows, containsPassword, users, version));

                CameraBase result;
                Assert.True(found.TryTake(out result, 20000));
                result.Cleanup();
                Assert.Equal(cam.Camera.Port, result.CamData.PortNum);
                Assert.Equal(cam.Camera.Settings["ra02"], result.CamData.MacAddress);
                Assert.Equal("Gate", result.CamData.CameraName);
            }
        }

        // a camera's row exported and imported again as UpdateCameraListFromFile imports it keeps its multibyte
        // name, also in a culture with a decimal comma
        [Fact]
        public void ExportedCameraRowImportsBackInADecimalCommaCulture()
        {
            using (var cam = StartCamera())
            {
                CameraBase camera = cam.CreateCamera();
                camera.CamData.CameraNameMulti = "Gate";
                string path = Path.Combine(cam.Camera.DataFolder, "list.csv");
                CameraListFile.Write(path, new List<string[]> { camera.GetCameraInfoForList(0).ToArray() }, 0, new List<List<string>>());
                List<string[]> rows;
                int containsPassword;
                List<List<string>> users;
                string version;
                Assert.Equal(CameraMgrMessageBox.MessageCode.None, CameraListFile.Read(path, out rows, out containsPassword, out users, out version));

                CameraBase imported = cam.CreateCamera();
                CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
                try
                {
                    imported.SetCameraInfoFromString(rows[0], containsPassword, version);
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                    imported.Cleanup();
                }
                Assert.Equal("Gate", imported.CamData.CameraNameMulti);
            }
        }

        // a camera in the list updated as UpdateCameraData updates it (CameraSearcher: HWID probe, then the camera's
        // information read into the entry)
        [Fact]
        public void UpdateCameraDataReadsTheCameraAgain()
        {
            using (var cam = StartCamera("ra12=SN0001"))
            {
                CameraBase camera = cam.CreateCamera();
                camera.CameraStatus = CameraBase.CameraStatusType.Offline;
                var searcher = new CameraSearcher { UpdateCameraDataUuidList = new List<string> { camera.CamData.MacAddress } };
                var found = new BlockingCollection<CameraBase>();
                searcher.CameraFound += (updated, overwrite) => found.Add(updated);
                var completed = new ManualResetEvent(false);
                searcher.UpdateCameraDataComplated += () => completed.Set();
                Assert.True(searcher.CameraInitilizeSetting(camera, camera.CamData));
                CameraBase result;
                Assert.True(found.TryTake(out result, 20000));
                camera.Cleanup();
                Assert.Same(camera, result);
                Assert.Equal(CameraBase.CameraStatusType.Online, camera.CameraStatus);
                Assert.Equal("Camera", camera.CamData.CameraName);
                Assert.Equal("VB-S30D Mk II", camera.CamData.ModelName);
                Assert.Equal("SN0001", camera.CamData.SerialNumber);
                // the camera leaves the list of cameras to update after it is handed on
                Assert.True(completed.WaitOne(20000));
                Assert.Empty(searcher.UpdateCameraDataUuidList);
            }
        }

        // the address in use is looked up again ten seconds after the last lookup, however often it is asked for
        [Fact]
        public void ValidAddressIsLookedUpAgainTenSecondsAfterTheLastLookup()
        {
            var data = new CameraData { IPv4Address = "127.0.0.2" };
            Assert.Equal("127.0.0.2", data.GetValidIPAddress());
            data.IPv4Address = "127.0.0.3";
            Thread.Sleep(6000);
            Assert.Equal("127.0.0.2", data.GetValidIPAddress());
            Thread.Sleep(5000);
            Assert.Equal("127.0.0.3", data.GetValidIPAddress());
        }

        // a new IPv4 address, mask and gateway sent as BasicSetting sends them to one camera once it has its
        // address: admin transaction opened (pt=1) and saved (pt=4); the camera reboots, so it is not closed (pt=5)
        [Fact]
        public void BasicSettingSendsTheNewAddressAndTheCameraReboots()
        {
            using (var cam = StartCamera())
            {
                CameraBase camera = cam.CreateCamera();
                TaskList.SetTaskForCameraList(TaskData.EnumTaskName.BasicSettingWindow, new List<CameraBase> { camera });
                var sendData = new AdminDataDictionary(AdminDataDictionary.AdminDataInitCode.BasicSetting).DataDictionary;
                sendData["ca02"] = new AdminDataSet { Value = "192.168.0.20", SetFlag = true };
                sendData["ca03"] = new AdminDataSet { Value = "255.255.255.0", SetFlag = true };
                sendData["cc01"] = new AdminDataSet { Value = "192.168.0.1", SetFlag = true };
                AdminSetManagerForCameraConfiguration.SetCameraConnection(ref camera, null, true);
                camera.CamConfig.SendCameraParameter(camera, sendData);

                Assert.Equal("192.168.0.20", cam.Camera.Settings["ca02"]);
                Assert.Equal("255.255.255.0", cam.Camera.Settings["ca03"]);
                Assert.Equal("192.168.0.1", cam.Camera.Settings["cc01"]);
                Assert.Equal(TaskData.EnumTaskStatus.Succeeded, camera.CurrentTask.TaskStatus);
                Assert.True(camera.CurrentTask.Rebooted);
                Assert.Equal(CameraBase.CameraStatusType.Offline, camera.CameraStatus);
                Assert.Equal("192.168.0.20", camera.CamData.IPv4Address);
                Assert.Equal("255.255.255.0", camera.CamData.SubnetMask);
            }
        }

        // the video tab on two cameras in one go, as the basic-setting window sends its values: each model's template holds
        // only its own video form, so the H.264 form's bit rate reaches only the camera of the HWID_79 series and the
        // stream size of the form after NE only the camera of the HWID_201 series; both take the new name and read their
        // value back as the window reads the camera
        [Fact]
        public void BasicSettingSendsEachCameraOnlyItsOwnVideoForm()
        {
            using (var h264 = StartCamera("dh02-0=4"))
            using (var afterNE = StartCamera("hwid=201", "ra00=VB-S805D", "ra02=00:00:5E:00:53:02", "dc22-0=1280x720"))
            {
                var cameras = new[] { h264.CreateCamera(), afterNE.CreateCamera() }.ToDictionary(camera => camera.CamData.MacAddress);
                TaskList.SetTaskForCameraList(TaskData.EnumTaskName.BasicSettingWindow, cameras.Values.ToList());
                var sendData = new AdminDataDictionary(AdminDataDictionary.AdminDataInitCode.BasicSetting).DataDictionary;
                sendData["dh02-0"] = new AdminDataSet { Value = "9", SetFlag = true };
                sendData["dc22-0"] = new AdminDataSet { Value = "1920x1080", SetFlag = true };
                sendData["db01-0"] = new AdminDataSet { Value = "Gate", SetFlag = true };
                new BasicSetting().StartAutoIPSetting(sendData, ref cameras, null);

                Assert.Equal("9", h264.Camera.Settings["dh02-0"]);
                Assert.False(h264.Camera.Settings.ContainsKey("dc22-0"));
                Assert.Equal("1920x1080", afterNE.Camera.Settings["dc22-0"]);
                Assert.False(afterNE.Camera.Settings.ContainsKey("dh02-0"));
                foreach (CameraStandInFixture cam in new[] { h264, afterNE })
                {
                    Assert.Equal("Gate", cam.Camera.Settings["db01-0"]);
                }
                foreach (CameraBase camera in cameras.Values.ToList())
                {
                    CameraBase read = camera;
                    Assert.Equal(TaskData.EnumTaskStatus.Succeeded, camera.CurrentTask.TaskStatus);
                    Assert.True(camera.CamConfig.GetCameraData(ref read, false, null));
                }
                Assert.Equal("9", cameras["00:00:5E:00:53:01"].CamAdminData.DataDictionary["dh02-0"].Value);
                Assert.Equal("1920x1080", cameras["00:00:5E:00:53:02"].CamAdminData.DataDictionary["dc22-0"].Value);
            }
        }

        // detailed settings from a setting file (read and its passwords decoded as DetailSettingSelectSrcWindow does;
        // the file's items are the ones the tree checks) sent as DetailSettingTreeViewWindow sends them; the new
        // administrator password becomes the camera's login
        [Fact]
        public void DetailSettingFromFileSendsTheFilesItems()
        {
            using (var cam = StartCamera())
            {
                var file = new XmlDocument();
                file.LoadXml("<DeviceSettingFile version=\"3.0.0\"><Setting name=\"Camera\">"
                    + "<Admin value=\"Entrance\" id=\"db01-0\"><Data type=\"unicode[32]\" attribute=\"RW---\"/></Admin>"
                    + "<Admin value=\"" + Utils.EncryptString("newpass1") + "\" id=\"aa01\"><Data type=\"pass[16]\" attribute=\"-W---\"/></Admin>"
                    + "</Setting></DeviceSettingFile>");
                var setData = new Dictionary<string, AdminDataSet>();
                XmlFileCtrl.GetXmlAdminData(file, ref setData);
                Assert.True(DetailSetting.DecodingPasswordFromEditCameraDataSet(ref setData));
                foreach (AdminDataSet item in setData.Values)
                {
                    item.SetFlag = true;
                }
                CameraBase camera = cam.CreateCamera();
                StartSetting(camera, TaskData.EnumTaskName.DetailSettingTreeViewWindow, setData);

                Assert.Equal("Entrance", cam.Camera.Settings["db01-0"]);
                Assert.Equal("newpass1", cam.Camera.Password);
                Assert.Equal(TaskData.EnumTaskStatus.Succeeded, camera.CurrentTask.TaskStatus);
                Assert.Equal("Entrance", camera.CamData.CameraName);
                Assert.Equal("newpass1", camera.CamData.Password);
            }
        }

        // the administrator of a camera in factory default (aa05=0), found without a login as CameraSearcher finds
        // it, set as SetAdminUserWindow sets it: it becomes the camera's login and ends the factory default
        [Fact]
        public void SetAdminUserSetsTheAdministratorOfAFactoryDefaultCamera()
        {
            using (var cam = StartCamera("aa05=0"))
            {
                CameraBase camera = cam.CreateCamera();
                camera.CameraStatus = CameraBase.CameraStatusType.FactoryDefault;
                camera.CamData.User = string.Empty;
                camera.CamData.Password = string.Empty;
                var adminData = new AdminDataDictionary(AdminDataDictionary.AdminDataInitCode.AdminSetting);
                adminData.DataDictionary["aa00"].Value = "admin";
                adminData.DataDictionary["aa01"].Value = "secret12";
                adminData.DataDictionary["aa02"].Value = "secret12";
                StartSetting(camera, TaskData.EnumTaskName.SetAdminUserWindow, adminData.DataDictionary);

                Assert.Equal("admin", cam.Camera.UserName);
                Assert.Equal("secret12", cam.Camera.Password);
                Assert.Equal("1", cam.Camera.Settings["aa05"]);
                Assert.Equal(TaskData.EnumTaskStatus.Succeeded, camera.CurrentTask.TaskStatus);
                Assert.Equal("admin", camera.CamData.User);
                Assert.Equal("secret12", camera.CamData.Password);
            }
        }

        // the system log and the SD card's log files, saved under the camera's MAC address
        [Fact]
        public void DownLogSavesTheSystemAndCardLogs()
        {
            using (var cam = StartCamera())
            {
                PutFile(cam, "/var/log/messages", "system log");
                PutFile(cam, "/mnt/card/selnevel002/log/msg", "card log");
                CameraBase camera = cam.CreateCamera();
                string dir = Path.Combine(cam.Camera.DataFolder, "out");
                Assert.True(camera.DownLog(dir));
                Assert.Equal("system log", File.ReadAllText(dir + "\\00-00-5E-00-53-01_B_1.txt"));
                Assert.Equal("card log", File.ReadAllText(dir + "\\00-00-5E-00-53-01_C_0.txt"));
                Assert.False(File.Exists(dir + "\\00-00-5E-00-53-01_B_2.txt"));
            }
        }

        // default settings restored (params_init level 3 on this series) as RestoreCameraToDefaultSetting does; the
        // login stays
        [Fact]
        public void RestoreDefaultSettingResetsTheCameraAndItsEntry()
        {
            using (var cam = StartCamera())
            {
                cam.Camera.Settings["db01-0"] = "Gate";
                cam.Camera.Settings["aa00"] = "admin";
                CameraBase camera = cam.CreateCamera();
                camera.CamData.CameraName = "Gate";
                Assert.Equal(0, camera.ChkAuth());
                Assert.Equal(0, camera.RestoreCameraToDefaultSetting());
                Assert.Equal("Camera", cam.Camera.Settings["db01-0"]);
                Assert.Equal("admin", cam.Camera.Settings["aa00"]);
                Assert.Equal("1", cam.Camera.Settings["aa05"]);
                Assert.Equal("VB-S30D Mk II", camera.CamData.CameraName);
                Assert.Equal(80, camera.CamData.HttpPortNum);
            }
        }

        // factory default (params_init level 2): the camera has no login until its administrator is set again
        // (aa05=0); a wrong password is refused
        [Fact]
        public void RestoreFactoryDefaultResetsTheCameraAndNeedsTheRightPassword()
        {
            using (var cam = StartCamera())
            {
                cam.Camera.Settings["db01-0"] = "Gate";
                CameraBase camera = cam.CreateCamera();
                camera.CamData.Password = "wrong";
                Assert.NotEqual(0, camera.RestoreCameraToFactoryDefaultSetting());
                Assert.Equal("Gate", cam.Camera.Settings["db01-0"]);

                camera.CamData.Password = CameraStandInFixture.Password;
                Assert.Equal(0, camera.RestoreCameraToFactoryDefaultSetting());
                Assert.Equal("Camera", cam.Camera.Settings["db01-0"]);
                Assert.Equal("0", cam.Camera.Settings["aa05"]);
                Assert.Equal(80, camera.CamData.HttpPortNum);
            }
        }

        // reboot as RebootCamera's worker asks it: the reboot helper's request (mode 0) reaches the camera, which
        // answers nothing while it reboots and again after it; a wrong password is refused first
        [Fact]
        public void RebootRebootsTheCamera()
        {
            using (var cam = StartCamera())
            {
                cam.Camera.RebootTime = TimeSpan.FromSeconds(2);
                CameraBase camera = cam.CreateCamera();
                Assert.Equal(0, camera.Reboot(true));
                Assert.Equal(0, camera.ErrorCode);
                Assert.Equal(new[] { "0" }, cam.Camera.RebootRequests);
                Assert.Equal(301, camera.ChkAuth());
                Thread.Sleep(2500);
                Assert.Equal(0, camera.ChkAuth());

                camera.CamData.Password = "wrong";
                Assert.Equal(302, camera.Reboot(true));
                Assert.Equal(CameraBase.CameraStatusType.AuthError, camera.CameraStatus);
            }
        }

        // SD card information, then unmount (mode 0) and mount (mode 1)
        [Fact]
        public void MemoryCardInformationAndUnmount()
        {
            using (var cam = StartCamera())
            {
                cam.Camera.Card["sdcc"] = "2048";
                CameraBase camera = cam.CreateCamera();
                Assert.Equal(0, camera.InformationMemCard());
                Assert.Equal(1002, camera.DetailErrorCode);
                Assert.Equal(2048, camera.DetailCapacity);

                Assert.Equal(0, camera.UnMountMemCard(0));
                Assert.Equal(0, camera.DetailErrorCode);
                Assert.Equal("1", cam.Camera.Card["sdst"]);
                Assert.Equal(0, camera.InformationMemCard());
                Assert.Equal(1001, camera.DetailErrorCode);
            }
        }

        // abnormal detection as a camera in the list starts it (AbnDetectStart): the entries of the camera's event
        // log are listed for the result window, and the camera is marked and shown again in the list
        [Fact]
        public void AbnormalDetectionListsTheCamerasLogEntries()
        {
            using (var cam = StartCamera("hwid=4F"))
            {
                File.WriteAllLines(Path.Combine(cam.Camera.DataFolder, "loginfo.txt"), new[] { "date=2024/05/01 10:00:00", "code=A201", "Fan stopped" });
                CameraBase camera = cam.CreateCamera();
                var listed = new BlockingCollection<CameraBase>();
                camera.SetModifyCameraToList(listed.Add);
                camera.AbnDetectStart();
                CameraBase result;
                Assert.True(listed.TryTake(out result, 20000));
                string[] entries = camera.AbnormalDetectList.Cast<string>().ToArray();
                // a log stream that the camera drops brings no second notice of the entries already listed
                cam.Camera.Dispose();
                CameraBase again;
                Assert.False(listed.TryTake(out again, 3000));
                camera.Cleanup();
                Assert.Same(camera, result);
                Assert.Equal(CameraBase.CameraStatusType.OnlineError, camera.CameraStatus);
                Assert.Equal(new[] { "2024/05/01 10:00:00    (A201) :  Fan stopped" }, entries);
            }
        }

        // a command file (List Num header, command lines, then each PUT line's payload as a 4-byte length and the
        // bytes) with an EXEC of a CGI, a GET saved into a local folder, PUT and PUTH into new folders, a PUTF whose FTP
        // fails but is marked _IGNORE, a DEL and an RMDIR, one result a command; a second run stops at the DEL of the
        // file now gone
        [Fact]
        public void ExecuteRunsTheCommandFile()
        {
            using (var cam = StartCamera())
            {
                PutFile(cam, "/etc/app/a.conf", "old");
                PutFile(cam, "/etc/app/old.conf", "old");
                PutFile(cam, "/tmp/old/x.log", "log");
                string commands = Path.Combine(cam.Camera.DataFolder, "patch.cmd");
                string[] lines = { "EXEC,\"/-wvhttp-01-/info.cgi\"", "GET,\"/etc/app/a.conf\",\"" + cam.Camera.DataFolder + "\"",
                    "PUT,\"C:\\patch\\a.conf\",\"/etc/app\"", "PUTF_IGNORE,\"C:\\patch\\f.conf\",\"/etc/app\"",
                    "PUTH,\"C:\\patch\\b.conf\",\"/etc/new/sub\"", "DEL,\"/etc/app/old.conf\"", "RMDIR,\"/tmp/old\"" };
                using (var file = new BinaryWriter(File.Create(commands)))
                {
                    file.Write(Encoding.ASCII.GetBytes("List Num : " + lines.Length + "\r\n" + string.Join("\r\n", lines) + "\r\n"));
                    foreach (string payload in new[] { "new", "ftp", "B" })
                    {
                        file.Write(payload.Length);
                        file.Write(Encoding.ASCII.GetBytes(payload));
                    }
                }
                CameraBase camera = cam.CreateCamera();
                Assert.Equal(0, camera.Execute(commands));
                Assert.Equal("old", File.ReadAllText(cam.Camera.DataFolder + "\\a.conf"));
                Assert.Equal("new", File.ReadAllText(cam.Camera.FileFolder + "/etc/app/a.conf"));
                Assert.Equal("B", File.ReadAllText(cam.Camera.FileFolder + "/etc/new/sub/b.conf"));
                Assert.False(File.Exists(cam.Camera.FileFolder + "/etc/app/old.conf"));
                Assert.False(Directory.Exists(cam.Camera.FileFolder + "/tmp/old"));
                Assert.Equal(new[] { CmdRetType.retOK, CmdRetType.retOK, CmdRetType.retOK, CmdRetType.NetErr, CmdRetType.retOK, CmdRetType.retOK, CmdRetType.retOK },
                    camera.CmdExecResultList.Select(result => result.ResultType).ToArray());
                Assert.StartsWith("s.hardware.id:=79", camera.CmdExecResultList[0].ResponseData);

                camera.CmdExecResultList.Clear();
                Assert.Equal(304, camera.Execute(commands));
                Assert.Equal(6, camera.CmdExecResultList.Count);
                Assert.Equal(CmdRetType.SentErr, camera.CmdExecResultList[5].ResultType);

                // a command file without commands runs with no result
                File.WriteAllText(commands, "List Num : 0\r\n");
                camera.CmdExecResultList.Clear();
                Assert.Equal(0, camera.Execute(commands));
                Assert.Empty(camera.CmdExecResultList);
            }
        }

        // the files of a folder uploaded into the camera's file system under the chosen path
        [Fact]
        public void FileUploadPutsTheFolderOnTheCamera()
        {
            using (var cam = StartCamera())
            {
                string from = Path.Combine(cam.Camera.DataFolder, "upload");
                Directory.CreateDirectory(Path.Combine(from, "sub"));
                File.WriteAllText(Path.Combine(from, "a.txt"), "A");
                File.WriteAllText(Path.Combine(from, "sub", "b.txt"), "B");
                CameraBase camera = cam.CreateCamera();
                camera.UploadFromFiles = Directory.GetFiles(from, "*", SearchOption.AllDirectories);
                Assert.Equal(0, camera.FileUpload("/mnt/card/app", from));
                Assert.Equal("A", File.ReadAllText(cam.Camera.FileFolder + "/mnt/card/app/a.txt"));
                Assert.Equal("B", File.ReadAllText(cam.Camera.FileFolder + "/mnt/card/app/sub/b.txt"));
            }
        }
    }
}
