/*
 * Handles backup and restore of camera settings and opening the admin tools for one camera series,
 * built on CameraBase. SetConfig fills fixed path tables: configuration files, exclusions, target
 * directories, required files and optional files. CheckCameraServer and IsExcludeFile read those
 * tables, so SetConfig has to run first. CheckCameraServer lists each target directory through the
 * camera's FileList CGI, drops excluded paths and stores the result in BKRSfileList.
 * WriteBackupHeader writes that list into a backup file laid out as a text header at byte 0, the
 * file list at 512 and per-file data records from 1536. CheckFileVersion and CheckBackupFile read
 * that layout back, rebuilding BKRSfileList and filling BkConf with each record's size and data
 * offset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Linq;

using Selnevel.Common;
using Selnevel.Common.NetWork;
using Selnevel.Common.Tools;

using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Maintenance.Tools;
using Selnevel.CameraMgrProc.Maintenance;

namespace Selnevel.CameraMgrProc.Camera
{
    /// <summary>
    /// BKRSfileList is the state shared between methods: CheckCameraServer or CheckBackupFile
    /// writes it, and WriteBackupHeader reads it.
    /// </summary>
    internal class HWID_15_Series : CameraBase
    {
        /// <summary>
        /// SetConfig allocates all three arrays again on every call and replaces the earlier
        /// instances.
        /// </summary>
        protected BackupFileInfo[] confList;
        /// <summary>
        /// CheckCameraServer reads exactly TGT_DIR_COUNT entries from this array, one directory per
        /// loop pass.
        /// </summary>
        protected BackupFileInfo[] tgtDirList;
        /// <summary>
        /// Every entry is tagged REQUIRED. SetConfig places net.conf and vba_ssl.conf last, after
        /// the first MUST_FILE_COUNT_NOT_FULL (6) entries.
        /// </summary>
        protected BackupFileInfo[] mustList;

        /// <summary>
        /// Per-file data records start at this byte offset. The region from FILELISTSTARTPOS up to
        /// here (512..1535, 1024 bytes) holds the text file list, and WriteBackupHeader zero-pads
        /// up to this offset.
        /// </summary>
        protected const int FILEDATASTARTPOS = 1536;
        /// <summary>
        /// Bytes 0..511 hold the header text plus zero padding, and the file-list text starts here.
        /// </summary>
        public const int FILELISTSTARTPOS = 512;
        /// <summary>
        /// This is the number of confList entries SetConfig writes. The _NOT_FULL value (17) is the
        /// length of the leading part of that list, which ends at the crontab file.
        /// </summary>
        public const int CONFIG_FILE_COUNT = 27;
        public const int CONFIG_FILE_COUNT_NOT_FULL = 17;
        /// <summary>
        /// This matches the eight directories SetConfig writes into tgtDirList.
        /// </summary>
        public const int TGT_DIR_COUNT = 8;
        /// <summary>
        /// SetConfig writes eight mustList entries. The first six, counted by
        /// MUST_FILE_COUNT_NOT_FULL, leave out net.conf and vba_ssl.conf.
        /// </summary>
        public const int MUST_FILE_COUNT = 8;
        public const int MUST_FILE_COUNT_NOT_FULL = 6;
        public const int OPT_FILE_COUNT = 11;

        #region preliminary-definition / 暫定定義
        /// <summary>
        /// Code compares these values against CamType as an int. FixOrBox is 0, and
        /// GetAdminToolsUri uses it to switch the preset tool to presetfix.
        /// </summary>
        [Flags]
        public enum CameraType
        {
            None        = -1,
            /// <summary>PT仕様</summary>
            SupportPTZ  = 1,
            /// <summary>Fix及びBOX</summary>
            FixOrBox     = 0
        }
        #endregion

        /// <summary>
        /// The constructor sets base-class flags for this model: FTP transfer, a reboot after
        /// backup and no CGI backup/restore. It leaves the file list empty until CheckCameraServer
        /// or CheckBackupFile fills it.
        /// </summary>
        public HWID_15_Series()
        {
            IsCGIbkrs = false;
            isDirEntirely = true;
            BKRSfileList = null;		//BKRS files list retrieved from camera.
            // SetConfig allocates excludeList with this count and then writes 32 fixed slots, so a
            // smaller value makes it throw. The 21 on the next line is the leading part of that
            // list, which ends at /mnt_flash/set/onvif.
            EXCLUDE_FILE_COUNT = 32;
            EXCLUDE_FILE_COUNT_NOT_FULL = 21;
            IsFTP = true;
            IsBKNeedReboot = true;
        }
        /// <summary>Backup file version / バックアップファイルバージョン</summary>
        public override string BASE_BACKUPFILEVERSION
        {
            // CheckFileVersion requires the version read from a backup file to equal this exact
            // string.
            get { return "2.0"; }
        }
        // --------
        // IE Proxy setting utility methods
        // --------
        protected override string GetRegistryConnectionDataPath()
        {
            return @"SOFTWARE\Selnevel\WebView\VBAdminWeb\1.1";
        }

        // --------
        // Implement of CameraBase class abstract method
        // --------
        /// <summary>Get the uri of Admin tools server / 管理ツールサーバのurlを取得する</summary>
        public override string GetAdminToolsUri(string toolName)
        {
            string url = CamData.IsUseSSL ? "https://" : "http://";
            url += CamData.IPv4Address + ":" + CamData.PortNum.ToString() + APPLICATION_PATH;
            // 修正前ユーザ側管理ツールと合わせるために、プリセットは
            //  ユーザ側=提供時管理ツール35x=presetfix
            //          =提供後管理ツール35xxbd=preset+XBAP_SUFFIX
            //  HWID_1.5＝バックアップとリストアのみ対応のためpresetfixの場合は追加
            if ((toolName == "preset") && (CamType == (int)HWID_15_Series.CameraType.FixOrBox))
                toolName = "presetfix";          // 35x
            string xbapName, language;
            // The suffix depends on the CLR major version that CLRInfo reports: 4 or above selects
            // XBAP40_SUFFIX, and anything lower selects XBAP_SUFFIX.
            xbapName = toolName + ((CLRInfo.GetRuntimeMajorVersion() >= 4) ? XBAP40_SUFFIX : XBAP_SUFFIX);
            // The two-letter code of the current thread's UI culture, such as "en" or "ja", is
            // passed to the tool.
            language = LANGUAGE_PARAM + System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
            url += xbapName + language;
            return url;
        }

        /// <summary>Write the editing information of the backup file. / バックアップファイルの先頭データを書込む。</summary>
        public override int WriteBackupHeader(System.IO.FileStream fs)
        {
            // Writes bytes 0..1535 of a backup file: header text zero-padded to 512, then the
            // count and paths in BKRSfileList zero-padded to 1536. Returns 0 on success, and any
            // exception becomes ERR_Backup, including a null BKRSfileList, on which Count()
            // throws.
            int	iRet = 0;
            int nFileOffSet;
            try
            {
                nFileOffSet	= FILEDATASTARTPOS;
                int	 cb, written;
                byte ZeroCode = 0x00;
                
                // File version / ファイルバージョン
                written = 0;
                // The writer is flushed but not disposed here, because disposing a StreamWriter
                // also closes fs.
                System.IO.StreamWriter  writter = new System.IO.StreamWriter(fs, System.Text.Encoding.Default);	// File version / ファイルバージョン
                writter.Write(GetBkFileVersion() + Environment.NewLine + Environment.NewLine);
                // written counts characters, and the padding below uses them as byte counts. For a
                // three-character version and "\r\n" as the newline this line adds 3 + 4 = 7.
                written += GetBkFileVersion().Length + Environment.NewLine.Length * 2;
                // Model / モデル名
                writter.Write(GetModelVersion() + Environment.NewLine);
                written += GetModelVersion().Length + Environment.NewLine.Length;
                // Creation date / 作成日時
                DateTime    nowTime = DateTime.Now;
                writter.Write("Created : ");
                writter.Write(nowTime.ToString("yyyy/MM/dd HH:mm:ss") + Environment.NewLine);
                // The timestamp format always yields 19 characters, so the template's length (10 +
                // 19 = 29) plus the newline equals what was written.
                written += "Created : yyyy/MM/dd HH:mm:ss".Length + Environment.NewLine.Length;
                // IP Address / IPアドレス
                string strBuf = String.Format("Host Name : {0}", this.CamData.GetValidIPAddress(false, false));
                writter.Write(strBuf + Environment.NewLine);
                written += strBuf.Length + Environment.NewLine.Length;
                // Padding / 残り充填
                writter.Flush();
                // Flush has to come before this seek because the writer buffers text. Seeking or
                // writing bytes first would place the padding ahead of text still in the buffer.
                fs.Seek(written, System.IO.SeekOrigin.Begin);
                // Zero bytes fill the rest of the 512-byte header area. If the header text ran
                // past 512, cb would be negative and the loop would write nothing.
                cb = FILELISTSTARTPOS - written;
                for (int i = 0; i < cb; i++)
                {
                    fs.WriteByte(ZeroCode);
                }

                // List of backup files / バックアップファイルのリスト
                written = 0;
                // The list area always starts at 512, wherever the padding left the stream.
                fs.Seek(FILELISTSTARTPOS, System.IO.SeekOrigin.Begin);
                // The quantity of backup files / バックアップファイルの個数
                writter.Write(BKRSfileList.Count() + Environment.NewLine);
                written += (BKRSfileList.Count().ToString().Length + Environment.NewLine.Length);
                writter.Flush();
                // Individual file name / 各ファイルのファイル名
                for (int i = 0 ; i < BKRSfileList.Count(); i++)
                {
                    // Each path gets its own line, and CheckBackupFile splits this area on "\r\n".
                    writter.Write(BKRSfileList[i] + Environment.NewLine);
                    written += BKRSfileList[i].Length + Environment.NewLine.Length;
                }
                writter.Flush();
                // Padding / 記録領域の残りの領域の充填
                cb = nFileOffSet - written - FILELISTSTARTPOS;
                for (int i = 0; i < cb; i++)
                {
                    fs.WriteByte(ZeroCode);
                }

                // The stream is left at the data area, so the next write lands at 1536.
                fs.Seek(FILEDATASTARTPOS, System.IO.SeekOrigin.Begin);
            }
            catch
            {
                iRet = (int)BackupRestore.ERR_Backup;
            }
            return(iRet);
        }

        /// <summary> Check process for CameraServer / CameraServer 用チェック処理 </summary>
        protected override int CheckCameraServerRS()
        {
            // Only builds the path tables. Unlike CheckCameraServer it contacts no camera and
            // leaves BKRSfileList unchanged, and a SetConfig failure becomes ERR_Backup.
            try
            {
                SetConfig();
            }
            catch
            {
                return (int)BackupRestore.ERR_Backup;
            }
            return (int)BackupRestore.ERR_OK;
        }

        /// <summary> Check process for CameraServer / CameraServer用チェック処理 </summary>
        public override int CheckCameraServer()
        {
            // SetConfig has to run first because the directory loop and IsExcludeFile read the
            // tables it builds.
            try
            {
                SetConfig();
            }
            catch
            {
                return (int)BackupRestore.ERR_Backup;
            }

            //Obtain information on the file/files in the camera.
            //カメラ内のファイルの情報を取得する。
            int					nRet = 0;
            // Collects accepted paths across all directories. BKRSfileList is replaced only at the
            // end, so a failed run leaves the previous list in place (null after construction).
            ArrayList		alBKRSfiles = new ArrayList();
            RequestSettings	req_set = new RequestSettings();

            try
            {
                // Each directory gets its own Connect/Disconnect pair, and every way out of an
                // iteration disconnects. The first failing directory stops the loop, and its error
                // code is returned.
                for (int i = 0; i < TGT_DIR_COUNT; i++)
                {
                    Connect();

                    // The directory path is appended as is, e.g.
                    // "/-wvdata-/FileList?path=/mnt_flash/etc" for the first entry.
                    string strFilelistCgi = "/-wvdata-/FileList?path=";
                    strFilelistCgi += tgtDirList[i].BKRSpath;

                    nRet = SendURL(strFilelistCgi, req_set);
                    if (nRet != (int)BackupRestore.ERR_OK)
                    {
                        Disconnect();
                        break;
                    }
                    string body = string.Empty;
                    if (nRet == (int)BackupRestore.ERR_OK)
                    {
                        //Retrieve a file name from the returned result.
                        //返却された結果からファイル名を抽出する。
                        body = HttpProt.ReadAllString();
                        // An empty reply counts as an internal error, not as an empty directory.
                        if (body == string.Empty)
                        {
                            nRet = (int)BackupRestore.ERR_InternalError;
                            Disconnect();
                            break;
                        }

                        string[] arrStr = null;
                        int nFilecnt = GetFileList(body, out arrStr, true);
                        if (nFilecnt > 0)
                        {
                            for (int j = 0; j < nFilecnt; j++)
                            {
                                // Entries are joined to their directory, e.g. "passwd" under
                                // /mnt_flash/etc becomes "/mnt_flash/etc/passwd", because the
                                // exclude check compares full paths.
                                string strFilePath = tgtDirList[i].BKRSpath + "/" + arrStr[j];
                                //filter
                                if (IsExcludeFile(strFilePath))
                                    continue;
                                alBKRSfiles.Add(strFilePath);
                            }
                        }
                    }
                    Disconnect();
                }
                // A run that ends with ERR_OK but found no files returns success without touching
                // BKRSfileList.
                if (nRet == (int)BackupRestore.ERR_OK && alBKRSfiles.Count > 0)
                {
                    BKRSfileList = (string[])alBKRSfiles.ToArray(typeof(string));
                }
            }
            catch
            {
                // Any exception, such as one from Connect or GetFileList, disconnects and becomes
                // ERR_InternalError.
                Disconnect();
                nRet = (int)BackupRestore.ERR_InternalError;
            }

            return(nRet);
        }

        /// <summary>
        /// Uses an exact, case-sensitive match on full paths, not a prefix test.
        /// "/mnt_flash/etc/ssl" excludes only an entry with that exact path; files below it arrive
        /// through their own tgtDirList directories.
        /// </summary>
        protected virtual bool IsExcludeFile(string filepath)
        {
            for (int i = 0; i < GetExcludeCount(); i++)
            {
                if (filepath == excludeList[i].BKRSpath)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// When IsAllowedAllRestore is false, all 32 exclude entries are checked. When it is true,
        /// only the first 21 are checked, so the trailing eleven (net.conf, the IPsec files, SSL
        /// keys and certificates, and vba_ssl.conf) pass the filter.
        /// </summary>
        protected virtual int GetExcludeCount()
        {
            if (!IsAllowedAllRestore)
                return EXCLUDE_FILE_COUNT;
            else
                return EXCLUDE_FILE_COUNT_NOT_FULL;
        }
        /// <summary> Check the file version. / ファイルバージョンをチェックする。 </summary>
        public override int CheckFileVersion(System.IO.FileStream fs)
        {
            // The result starts at ERR_FILEVERSION, and only an exact match with
            // BASE_BACKUPFILEVERSION changes it to ERR_OK. A null version read by GetFileVersion
            // fails.
            int iRet = (int)BackupRestore.ERR_FILEVERSION;
            string ver = GetFileVersion(fs);

            if ((ver != null) && (0 == string.Compare(ver,this.BASE_BACKUPFILEVERSION)))
            {
                iRet = (int)BackupRestore.ERR_OK;
            }
            return(iRet);
        }
        /// <summary> Verify the contents of the file specified. / 指定されたファイルの内容をチェック </summary>
        public override	int	CheckBackupFile(System.IO.FileStream fs, long nFileSize)
        {
            // Reads back the layout WriteBackupHeader produces. It parses the list at 512 into
            // BKRSfileList, then walks the records from 1536 and stores each record's size and
            // data offset in BkConf.
            int              iRet = (int)BackupRestore.ERR_OK;
            int              nCamFileListOffset, nFileOffSet;
            nCamFileListOffset = FILELISTSTARTPOS;
            nFileOffSet        = FILEDATASTARTPOS;

            try
            {
                // Both readers share fs, and the StreamReader reads ahead into its buffer. The
                // explicit Seek before the record loop is what puts the BinaryReader at 1536.
                System.IO.BinaryReader reader = new System.IO.BinaryReader(fs);
                System.IO.StreamReader  sreader = new System.IO.StreamReader(fs);

                fs.Seek(nCamFileListOffset, System.IO.SeekOrigin.Begin);
                // ReadToEnd takes everything from 512 to the end of the file as text, including
                // padding and data, and only the part up to the last listed path is used.
                string file_list = sreader.ReadToEnd();
                // Retrieve list of backup data / バックアップデータのリストの取得
                int file_index_pos = 0;
                // The count is the text before the first "/mnt_flash", and int.Parse accepts the
                // trailing "\r\n" as whitespace, so "27\r\n" gives 27. With no "/mnt_flash" at
                // all, pos is -1, Substring throws and the result is ERR_Invalid.
                int pos = file_list.IndexOf("/mnt_flash");
                int file_count = int.Parse(file_list.Substring(file_index_pos, pos));
                file_index_pos = pos ;
                ArrayList alBKRSfileList = new ArrayList(); // リスト取得
                for (int i = 0; i < file_count; i++)
                {
                    // Each entry runs from its start up to the next "\r\n", and the following
                    // entry starts two characters later. For "27\r\n/mnt_flash/etc/tz.conf\r\n..."
                    // the first entry is Substring(4, 22), and the next starts at 28.
                    int next_pos = file_list.IndexOf("\r\n", file_index_pos + "/mnt_flash".Length);
                    alBKRSfileList.Add(file_list.Substring(file_index_pos, next_pos - file_index_pos));
                    file_index_pos = next_pos + 2;
                }
                // BKRSfileList is replaced here, before any record is checked, so it keeps the new
                // list even if a later record check returns ERR_Invalid.
                if (iRet == (int)BackupRestore.ERR_OK && alBKRSfileList.Count > 0)
                {
                    BKRSfileList = (string[])alBKRSfileList.ToArray(typeof(string));
                }

                // BK対象BKFileリストの取得
                this.BkConf = new BackupDataInfo[file_count];
                for (int i = 0; i < file_count; i++)
                {
                    BkConf[i] = new BackupDataInfo();
                }

                fs.Seek(nFileOffSet, System.IO.SeekOrigin.Begin);
                for (int i = 0; i < file_count; i++)
                {
                    // This only checks that the next 8-byte record header fits within nFileSize.
                    if (nFileSize < (nFileOffSet + 8))
                        return (int)BackupRestore.ERR_Invalid;
                    //The file size
                    int nSize = BitConverter.ToInt32(reader.ReadBytes(4), 0);
                    //The index number of the backup files
                    int Num = BitConverter.ToInt32(reader.ReadBytes(4), 0);
                    // Records must appear in list order with 1-based indices, so record i = 0 must
                    // carry 1.
                    if (Num != (i + 1))
                        return (int)BackupRestore.ERR_Invalid;
                    BkConf[i].nSize = nSize;
                    nFileOffSet += 8;
                    // nPos points just past the 8-byte header. A first record of size 100 gives
                    // nPos 1544, and the next header then starts at 1644.
                    BkConf[i].nPos = nFileOffSet;

                    // A zero-size record needs no seek, because reading its header already left
                    // the stream at the next one.
                    if (nSize > 0)
                    {
                        nFileOffSet += nSize;
                        fs.Seek(nFileOffSet, System.IO.SeekOrigin.Begin);
                    }
                }
            }
            catch
            {
                // Parsing failures such as a non-numeric count, a missing line end or a short read
                // (fewer than 4 bytes for BitConverter) end up here.
                iRet = (int)BackupRestore.ERR_Invalid;
            }

            return(iRet);
        }

        /// <summary>
        /// A null path returns ERR_InternalError without calling CreateDirByFTP; otherwise
        /// directories are created over FTP, in line with IsFTP from the constructor.
        /// </summary>
        protected override int CreateDir(string tgtPath)
        {
            if (tgtPath == null)
                return (int)BackupRestore.ERR_InternalError;
            return CreateDirByFTP(tgtPath);
        }

        /// <summary>
        /// Rebuilds every path table from fixed literals on each call. Each array is allocated at
        /// its count constant and then written through a running index, so each constant must be at
        /// least the number of literals that follow (27, 32, 8, 8) or the writes throw.
        /// </summary>
        protected virtual void SetConfig()
        {
            confList = new BackupFileInfo[CONFIG_FILE_COUNT];
            for (int i = 0; i < CONFIG_FILE_COUNT; i++)
            {
                confList[i] = new BackupFileInfo();
            }

            excludeList = new BackupFileInfo[EXCLUDE_FILE_COUNT];
            for (int i = 0; i < EXCLUDE_FILE_COUNT; i++)
            {
                excludeList[i] = new BackupFileInfo();
            }
			
			tgtDirList = new BackupFileInfo[TGT_DIR_COUNT];
            for (int i = 0; i < TGT_DIR_COUNT; i++)
            {
                tgtDirList[i] = new BackupFileInfo();
            }

            mustList = new BackupFileInfo[MUST_FILE_COUNT];
            for (int i = 0; i < MUST_FILE_COUNT; i++)
            {
                mustList[i] = new BackupFileInfo();
            }

            int cnt = 0;

            // Order matters here. The first 17 entries, counted by CONFIG_FILE_COUNT_NOT_FULL, run
            // up to the crontab file. The ten after it are the SSL, IPsec and network files that
            // also appear at the end of excludeList.
            confList[cnt].BKRSpath = "/mnt_flash/etc/tz.conf";
            confList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            confList[cnt].BKRSpath = "/mnt_flash/etc/ntp.conf";
            confList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            confList[cnt].BKRSpath = "/mnt_flash/etc/ipv4tbl";
            confList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            cnt++;
            confList[cnt].BKRSpath = "/mnt_flash/etc/ipv6tbl";
            confList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            cnt++;
            confList[cnt].BKRSpath = "/mnt_flash/etc/server_ssl.inc";
            confList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            confList[cnt].BKRSpath = "/mnt_flash/etc/passwd";
            // passwd is the only confList entry tagged CONFIG_TYPE_PASSWD.
            confList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_PASSWD;
            cnt++;
            confList[cnt].BKRSpath = "/mnt_flash/etc/snmpd.conf";
            confList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            cnt++;
            confList[cnt].BKRSpath = "/mnt_flash/etc/nsupdate.conf";
            confList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            confList[cnt].BKRSpath = "/mnt_flash/etc/server_port.inc";
            confList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            confList[cnt].BKRSpath = "/mnt_flash/set/onvif.conf";
            confList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            confList[cnt].BKRSpath = "/mnt_flash/set/audio/0.raw";
            confList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            cnt++;
            confList[cnt].BKRSpath = "/mnt_flash/set/audio/1.raw";
            confList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            cnt++;
            confList[cnt].BKRSpath = "/mnt_flash/set/audio/2.raw";
            confList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            cnt++;
            confList[cnt].BKRSpath = "/mnt_flash/set/onvif/Access_Policy.dat";
            confList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            cnt++;
            confList[cnt].BKRSpath = "/mnt_flash/set/camera1.jpg";
            confList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            cnt++;
            confList[cnt].BKRSpath = "/mnt_flash/set/vbadmin.conf";
            confList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            cnt++;
            confList[cnt].BKRSpath = "/mnt_flash/var/cron/crontabs/root";
            confList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            cnt++;
            confList[cnt].BKRSpath = "/mnt_flash/set/vba_ssl.conf";
            confList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            confList[cnt].BKRSpath = "/mnt_flash/etc/ssl/key/cakey.pem";
            confList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            cnt++;
            confList[cnt].BKRSpath = "/mnt_flash/etc/ssl/key/serverkey.pem";
            confList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            cnt++;
            confList[cnt].BKRSpath = "/mnt_flash/etc/ssl/cert/servercert.pem";
            confList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            cnt++;
            confList[cnt].BKRSpath = "/mnt_flash/etc/ssl/cert/cacert.pem";
            confList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            cnt++;
            confList[cnt].BKRSpath = "/mnt_flash/etc/ssl/httpd/httpd.pem";
            confList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            cnt++;
            confList[cnt].BKRSpath = "/mnt_flash/etc/racoon.psk";
            confList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            cnt++;
            confList[cnt].BKRSpath = "/mnt_flash/etc/racoon.conf";
            confList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            cnt++;
            confList[cnt].BKRSpath = "/mnt_flash/etc/ipsec.conf";
            confList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            cnt++;
            confList[cnt].BKRSpath = "/mnt_flash/etc/net.conf";
            confList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;

			cnt = 0;
            // The first 21 entries are excluded in every mode. The 11 entries from net.conf onward
            // are excluded only when GetExcludeCount returns the full 32.
            excludeList[cnt].BKRSpath = "/mnt_flash/etc/http_auth.inc";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            excludeList[cnt].BKRSpath = "/mnt_flash/etc/localtime";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            excludeList[cnt].BKRSpath = "/mnt_flash/etc/onvif";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            excludeList[cnt].BKRSpath = "/mnt_flash/etc/fstab";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            excludeList[cnt].BKRSpath = "/mnt_flash/etc/group";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            excludeList[cnt].BKRSpath = "/mnt_flash/etc/host.conf";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            excludeList[cnt].BKRSpath = "/mnt_flash/etc/hostname";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            excludeList[cnt].BKRSpath = "/mnt_flash/etc/htdigest.user";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            excludeList[cnt].BKRSpath = "/mnt_flash/etc/htpasswd.user";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            excludeList[cnt].BKRSpath = "/mnt_flash/etc/inittab";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            excludeList[cnt].BKRSpath = "/mnt_flash/etc/openssl.cnf";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            excludeList[cnt].BKRSpath = "/mnt_flash/etc/rw_id";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            excludeList[cnt].BKRSpath = "/mnt_flash/etc/server_ssl_wo_ca.inc";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            excludeList[cnt].BKRSpath = "/mnt_flash/etc/server_ssl_w_ca.inc";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            excludeList[cnt].BKRSpath = "/mnt_flash/etc/sysctl.conf";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            excludeList[cnt].BKRSpath = "/mnt_flash/etc/syslog.conf.SD";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            excludeList[cnt].BKRSpath = "/mnt_flash/etc/syslog.conf.tmpfs";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            excludeList[cnt].BKRSpath = "/mnt_flash/etc/ssl";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            excludeList[cnt].BKRSpath = "/mnt_flash/etc/ssl/httpd/httpd.pem.new";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            excludeList[cnt].BKRSpath = "/mnt_flash/set/audio";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            excludeList[cnt].BKRSpath = "/mnt_flash/set/onvif";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            excludeList[cnt].BKRSpath = "/mnt_flash/etc/net.conf";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            excludeList[cnt].BKRSpath = "/mnt_flash/etc/ipsec.conf";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            excludeList[cnt].BKRSpath = "/mnt_flash/etc/racoon.conf";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            excludeList[cnt].BKRSpath = "/mnt_flash/etc/racoon.psk";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            excludeList[cnt].BKRSpath = "/mnt_flash/etc/ssl/cert/servercert.pem";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            excludeList[cnt].BKRSpath = "/mnt_flash/etc/ssl/key/serverkey.pem";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            excludeList[cnt].BKRSpath = "/mnt_flash/etc/ssl/httpd/httpd.pem";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            excludeList[cnt].BKRSpath = "/mnt_flash/etc/ssl/httpd/cid.txt";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            excludeList[cnt].BKRSpath = "/mnt_flash/etc/ssl/key/cakey.pem";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            excludeList[cnt].BKRSpath = "/mnt_flash/etc/ssl/cert/cacert.pem";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            excludeList[cnt].BKRSpath = "/mnt_flash/set/vba_ssl.conf";
            excludeList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;

			cnt = 0;
            // CheckCameraServer queries the directories in this order, so the gathered list is
            // grouped by directory in the same order. /mnt_flash/etc/ssl itself is not listed;
            // only its cert, httpd and key subdirectories are.
            tgtDirList[cnt].BKRSpath = "/mnt_flash/etc";
            tgtDirList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            tgtDirList[cnt].BKRSpath = "/mnt_flash/etc/ssl/cert";
            tgtDirList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            tgtDirList[cnt].BKRSpath = "/mnt_flash/etc/ssl/httpd";
            tgtDirList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            tgtDirList[cnt].BKRSpath = "/mnt_flash/etc/ssl/key";
            tgtDirList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            tgtDirList[cnt].BKRSpath = "/mnt_flash/set";
            tgtDirList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            tgtDirList[cnt].BKRSpath = "/mnt_flash/set/audio";
            tgtDirList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            tgtDirList[cnt].BKRSpath = "/mnt_flash/set/onvif";
            tgtDirList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            tgtDirList[cnt].BKRSpath = "/mnt_flash/var/cron/crontabs";
            tgtDirList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;

			cnt = 0;
            // All eight entries are REQUIRED, and net.conf and vba_ssl.conf sit after the first
            // six that MUST_FILE_COUNT_NOT_FULL counts.
            mustList[cnt].BKRSpath = "/mnt_flash/etc/tz.conf";
            mustList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            mustList[cnt].BKRSpath = "/mnt_flash/etc/server_ssl.inc";
            mustList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            mustList[cnt].BKRSpath = "/mnt_flash/etc/passwd";
            mustList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            mustList[cnt].BKRSpath = "/mnt_flash/etc/nsupdate.conf";
            mustList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            mustList[cnt].BKRSpath = "/mnt_flash/etc/server_port.inc";
            mustList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            mustList[cnt].BKRSpath = "/mnt_flash/set/onvif.conf";
            mustList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            mustList[cnt].BKRSpath = "/mnt_flash/etc/net.conf";
            mustList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            cnt++;
            mustList[cnt].BKRSpath = "/mnt_flash/set/vba_ssl.conf";
            mustList[cnt].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;

			// Options/オプション
			optionalList = new List<string>();
            // These ten paths are the SSL, IPsec and vba_ssl.conf files from the tail of
            // excludeList, without net.conf. Each SetConfig call replaces the list with a new one.
            optionalList.Add("/mnt_flash/etc/ssl/cert/servercert.pem");
            optionalList.Add("/mnt_flash/etc/ssl/key/serverkey.pem");
            optionalList.Add("/mnt_flash/etc/ssl/httpd/httpd.pem");
            optionalList.Add("/mnt_flash/etc/ssl/httpd/cid.txt");
            optionalList.Add("/mnt_flash/etc/ssl/key/cakey.pem");
            optionalList.Add("/mnt_flash/etc/ssl/cert/cacert.pem");
            optionalList.Add("/mnt_flash/set/vba_ssl.conf");
            optionalList.Add("/mnt_flash/etc/racoon.conf");
            optionalList.Add("/mnt_flash/etc/racoon.psk");
            optionalList.Add("/mnt_flash/etc/ipsec.conf");
        }
        /// <summary>
        /// Get syslog recorded in SD card / sDカードに記録されたシステムログを取得する
        /// </summary>
        /// <returns>file path/ファイルパス</returns>
        public override string GetCardSyslogFilename()
        {
            // This fixed path on the camera's SD card does not depend on any camera setting.
            return "/mnt/card/selnevel001/log/msg";
        }
        
        /// <summary> is Standard Browser Priority? / 標準ブラウザ優先フラグ </summary>
        public override bool IsStandardBrowserPriority()
        {
            // Internet Explore only / InternetExploreのみ
            return false;
        }

        /// <summary> Firmware Upgrade / ファームウェアアップ </summary>
        public override bool FirmUp()
        {
            return FirmUpBeforeNEmodel();
        }

        /// <summary> Display the camera name in the multi-byte or not. / カメラ名を多バイトで表示するかどうか </summary>
        public override bool DoesDisplayMultibyteCameraName()
        {
            return false;
        }

        /// <summary> Wait until when the restore processing is completed / 単体リストア処理が完了するまで待つ </summary>
        public override int WaitUntilRestorationIsComplete()
        {
            // Returns ERR_OK at once, without polling the camera.
            return (int)BackupRestore.ERR_OK;
        }

        #region Setting download / 設定情報ダウンロード
        /// <summary> Does setting ready by WVDATA support? / 設定情報準備対応フラグ </summary>
        public override bool SupportsInitializeByWVDATA
        {
            get { return false; }
        }
        #endregion
    }
}
