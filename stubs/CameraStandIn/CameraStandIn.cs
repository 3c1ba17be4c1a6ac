// Stand-in for a network camera, which is a device and is not rebuilt: a small HTTP server on 127.0.0.1 that answers,
// from its own state, the camera commands that 002, 003 and 004 send (admin/-set-, -wvhttp-01-, -wvdata-, cgi-bin),
// for one user and password by Digest or Basic authentication (none while in factory default, aa05=0); the reboot
// helper's stand-in reaches it in a wire format of their own (CameraStandIn.Maintenance.cs). Its state lives in a
// data folder:
//   settings.txt  id=value admin settings (hwid, ra00 model, ra01 firmware, ra02 MAC, ca02 address, bc00 GMT offset …)
//   types.txt     id=type admin types (answered to tl=); defaults.txt id=value (pt=7, params_init; else settings at start)
//   card.txt      SD-card state: sdst, sdac, sdmi, sddr, sdcc (capacity MB), wp (1 = write-protected)
//   versions.txt  key=value lines answered by fautils (e.g. FIRM_VERSION, FONTS_VERSION, FONTS_BUILD, mobile_id)
//   image.jpg     the picture answered by image.cgi
//   loginfo.txt   the event log answered by -wvlog-/loginfo.cgi: entries of a date=, a code= and a message line
//   sd/           the recordings on the card, one file each: <ID>_<codec>_<yyyyMMddHHmmss>_<0|1 DST>.<ext>
//   files/        the camera's file system seen through -wvdata-/FileList, FileData, FileDelete, FileAttrib; its RAM
//                 folder tmp/video is made at start and after each reboot
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Selnevel.Stubs
{
    /// <summary>
    /// A recording on the stand-in camera's SD card.
    /// </summary>
    public class Recording
    {
        public string ID { get; set; }
        public string Codec { get; set; }
        public string Time { get; set; }
        public bool Dst { get; set; }
        public string FilePath { get; set; }

        /// <summary>The list line: &lt;ID&gt; &lt;codec&gt; &lt;yyyyMMddHHmmss&gt; &lt;0|1&gt;</summary>
        public string Entry { get { return ID + " " + Codec + " " + Time + " " + (Dst ? "1" : "0"); } }
    }

    /// <summary>
    /// The camera stand-in: state, HTTP server and authentication.
    /// </summary>
    public partial class CameraStandIn : IDisposable
    {
        private const string Realm = "camera";
        /// <summary>The camera's Server header, sent with every reply (401 included).</summary>
        private const string ServerName = "VB";
        private readonly string nonce = Guid.NewGuid().ToString("N");
        private readonly object sync = new object();
        private TcpListener listener;

        public string UserName { get; private set; }
        public string Password { get; private set; }
        public int Port { get; private set; }
        /// <summary>"127.0.0.1:&lt;port&gt;", the HostName a ConnectionData needs.</summary>
        public string HostName { get { return "127.0.0.1:" + Port; } }
        public string DataFolder { get; private set; }
        public string SdFolder { get { return Path.Combine(DataFolder, "sd"); } }
        public string FileFolder { get { return Path.Combine(DataFolder, "files"); } }

        public Dictionary<string, string> Settings { get; private set; }
        public Dictionary<string, string> Types { get; private set; }
        public Dictionary<string, string> Defaults { get; private set; }
        public Dictionary<string, string> Card { get; private set; }
        public Dictionary<string, string> Versions { get; private set; }
        /// <summary>Open WV-HTTP sessions (open.cgi) and the one holding the exmem lock.</summary>
        public HashSet<string> Sessions { get; private set; }
        public string LockedSession { get; private set; }

        public CameraStandIn(string dataFolder, string userName, string password)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            UserName = userName;
            Password = password;
            Directory.CreateDirectory(SdFolder);
            Directory.CreateDirectory(Path.Combine(FileFolder, RamFolder));
            Settings = Load("settings.txt");
            Types = Load("types.txt");
            Defaults = File.Exists(Path.Combine(DataFolder, "defaults.txt")) ? Load("defaults.txt") : new Dictionary<string, string>(Settings);
            Card = new Dictionary<string, string> { { "sdst", "2" }, { "sdac", "0" }, { "sdmi", "000000" }, { "sddr", "000000" }, { "sdcc", "1024" }, { "wp", "0" } };
            foreach (var item in Load("card.txt"))
            {
                Card[item.Key] = item.Value;
            }
            Versions = Load("versions.txt");
            Sessions = new HashSet<string>();
        }

        /// <summary>Starts listening on 127.0.0.1 and the given port (0: a free one, see Port).</summary>
        public void Start(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            if (listener != null)
            {
                listener.Stop();
            }
            if (discovery != null)
            {
                discovery.Close();
            }
            stopped.Set();
        }

        /// <summary>Puts a recording on the SD card; returns its file.</summary>
        public string AddRecording(string id, string codec, DateTime time, bool dst, byte[] data)
        {
            string file = Path.Combine(SdFolder, id + "_" + codec + "_" + time.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + "_" + (dst ? "1" : "0") + (codec == "JPEG" ? ".jpg" : ".mov"));
            File.WriteAllBytes(file, data);
            return file;
        }

        /// <summary>The recordings the camera sees: none unless the card is mounted (sdst 2); by time, then ID.</summary>
        public List<Recording> Recordings()
        {
            var list = new List<Recording>();
            if (Card["sdst"] == "2")
            {
                foreach (string file in Directory.GetFiles(SdFolder))
                {
                    string[] parts = Path.GetFileNameWithoutExtension(file).Split('_');
                    if (parts.Length == 4)
                    {
                        list.Add(new Recording { ID = parts[0], Codec = parts[1], Time = parts[2], Dst = parts[3] == "1", FilePath = file });
                    }
                }
            }
            return list.OrderBy(r => r.Time).ThenBy(r => r.ID).ToList();
        }

        private Dictionary<string, string> Load(string name)
        {
            string file = Path.Combine(DataFolder, name);
            return File.Exists(file) ? Parse(File.ReadAllLines(file)) : new Dictionary<string, string>();
        }

        private void Save(Dictionary<string, string> values, string name)
        {
            File.WriteAllLines(Path.Combine(DataFolder, name), values.Select(item => item.Key + "=" + item.Value));
        }

        #region HTTP

        private class Request
        {
            public string Method;
            public string Path;
            public List<KeyValuePair<string, string>> Query = new List<KeyValuePair<string, string>>();
            public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public byte[] Body;

            /// <summary>The first raw value of a query key, or null.</summary>
            public string this[string key]
            {
                get { return Query.Where(item => item.Key == key).Select(item => item.Value).FirstOrDefault(); }
            }

            public string Header(string name)
            {
                string value;
                return Headers.TryGetValue(name, out value) ? value : null;
            }
        }

        private class Reply
        {
            public int Status = 200;
            public string ContentType = "text/plain";
            public byte[] Body = new byte[0];
            public List<string> Headers = new List<string>();
        }

        private static Reply Text(string text)
        {
            return new Reply { Body = Encoding.UTF8.GetBytes(text) };
        }

        private static Reply Status(int status)
        {
            return new Reply { Status = status };
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(state => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    Request request = ReadRequest(stream);
                    if (request == null || Intercept(request, stream))
                    {
                        return;
                    }
                    Reply reply;
                    lock (sync)
                    {
                        reply = IsAuthorized(request) ? Dispatch(request) : Unauthorized();
                    }
                    var head = new StringBuilder("HTTP/1.1 " + reply.Status + " " + (HttpStatusCode)reply.Status + "\r\n");
                    head.Append("Server: " + ServerName + "\r\n");
                    head.Append("Content-Type: " + reply.ContentType + "\r\nContent-Length: " + reply.Body.Length + "\r\nConnection: close\r\n");
                    foreach (string header in reply.Headers)
                    {
                        head.Append(header + "\r\n");
                    }
                    byte[] bytes = Encoding.ASCII.GetBytes(head.Append("\r\n").ToString());
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Write(reply.Body, 0, reply.Body.Length);
                }
                catch (Exception)
                {
                    // the client went away, or the request failed (e.g. FileDelete of a full folder): the connection closes
                }
            }
        }

        private static Request ReadRequest(Stream stream)
        {
            string[] line = ReadLine(stream).Split(' ');
            if (line.Length < 2)
            {
                return null;
            }
            var request = new Request { Method = line[0] };
            int query = line[1].IndexOf('?');
            request.Path = Uri.UnescapeDataString(query < 0 ? line[1] : line[1].Substring(0, query));
            if (query >= 0)
            {
                foreach (string item in line[1].Substring(query + 1).Split('&').Where(item => item.Length > 0))
                {
                    int index = item.IndexOf('=');
                    request.Query.Add(new KeyValuePair<string, string>(index < 0 ? item : item.Substring(0, index), index < 0 ? string.Empty : item.Substring(index + 1)));
                }
            }
            string header;
            while ((header = ReadLine(stream)).Length > 0)
            {
                int index = header.IndexOf(':');
                if (index > 0)
                {
                    request.Headers[header.Substring(0, index).Trim()] = header.Substring(index + 1).Trim();
                }
            }
            if ((request.Header("Expect") ?? string.Empty).Contains("100-continue"))
            {
                byte[] proceed = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                stream.Write(proceed, 0, proceed.Length);
            }
            int length;
            int.TryParse(request.Header("Content-Length"), out length);
            request.Body = new byte[length];
            for (int read = 0, count; read < length; read += count)
            {
                if ((count = stream.Read(request.Body, read, length - read)) == 0)
                {
                    return null;
                }
            }
            return request;
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r')
                {
                    line.Append((char)b);
                }
            }
            return line.ToString();
        }

        /// <summary>Decodes a query value (%XX and '+').</summary>
        private static string Unescape(string value)
        {
            return Uri.UnescapeDataString((value ?? string.Empty).Replace('+', ' '));
        }

        #endregion

        #region Authentication

        private Reply Unauthorized()
        {
            var reply = Status(401);
            reply.Headers.Add("WWW-Authenticate: Digest realm=\"" + Realm + "\", nonce=\"" + nonce + "\", qop=\"auth\", algorithm=MD5");
            reply.Headers.Add("WWW-Authenticate: Basic realm=\"" + Realm + "\"");
            return reply;
        }

        private bool IsAuthorized(Request request)
        {
            if (Value(Settings, "aa05") == "0")
            {
                return true;   // a camera in factory default has no login yet
            }
            string authorization = request.Header("Authorization") ?? string.Empty;
            try
            {
                if (authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                {
                    return Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim())) == UserName + ":" + Password;
                }
                if (authorization.StartsWith("Digest ", StringComparison.OrdinalIgnoreCase))
                {
                    var digest = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (Match match in Regex.Matches(authorization.Substring(7), "(\\w+)=(?:\"([^\"]*)\"|([^,\\s]*))"))
                    {
                        digest[match.Groups[1].Value] = match.Groups[2].Success ? match.Groups[2].Value : match.Groups[3].Value;
                    }
                    string ha1 = Md5(UserName + ":" + Realm + ":" + Password);
                    string ha2 = Md5(request.Method + ":" + digest["uri"]);
                    string expected = digest.ContainsKey("qop")
                        ? Md5(ha1 + ":" + nonce + ":" + digest["nc"] + ":" + digest["cnonce"] + ":" + digest["qop"] + ":" + ha2)
                        : Md5(ha1 + ":" + nonce + ":" + ha2);
                    return digest["username"] == UserName && digest["nonce"] == nonce && digest["response"] == expected;
                }
            }
            catch (Exception)
            {
                // a malformed Authorization header is refused like a wrong one
            }
            return false;
        }

        private static string Md5(string text)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }

        #endregion
    }
}
