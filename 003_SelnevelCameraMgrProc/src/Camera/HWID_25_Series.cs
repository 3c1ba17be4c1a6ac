/*
 * Adapts the shared camera base's backup and restore steps to one camera family. It builds the
 * lists of target directories and excluded paths, walks the camera's directories over HTTP to
 * collect the files to back up, writes the backup header and file list, and checks and indexes a
 * backup file before restore. SetConfig must run first, because it creates tgtDirList, excludeList
 * and the strArray accumulator that CheckCameraServer and the recursive SetBackupFileListSub fill
 * in. CheckCameraServer leaves the collected paths in BKRSfileList, and WriteBackupHeader lays
 * them out. CheckBackupFile reads the same layout back into BKRSfileList and BkConf.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Selnevel.CameraMgrProc.Maintenance.Tools;
using Selnevel.Common.NetWork;
using System.Linq;
using Selnevel.Common;


namespace Selnevel.CameraMgrProc.Camera
{
    /// <summary>
    ///  モデル差吸収クラス（新方式カメラ）
    /// </summary>
    class HWID_25_Series : Base.CameraBase
    {
        /// <summary>
        /// Directories whose contents are backed up, rebuilt by SetConfig with TGT_DIR_COUNT
        /// entries in the order CheckCameraServer walks them.
        /// </summary>
        protected BackupFileInfo[] tgtDirList;

        /// <summary>
        /// Collects full file paths across the recursive SetBackupFileListSub calls; SetConfig
        /// replaces it with an empty list, so each CheckCameraServer run starts from nothing.
        /// </summary>
        ArrayList strArray;

        /// <summary>
        /// Offset where file data would start with an empty list; the real data start is this plus
        /// the list length in characters, e.g. 1536 + 66 = 1602 for three 20-character paths that
        /// each add a 2-character newline.
        /// </summary>
        protected const int FILEDATASTARTPOS = 1536 + 0;

        /// <summary>
        /// Fixed offset (512) of the file-count line; the header text and its zero padding fill the
        /// bytes before it.
        /// </summary>
        public const int FILELISTSTARTPOS = 0x200;

        /// <summary>
        /// Must equal the number of tgtDirList entries SetConfig fills.
        /// </summary>
        public const int TGT_DIR_COUNT = 5;
      
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public HWID_25_Series()
        {
            this.IsCGIbkrs = false;
            this.isDirEntirely = true;
            this.BKRSfileList = null;
            // 31 equals the number of exclude entries SetConfig fills (indices 0 to 30); the
            // not-full count of 3 limits IsExcludeFile to the first three of them.
            this.EXCLUDE_FILE_COUNT = 31;
            this.EXCLUDE_FILE_COUNT_NOT_FULL = 3;
            IsBKNeedReboot = true;

        }

        public override bool needsReloadingXmlOnFirmUp { get { return true; } }
        
        /// <summary>
        /// バージョン情報を取得する
        /// </summary>
        public override string BASE_BACKUPFILEVERSION
        {
            get { return "2.0"; }
        }

        /// <summary>
        /// IPアドレスの入っているレジストリのパス
        /// </summary>
        /// <returns>IPアドレスの入っているレジストリのパス</returns>
        protected override string GetRegistryConnectionDataPath()
        {
            return "SOFTWARE\\Selnevel\\WebView\\VBAdminWeb\\1.3";
        }

        /// <summary>
        /// Only rebuilds the configuration lists, without asking the camera for a file list; any
        /// exception from SetConfig becomes CP_E_FAIL.
        /// </summary>
        protected override int CheckCameraServerRS()
        {
            try
            {
                SetConfig();
            }
            catch
            {
                return (int)ErrHandling.CP_E_FAIL;
            }

            return 0;

        }

        public override int CheckCameraServer()
        {
            try
            {
                SetConfig();
            }
            catch
            {
                return (int)ErrHandling.CP_E_FAIL;
            }

            int ret = 0;

            // Walks each target directory in order; an error on a CONFIG_TYPE_OPTION directory
            // (here only /mnt_flash/fonts) is cleared so the walk goes on, while any other error
            // stops it and is returned.
            for (int i = 0; i < TGT_DIR_COUNT; i++)
            {
                if (!IsExcludeFile(tgtDirList[i].BKRSpath))
                {
                    ret = SetBackupFileListSub(tgtDirList[i].BKRSpath);

                    if (ret != 0)
                    {
                        if (tgtDirList[i].BKRStype != BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION)
                        {
                            break;
                        }
                        else
                        {
                            ret = 0;
                        }
                    }
                }
            }
            // BKRSfileList is replaced only on success with at least one file; otherwise it keeps
            // its previous value.
            if ((ret == 0) && (strArray.Count > 0))
            {
                this.BKRSfileList = (string[])strArray.ToArray(typeof(string));
            }
            return ret;
        }

        /// <summary>
        /// バックアップ対象ファイルリストの取得
        /// </summary>
        /// <returns>エラーコード</returns>
        protected virtual int SetBackupFileListSub(string path)
        {
            int ret = 0;

            string[] directoryList = null;

            ArrayList tmpDirArrayList = new ArrayList();

            RequestSettings reqSettings = new RequestSettings();

            // The camera answers with a listing of the given path; each level of the recursion
            // opens its own connection and closes it on every return path.
            string reqURL = "/-wvdata-/FileList?path=";

            reqURL = reqURL + path;

            this.Connect();

            ret = this.SendURL(reqURL, reqSettings);

            if (ret != 0)
            {
                this.Disconnect();

                return ret;
            }

            string body = string.Empty;

            body = this.HttpProt.ReadAllString();

            if (body == string.Empty)
            {
                // An empty listing is reported as error 301.
                ret = 301;

                this.Disconnect();
                return ret;
            }

            string[] fileArray = null;

            // Names from the call with true are treated as files; each becomes path + "/" + name,
            // e.g. "/mnt_flash/set" and "a.conf" give "/mnt_flash/set/a.conf", and is kept unless
            // it exactly matches an active exclude entry.
            int fileListCnt = GetFileList(body, out fileArray, true);

            if (fileListCnt > 0)
            {
                for (int i = 0; i < fileListCnt; i++)
                {
                    string strTxtResource = path + "/" + fileArray[i];

                    if (!IsExcludeFile(strTxtResource))
                    {
                        strArray.Add(strTxtResource);
                    }
                }
            }

            fileArray = null;

            // Names from the call with false are recursed into as subdirectories; excluded ones
            // are dropped here, so nothing under them is listed.
            int dirListCnt = GetFileList(body, out fileArray, false);

            if (dirListCnt > 0)
            {
                for (int i = 0; i < dirListCnt; i++)
                {
                    string strTxtResource = path + "/" + fileArray[i];

                    if (!IsExcludeFile(strTxtResource))
                    {
                        tmpDirArrayList.Add(strTxtResource);
                    }
                }

                if (tmpDirArrayList.Count > 0)
                {
                    directoryList = (string[])tmpDirArrayList.ToArray(typeof(string));
                }
            }

            // Depth-first recursion; the first failing subdirectory stops the rest and its code is
            // returned, though paths already added to strArray stay there.
            for (int tmpFlag = 0; tmpFlag < tmpDirArrayList.Count; tmpFlag++)
            {
                ret = this.SetBackupFileListSub(directoryList[tmpFlag]);

                if (ret != 0)
                {
                    break;
                }
            }

            // The disconnect comes only after all subdirectories have been walked.
            this.Disconnect();
            return ret;

        }

        protected virtual bool IsExcludeFile(string filepath)
        {
            // Exact, case-sensitive string equality, so a directory entry such as
            // "/mnt_flash/etc/ssl" matches only that path; files below it are skipped only because
            // the walk never enters the directory.
            for (int cnt = 0; cnt < this.GetExcludeCount(); cnt++)
            {
                if (filepath == this.excludeList[cnt].BKRSpath)
                {
                    return true;
                }
            }

            return false;

        }

        /// <summary>
        /// エントリされている除外ファイル数を取得
        /// </summary>
        /// <returns>除外ファイル数</returns>
        protected virtual int GetExcludeCount()
        {
            // With IsAllowedAllRestore false all 31 entries apply; when it is true only the first
            // three (rw_id, http_auth.inc, localtime) are skipped, so the other listed paths are
            // backed up too.
            if (!this.IsAllowedAllRestore)
            {
                return this.EXCLUDE_FILE_COUNT;
            }
            else
            {
                return this.EXCLUDE_FILE_COUNT_NOT_FULL;
            }
        }

        /// <summary>
        /// BackUp共通ヘッダ書き込み処理を行う
        /// </summary>
        /// <param name="fs">FileStreamオブジェクト</param>
        /// <returns> エラーコード</returns>
        public override int WriteBackupHeader(FileStream fs)
        {
            int ret = 0;

            try
            {
                // Layout: header text at 0, zero padding up to FILELISTSTARTPOS, the count line
                // and the paths, then zero padding so the data starts at 1536 + list length.
                int totalSize = FILEDATASTARTPOS;
                int headerSize = 0;
                byte dummydata = 0x00;

                // The writer buffers text, so each Flush before fs.WriteByte or fs.Seek keeps the
                // text ahead of the raw padding bytes; headerSize counts characters, which equal
                // bytes only while every character encodes to one byte.
                StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.Default);

                //識別データ
                sw.Write(this.GetBkFileVersion() + Environment.NewLine + Environment.NewLine);
                headerSize += this.GetBkFileVersion().Length + Environment.NewLine.Length * 2;

                //モデルバージョン
                sw.Write(this.GetModelVersion() + Environment.NewLine);
                headerSize += this.GetModelVersion().Length + Environment.NewLine.Length;

                //作成日時
                DateTime dateTime = DateTime.Now;
                sw.Write("Created : ");
                sw.Write(dateTime.ToString("yyyy/MM/dd HH:mm:ss") + Environment.NewLine);
                // The length of the format string stands in for the formatted timestamp, since
                // both have 19 characters with a one-character date separator.
                headerSize += "Created : ".Length + "yyyy/MM/dd HH:mm:ss".Length + Environment.NewLine.Length;

                //たんまつ情報UNIT名
                string text = "Host Name : " + CamData.GetValidIPAddress(false, false); 
                sw.Write(text + Environment.NewLine);
                sw.Flush();
                headerSize += text.Length + Environment.NewLine.Length;

                //リスト領域識別ID　位置
                int fileListLength = 0;
                // Sum of each path plus its newline; this is the List Length value and also the
                // size of the list text after the count line. A null BKRSfileList makes Count()
                // throw, which the catch turns into CP_E_FAIL.
                for (int i = 0; i < this.BKRSfileList.Count(); i++)
                {
                    fileListLength = fileListLength + this.BKRSfileList[i].Length + Environment.NewLine.Length;
                }

                text = "List Length : " + fileListLength.ToString();
                sw.Write(text + Environment.NewLine);
                sw.Flush();
                headerSize += text.Length + Environment.NewLine.Length;

                totalSize += fileListLength;
                // Pads with zeros from the end of the header text up to offset 0x200.
                for (int i = 0; i < (FILELISTSTARTPOS - headerSize); i++)
                {
                    fs.WriteByte(dummydata);
                }

                //Move to the start of FileList
                int fileListSPos = FILELISTSTARTPOS;
                headerSize = 0;
                fs.Seek(fileListSPos, SeekOrigin.Begin);
                sw.Write(this.BKRSfileList.Count().ToString() + Environment.NewLine);
                headerSize += this.BKRSfileList.Count().ToString().Length + Environment.NewLine.Length;

                for (int i = 0; i < this.BKRSfileList.Count(); i++)
                {
                    sw.Write(this.BKRSfileList[i] + Environment.NewLine);
                }
                sw.Flush();
                headerSize += fileListLength;
                // The pad is (1536 + L) - (count line + L) - 512; with 3 paths the count line
                // "3\r\n" is 3 characters, so 1021 zero bytes follow the list and end at
                // totalSize.
                for (int i = 0; i < (totalSize - headerSize - fileListSPos); i++)
                {
                    fs.WriteByte(dummydata);
                }
                // Leaves the stream at the data start, so the next bytes written land at
                // totalSize.
                fs.Seek(totalSize, SeekOrigin.Begin);

            }
            catch
            {
                ret = (int)ErrHandling.CP_E_FAIL;
            }

            return ret;

        }

        /// <summary>
        /// リストア対象ファイルのバージョンチェックを行う
        /// </summary>
        /// <param name="fs">FileStreamオブジェクト</param>
        /// <returns>エラーコード</returns>
        public override int CheckFileVersion(FileStream fs)
        {
            int ret = (int)(ErrHandling.CP_E_BAD_TYPE_BACKUPFILE);

            string ver = this.GetFileVersion(fs);

            // Only a version string equal to BASE_BACKUPFILEVERSION ("2.0") passes; a null or
            // different value gives CP_E_BAD_TYPE_BACKUPFILE.
            if (ver != null && String.Compare(ver, this.BASE_BACKUPFILEVERSION) == 0)
            {
                ret = 0;
            }

            return ret;
        }

        /// <summary>
        /// リストア対象ファイルのデータをチェックする
        /// </summary>
        /// <param name="fs">FileStreamオブジェクト</param>
        /// <param name="nFileSize">ファイルサイズ</param>
        /// <returns>エラーコード</returns>
        public override int CheckBackupFile(FileStream fs, long nFileSize)
        {
            int ret = 0;

            int listLengths = 0;
            try
            {
                // Both readers share fs: the StreamReader parses the header text and the list, and
                // the BinaryReader reads the 8-byte entry headers in the data area.
                BinaryReader backupFile = new BinaryReader(fs);
                StreamReader reader = new StreamReader(fs);
                fs.Seek(0, SeekOrigin.Begin);
                //Check backup list in header
                string text = reader.ReadToEnd();
                int listIdStart = 0;
                // Takes the digits between "List Length : " and the CRLF that follows it, as
                // WriteBackupHeader wrote them.
                int listLengthsStart = text.IndexOf("List Length : ") + ("List Length : ").Length;
                int listLengthsEnd = text.IndexOf("\r\n", listLengthsStart);
                listLengths = int.Parse(text.Substring(listLengthsStart, listLengthsEnd - listLengthsStart));
                if (listLengths < 0)
                {
                    return (int)ErrHandling.CP_E_FILE_ERROR;
                }
                int startpos = FILELISTSTARTPOS; //Header file is set a fixed position.
                // root is the data start, the same 1536 + list length that WriteBackupHeader used
                // as totalSize.
                int root = FILEDATASTARTPOS + listLengths;
                //Read List
                fs.Seek(startpos, SeekOrigin.Begin);
                text = reader.ReadToEnd();
                listIdStart = 0;
                // The count line ends where the first path begins, so the count is the text before
                // the first "/mnt_flash"; int.Parse accepts the trailing CRLF, so "3\r\n" gives 3.
                int listCntEnd = text.IndexOf("/mnt_flash");
                int listCnt = int.Parse(text.Substring(listIdStart, listCntEnd - listIdStart));
                // Each entry needs at least 8 bytes for its length and index, so more than
                // (nFileSize - root) / 8 entries cannot fit.
                if (listCnt < 0 || listCnt > (nFileSize - root) / 8)
                {
                    return (int)ErrHandling.CP_E_FILE_ERROR;
                }
                listIdStart = listCntEnd;
                ArrayList fileList = new ArrayList();
                for (int i = 0; i < listCnt; i++)
                {
                    // Each path runs to the next CRLF, searched from 10 characters (the length of
                    // "/mnt_flash") past its start; the next path starts 2 characters after that
                    // CRLF.
                    int linesize = text.IndexOf("\r\n", listIdStart + ("/mnt_flash").Length);
                    fileList.Add(text.Substring(listIdStart, linesize - listIdStart));
                    listIdStart = linesize + 2;
                }
                

                if (ret == 0 && fileList.Count > 0)
                {
                    this.BKRSfileList = (string[])fileList.ToArray(typeof(string));
                }

                // One BackupDataInfo per list entry, filled below with its size and content
                // offset.
                this.BkConf = new BackupDataInfo[listCnt];
                for (int i = 0; i < listCnt; i++)
                {
                    this.BkConf[i] = new BackupDataInfo();
                }
                
                //Read Data
                fs.Seek(root, SeekOrigin.Begin);
                for (int i = 0; i < listCnt; i++)
                {
                    if (nFileSize <= root + 4)
                    {
                        return (int)ErrHandling.CP_E_FILE_ERROR;
                    }
                    // Each entry starts with a 4-byte length and a 4-byte index in BitConverter's
                    // machine byte order.
                    int fileLength = BitConverter.ToInt32(backupFile.ReadBytes(4), 0);
                    int fileCnt = BitConverter.ToInt32(backupFile.ReadBytes(4), 0);
                    // Indices are 1-based and must run 1, 2, 3 in list order.
                    if (fileCnt != (i+1))
                    {
                        return (int)ErrHandling.CP_E_FILE_ERROR;
                    }
                    // The long cast keeps root + 8 + fileLength from overflowing int before it is
                    // compared with the file size.
                    if (fileLength < 0 || (long)root + 8 + fileLength > nFileSize)
                    {
                        return (int)ErrHandling.CP_E_FILE_ERROR;
                    }
                    this.BkConf[i].nSize = fileLength;
                    root += 8;
                    // nPos points past the 8-byte entry header to the content; e.g. root 1602 and
                    // length 100 give nPos 1610, with the next entry at 1710.
                    this.BkConf[i].nPos = root;
                    // A zero-length entry needs no seek, because the reader already sits at the
                    // next entry header.
                    if (fileLength > 0)
                    {
                        root += fileLength;
                        fs.Seek(root, SeekOrigin.Begin);
                    }
                }
            }
            catch
            {
                // Any parse, range or read exception, such as from a missing CRLF, is reported as
                // CP_E_FILE_ERROR.
                ret = (int)ErrHandling.CP_E_FILE_ERROR;
            }

            return ret;
        }


        protected virtual void SetConfig()
        {
            #region 除外ファイル

            // Allocates exactly EXCLUDE_FILE_COUNT entries and fills indices 0 to 30, so adding an
            // exclude path also needs a larger count in the constructor.
            excludeList = new BackupFileInfo[EXCLUDE_FILE_COUNT];
            for (int num = 0; num < EXCLUDE_FILE_COUNT; num++)
            {
                excludeList[num] = new BackupFileInfo();
            }

            tgtDirList = new BackupFileInfo[TGT_DIR_COUNT];
            for (int j = 0; j < TGT_DIR_COUNT; j++)
            {
                tgtDirList[j] = new BackupFileInfo();
            }

            strArray = new ArrayList();

            int index = 0;


            index = 0;

            // rwp id file
            excludeList[index].BKRSpath = "/mnt_flash/etc/rw_id";
            excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;

            excludeList[index].BKRSpath = "/mnt_flash/etc/http_auth.inc";
            excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;

            // timezone file
            excludeList[index].BKRSpath = "/mnt_flash/etc/localtime";
            excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;

            // hostname file
            excludeList[index].BKRSpath = "/mnt_flash/etc/hostname";
            excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            
            // host password file 
            excludeList[index].BKRSpath = "/mnt_flash/etc/htdigest.user";
            excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;

            // user password file
            excludeList[index].BKRSpath = "/mnt_flash/etc/htpasswd.user";
            excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;

            // inittab file
            excludeList[index].BKRSpath = "/mnt_flash/etc/inittab";
            excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;

            // IPsec file
            excludeList[index].BKRSpath = "/mnt_flash/etc/ipsec.conf";
            excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;

            // network file
            excludeList[index].BKRSpath = "/mnt_flash/etc/net.conf";
            excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;

            // openssl file
            excludeList[index].BKRSpath = "/mnt_flash/etc/openssl.cnf";
            excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            
            // racoon.conf file
            excludeList[index].BKRSpath = "/mnt_flash/etc/racoon.conf";
            excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;

            // racoon.psk file
            excludeList[index].BKRSpath = "/mnt_flash/etc/racoon.psk";
            excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;

            // server_ssl_wo_ca.inc file
            excludeList[index].BKRSpath = "/mnt_flash/etc/server_ssl_wo_ca.inc";
            excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;

            // server_ssl_w_ica.inc file
            excludeList[index].BKRSpath = "/mnt_flash/etc/server_ssl_w_ica.inc";
            excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;

            // server_ssl_w_sca.inc file
            excludeList[index].BKRSpath = "/mnt_flash/etc/server_ssl_w_sca.inc";
            excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;

            // sysctl file
            excludeList[index].BKRSpath = "/mnt_flash/etc/sysctl.conf";
            excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;

            // syslog file
            excludeList[index].BKRSpath = "/mnt_flash/etc/syslog.conf.SD";
            excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            excludeList[index].BKRSpath = "/mnt_flash/etc/syslog.conf.tmpfs";
            excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            
            // wpa supplicant file
            excludeList[index].BKRSpath = "/mnt_flash/etc/wpa_supplicant.conf";
            excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;

            // 証明書のキーペア関連ファイル
            excludeList[index].BKRSpath = "/mnt_flash/etc/ca/cacert.pem";
            excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            excludeList[index].BKRSpath = "/mnt_flash/etc/ca/cakey.pem";
            excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            // IsExcludeFile compares only BKRSpath; it does not read the OPTION or REQUIRED type.
            excludeList[index].BKRSpath = "/mnt_flash/etc/ieee8021x";
            excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            excludeList[index].BKRSpath = "/mnt_flash/etc/onvif/cacert/0";
            excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            excludeList[index].BKRSpath = "/mnt_flash/etc/onvif/cacert/1";
            excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            excludeList[index].BKRSpath = "/mnt_flash/etc/onvif/cert/0";
            excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            excludeList[index].BKRSpath = "/mnt_flash/etc/onvif/cert/1";
            excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;

            // With the full exclude count, this exact match stops the walk from entering
            // /mnt_flash/etc/ssl.
            excludeList[index].BKRSpath = "/mnt_flash/etc/ssl";
            excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            excludeList[index].BKRSpath = "/mnt_flash/etc/ssl/cert.pem";
            excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            excludeList[index].BKRSpath = "/mnt_flash/etc/ssl/httpd.pem";
            excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            excludeList[index].BKRSpath = "/mnt_flash/etc/ssl/key.pem";
            excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            excludeList[index].BKRSpath = "/mnt_flash/set/vba_ssl.conf"; 
            excludeList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;

            #endregion

            #region 対象ファイル

            // Five target directories, matching TGT_DIR_COUNT; only the fonts directory is
            // optional, so CheckCameraServer ignores a listing failure there.
            index = 0;

            // write protect file
            tgtDirList[index].BKRSpath = "/mnt_flash/etc";
            tgtDirList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;

            index++;
            // setting file
            tgtDirList[index].BKRSpath = "/mnt_flash/set";
            tgtDirList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;


            index++;
            // cron file
            tgtDirList[index].BKRSpath = "/mnt_flash/var/cron";
            tgtDirList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;

            // JavaScript File
            tgtDirList[index].BKRSpath = "/addon";
            tgtDirList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;

            // Font File
            tgtDirList[index].BKRSpath = "/mnt_flash/fonts";
            tgtDirList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;



            #endregion
            
            // Rebuilt from scratch with ten paths on each SetConfig call.
            optionalList = new List<string>();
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
        /// syslog serverに送信したメッセージを保存するメモリカード上ファイルのパスを取得する
        /// </summary>
        public override string GetCardSyslogFilename()
        {
            return "/mnt/card/selnevel001/log/msg";
        }


        /// <summary>
        /// <para>フォントファイルがカメラから削除されるモデルかどうかを返す</para>
        /// <para>Boxでは削除されるので、このメソッドをオーバーライドする</para>
        /// </summary>
        protected override bool IsNeedRemoveFont()
        {
            return true;
        }

        public override bool IsStandardBrowserPriority()
        {
            return false;
        }

        /// <summary>
        /// Delegates entirely to FirmUpBeforeNEmodel and returns its result.
        /// </summary>
        public override bool FirmUp()
        {
            return FirmUpBeforeNEmodel();
        }

        #region E09対応
        public override bool DoesDisplayMultibyteCameraName()
        {
            return false;
        }

        #endregion

        /// <summary>
        /// ファイル復元*終了*までの待ち合わせを行います。
        /// HWID_25系では待ち合わせを行わず、常に正常終了を返します
        /// </summary>
        public override int WaitUntilRestorationIsComplete()
        {
            return 0;
        }


        /// <summary>
        /// リストア処理がカメラ上書込み済みの標準値にて動いているモデルかどうか
        /// 2015/12 時点で Box以外は リストア処理が機能するので、ret=false で返す
        /// </summary>
        public override bool SupportsInitializeByWVDATA
        {
            get { return false; }
        }

        /// <summary>
        /// The flag values overlap: SupportPTZ is 3, VD_MD is 6 and Box is 2, so the Box bit is
        /// also set in both others, and None is -1, which has every bit set.
        /// </summary>
        [Flags]
        public enum CameraType
        {
            None = -1,
            SupportPTZ = 0x0001 | 0x0002,
            VD_MD = 0x0002 | 0x0004,
            Box = 0x0002
        }
    }
}
