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

    internal class HWID_1D_Series : CameraBase
    {
        protected BackupFileInfo[] tgtDirList;
        private ArrayList strArray;
        protected const int FILEDATASTARTPOS = 0x600;
        public const int FILELISTSTARTPOS = 0x200;
        public const int TGT_DIR_COUNT = 5;

        public HWID_1D_Series()
        {
            this.IsCGIbkrs = false;
            base.isDirEntirely = true;
            BKRSfileList = null;
            EXCLUDE_FILE_COUNT = 0x1f;
            EXCLUDE_FILE_COUNT_NOT_FULL = 3;
            IsFTP = true;
            IsBKNeedReboot = true;
        }

        public override int CheckBackupFile(FileStream fs, long nFileSize)
        {
            int num = 0;
            int num3 = 0;
            try
            {
                BinaryReader reader = new BinaryReader(fs);
                StreamReader reader2 = new StreamReader(fs);
                fs.Seek(0L, SeekOrigin.Begin);
                string str = reader2.ReadToEnd();
                int index = 0;
                int num5 = str.IndexOf("List Length : ") + 14;
                int num6 = str.IndexOf("\r\n", num5);
                num3 = int.Parse(str.Substring(num5, num6 - num5));
                if ((num3 < 0) || (num3 > (nFileSize - 0x600)))
                {
                    return 0xcd;
                }
                int offset = 0x200;
                int num8 = 0x600 + num3;
                fs.Seek((long)offset, SeekOrigin.Begin);
                str = reader2.ReadToEnd();
                index = 0;
                int num10 = str.IndexOf("/mnt_flash");
                int num11 = int.Parse(str.Substring(index, num10));
                if ((num11 < 0) || (num11 > ((nFileSize - num8) / 8)))
                {
                    return 0xcd;
                }
                index = num10;
                ArrayList list = new ArrayList();
                for (int i = 0; i < num11; i++)
                {
                    int num13 = str.IndexOf("\r\n", (int)(index + "/mnt_flash".Length));
                    list.Add(str.Substring(index, num13 - index));
                    index = num13 + 2;
                }
                if ((num == 0) && (list.Count > 0))
                {
                    BKRSfileList = (string[])list.ToArray(typeof(string));
                }
                base.BkConf = new BackupDataInfo[num11];
                for (int j = 0; j < num11; j++)
                {
                    base.BkConf[j] = new BackupDataInfo();
                }
                fs.Seek((long)num8, SeekOrigin.Begin);
                for (int k = 0; k < num11; k++)
                {
                    if (nFileSize < ((long)num8 + 8))
                    {
                        return 0xcd;
                    }
                    int num15 = BitConverter.ToInt32(reader.ReadBytes(4), 0);
                    if (BitConverter.ToInt32(reader.ReadBytes(4), 0) != (k + 1))
                    {
                        return 0xcd;
                    }
                    if ((num15 < 0) || (num15 > (nFileSize - ((long)num8 + 8))))
                    {
                        return 0xcd;
                    }
                    base.BkConf[k].nSize = num15;
                    num8 += 8;
                    base.BkConf[k].nPos = num8;
                    if (num15 > 0)
                    {
                        num8 += num15;
                        fs.Seek((long)num8, SeekOrigin.Begin);
                    }
                }
            }
            catch
            {
                num = 0xcd;
            }
            return num;
        }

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
            int num = 0;
            for (int i = 0; i < 5; i++)
            {
                if (!this.IsExcludeFile(this.tgtDirList[i].BKRSpath))
                {
                    num = this.SetBackupFileListSub(this.tgtDirList[i].BKRSpath);
                    if (num != 0)
                    {
                        if (this.tgtDirList[i].BKRStype != BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION)
                        {
                            break;
                        }
                        num = 0;
                    }
                }
            }
            if ((num == 0) && (this.strArray.Count > 0))
            {
                BKRSfileList = (string[])this.strArray.ToArray(typeof(string));
            }
            return num;
        }

        public override int CheckFileVersion(FileStream fs)
        {
            int num = 0xd4;
            string fileVersion = this.GetFileVersion(fs);
            if ((fileVersion != null) && (string.Compare(fileVersion, BASE_BACKUPFILEVERSION) == 0))
            {
                num = 0;
            }
            return num;
        }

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
            if (tgtPath == null)
            {
                return 0x12d;
            }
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

        protected virtual int GetExcludeCount()
        {
            if (!this.IsAllowedAllRestore)
            {
                return EXCLUDE_FILE_COUNT;
            }
            return EXCLUDE_FILE_COUNT_NOT_FULL;
        }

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

        protected virtual void SetConfig()
        {
            base.excludeList = new BackupFileInfo[EXCLUDE_FILE_COUNT];
            for (int i = 0; i < EXCLUDE_FILE_COUNT; i++)
            {
                base.excludeList[i] = new BackupFileInfo();
            }
            this.tgtDirList = new BackupFileInfo[5];
            for (int j = 0; j < 5; j++)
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

        protected virtual int SetBackupFileListSub(string path)
        {
            int num = 0;
            string[] dirArray = null;
            ArrayList list = new ArrayList();
            RequestSettings settings = new RequestSettings();
            string str = "/-wvdata-/FileList?path=";
            str += path;
            this.Connect();
            num = this.SendURL(str, settings);
            if (num != 0)
            {
                this.Disconnect();
                return num;
            }
            string str2 = string.Empty;
            str2 = this.HttpProt.ReadAllString();
            if (str2 == string.Empty)
            {
                num = 0x12d;
                this.Disconnect();
                return num;
            }
            string[] files = null;
            int fileCount = this.GetFileList(str2, out files, true);
            if (fileCount > 0)
            {
                for (int i = 0; i < fileCount; i++)
                {
                    string filePath = path + "/" + files[i];
                    if (!this.IsExcludeFile(filePath))
                    {
                        this.strArray.Add(filePath);
                    }
                }
            }
            string[] dirs = null;
            int dirCount = this.GetFileList(str2, out dirs, false);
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
                    dirArray = (string[])list.ToArray(typeof(string));
                }
            }
            for (int k = 0; k < list.Count; k++)
            {
                num = this.SetBackupFileListSub(dirArray[k]);
                if (num != 0)
                {
                    break;
                }
            }
            this.Disconnect();
            return num;
        }

        public override bool SupportsInitializeByWVDATA =>
            false;

        public override string BASE_BACKUPFILEVERSION =>
            "2.0";

        public override bool needsReloadingXmlOnFirmUp =>
            true;

        public override int WaitUntilRestorationIsComplete() => 
            0;

        public override int WriteBackupHeader(FileStream fs)
        {
            int num = 0;
            try
            {
                int num2 = 0x600;
                int num3 = 0;
                byte num4 = 0;
                StreamWriter writer = new StreamWriter(fs, Encoding.Default);
                writer.Write(this.GetBkFileVersion() + Environment.NewLine + Environment.NewLine);
                num3 += this.GetBkFileVersion().Length + (Environment.NewLine.Length * 2);
                writer.Write(this.GetModelVersion() + Environment.NewLine);
                num3 += this.GetModelVersion().Length + Environment.NewLine.Length;
                DateTime now = DateTime.Now;
                writer.Write("Created : ");
                writer.Write(now.ToString("yyyy/MM/dd HH:mm:ss") + Environment.NewLine);
                num3 += "Created : yyyy/MM/dd HH:mm:ss".Length + Environment.NewLine.Length;
                string str = string.Format("Host Name : {0}", CamData.GetValidIPAddress(false, false));
                writer.Write(str + Environment.NewLine);
                writer.Flush();
                num3 += str.Length + Environment.NewLine.Length;
                int num5 = 0;
                for (int i = 0; i < BKRSfileList.Count(); i++)
                {
                    num5 += BKRSfileList[i].Length + Environment.NewLine.Length;
                }
                str = string.Format("List Length : {0}", num5.ToString());
                writer.Write(str + Environment.NewLine);
                writer.Flush();
                num3 += str.Length + Environment.NewLine.Length;
                num2 += num5;
                for (int j = 0; j < (FILELISTSTARTPOS - num3); j++)
                {
                    fs.WriteByte(num4);
                }
                int offset = FILELISTSTARTPOS;
                num3 = 0;
                fs.Seek((long)offset, SeekOrigin.Begin);
                writer.Write(BKRSfileList.Count().ToString() + Environment.NewLine);
                num3 += BKRSfileList.Count().ToString().Length + Environment.NewLine.Length;
                for (int k = 0; k < BKRSfileList.Count(); k++)
                {
                    writer.Write(BKRSfileList[k] + Environment.NewLine);
                }
                writer.Flush();
                num3 += num5;
                for (int m = 0; m < ((num2 - num3) - offset); m++)
                {
                    fs.WriteByte(num4);
                }
                fs.Seek((long)num2, SeekOrigin.Begin);
            }
            catch
            {
                num = 410;
            }
            return num;
        }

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
