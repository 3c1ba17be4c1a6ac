// Starts the camera stand-in (stubs/CameraStandIn, a stand-in for a network camera) in-process on 127.0.0.1 and a
// free port, over a fresh data folder; its state (Settings, Types, Card, Versions, SD recordings, files) stays open
// to the test through Camera.
using System;
using System.IO;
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

        public void Dispose()
        {
            Camera.Dispose();
            Directory.Delete(Camera.DataFolder, true);
        }
    }
}
