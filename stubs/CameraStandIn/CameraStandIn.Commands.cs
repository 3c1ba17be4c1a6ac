// Commands of the camera stand-in (a stand-in for a network camera, see CameraStandIn.cs). Each answers from the
// stand-in's state, in the form that the project's parsers read (002 NetWork, 003 Camera, 004 Network).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Selnevel.Stubs
{
    public partial class CameraStandIn
    {
        /// <summary>admin/-set- query keys that are no setting ids.</summary>
        private static readonly string[] AdminKeys = { "pt", "pa", "el", "tl", "id", "em", "lg" };
        /// <summary>Setting ids whose change needs a reboot: wired and wireless network, ports.</summary>
        private static readonly string[] NetworkPrefixes = { "ca", "cc", "ch", "ia" };
        /// <summary>Values set in the open admin transaction, saved by pt=4.</summary>
        private readonly Dictionary<string, string> pending = new Dictionary<string, string>();

        private Reply Dispatch(Request request)
        {
            switch (request.Path)
            {
                case "/admin/-set-":
                    return AdminSet(request);
                case "/-wvhttp-01-/info.cgi":
                    return Text("s.hardware.id:=" + Value(Settings, "hwid") + "\nf.sd:=" + (Card["sdst"] != "2" ? 0 : Card["wp"] == "1" ? 2 : 1) + "\n");
                case "/-wvhttp-01-/open.cgi":
                    string session = Guid.NewGuid().ToString("N").Substring(0, 16);
                    Sessions.Add(session);
                    return Text("s:=" + session + "\n");
                case "/-wvhttp-01-/close.cgi":
                    Sessions.Remove(request["s"]);
                    LockedSession = LockedSession == request["s"] ? null : LockedSession;
                    return Text(string.Empty);
                case "/-wvhttp-01-/session.cgi":
                    return Sessions.Contains(request["s"]) ? Text(string.Empty) : SessionGone();
                case "/-wvhttp-01-/access.cgi":
                    return Text("c.count==" + Sessions.Count + "\n" + string.Concat(Sessions.Select((s, i) => "c." + i + ".s==" + s + "\n")));
                case "/-wvhttp-01-/image.cgi":
                    return ImageServiceStopped ? Status(404) : FileReply(Path.Combine(DataFolder, "image.jpg"), "image/jpeg");
                case "/-wvhttp-01-/exmem.cgi":
                    return Exmem(request);
                case "/-wvdata-/ExFileList":
                    return Text(string.Concat(Select(request).Select(r => r.Entry + "\n")));
                case "/-wvdata-/ExFileData":
                    return ExFileData(request);
                case "/-wvdata-/ExFileDelete":
                    if (Card["wp"] == "1")
                    {
                        return Status(403);
                    }
                    Select(request).ToList().ForEach(r => File.Delete(r.FilePath));
                    return Text(string.Empty);
                case "/-wvdata-/FileList":
                case "/-wvdata-/FileData":
                case "/-wvdata-/FileDelete":
                case "/-wvdata-/FileAttrib":
                    return FileCommand(request);
                case "/cgi-bin/cardctrl":
                    return CardCtrl(request);
                case "/cgi-bin/fautils":
                    return Text(string.Concat(Versions.Select(v => v.Key + "=" + v.Value + (request["getappver"] != null ? "\r\n" : "\n"))));
                case "/cgi-bin/params_init.cgi":
                    return ParamsInit(request);
                case "/cgi-bin/params_backup.cgi":
                    return new Reply { ContentType = "application/octet-stream", Body = Encoding.UTF8.GetBytes(string.Concat(Settings.Select(s => s.Key + "=" + s.Value + "\n"))) };
                case "/cgi-bin/params_restore.cgi":
                    return Restore(request);
                case "/-sendreboot-":
                    return RebootRequest(request);
                case "/cgi-bin/appfs":
                case "/cgi-bin/addonfs":
                    return Text(string.Empty);
                default:
                    return Status(404);
            }
        }

        private static string Value(Dictionary<string, string> values, string key)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : string.Empty;
        }

        private static Dictionary<string, string> Parse(IEnumerable<string> lines)
        {
            var values = new Dictionary<string, string>();
            foreach (string line in lines)
            {
                int index = line.IndexOf('=');
                if (index > 0)
                {
                    values[line.Substring(0, index)] = line.Substring(index + 1);
                }
            }
            return values;
        }

        private static Reply SessionGone()
        {
            Reply reply = Text(string.Empty);
            reply.Headers.Add("Livescope-Status: 501");
            return reply;
        }

        private static Reply FileReply(string path, string contentType)
        {
            return File.Exists(path) ? new Reply { ContentType = contentType, Body = File.ReadAllBytes(path) } : Status(404);
        }

        #region admin/-set-, params

        private Reply AdminSet(Request request)
        {
            string pt = request["pt"];
            if (pt == "1" || pt == "5")
            {
                pending.Clear();
            }
            var errors = new List<string>();
            foreach (var item in request.Query.Where(item => !AdminKeys.Contains(item.Key)))
            {
                if (!Settings.ContainsKey(item.Key) || Value(Types, item.Key) == "const")
                {
                    errors.Add(item.Key);
                }
                else
                {
                    pending[item.Key] = Unescape(item.Value);
                }
            }
            var reply = new StringBuilder("Status=" + (errors.Count == 0 ? "0" : "2") + "\n");
            if (errors.Count > 0)
            {
                reply.Append("SettingError=" + string.Join(",", errors) + "\n");
            }
            else if (pt == "4")
            {
                bool reboot = pending.Any(item => NetworkPrefixes.Any(item.Key.StartsWith) && Settings[item.Key] != item.Value);
                // the administrator (aa00) and its password (aa01) are the login from now on
                UserName = pending.ContainsKey("aa00") ? pending["aa00"] : UserName;
                Password = pending.ContainsKey("aa01") ? pending["aa01"] : Password;
                if (pending.ContainsKey("aa01"))
                {
                    pending["aa05"] = "1";   // a password set ends the factory default
                }
                foreach (var item in pending)
                {
                    Settings[item.Key] = item.Value;
                }
                pending.Clear();
                Save(Settings, "settings.txt");
                reply.Append(reboot ? "reboot=1\n" : string.Empty);
            }
            else if (pt == "7")
            {
                ResetSettings(Defaults);
            }
            string el = Unescape(string.Join(",", request.Query.Where(item => item.Key == "el").Select(item => item.Value)));
            foreach (string id in el == "*" ? Settings.Keys.ToArray() : el.Split(','))
            {
                reply.Append(Settings.ContainsKey(id) ? "Val" + id + "=" + Uri.EscapeDataString(Settings[id]).Replace("%20", "+") + "\n" : string.Empty);
            }
            string tl = Unescape(request["tl"]);
            foreach (string id in tl == "*" ? Types.Keys.ToArray() : tl.Split(','))
            {
                reply.Append(Types.ContainsKey(id) ? "Typ" + id + "=" + Types[id] + "\n" : string.Empty);
            }
            return Text(reply.ToString());
        }

        private void ResetSettings(Dictionary<string, string> values)
        {
            var copy = new Dictionary<string, string>(values);
            Settings.Clear();
            foreach (var item in copy)
            {
                Settings[item.Key] = item.Value;
            }
            pending.Clear();
            Save(Settings, "settings.txt");
        }

        /// <summary>params_restore.cgi: the part named "restore" of a multipart/form-data POST is a params_backup.cgi stream.</summary>
        private Reply Restore(Request request)
        {
            string body = Encoding.GetEncoding(28591).GetString(request.Body);   // Latin-1: one char a byte
            string boundary = "\r\n--" + (request.Header("Content-Type") ?? string.Empty).Split(new[] { "boundary=" }, StringSplitOptions.None).Last();
            int start = body.IndexOf("name=\"restore\"");
            start = start < 0 ? -1 : body.IndexOf("\r\n\r\n", start);
            int end = start < 0 ? -1 : body.IndexOf(boundary, start);
            if (end < 0)
            {
                return Text("B112\n");
            }
            var backup = Parse(Encoding.UTF8.GetString(request.Body, start + 4, end - start - 4).Split('\n'));
            if (Value(backup, "hwid") != Value(Settings, "hwid"))
            {
                return Text("B111\n");
            }
            if (Value(backup, "ra01") != Value(Settings, "ra01"))
            {
                return Text("B115\n");
            }
            ResetSettings(backup);
            return Text("B000\n");
        }

        #endregion

        #region SD card

        private Reply CardCtrl(Request request)
        {
            string mode = request["m"];
            if (mode != null)
            {
                if (Card["sdst"] == "0")
                {
                    return Text("M103\n");
                }
                Card["sdst"] = mode == "1" ? "2" : "1";
                Save(Card, "card.txt");
                return Text("M000\n");
            }
            long used = Directory.GetFiles(SdFolder).Sum(file => new FileInfo(file).Length) / (1024 * 1024);
            return Text("sdst " + Card["sdst"] + "\nsdac " + Card["sdac"] + "\nsdmi " + Card["sdmi"] + "\nsddr " + Card["sddr"]
                + "\nsdcc " + long.Parse(Card["sdcc"]).ToString("D10") + "\nsduc " + used.ToString("D10") + "\n");
        }

        /// <summary>The recordings named by ID=&lt;id&gt;[:&lt;id&gt;…], or else by type=&lt;letter&gt; and date=[from]:[to].</summary>
        private IEnumerable<Recording> Select(Request request)
        {
            string ids = request["ID"];
            return ids != null ? Recordings().Where(r => ids.Split(':').Contains(r.ID)) : Select(request["type"], request["date"]);
        }

        private IEnumerable<Recording> Select(string type, string date)
        {
            string[] span = (date ?? ":").Split(':');
            return Recordings().Where(r => (type == null || r.ID.StartsWith(type))
                && (span[0].Length == 0 || string.CompareOrdinal(r.Time, span[0]) >= 0)
                && (span.Length < 2 || span[1].Length == 0 || string.CompareOrdinal(r.Time, span[1]) <= 0));
        }

        private static string MediaType(Recording recording)
        {
            return recording.Codec == "JPEG" ? "image/jpeg" : "application/octet_stream";
        }

        /// <summary>One recording as the body; several as multipart/x-mixed-replace parts closed by --boundary--.</summary>
        private Reply ExFileData(Request request)
        {
            List<Recording> recordings = Select(request).ToList();
            if (recordings.Count == 0)
            {
                return Status(404);
            }
            if (recordings.Count == 1)
            {
                return FileReply(recordings[0].FilePath, MediaType(recordings[0]));
            }
            string boundary = Guid.NewGuid().ToString("N");
            var body = new MemoryStream();
            foreach (Recording recording in recordings)
            {
                byte[] data = File.ReadAllBytes(recording.FilePath);
                byte[] head = Encoding.ASCII.GetBytes("--" + boundary + "\r\nContent-Type: " + MediaType(recording) + "\r\nContent-Length: " + data.Length + "\r\n\r\n");
                body.Write(head, 0, head.Length);
                body.Write(data, 0, data.Length);
                body.Write(new byte[] { 13, 10 }, 0, 2);
            }
            byte[] close = Encoding.ASCII.GetBytes("--" + boundary + "--\r\n");
            body.Write(close, 0, close.Length);
            return new Reply { ContentType = "multipart/x-mixed-replace;boundary=" + boundary, Body = body.ToArray() };
        }

        /// <summary>exmem.cgi: lock/unlock/ack for the session, enum/data/rpdel over the card; answers result=&lt;code&gt;.</summary>
        private Reply Exmem(Request request)
        {
            string session = request["s"];
            if (!Sessions.Contains(session))
            {
                return SessionGone();
            }
            string command = request["command"];
            if (command == "lock" && LockedSession != null && LockedSession != session)
            {
                return Text("result=201\n");
            }
            if (command == "lock" || command == "unlock")
            {
                LockedSession = command == "lock" ? session : LockedSession == session ? null : LockedSession;
            }
            else if (command != "ack")
            {
                if (Card["sdst"] != "2")
                {
                    return Text("result=" + (Card["sdst"] == "0" ? "304" : "310") + "\n");
                }
                if (command == "enum")
                {
                    return Text("result=100\n" + string.Concat(Select(null, request["date"]).Select(r => r.Entry + "\n")));
                }
                if (command == "data")
                {
                    Recording recording = Recordings().FirstOrDefault(r => r.ID == request["iid"]);
                    return recording == null ? Text("result=410\n") : recording.Codec != "JPEG" ? Text("result=321\n") : FileReply(recording.FilePath, "image/jpeg");
                }
                if (command != "rpdel")
                {
                    return Status(404);
                }
                if (Card["wp"] == "1")
                {
                    return Text("result=308\n");
                }
                var deleted = request["type"] == "iid" ? Recordings().Where(r => r.ID == request["iid"]) : Select(null, request["date"]);
                deleted.ToList().ForEach(r => File.Delete(r.FilePath));
            }
            return Text("result=100\n");
        }

        #endregion

        #region File store

        /// <summary>FileList/FileData/FileDelete/FileAttrib over files/; ?filetype=T[&amp;kind=K] stands for files/filetype/T[/K].</summary>
        private Reply FileCommand(Request request)
        {
            string filetype = request["filetype"];
            string[] parts = (filetype != null ? "filetype/" + filetype + "/" + request["kind"] : Unescape(request["path"])).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Contains(".."))
            {
                return Status(403);
            }
            string path = Path.Combine(new[] { FileFolder }.Concat(parts).ToArray());
            switch (request.Path)
            {
                case "/-wvdata-/FileData":
                    if (request.Method == "GET")
                    {
                        return FileReply(path, "application/octet-stream");
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllBytes(path, request.Body);
                    if (request["fwupdate"] == "yes")
                    {
                        Reboot();   // the camera installs the firmware at its reboot
                    }
                    return Text(Entry(new FileInfo(path)));
                case "/-wvdata-/FileList":
                    if (Directory.Exists(path))
                    {
                        return Text(string.Concat(new DirectoryInfo(path).GetFileSystemInfos().OrderBy(f => f.Name).Select(Entry)));
                    }
                    return File.Exists(path) ? Text(Entry(new FileInfo(path))) : Status(404);
                case "/-wvdata-/FileDelete":
                    if (Directory.Exists(path))
                    {
                        Directory.Delete(path, request["recursive"] == "yes");
                    }
                    else if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                    else
                    {
                        return Status(404);
                    }
                    return Text(string.Empty);
                default:
                    // FileAttrib: create=yes makes the directory; access/owner/group only need the file to be there
                    if (request["create"] == "yes")
                    {
                        Directory.CreateDirectory(path);
                    }
                    return Directory.Exists(path) ? Text(Entry(new DirectoryInfo(path))) : File.Exists(path) ? Text(Entry(new FileInfo(path))) : Status(404);
            }
        }

        /// <summary>A FileList line: &lt;mode&gt; &lt;size&gt; &lt;MMM dd HH:mm:ss yyyy&gt; &lt;name&gt;, ended by CRLF.</summary>
        private static string Entry(FileSystemInfo info)
        {
            var file = info as FileInfo;
            return (file == null ? "drwxrwxrwx 0 " : "-rwxrwxrwx " + file.Length + " ")
                + info.LastWriteTime.ToString("MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture) + " " + info.Name + "\r\n";
        }

        #endregion
    }
}
