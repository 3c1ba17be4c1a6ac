// Starts the camera stand-in (stubs/CameraStandIn, a stand-in for a network camera) in-process on 127.0.0.1 and a
// free port, over a fresh data folder; its state (Settings, Types, Card, Versions, SD recordings, files) stays open
// to the test through Camera.
using System;
using System.IO;
using System.Net;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.CameraConfiguration.Tools;
using Selnevel.Common.NetWork;
using Selnevel.Stubs;

namespace Selnevel.Tests
{
    public sealed class CameraStandInFixture : IDisposable
    {
        public const string User = "root";
        public const string Password = "camera";

        public CameraStandIn Camera { get; private set; }

        /// <summary>Starts a camera whose settings are the given "id=value" lines.</summary>
        public static CameraStandInFixture Start(params string[] settings)
        {
            // as the camera manager sets it at start (001 App): more HTTP connections to one camera than the default 2
            ServicePointManager.DefaultConnectionLimit = 16;
            string folder = Path.Combine(Path.GetTempPath(), "camera-standin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, "settings.txt"), settings);
            var fixture = new CameraStandInFixture { Camera = new CameraStandIn(folder, User, Password) };
            fixture.Camera.Start();
            return fixture;
        }

        /// <summary>The camera's connection as a user enters it: host 127.0.0.1:&lt;port&gt;, user and password.</summary>
        public ConnectionData Connection
        {
            get { return new ConnectionData((ConnectionData)null) { HostName = Camera.HostName, UserName = User, Password = Password }; }
        }

        /// <summary>A camera made as the program makes it (CameraFactory, for the HWID and firmware the stand-in reports),
        /// with the admin items of the setting template shipped for its model, found at the stand-in (MAC address, IPv4
        /// address, HTTP port) and entered with its user and password.</summary>
        public CameraBase CreateCamera()
        {
            CameraBase camera = CameraMgrProc.CameraMgrProc.CamFactory.CreateCameraInstance(
                Convert.ToInt32(Camera.Settings["hwid"], 16), Camera.Settings["ra01"].Replace("Ver. ", string.Empty));
            // the program looks for it in AppDomain.CurrentDomain.BaseDirectory + @"xml\", which under Mono finds nothing
            // ("\" is no separator there, and the tests' base directory has no trailing one): the same call gets it by path
            XmlFileCtrl.GetXmlAllBasicData(camera, ref camera.CamAdminData.DataDictionary, null, TemplatePath(camera.CamData.HWID));
            camera.CamData.MacAddress = Camera.Settings["ra02"];
            camera.CamData.IPv4Address = "127.0.0.1";
            camera.CamData.HttpPortNum = Camera.Port;
            camera.CamData.User = User;
            camera.CamData.Password = Password;
            return camera;
        }

        /// <summary>The setting template shipped for a model (003_SelnevelCameraMgrProc/xml/setting.targets).</summary>
        public static string TemplatePath(int hwid)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "xml", "setting_" + hwid.ToString("X2") + ".xml");
        }

        public void Dispose()
        {
            Camera.Dispose();
            Directory.Delete(Camera.DataFolder, true);
        }
    }
}
