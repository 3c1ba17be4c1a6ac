/*
 * Builds and checks backup images of a camera's flash configuration, and works out which camera
 * files go into them. Before a backup, CheckCameraServer calls SetConfig to build the exclusion
 * and target-directory tables. SetBackupFileListSub then walks each target directory over HTTP,
 * depth-first, gathering the file paths that are not excluded into strArray and finally into
 * BKRSfileList. WriteBackupHeader lays out a text header and that path list at fixed offsets and
 * leaves the stream at the first data byte. CheckBackupFile reads the same layout back, rebuilding
 * BKRSfileList and filling BkConf with each entry's size and data offset. SetConfig must run
 * before IsExcludeFile or the directory walk, because both read the tables it creates.
 */
namespace Selnevel.CameraMgrProc.Camera
{
    using Selnevel.CameraMgrProc.Camera.Base;
    using Selnevel.CameraMgrProc.Maintenance.Tools;
    using Selnevel.Common;
    using Selnevel.Common.NetWork;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Backup image layout for this camera: a text header up to 0x200, a count line and path list
    /// from 0x200, then per-file records from 0x600 plus the list length. The writer and reader
    /// below must agree on that layout and on \r\n line endings.
    /// </summary>
    internal class HWID_1D_Series : CameraBase
    {
        /// <summary>
        /// Root directories scanned for backup, rebuilt by SetConfig with TGT_DIR_COUNT entries;
        /// CheckCameraServer indexes it directly, so it must be filled first.
        /// </summary>
        protected BackupFileInfo[] tgtDirList;
        /// <summary>
        /// Collects the full paths of files to back up across the whole recursive walk; SetConfig
        /// replaces it with an empty list, so each scan starts fresh.
        /// </summary>
        private ArrayList strArray;
        /// <summary>
        /// Base offset (1536) of the first file record; the real start is this plus the List Length
        /// value, e.g. 0x600 + 52 = 1588 for a 52-character list.
        /// </summary>
        protected const int FILEDATASTARTPOS = 0x600;
        /// <summary>
        /// Offset (512) where the count line and path list begin; everything before it is header
        /// text padded with zero bytes.
        /// </summary>
        public const int FILELISTSTARTPOS = 0x200;
        /// <summary>
        /// Number of entries SetConfig fills in tgtDirList and CheckCameraServer iterates; changing
        /// it requires matching entries in SetConfig.
        /// </summary>
        public const int TGT_DIR_COUNT = 5;

        public HWID_1D_Series()
        {
            this.IsCGIbkrs = false;
            base.isDirEntirely = true;
            BKRSfileList = null;
            // 0x1f is 31, exactly the entries SetConfig writes to excludeList; that array is sized
            // from this value, so a smaller number makes SetConfig index past the end, which
            // CheckCameraServer reports as 410.
            EXCLUDE_FILE_COUNT = 0x1f;
            // When IsAllowedAllRestore is set, only the first three exclusion entries (rw_id,
            // http_auth.inc, localtime) are honoured.
            EXCLUDE_FILE_COUNT_NOT_FULL = 3;
            IsFTP = true;
            IsBKNeedReboot = true;
        }

        /// <summary>
        /// Parses a backup image and returns BK_DATAERR if any length, count or sequence number is
        /// out of range. Any exception, such as a missing marker making Substring or int.Parse
        /// fail, also becomes BK_DATAERR.
        /// </summary>
        public override int CheckBackupFile(FileStream fs, long nFileSize)
        {
            int ret = 0;
            int listLength = 0;
            try
            {
                BinaryReader reader = new BinaryReader(fs);
                StreamReader textReader = new StreamReader(fs);
                fs.Seek(0L, SeekOrigin.Begin);
                string str = textReader.ReadToEnd();
                int index = 0;
                // The value starts right after the 14-character label and runs to the next \r\n,
                // so the header must use Windows line endings.
                int valueStart = str.IndexOf("List Length : ") + 14;
                int valueEnd = str.IndexOf("\r\n", valueStart);
                listLength = int.Parse(str.Substring(valueStart, valueEnd - valueStart));
                // The list cannot be longer than the bytes after 0x600, because the records start
                // at 0x600 plus this length.
                if ((listLength < 0) || (listLength > (nFileSize - FILEDATASTARTPOS)))
                {
                    return RTN.BK_DATAERR;
                }
                int offset = FILELISTSTARTPOS;
                int nPos = FILEDATASTARTPOS + listLength;
                fs.Seek((long)offset, SeekOrigin.Begin);
                // Re-reads the text from 0x200 onward; the count line is everything before the
                // first path.
                str = textReader.ReadToEnd();
                index = 0;
                int firstPathPos = str.IndexOf("/mnt_flash");
                // The substring runs from 0 to the first path, so it holds the count plus its line
                // break, which int.Parse accepts as trailing whitespace; e.g. "2\r\n" parses as 2.
                int fileCount = int.Parse(str.Substring(index, firstPathPos));
                // Each record needs at least an 8-byte header, so more entries than the remaining
                // bytes divided by 8 cannot fit.
                if ((fileCount < 0) || (fileCount > ((nFileSize - nPos) / 8)))
                {
                    return RTN.BK_DATAERR;
                }
                index = firstPathPos;
                ArrayList list = new ArrayList();
                for (int i = 0; i < fileCount; i++)
                {
                    // Looks for the line end after the fixed prefix, then steps past the
                    // two-character \r\n to the start of the next path.
                    int lineEnd = str.IndexOf("\r\n", (int)(index + "/mnt_flash".Length));
                    list.Add(str.Substring(index, lineEnd - index));
                    index = lineEnd + 2;
                }
                if ((ret == 0) && (list.Count > 0))
                {
                    BKRSfileList = (string[])list.ToArray(typeof(string));
                }
                // One BkConf entry per file, in the same order as the path list.
                base.BkConf = new BackupDataInfo[fileCount];
                for (int j = 0; j < fileCount; j++)
                {
                    base.BkConf[j] = new BackupDataInfo();
                }
                // Each record is a 4-byte size, a 4-byte 1-based sequence number, then that many
                // bytes of data.
                fs.Seek((long)nPos, SeekOrigin.Begin);
                for (int k = 0; k < fileCount; k++)
                {
                    // Stops if the 8-byte header itself would run past the end of the file.
                    if (nFileSize < ((long)nPos + 8))
                    {
                        return RTN.BK_DATAERR;
                    }
                    int nData = BitConverter.ToInt32(reader.ReadBytes(4), 0);
                    // The sequence number must equal k + 1, so missing, reordered or duplicated
                    // records fail here.
                    if (BitConverter.ToInt32(reader.ReadBytes(4), 0) != (k + 1))
                    {
                        return RTN.BK_DATAERR;
                    }
                    // The size must fit in what remains after this header.
                    if ((nData < 0) || (nData > (nFileSize - ((long)nPos + 8))))
                    {
                        return RTN.BK_DATAERR;
                    }
                    base.BkConf[k].nSize = nData;
                    nPos += 8;
                    // nPos is stored after the header is skipped, so it marks the first data byte;
                    // e.g. a header at 1588 with size 50 gives nPos 1596 and the next header at
                    // 1646.
                    base.BkConf[k].nPos = nPos;
                    // A zero-size record leaves nPos on the next header, where the reader already
                    // is, so no seek is needed.
                    if (nData > 0)
                    {
                        nPos += nData;
                        fs.Seek((long)nPos, SeekOrigin.Begin);
                    }
                }
            }
            catch
            {
                ret = RTN.BK_DATAERR;
            }
            return ret;
        }

        /// <summary>
        /// Builds the upload file list. It rebuilds the tables, walks each target directory that is
        /// not excluded, and returns the first failure code from a required directory, or 410 if
        /// SetConfig throws.
        /// </summary>
        public override int CheckCameraServer()
        {
            try
            {
                this.SetConfig();
            }
            catch
            {
                return 410;
            }
            int ret = 0;
            for (int i = 0; i < TGT_DIR_COUNT; i++)
            {
                if (!this.IsExcludeFile(this.tgtDirList[i].BKRSpath))
                {
                    ret = this.SetBackupFileListSub(this.tgtDirList[i].BKRSpath);
                    if (ret != 0)
                    {
                        // Only an optional target (here /mnt_flash/fonts) may fail without
                        // aborting: its error is cleared and the loop goes on, while an error from
                        // a required target stops the scan.
                        if (this.tgtDirList[i].BKRStype != BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION)
                        {
                            break;
                        }
                        ret = 0;
                    }
                }
            }
            // BKRSfileList is replaced only on full success with at least one file; otherwise the
            // previous list stays.
            if ((ret == 0) && (this.strArray.Count > 0))
            {
                BKRSfileList = (string[])this.strArray.ToArray(typeof(string));
            }
            return ret;
        }

        /// <summary>
        /// Accepts only a file whose version string compares equal to BASE_BACKUPFILEVERSION; a
        /// null or different version returns BK_VERSIONERR.
        /// </summary>
        public override int CheckFileVersion(FileStream fs)
        {
            int ret = RTN.BK_VERSIONERR;
            string fileVersion = this.GetFileVersion(fs);
            if ((fileVersion != null) && (string.Compare(fileVersion, BASE_BACKUPFILEVERSION) == 0))
            {
                ret = 0;
            }
            return ret;
        }

        /// <summary>
        /// For restore, only the tables are built and no directory walk is done; an exception from
        /// SetConfig becomes 410.
        /// </summary>
        protected override int CheckCameraServerRS()
        {
            try
            {
                this.SetConfig();
            }
            catch
            {
                return 410;
            }
            return 0;
        }

        protected override int CreateDir(string tgtPath)
        {
            // A null path returns 0x12d without contacting the camera.
            if (tgtPath == null)
            {
                return 0x12d;
            }
            // Firmware reported as exactly "1.0.0" creates the directory over FTP; every other
            // version goes through the base class.
            if (CamData.FirmVersion == "1.0.0")
            {
                return this.CreateDirByFTP(tgtPath);
            }
            return base.CreateDir(tgtPath);
        }

        public override bool DoesDisplayMultibyteCameraName() => 
            false;

        public override bool FirmUp() => 
            this.FirmUpBeforeNEmodel();

        public override string GetCardSyslogFilename() => 
            "/mnt/card/selnevel001/log/msg";

        protected override string GetRegistryConnectionDataPath() => 
            @"SOFTWARE\Selnevel\WebView\VBAdminWeb\1.2";

        public override int GetVolumeLabelSize() => 
            0x20;

        /// <summary>
        /// The flag works inverted: when full restore is not allowed, all 31 entries apply; when it
        /// is allowed, only the first three do.
        /// </summary>
        protected virtual int GetExcludeCount()
        {
            if (!this.IsAllowedAllRestore)
            {
                return EXCLUDE_FILE_COUNT;
            }
            return EXCLUDE_FILE_COUNT_NOT_FULL;
        }

        /// <summary>
        /// Exact, case-sensitive match against the first GetExcludeCount entries, with no prefix
        /// matching. Files inside an excluded directory are left out only because
        /// SetBackupFileListSub never enters that directory; e.g. "/mnt_flash/etc/ssl" hides
        /// everything under it.
        /// </summary>
        protected virtual bool IsExcludeFile(string filepath)
        {
            for (int i = 0; i < this.GetExcludeCount(); i++)
            {
                if (filepath == excludeList[i].BKRSpath)
                {
                    return true;
                }
            }
            return false;
        }

        protected override bool IsNeedRemoveFont() => 
            true;

        public override bool IsStandardBrowserPriority() => 
            false;

        /// <summary>
        /// Rebuilds all three tables from scratch and resets strArray. The order of excludeList
        /// matters, because GetExcludeCount may honour only its first three entries.
        /// </summary>
        protected virtual void SetConfig()
        {
            // Sized by EXCLUDE_FILE_COUNT but filled with 31 hard-coded entries below, so the two
            // must stay equal.
            base.excludeList = new BackupFileInfo[EXCLUDE_FILE_COUNT];
            for (int i = 0; i < EXCLUDE_FILE_COUNT; i++)
            {
                base.excludeList[i] = new BackupFileInfo();
            }
            this.tgtDirList = new BackupFileInfo[TGT_DIR_COUNT];
            for (int j = 0; j < TGT_DIR_COUNT; j++)
            {
                this.tgtDirList[j] = new BackupFileInfo();
            }
            this.strArray = new ArrayList();
            int index = 0;
            index = 0;
            base.excludeList[index].BKRSpath = "/mnt_flash/etc/rw_id";
            base.excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            base.excludeList[index].BKRSpath = "/mnt_flash/etc/http_auth.inc";
            base.excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            base.excludeList[index].BKRSpath = "/mnt_flash/etc/localtime";
            base.excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            base.excludeList[index].BKRSpath = "/mnt_flash/etc/hostname";
            base.excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            base.excludeList[index].BKRSpath = "/mnt_flash/etc/htdigest.user";
            base.excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            base.excludeList[index].BKRSpath = "/mnt_flash/etc/htpasswd.user";
            base.excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            base.excludeList[index].BKRSpath = "/mnt_flash/etc/inittab";
            base.excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            base.excludeList[index].BKRSpath = "/mnt_flash/etc/ipsec.conf";
            base.excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            base.excludeList[index].BKRSpath = "/mnt_flash/etc/net.conf";
            base.excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            base.excludeList[index].BKRSpath = "/mnt_flash/etc/openssl.cnf";
            base.excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            base.excludeList[index].BKRSpath = "/mnt_flash/etc/racoon.conf";
            base.excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            base.excludeList[index].BKRSpath = "/mnt_flash/etc/racoon.psk";
            base.excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            base.excludeList[index].BKRSpath = "/mnt_flash/etc/server_ssl_wo_ca.inc";
            base.excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            base.excludeList[index].BKRSpath = "/mnt_flash/etc/server_ssl_w_ica.inc";
            base.excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            base.excludeList[index].BKRSpath = "/mnt_flash/etc/server_ssl_w_sca.inc";
            base.excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            base.excludeList[index].BKRSpath = @"/mnt_flash/etc/sysctl.conf";
            base.excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            base.excludeList[index].BKRSpath = "/mnt_flash/etc/syslog.conf.SD";
            base.excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            base.excludeList[index].BKRSpath = "/mnt_flash/etc/syslog.conf.tmpfs";
            base.excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            base.excludeList[index].BKRSpath = "/mnt_flash/etc/wpa_supplicant.conf";
            base.excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            base.excludeList[index].BKRSpath = "/mnt_flash/etc/ca/cacert.pem";
            base.excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            base.excludeList[index].BKRSpath = "/mnt_flash/etc/ca/cakey.pem";
            base.excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            // Entries marked CONFIG_TYPE_OPTION are still matched like required ones, because
            // IsExcludeFile compares only BKRSpath.
            base.excludeList[index].BKRSpath = "/mnt_flash/etc/ieee8021x";
            base.excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            base.excludeList[index].BKRSpath = "/mnt_flash/etc/onvif/cacert/0";
            base.excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            base.excludeList[index].BKRSpath = "/mnt_flash/etc/onvif/cacert/1";
            base.excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            base.excludeList[index].BKRSpath = "/mnt_flash/etc/onvif/cert/0";
            base.excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            base.excludeList[index].BKRSpath = "/mnt_flash/etc/onvif/cert/1";
            base.excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            base.excludeList[index].BKRSpath = "/mnt_flash/etc/ssl";
            base.excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            base.excludeList[index].BKRSpath = "/mnt_flash/etc/ssl/cert.pem";
            base.excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            base.excludeList[index].BKRSpath = "/mnt_flash/etc/ssl/httpd.pem";
            base.excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            base.excludeList[index].BKRSpath = "/mnt_flash/etc/ssl/key.pem";
            base.excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            base.excludeList[index].BKRSpath = "/mnt_flash/set/vba_ssl.conf";
            base.excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index = 0;
            // Target roots are scanned in this order; only the last, /mnt_flash/fonts, is
            // optional, so CheckCameraServer tolerates a failure there.
            this.tgtDirList[index].BKRSpath = "/mnt_flash/etc";
            this.tgtDirList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            this.tgtDirList[index].BKRSpath = "/mnt_flash/set";
            this.tgtDirList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            this.tgtDirList[index].BKRSpath = "/mnt_flash/var/cron";
            this.tgtDirList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            this.tgtDirList[index].BKRSpath = "/addon";
            this.tgtDirList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            this.tgtDirList[index].BKRSpath = "/mnt_flash/fonts";
            this.tgtDirList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            // optionalList is kept apart from excludeList, and several of its paths, such as
            // vba_ssl.conf and the racoon and ipsec files, also appear in excludeList above.
            base.optionalList = new List<string> {
                "/mnt_flash/etc/ssl/cert/servercert.pem",
                "/mnt_flash/etc/ssl/key/serverkey.pem",
                "/mnt_flash/etc/ssl/httpd/httpd.pem",
                "/mnt_flash/etc/ssl/httpd/cid.txt",
                "/mnt_flash/etc/ssl/key/cakey.pem",
                "/mnt_flash/etc/ssl/cert/cacert.pem",
                "/mnt_flash/set/vba_ssl.conf",
                "/mnt_flash/etc/racoon.conf",
                "/mnt_flash/etc/racoon.psk",
                "/mnt_flash/etc/ipsec.conf"
            };
        }

        /// <summary>
        /// Asks the camera for one directory's listing, adds file paths to strArray, and recurses
        /// depth-first into each subdirectory that is not excluded. It returns the first nonzero
        /// code, or 0x12d when the response is empty.
        /// </summary>
        protected virtual int SetBackupFileListSub(string path)
        {
            int ret = 0;
            string[] dirArray = null;
            ArrayList list = new ArrayList();
            RequestSettings settings = new RequestSettings();
            string str = "/-wvdata-/FileList?path=";
            str += path;
            // Each level connects and disconnects for itself; this level's Disconnect runs only
            // after all nested calls have returned.
            this.Connect();
            ret = this.SendURL(str, settings);
            if (ret != 0)
            {
                this.Disconnect();
                return ret;
            }
            string fileListText = string.Empty;
            fileListText = this.HttpProt.ReadAllString();
            if (fileListText == string.Empty)
            {
                ret = 0x12d;
                this.Disconnect();
                return ret;
            }
            string[] files = null;
            // The call with true yields the names added as files and the call with false the names
            // recursed into as directories; both are parsed from the same response text.
            int fileCount = this.GetFileList(fileListText, out files, true);
            if (fileCount > 0)
            {
                for (int i = 0; i < fileCount; i++)
                {
                    // Names are relative, so they are joined to the parent; e.g. "/mnt_flash/etc"
                    // and "hostname" give "/mnt_flash/etc/hostname", which the exclusion list then
                    // drops.
                    string filePath = path + "/" + files[i];
                    if (!this.IsExcludeFile(filePath))
                    {
                        this.strArray.Add(filePath);
                    }
                }
            }
            string[] dirs = null;
            int dirCount = this.GetFileList(fileListText, out dirs, false);
            if (dirCount > 0)
            {
                for (int j = 0; j < dirCount; j++)
                {
                    string dirPath = path + "/" + dirs[j];
                    if (!this.IsExcludeFile(dirPath))
                    {
                        list.Add(dirPath);
                    }
                }
                if (list.Count > 0)
                {
                    // dirArray stays null when no subdirectory is left, but list.Count is then 0
                    // and the loop below never reads it.
                    dirArray = (string[])list.ToArray(typeof(string));
                }
            }
            for (int k = 0; k < list.Count; k++)
            {
                // The first failing subdirectory stops its remaining siblings; files already added
                // to strArray stay there.
                ret = this.SetBackupFileListSub(dirArray[k]);
                if (ret != 0)
                {
                    break;
                }
            }
            this.Disconnect();
            return ret;
        }

        public override bool SupportsInitializeByWVDATA =>
            false;

        /// <summary>
        /// CheckFileVersion compares backup files against this value.
        /// </summary>
        public override string BASE_BACKUPFILEVERSION =>
            "2.0";

        public override bool needsReloadingXmlOnFirmUp =>
            true;

        /// <summary>
        /// Returns success at once without waiting on the camera.
        /// </summary>
        public override int WaitUntilRestorationIsComplete() => 
            0;

        /// <summary>
        /// Writes the header and path list and leaves fs at 0x600 plus the list length, where
        /// record data begins; any exception returns 410.
        /// </summary>
        public override int WriteBackupHeader(FileStream fs)
        {
            int ret = 0;
            try
            {
                int nFileOffSet = FILEDATASTARTPOS;
                int written = 0;
                byte ZeroCode = 0;
                // written counts characters, so the zero padding lands on 0x200 and on the data
                // offset only when every character encodes to one byte.
                StreamWriter writer = new StreamWriter(fs, Encoding.Default);
                writer.Write(this.GetBkFileVersion() + Environment.NewLine + Environment.NewLine);
                written += this.GetBkFileVersion().Length + (Environment.NewLine.Length * 2);
                writer.Write(this.GetModelVersion() + Environment.NewLine);
                written += this.GetModelVersion().Length + Environment.NewLine.Length;
                DateTime now = DateTime.Now;
                writer.Write("Created : ");
                writer.Write(now.ToString("yyyy/MM/dd HH:mm:ss") + Environment.NewLine);
                // The timestamp is counted by the length of its format pattern, which matches the
                // formatted text because both are 19 characters.
                written += "Created : yyyy/MM/dd HH:mm:ss".Length + Environment.NewLine.Length;
                string str = string.Format("Host Name : {0}", CamData.GetValidIPAddress(false, false));
                writer.Write(str + Environment.NewLine);
                writer.Flush();
                written += str.Length + Environment.NewLine.Length;
                int listLength = 0;
                // BKRSfileList must already be set, normally by CheckCameraServer; a null list
                // throws here and the method returns 410. Each path counts with its newline, e.g.
                // paths of 20 and 28 characters with \r\n give 52.
                for (int i = 0; i < BKRSfileList.Count(); i++)
                {
                    listLength += BKRSfileList[i].Length + Environment.NewLine.Length;
                }
                str = string.Format("List Length : {0}", listLength.ToString());
                writer.Write(str + Environment.NewLine);
                // Flushing before the raw WriteByte padding puts the buffered text into the stream
                // ahead of the zero bytes.
                writer.Flush();
                written += str.Length + Environment.NewLine.Length;
                nFileOffSet += listLength;
                // Pads with zeros from the end of the header text up to 0x200.
                for (int j = 0; j < (FILELISTSTARTPOS - written); j++)
                {
                    fs.WriteByte(ZeroCode);
                }
                int offset = FILELISTSTARTPOS;
                written = 0;
                fs.Seek((long)offset, SeekOrigin.Begin);
                writer.Write(BKRSfileList.Count().ToString() + Environment.NewLine);
                written += BKRSfileList.Count().ToString().Length + Environment.NewLine.Length;
                for (int k = 0; k < BKRSfileList.Count(); k++)
                {
                    writer.Write(BKRSfileList[k] + Environment.NewLine);
                }
                writer.Flush();
                written += listLength;
                // The padding comes to 0x400 minus the count line length, so it always ends at
                // 0x600 plus listLength; e.g. count line "2\r\n" (3) and listLength 52 give 1021
                // zeros from 567, reaching 1588.
                for (int m = 0; m < ((nFileOffSet - written) - offset); m++)
                {
                    fs.WriteByte(ZeroCode);
                }
                // Leaves the stream at the first record header so the caller can write the record
                // data.
                fs.Seek((long)nFileOffSet, SeekOrigin.Begin);
            }
            catch
            {
                ret = 410;
            }
            return ret;
        }

        /// <summary>
        /// SupportPTZ (3) contains the SupportPT bit (1), so HasFlag(SupportPT) is true for both.
        /// None is -1 with every bit set, so it passes any HasFlag test. FixOrBox is 0, which
        /// HasFlag always reports as present.
        /// </summary>
        [Flags]
        public enum CameraType
        {
            None = -1,
            SupportPT = 1,
            SupportPTZ = 3,
            FixOrBox = 0
        }
    }
}
