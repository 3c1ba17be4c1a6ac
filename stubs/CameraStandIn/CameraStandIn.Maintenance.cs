// Reboot, image service, event log and factory default of the camera stand-in (a stand-in for a network camera, see
// CameraStandIn.cs). The reboot helper's stand-in (stubs/native/SendReboot.c) reaches it in a wire format of the two
// stand-ins' own, not the real helper's: GET /-sendreboot-?mode=<mode> with the user and password (Basic), answered
// 200 when taken, 401 for a wrong login, 404 for a mode it does not know. Mode 4 stops the image service (image.cgi
// answers 404) until the next reboot; 0, 2 and 6 reboot the camera, and so does a firmware upload with fwupdate=yes.
// While it reboots (RebootTime) the camera answers no request; after it, it has no sessions, its image service runs,
// and it has installed what was uploaded before: a firmware (its version field, "x.y.z build F" at byte 144, becomes
// ra01/ra13, or FONTS_VERSION/FONTS_BUILD when it has no F) and a mobile viewer (its first line, mobile_id=<build>).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Selnevel.Stubs
{
    public partial class CameraStandIn
    {
        /// <summary>Where the firmware is uploaded (FileData path, or ?filetype=netcam) and where the mobile viewer is.</summary>
        private static readonly string[] FirmwareFiles = { "tmp/netcam_fw.0000", "tmp/ex/netcam_fw.0000", "filetype/netcam" };
        private static readonly string[] MobileViewerFiles = { "filetype/mobileviewer", "mnt_flash/ftp/local/mobile.squashfs" };
        /// <summary>The RAM folder that the camera has after every start (the uploads delete it first).</summary>
        private const string RamFolder = "tmp/video";
        /// <summary>Setting ids of the login, which params_init.cgi level=3 keeps.</summary>
        private static readonly string[] LoginKeys = { "aa00", "aa01", "aa05" };
        private readonly ManualResetEvent stopped = new ManualResetEvent(false);
        private DateTime rebootEnd;
        private bool rebooting;

        /// <summary>How long a reboot keeps the camera from answering.</summary>
        public TimeSpan RebootTime { get; set; } = TimeSpan.FromSeconds(3);
        /// <summary>The modes of the reboot helper's requests taken, in order.</summary>
        public List<string> RebootRequests { get; } = new List<string>();
        /// <summary>True from a stop request (mode 4) until the next reboot.</summary>
        public bool ImageServiceStopped { get; private set; }

        /// <summary>The requests that Serve leaves to this part: while the camera reboots, every one (the connection closes
        /// unanswered); the event log stream, which is written as it goes. True when the request was handled here.</summary>
        private bool Intercept(Request request, Stream stream)
        {
            string log;
            int timeout;
            lock (sync)
            {
                if (rebooting && DateTime.Now < rebootEnd)
                {
                    return true;
                }
                if (rebooting)
                {
                    FinishReboot();
                }
                if (request.Path != "/-wvlog-/loginfo.cgi" || !IsAuthorized(request))
                {
                    return false;
                }
                string file = Path.Combine(DataFolder, "loginfo.txt");
                log = File.Exists(file) ? string.Concat(File.ReadAllLines(file).Where(line => line.Length > 0).Select(line => line + "\r\n")) : string.Empty;
                int.TryParse(request["timeout"], out timeout);
            }
            StreamLog(stream, log, Math.Max(timeout, 1));
            return true;
        }

        /// <summary>loginfo.cgi?type=stream: the log's entries (date=, code= and message lines) as the first part, then a
        /// timestamp part each timeout seconds, until the client goes or the stand-in stops.</summary>
        private void StreamLog(Stream stream, string log, int timeout)
        {
            Write(stream, "HTTP/1.1 200 OK\r\nServer: " + ServerName + "\r\nContent-Type: multipart/x-mixed-replace;boundary=boundary\r\nConnection: close\r\n\r\n");
            if (log.Length > 0)
            {
                WritePart(stream, log);
            }
            while (!stopped.WaitOne(timeout * 1000))
            {
                WritePart(stream, "timestamp=" + DateTimeOffset.UtcNow.ToUnixTimeSeconds() + "\n");
            }
        }

        /// <summary>A part of the stream; the next part's boundary line follows its body directly.</summary>
        private static void WritePart(Stream stream, string body)
        {
            Write(stream, "--boundary\r\nContent-Type: text/plain\r\nContent-Length: " + Encoding.UTF8.GetByteCount(body) + "\r\n\r\n" + body);
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        /// <summary>The reboot helper's request.</summary>
        private Reply RebootRequest(Request request)
        {
            string mode = request["mode"];
            if (!new[] { "0", "2", "4", "6" }.Contains(mode))
            {
                return Status(404);
            }
            RebootRequests.Add(mode);
            if (mode == "4")
            {
                ImageServiceStopped = true;
            }
            else
            {
                Reboot();
            }
            return Text(string.Empty);
        }

        private void Reboot()
        {
            rebooting = true;
            rebootEnd = DateTime.Now + RebootTime;
        }

        private void FinishReboot()
        {
            rebooting = false;
            Sessions.Clear();
            LockedSession = null;
            ImageServiceStopped = false;
            Directory.CreateDirectory(Path.Combine(FileFolder, RamFolder));
            foreach (string file in FirmwareFiles.Select(name => Path.Combine(FileFolder, name)).Where(File.Exists))
            {
                byte[] data = File.ReadAllBytes(file);
                string[] version = Encoding.ASCII.GetString(data, Math.Min(144, data.Length), Math.Max(0, Math.Min(16, data.Length - 144))).Split('\0')[0].Split(' ');
                if (version.Length == 3 && version[2].Contains("F"))
                {
                    Settings["ra01"] = "Ver. " + version[0];
                    Settings["ra13"] = version[1];
                    if (Versions.ContainsKey("FIRM_VERSION"))
                    {
                        Versions["FIRM_VERSION"] = version[0];
                    }
                }
                else if (version.Length == 3)
                {
                    Versions["FONTS_VERSION"] = version[0];
                    Versions["FONTS_BUILD"] = version[1];
                }
                File.Delete(file);
            }
            foreach (string file in MobileViewerFiles.Select(name => Path.Combine(FileFolder, name)).Where(File.Exists))
            {
                string first = File.ReadLines(file).FirstOrDefault() ?? string.Empty;
                if (first.StartsWith("mobile_id="))
                {
                    Versions["mobile_id"] = first.Substring("mobile_id=".Length);
                }
            }
            Save(Settings, "settings.txt");
            Save(Versions, "versions.txt");
        }

        /// <summary>params_init.cgi: level=2 returns the camera to factory default (no login, aa05=0); level=3 resets the
        /// settings and keeps the login.</summary>
        private Reply ParamsInit(Request request)
        {
            var keep = request["level"] == "2" ? new Dictionary<string, string> { { "aa05", "0" } }
                : Settings.Where(item => LoginKeys.Contains(item.Key)).ToDictionary(item => item.Key, item => item.Value);
            ResetSettings(Defaults);
            foreach (var item in keep)
            {
                Settings[item.Key] = item.Value;
            }
            Save(Settings, "settings.txt");
            return Text("I000\n");
        }
    }
}
