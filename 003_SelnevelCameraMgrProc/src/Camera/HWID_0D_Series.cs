/*
 * Backs up and restores a camera's configuration files through the camera's `-wvdata-` CGI, and
 * answers a few fixed per-model questions such as viewer URI, syslog path and browser preference.
 * SetConfig builds two ordered tables of camera file paths and kinds, one for current backups and
 * one for the older file version, plus a list of files to delete before a full restore.
 * CheckCameraServer asks the camera which table paths exist and records them in BKRSfileList.
 * CheckFileVersion sets isConfig100, which picks the table; CheckBackupFile then indexes the
 * records after the 512-byte header into BkConf. Upload writes those records back to the camera,
 * so it needs BKRSfileList, isConfig100 and BkConf filled first. WriteBackupHeader produces the
 * header that the record layout starts after.
 */
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.Common.NetWork;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Selnevel.CameraMgrProc.Camera
{
    /// <summary>
    /// HWID 0x 0Dシリーズカメラの内部データ管理クラス
    /// </summary>
    class HWID_0D_Series : CameraBase
    {
        /// <summary>コンフィグデータのリスト</summary>
        protected Maintenance.Tools.BackupFileInfo[] confList;
        /// <summary>コンフィグデータのリスト（プログラムバージョン1.2用）</summary>
        protected Maintenance.Tools.BackupFileInfo[] confList_100;
        /// <summary>内蔵ファイルのコンフィグバージョンフラグ RPB21285-C01</summary>
        protected bool isConfig100;

        /// <summary>カメラタイプ</summary>
        [Flags]
        public enum CameraType
        {
            None = -1,                   //設定なし
            SupportPTZ = 1,      // PTZ対応内蔵機
            FixOrBox = 0        // PTZ非対応内蔵機
        };

        /// <summary>ファイルのコンフィグデータ開始位置</summary>
        protected const int FILEDATASTARTPOS = 512;
        /// <summary>
        /// A backup whose version string equals this value is accepted by CheckFileVersion and read
        /// with the 29-entry confList table, the same as BASE_BACKUPFILEVERSION.
        /// </summary>
        public const string BASE_BACKUPFILEVERSION_CONFIG101 = "1.3";
        /// <summary>
        /// A backup with this version string sets isConfig100, so CheckBackupFile and Upload use
        /// the 27-entry confList_100 table instead.
        /// </summary>
        public const string BASE_BACKUPFILEVERSION_CONFIG100 = "1.2";
        /// <summary>
        /// Number of entries SetConfig writes into confList; it also sizes BKRSfileList and bounds
        /// the existence probe in CheckCameraServer.
        /// </summary>
        public const int CONFIG_FILE_COUNT = 29;
        /// <summary>
        /// Record count used for a restore that is not a full restore: the first 19 confList
        /// entries, tz.conf through zone.conf, so the SSL, IPsec and net.conf entries at the end
        /// are skipped.
        /// </summary>
        public const int CONFIG_FILE_COUNT_NOT_FULL = 19;
        /// <summary>
        /// Number of entries in confList_100; it is two fewer than confList because
        /// preset_tour.conf and zone.conf are absent from that table.
        /// </summary>
        public const int CONFIG_FILE_COUNT_100 = 27;
        /// <summary>
        /// Partial-restore count for confList_100, covering tz.conf through the crontab file.
        /// CheckBackupFile also uses it as the boundary for rejecting a missing password record,
        /// and GetAdminViewerUri compares HWID against it.
        /// </summary>
        public const int CONFIG_FILE_COUNT_NOT_FULL_100 = 17;
        protected const string VBM40_MODEL_NAME = "VB-M40";
        protected const string ONVIF_EXCLUDE_VER = "1.0.0";

        /// <summary>コンストラクタ </summary>
        public HWID_0D_Series()
        {
            // Backup and restore here use the per-file `-wvdata-` requests instead of the CGI
            // backup path or whole-directory copying.
            IsCGIbkrs = false;
            isDirEntirely = false;

            // Stays null until CheckCameraServer allocates it, and Upload iterates over it, so the
            // existence probe must run before any upload.
            BKRSfileList = null;
            isConfig100 = false;

            // CreateDir in this class always goes through CreateDirByFTP, which matches this flag.
            IsFTP = true;               // MGR-C097

            IsBKNeedReboot = true;
        }

        /// <summary>GetAdminViewerUriで使用するレジストリのパス</summary>
        protected override string GetRegistryConnectionDataPath() { return @"SOFTWARE\Selnevel\WebView\VBAdminWeb\1.0"; }
        /// <summary>
        /// Adminビューワアクセス用URI取得
        /// </summary>
        /// <returns>アクセスURI</returns>
        public override string GetAdminViewerUri()
        {
            // Scheme follows the SSL setting and the port is the camera's configured port; the
            // language folder and page are appended at the return.
            string uri = (CamData.IsUseSSL ? "https://" : "http://") + CamData.GetValidIPAddress(true, false) + ":" + CamData.PortNum.ToString();
            //-----------------------------------------------------
            //表示言語はUIカルチャから取得する。
            //サポート言語はカメラごとに異なるため、決まっている言語以外は英語で対応するとしている
            string strLang = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
            // Cameras with HWID below 17 accept six viewer languages; any other HWID accepts only
            // English and Chinese. In both branches an unsupported UI culture falls back to
            // ViewLanguage.EN.
            if (CamData.HWID < CONFIG_FILE_COUNT_NOT_FULL_100)
            {
                // A UI culture whose two-letter name is not one of these six is replaced by
                // English, because the viewer has no folder for it.
                if (strLang != Common.Tools.ViewLanguage.JA &&
                      strLang != Common.Tools.ViewLanguage.EN &&
                      strLang != Common.Tools.ViewLanguage.FR &&
                      strLang != Common.Tools.ViewLanguage.IT &&
                      strLang != Common.Tools.ViewLanguage.DE &&
                      strLang != Common.Tools.ViewLanguage.ES)
                {
                    strLang = Common.Tools.ViewLanguage.EN;
                }
            }
            else
            {
                // Example: a culture that matches ViewLanguage.FR stays unchanged on the first
                // branch but becomes ViewLanguage.EN here.
                if (strLang != Common.Tools.ViewLanguage.EN &&
                      strLang != Common.Tools.ViewLanguage.ZH)
                {
                    strLang = Common.Tools.ViewLanguage.EN;
                }
            }
            //------------------------------------------------------
            // フォルダ指定の 0x シリーズ対応
            string command = string.Format("/viewer/admin/{0}/admin.html", strLang);

            return (uri + command);
        }

        /// <summary>バックアップファイルのヘッダー作成</summary>
        /// <param name="fs">ファイルストリーム</param>
        /// <returns>エラーコード</returns>
        public override int WriteBackupHeader(FileStream fs)
        {
            // 0 means the header and its padding were written; 410 is returned if any write or
            // seek throws.
            int ret = 0;

            try
            {
                // Config records always start at byte 512. The text header is written first, and
                // the gap up to that offset is filled with zero bytes.
                int nCount = FILEDATASTARTPOS;
                int nSize = 0;
                byte b = 0;
                // The writer is flushed but never disposed, because disposing a StreamWriter also
                // closes the underlying FileStream that the caller goes on writing to.
                StreamWriter sw = new StreamWriter(fs, Encoding.Default);

                // モデル名バージョン
                sw.Write(GetBkFileVersion() + Environment.NewLine + Environment.NewLine);
                // nSize tracks the header length in characters so that the zero padding can start
                // right after it. Each NewLine counts as two on Windows.
                nSize += GetBkFileVersion().Length + Environment.NewLine.Length * 2;

                // 機種名
                sw.Write(GetModelVersion() + Environment.NewLine);
                nSize += GetModelVersion().Length + Environment.NewLine.Length;

                // 作成日時
                DateTime dtNow = DateTime.Now;
                sw.Write("Created : ");
                sw.Write(dtNow.ToString("yyyy/MM/dd HH:mm:ss") + Environment.NewLine);
                // The length is taken from the format pattern rather than the written text,
                // because "yyyy/MM/dd HH:mm:ss" has the same 19 characters as its output. With
                // "Created : " (10) and a two-character newline, this adds 31.
                nSize += ("Created : " + "yyyy/MM/dd HH:mm:ss").Length + Environment.NewLine.Length;

                // IPアドレス
                string strHostName = string.Format("Host Name : {0}", CamData.GetValidIPAddress(false, false));
                sw.Write(strHostName + Environment.NewLine);
                nSize += strHostName.Length + Environment.NewLine.Length;

                // The StreamWriter buffers its output, so it must be flushed before the raw seek
                // and WriteByte calls, or the text would land after the padding.
                sw.Flush();

                // Example: a header of 80 characters leaves 432 zero bytes to fill offsets 80 to
                // 511. If the header reaches 512 or more, the loop runs zero times.
                fs.Seek(nSize, SeekOrigin.Begin);
                for (int i = 0; i < nCount - nSize; i++)
                {
                    fs.WriteByte(b);
                }

                // Leaves the stream at offset 512, where CheckBackupFile expects the first record.
                fs.Seek(nCount, SeekOrigin.Begin);
            }
            catch
            {
                // Any exception during header writing is reported only as 410, and the stream
                // position is then undefined.
                ret = 410;
            }

            return ret;
        }

        /// <summary>カメラサーバーのヘルスチェック（復元）</summary>
        /// <returns>エラーコード</returns>
        protected override int CheckCameraServerRS() { return CheckCameraServer(); }

        /// <summary>カメラサーバーのヘルスチェック（バックアップ）</summary>
        /// <returns>エラーコード</returns>
        public override int CheckCameraServer()
        {
            int ret = 0;
            try
            {
                // One slot per confList entry. A slot holds the camera path when the file exists,
                // "" when it is absent but allowed, and stays null if the loop stops before
                // reaching it.
                BKRSfileList = new string[CONFIG_FILE_COUNT];

                // The tables are rebuilt on every check, so confList is always fresh here; a
                // failure while building them is reported as 410.
                SetConfig();

            }
            catch
            {
                return 410;
            }

            RequestSettings cmd = new RequestSettings();
            try
            {
                // Every one of the 29 confList entries is probed, even when a restore later uses
                // the 27-entry table, so BKRSfileList indices always follow confList order.
                for (int i = 0; i < CONFIG_FILE_COUNT; i++)
                {
                    // Each probe opens its own connection and closes it at the end of the
                    // iteration.
                    Connect();

                    // CGIを使用し、ファイル存在チェックを行う
                    string url = "/-wvdata-/FileData?path=" + confList[i].BKRSpath;
                    // A FileData request for the exact path. 0 means the file is present, 304
                    // means it was not found, and any other code ends the loop with that value.
                    ret = SendURL(url, cmd);
                    switch (ret)
                    {
                        case 0:
                            BKRSfileList[i] = confList[i].BKRSpath;
                            break;
                        // A missing file falls back to checking whether its parent directory
                        // exists, which decides between an absent-but-allowed file and a hard
                        // failure.
                        case 304:
                            // ファイルが見つからない場合、ディレクトリ存在チェックを行う
                            url = "/-wvdata-/FileList?path=";
                            string temppath1 = confList[i].BKRSpath;
                            // Example: "/mnt_flash/etc/tz.conf" gives "/mnt_flash/etc". A path
                            // whose only slash is at index 0 leaves the path parameter empty.
                            int pos = temppath1.LastIndexOf('/');
                            if (pos > 0)
                                url += temppath1.Substring(0, pos);

                            ret = SendURL(url, cmd);
                            // If the directory lookup fails, a 304 becomes 202 and any other code
                            // becomes 301.
                            if (ret != 0)
                            {
                                if (ret == 304)
                                    ret = 202;
                                else
                                    ret = 301;
                            }
                            // ディレクトリが存在してもファイルが存在しない場合、エラーとする種別
                            if (ret == 0)
                            {
                                // With the directory present, a missing password-type or
                                // no-restore file still counts as 202. The break leaves the switch
                                // without setting the slot to "".
                                if (confList[i].BKRStype == Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_PASSWD ||
                                    confList[i].BKRStype == Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_NORESTORE)
                                {
                                    ret = 202;
                                    break;
                                }
                            }
                            // Every other missing file is marked "" so Upload can tell it apart
                            // from a found path. For a REQUIRED entry whose directory exists, this
                            // leaves ret at 0 and the probe continues.
                            BKRSfileList[i] = "";
                            break;
                        case 301:
                            ret = 301;
                            break;
                        // Unlisted codes fall through unchanged and stop the loop below.
                        default:
                            break;
                    }
                    Disconnect();
                    // An OPTION entry missing together with its directory is tolerated. For
                    // example, absent ipv4tbl and /mnt_flash/etc give 202, which is reset to 0
                    // here.
                    if (ret == 202 && confList[i].BKRStype == Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION)
                        ret = 0;
                    // The first failing entry ends the probe, and its code is returned.
                    if (ret != 0)
                        break;
                }
            }
            catch
            {
                // An exception from the network layer is reported as 301.
                ret = 301;
            }

            // The connection is closed again on every exit path, including after an exception.
            Disconnect();
            return ret;
        }

        /// <summary>
        /// 復元ファイルのバージョンチェック
        /// </summary>
        /// <param name="fs">ファイルストリーム</param>
        /// <returns>エラーコード</returns>
        public override int CheckFileVersion(FileStream fs)
        {
            // 212 is returned unless the version string matches one of the three accepted values,
            // so a null result from GetFileVersion also gives 212.
            int ret = 212;
            string wkBuf = GetFileVersion(fs);
            // The flag is cleared before every check, so a previous "1.2" file cannot leave the
            // older table selected.
            isConfig100 = false;

            if (wkBuf != null)
            {
                if (String.Compare(wkBuf, BASE_BACKUPFILEVERSION) == 0)
                {
                    ret = 0;
                }
                else if (String.Compare(wkBuf, BASE_BACKUPFILEVERSION_CONFIG101) == 0)
                {
                    ret = 0;
                }
                else if (String.Compare(wkBuf, BASE_BACKUPFILEVERSION_CONFIG100) == 0)
                {
                    // Only this version switches CheckBackupFile and Upload to confList_100 and
                    // its counts.
                    isConfig100 = true;
                    ret = 0;
                }
            }

            return ret;
        }

        /// <summary>初期化機能付き復元時イメージファイルのバージョンチェック</summary>
        /// <param name="fs">ファイルストリーム</param>
        /// <param name="nFileSize">ファイルサイズ</param>
        /// <returns>エラーコード</returns>
        public override int CheckBackupFile(FileStream fs, long nFileSize)
        {
            int ret = 0;

            try
            {
                // The tables are rebuilt because the type checks below read the entry kinds.
                SetConfig();
            }
            catch
            {
                return 410;
            }

            // Records follow the 512-byte header back to back: a 4-byte length, a 4-byte 1-based
            // index, then the data. A negative length marks a file with no data.
            int nSeekPosition = FILEDATASTARTPOS;
            int nCount = 0;
            Maintenance.Tools.BackupFileInfo[] wkConfList = null;

            // The table and record count must match the ones Upload chooses, because BkConf is
            // filled by position.
            if (!isConfig100)
            {
                // 初期化機能の復元としない場合、対象ファイル数を減らす // RPB21285-C01
                if (IsAllowedAllRestore)
                {
                    nCount = CONFIG_FILE_COUNT;
                }
                else
                {
                    nCount = CONFIG_FILE_COUNT_NOT_FULL;
                }
                wkConfList = confList;
            }
            else
            {
                // 初期化機能の復元としない場合、対象ファイル数を減らす // RPB21285-C01
                if (IsAllowedAllRestore)
                {
                    nCount = CONFIG_FILE_COUNT_100;
                }
                else
                {
                    nCount = CONFIG_FILE_COUNT_NOT_FULL_100;
                }
                wkConfList = confList_100;
            }

            try
            {
                // BkConf gets one entry per expected record, holding its data offset and length
                // for Upload.
                BkConf = new Maintenance.Tools.BackupDataInfo[nCount];
                for (int i = 0; i < nCount; i++)
                    BkConf[i] = new Maintenance.Tools.BackupDataInfo();

                for (int i = 0; i < nCount; i++)
                {
                    // At least 4 bytes must remain past the current offset, otherwise the file is
                    // too short and 205 is returned.
                    if (nFileSize <= nSeekPosition + 4)
                        return 205;

                    fs.Seek(nSeekPosition, SeekOrigin.Begin);

                    // The reader is not disposed, because that would close the FileStream that
                    // Upload reads again later.
                    BinaryReader br = new BinaryReader(fs);
                    // BitConverter reads the length in the machine's byte order. If fewer than 4
                    // bytes remain, it throws, and the catch turns that into 205.
                    int nLength = BitConverter.ToInt32(br.ReadBytes(4), 0);

                    // The stored index must equal the record position plus one. Example: the third
                    // record must carry 3; any mismatch means a malformed file and returns 205.
                    if (BitConverter.ToInt32(br.ReadBytes(4), 0) != i + 1)
                        return 205;

                    // 存在チェック対象のファイルでnSizeがマイナス値の場合、先頭側ならエラー、それ以外は初期化機能の復元を行わない // RPB21285-C01
                    if (wkConfList[i].BKRStype == Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_NORESTORE ||
                        wkConfList[i].BKRStype == Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_PASSWD)
                    {
                        // A missing password or no-restore record rejects the file when it falls
                        // within the first 17 positions. Later in the list it only downgrades the
                        // restore to a partial one.
                        if (nLength < 0)
                        {
                            // Passwd is at index 5 in both tables, so a negative length for it
                            // always returns 205.
                            if (i < CONFIG_FILE_COUNT_NOT_FULL_100)
                                return 205;
                            else
                                IsAllowedAllRestore = false;    // 初期化機能の復元ではない
                        }
                    }

                    // nSize can be negative. Upload treats a negative size as a request to delete
                    // that file on the camera.
                    BkConf[i].nSize = nLength;

                    // Example: the first record at 512 with length 100 gives data at 520, and the
                    // next record header at 620.
                    nSeekPosition += 8;
                    BkConf[i].nPos = nSeekPosition;

                    // A negative or zero length consumes only the 8-byte record header.
                    if (nLength > 0)
                        nSeekPosition += nLength;
                }
            }
            catch
            {
                // Any exception while reading records, such as a short read at the end of the
                // file, is reported as 205.
                ret = 205;
            }

            return ret;
        }

        /// <summary>
        /// ディレクトリの新規作成
        /// </summary>
        /// <param name="tgtPath">対象パス</param>
        /// <returns>エラーコード</returns>
        protected override int CreateDir(string tgtPath)
        {
            // A null path is rejected with 301 before any FTP work is attempted.
            if (tgtPath == null)
                return 301;

            return CreateDirByFTP(tgtPath);
        }

        /// <summary>ファイルアップロード</summary>
        /// <param name="fs">ファイルストリーム</param>
        /// <returns>エラーコード</returns>
        public override int Upload(FileStream fs)
        {
            // ret is 0 on success; 304 from a put becomes 409, other put failures become 301, and
            // an exception becomes 205.
            int ret = 0;
            int nCount = 0;
            Maintenance.Tools.BackupFileInfo[] wkConfList = null;
            if (!isConfig100)
            {
                // 初期化機能の復元としない場合、対象ファイル数を減らす // RPB21285-C01
                if (IsAllowedAllRestore)
                {
                    nCount = CONFIG_FILE_COUNT;
                }
                else
                {
                    nCount = CONFIG_FILE_COUNT_NOT_FULL;
                }
                wkConfList = confList;
            }
            else
            {
                // 初期化機能の復元としない場合、対象ファイル数を減らす // RPB21285-C01
                if (IsAllowedAllRestore)
                {
                    nCount = CONFIG_FILE_COUNT_100;
                }
                else
                {
                    nCount = CONFIG_FILE_COUNT_NOT_FULL_100;
                }
                wkConfList = confList_100;
            }

            // The record count is recomputed here from IsAllowedAllRestore. If CheckBackupFile
            // cleared that flag, only the shorter prefix of BkConf is uploaded.
            try
            {
                // One connection covers the deletions and the pre-scan of vbadmin.conf. The
                // generic put branch disconnects after each file.
                Connect();

                // 初期化機能の復元なら追加項目のファイルを削除する // RPB21285-C01
                if (IsAllowedAllRestore && optionalList != null)
                {
                    // Before a full restore, every path in optionalList is deleted, and the result
                    // of each delete is ignored. Files present in the backup are then written back
                    // by the loop below.
                    for (int i = 0; i < optionalList.Count; i++)
                    {
                        string requestUrl = "/-wvdata-/FileDelete?path=" + optionalList[i];
                        RequestSettings cmd = new RequestSettings();
                        SendURL(requestUrl, cmd);
                    }
                }

                //パスワードファイルを復元する場合、バックアップファイル内の認証情報を取得する
                for (int i = 0; i < BKRSfileList.Length; i++)
                {
                    // When the password file is to be restored, the stored credentials are read
                    // from the vbadmin.conf record first. This needs the matching BKRSfileList
                    // slot and BkConf entry at the same index.
                    if (String.Compare(BKRSfileList[i], "/mnt_flash/set/vbadmin.conf") == 0 && IsRestorePasswordFile)
                    {
                        byte[] bkDest = null;
                        BinaryReader br = new BinaryReader(fs);

                        fs.Seek(BkConf[i].nPos, SeekOrigin.Begin);
                        bkDest = br.ReadBytes(BkConf[i].nSize);

                        // On success the break ends the search. Otherwise the upload stops before
                        // any file is written and returns the code from GetAuthInVbadminFile.
                        ret = GetAuthInVbadminFile(bkDest, ref strOrgPass, ref strOrgUser);
                        //認証情報を取得できない場合、復元を行わずに終了する
                        if (ret == 0)
                        {
                            break;
                        }

                        // The early exit closes the connection itself, because it skips the shared
                        // Disconnect at the end.
                        Disconnect();
                        return ret;
                    }
                }


                for (int i = 0; i < BKRSfileList.Length; i++)
                {
                    if (String.Compare(BKRSfileList[i], "/mnt_flash/set/vbadmin.conf") == 0)
                    {
                        byte[] bkDest = null;
                        BinaryReader br = new BinaryReader(fs);

                        fs.Seek(BkConf[i].nPos, SeekOrigin.Begin);
                        bkDest = br.ReadBytes(BkConf[i].nSize);

                        // The port numbers stored in the backup's vbadmin.conf are captured into
                        // strNewPort and strNewPortS regardless of the password setting, and no
                        // file is written here.
                        GetPortNoInVbadminFile(bkDest, ref strNewPort, ref strNewPortS);
                    }
                }

                // Each record is handled in table order: it is deleted on the camera, skipped, or
                // written with PutFile.
                for (int i = 0; i < nCount; i++)
                {
                    // A negative size means the file was absent when the backup was made, so a
                    // copy currently on the camera is removed.
                    if (BkConf[i].nSize < 0)
                    {
                        // The slot is compared only against "", so both a found path and a null
                        // slot lead to the delete request.
                        if (BKRSfileList[i] != "")
                        {
                            // nSizeが負数の場合、ファイルを削除する // RPB21285-C01
                            string requestUrl = "/-wvdata-/FileDelete?path=";
                            requestUrl += wkConfList[i].BKRSpath;
                            SendURL(requestUrl, null);
                        }
                    }
                    else
                    {
                        // The password-type record is written only when IsRestorePasswordFile is
                        // set; other kinds are always written.
                        if (wkConfList[i].BKRStype != Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_PASSWD || IsRestorePasswordFile)
                        {
                            // vbadmin.conf is edited in memory before upload, depending on whether
                            // this is a full restore and whether passwords are restored.
                            if (BKRSfileList[i] == "/mnt_flash/set/vbadmin.conf")
                            {
                                byte[] bkDest = null;
                                BinaryReader br = new BinaryReader(fs);

                                fs.Seek(BkConf[i].nPos, SeekOrigin.Begin);
                                bkDest = br.ReadBytes(BkConf[i].nSize);

                                //初期化機能の復元でない場合、IPsec設定を上書きする
                                if (IsAllowedAllRestore == false)
                                {
                                    // In a partial restore, the IPsec settings inside the
                                    // backed-up vbadmin.conf are overwritten before upload.
                                    ret = OverwriteIPsecInVbadminFile(bkDest);
                                }
                                //パスワードファイルを復元しない場合、パスワードを上書きしてからアップロードする
                                if (IsRestorePasswordFile == false)
                                {
                                    // When passwords are not restored, a rewritten copy is
                                    // produced in bkDest2 and uploaded only if that rewrite
                                    // returns 0.
                                    byte[] bkDest2 = null;

                                    int datasize = BkConf[i].nSize;
                                    ret = OverwritePasswdInVbadminFile(bkDest, ref bkDest2, ref datasize);
                                    if (ret == 0)
                                    {
                                        ret = PutFile(BKRSfileList[i], bkDest2);
                                    }
                                }
                                else
                                {
                                    // With password restore enabled, the backup bytes are uploaded
                                    // unchanged, apart from the IPsec rewrite above in a partial
                                    // restore.
                                    ret = PutFile(BKRSfileList[i], bkDest);
                                }
                            }
                            else if (wkConfList[i].BKRSpath == "/mnt_flash/set/onvif.conf")
                            {
                                // onvif.conf is uploaded as stored, but first the model and
                                // version lines are read from the start of the file.
                                byte[] bkDest = null;
                                int datasize = BkConf[i].nSize;

                                string ver = CamData.FirmVersion;
                                string RestorePlant;
                                string RestoreVersion;
                                fs.Seek(0, SeekOrigin.Begin);
                                // A null result is treated as a damaged backup file, and the
                                // upload stops with 205.
                                string[] RestoreData = ReadModelAndVerSion(fs);
                                if (RestoreData == null)
                                {
                                    // バックアップファイル異常エラーを返す
                                    Disconnect();
                                    return 205;
                                }

                                RestorePlant = RestoreData[0];
                                RestoreVersion = RestoreData[1];

                                // The stream was moved to offset 0 for the header read, so it has
                                // to be repositioned to this record's data before reading.
                                fs.Seek(BkConf[i].nPos, SeekOrigin.Begin);
                                bkDest = new BinaryReader(fs).ReadBytes(BkConf[i].nSize);
                                ret = PutFile(wkConfList[i].BKRSpath, bkDest);

                            }
                            else
                            {
                                // Each record's data is read from its stored offset, so the order
                                // of reads does not depend on where the stream was left.
                                fs.Seek(BkConf[i].nPos, SeekOrigin.Begin);

                                byte[] bkDest = new BinaryReader(fs).ReadBytes(BkConf[i].nSize);
                                ret = PutFile(wkConfList[i].BKRSpath, bkDest);

                                // Only this generic branch closes the connection after its put;
                                // the next iteration continues without reconnecting here.
                                Disconnect();
                            }
                        }
                    }

                    // The first failed put or delete ends the upload: 304 is mapped to 409 and
                    // every other code to 301.
                    if (ret != 0)
                    {
                        if (ret == 304)
                        {
                            Disconnect();
                            return 409;
                        }
                        else
                        {
                            Disconnect();
                            return 301;
                        }
                    }
                }
            }
            catch
            {
                // Any exception during upload is reported as 205, and the connection is closed
                // below.
                ret = 205;
            }
            // Closes the connection for both the normal finish and the exception path.
            Disconnect();
            return ret;
        }

        /// <summary>バックアップファイル情報設定</summary>
        protected virtual void SetConfig()
        {
            // Rebuilds both tables from scratch on every call. Being virtual, it can be replaced
            // by a derived class with a different file set.
            confList = new Maintenance.Tools.BackupFileInfo[CONFIG_FILE_COUNT];
            for (int i = 0; i < CONFIG_FILE_COUNT; i++)
                confList[i] = new Maintenance.Tools.BackupFileInfo();

            confList_100 = new Maintenance.Tools.BackupFileInfo[CONFIG_FILE_COUNT_100];
            for (int i = 0; i < CONFIG_FILE_COUNT_100; i++)
                confList_100[i] = new Maintenance.Tools.BackupFileInfo();

            // カメラサーバー1.3以降用
            int ptnCamServer1_3 = 0;
            // Table order is the record order in the backup file. CheckBackupFile matches record
            // i+1 to entry i, so reordering entries breaks reading of existing backups.
            confList[ptnCamServer1_3].BKRSpath = "/mnt_flash/etc/tz.conf";
            confList[ptnCamServer1_3].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            ptnCamServer1_3++;
            confList[ptnCamServer1_3].BKRSpath = "/mnt_flash/etc/ntp.conf";
            confList[ptnCamServer1_3].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            ptnCamServer1_3++;

            confList[ptnCamServer1_3].BKRSpath = "/mnt_flash/etc/ipv4tbl";
            confList[ptnCamServer1_3].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_3++;
            confList[ptnCamServer1_3].BKRSpath = "/mnt_flash/etc/ipv6tbl";
            confList[ptnCamServer1_3].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_3++;

            confList[ptnCamServer1_3].BKRSpath = "/mnt_flash/etc/server_ssl.inc";
            confList[ptnCamServer1_3].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_3++;
            confList[ptnCamServer1_3].BKRSpath = "/mnt_flash/etc/passwd";
            confList[ptnCamServer1_3].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_PASSWD;
            ptnCamServer1_3++;

            confList[ptnCamServer1_3].BKRSpath = "/mnt_flash/etc/snmpd.conf";
            confList[ptnCamServer1_3].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_3++;

            confList[ptnCamServer1_3].BKRSpath = "/mnt_flash/etc/nsupdate.conf";
            confList[ptnCamServer1_3].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            ptnCamServer1_3++;

            confList[ptnCamServer1_3].BKRSpath = "/mnt_flash/etc/server_port.inc";
            confList[ptnCamServer1_3].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            ptnCamServer1_3++;

            // onvif.conf is REQUIRED, and Upload gives it its own branch that reads the backup's
            // model and version before the put.
            confList[ptnCamServer1_3].BKRSpath = "/mnt_flash/set/onvif.conf";
            confList[ptnCamServer1_3].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            ptnCamServer1_3++;

            confList[ptnCamServer1_3].BKRSpath = "/mnt_flash/set/audio/0.raw";
            confList[ptnCamServer1_3].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_3++;
            confList[ptnCamServer1_3].BKRSpath = "/mnt_flash/set/audio/1.raw";
            confList[ptnCamServer1_3].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_3++;
            confList[ptnCamServer1_3].BKRSpath = "/mnt_flash/set/audio/2.raw";
            confList[ptnCamServer1_3].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_3++;

            confList[ptnCamServer1_3].BKRSpath = "/mnt_flash/set/onvif/Access_Policy.dat";
            confList[ptnCamServer1_3].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_3++;
            confList[ptnCamServer1_3].BKRSpath = "/mnt_flash/set/camera1.jpg";
            confList[ptnCamServer1_3].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_3++;

            // vbadmin.conf is an OPTION entry, yet Upload finds it by path to read credentials and
            // ports and to rewrite IPsec and password data.
            confList[ptnCamServer1_3].BKRSpath = "/mnt_flash/set/vbadmin.conf";
            confList[ptnCamServer1_3].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_3++;

            confList[ptnCamServer1_3].BKRSpath = "/mnt_flash/var/cron/crontabs/root";
            confList[ptnCamServer1_3].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_3++;

            confList[ptnCamServer1_3].BKRSpath = "/mnt_flash/set/preset_tour.conf";
            confList[ptnCamServer1_3].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_3++;
            confList[ptnCamServer1_3].BKRSpath = "/mnt_flash/set/zone.conf";
            confList[ptnCamServer1_3].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_3++;

            confList[ptnCamServer1_3].BKRSpath = "/mnt_flash/set/vba_ssl.conf";
            confList[ptnCamServer1_3].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_3++;
            confList[ptnCamServer1_3].BKRSpath = "/mnt_flash/etc/ssl/key/cakey.pem";
            confList[ptnCamServer1_3].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_3++;
            confList[ptnCamServer1_3].BKRSpath = "/mnt_flash/etc/ssl/key/serverkey.pem";
            confList[ptnCamServer1_3].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_3++;
            confList[ptnCamServer1_3].BKRSpath = "/mnt_flash/etc/ssl/cert/servercert.pem";
            confList[ptnCamServer1_3].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_3++;
            confList[ptnCamServer1_3].BKRSpath = "/mnt_flash/etc/ssl/cert/cacert.pem";
            confList[ptnCamServer1_3].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_3++;
            confList[ptnCamServer1_3].BKRSpath = "/mnt_flash/etc/ssl/httpd/httpd.pem";
            confList[ptnCamServer1_3].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_3++;

            confList[ptnCamServer1_3].BKRSpath = "/mnt_flash/etc/racoon.psk";
            confList[ptnCamServer1_3].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_3++;
            confList[ptnCamServer1_3].BKRSpath = "/mnt_flash/etc/racoon.conf";
            confList[ptnCamServer1_3].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_3++;
            confList[ptnCamServer1_3].BKRSpath = "/mnt_flash/etc/ipsec.conf";
            confList[ptnCamServer1_3].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_3++;
            confList[ptnCamServer1_3].BKRSpath = "/mnt_flash/etc/net.conf";
            // net.conf is the 29th and last entry, so no increment follows. It lies beyond the
            // 19-entry partial prefix and is restored only in a full restore.
            confList[ptnCamServer1_3].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;

            // カメラサーバー1.2用
            int ptnCamServer1_2 = 0;
            // The older table repeats the newer one without preset_tour.conf and zone.conf, so
            // every entry from vba_ssl.conf onward sits two positions earlier.
            confList_100[ptnCamServer1_2].BKRSpath = "/mnt_flash/etc/tz.conf";
            confList_100[ptnCamServer1_2].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            ptnCamServer1_2++;
            confList_100[ptnCamServer1_2].BKRSpath = "/mnt_flash/etc/ntp.conf";
            confList_100[ptnCamServer1_2].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            ptnCamServer1_2++;

            confList_100[ptnCamServer1_2].BKRSpath = "/mnt_flash/etc/ipv4tbl";
            confList_100[ptnCamServer1_2].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_2++;
            confList_100[ptnCamServer1_2].BKRSpath = "/mnt_flash/etc/ipv6tbl";
            confList_100[ptnCamServer1_2].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_2++;
            confList_100[ptnCamServer1_2].BKRSpath = "/mnt_flash/etc/server_ssl.inc";
            confList_100[ptnCamServer1_2].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_2++;
            confList_100[ptnCamServer1_2].BKRSpath = "/mnt_flash/etc/passwd";
            confList_100[ptnCamServer1_2].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_PASSWD;
            ptnCamServer1_2++;

            confList_100[ptnCamServer1_2].BKRSpath = "/mnt_flash/etc/snmpd.conf";
            confList_100[ptnCamServer1_2].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_2++;

            confList_100[ptnCamServer1_2].BKRSpath = "/mnt_flash/etc/nsupdate.conf";
            confList_100[ptnCamServer1_2].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            ptnCamServer1_2++;

            confList_100[ptnCamServer1_2].BKRSpath = "/mnt_flash/etc/server_port.inc";
            confList_100[ptnCamServer1_2].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            ptnCamServer1_2++;

            confList_100[ptnCamServer1_2].BKRSpath = "/mnt_flash/set/onvif.conf";
            confList_100[ptnCamServer1_2].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            ptnCamServer1_2++;

            confList_100[ptnCamServer1_2].BKRSpath = "/mnt_flash/set/audio/0.raw";
            confList_100[ptnCamServer1_2].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_2++;
            confList_100[ptnCamServer1_2].BKRSpath = "/mnt_flash/set/audio/1.raw";
            confList_100[ptnCamServer1_2].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_2++;
            confList_100[ptnCamServer1_2].BKRSpath = "/mnt_flash/set/audio/2.raw";
            confList_100[ptnCamServer1_2].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_2++;
            confList_100[ptnCamServer1_2].BKRSpath = "/mnt_flash/set/onvif/Access_Policy.dat";
            confList_100[ptnCamServer1_2].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_2++;
            confList_100[ptnCamServer1_2].BKRSpath = "/mnt_flash/set/camera1.jpg";
            confList_100[ptnCamServer1_2].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_2++;
            confList_100[ptnCamServer1_2].BKRSpath = "/mnt_flash/set/vbadmin.conf";
            confList_100[ptnCamServer1_2].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_2++;

            confList_100[ptnCamServer1_2].BKRSpath = "/mnt_flash/var/cron/crontabs/root";
            confList_100[ptnCamServer1_2].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_2++;

            confList_100[ptnCamServer1_2].BKRSpath = "/mnt_flash/set/vba_ssl.conf";
            confList_100[ptnCamServer1_2].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_2++;
            confList_100[ptnCamServer1_2].BKRSpath = "/mnt_flash/etc/ssl/key/cakey.pem";
            confList_100[ptnCamServer1_2].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_2++;
            confList_100[ptnCamServer1_2].BKRSpath = "/mnt_flash/etc/ssl/key/serverkey.pem";
            confList_100[ptnCamServer1_2].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_2++;
            confList_100[ptnCamServer1_2].BKRSpath = "/mnt_flash/etc/ssl/cert/servercert.pem";
            confList_100[ptnCamServer1_2].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_2++;
            confList_100[ptnCamServer1_2].BKRSpath = "/mnt_flash/etc/ssl/cert/cacert.pem";
            confList_100[ptnCamServer1_2].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_2++;
            confList_100[ptnCamServer1_2].BKRSpath = "/mnt_flash/etc/ssl/httpd/httpd.pem";
            confList_100[ptnCamServer1_2].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_2++;

            confList_100[ptnCamServer1_2].BKRSpath = "/mnt_flash/etc/racoon.psk";
            confList_100[ptnCamServer1_2].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_2++;
            confList_100[ptnCamServer1_2].BKRSpath = "/mnt_flash/etc/racoon.conf";
            confList_100[ptnCamServer1_2].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_2++;
            confList_100[ptnCamServer1_2].BKRSpath = "/mnt_flash/etc/ipsec.conf";
            confList_100[ptnCamServer1_2].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            ptnCamServer1_2++;
            confList_100[ptnCamServer1_2].BKRSpath = "/mnt_flash/etc/net.conf";
            confList_100[ptnCamServer1_2].BKRStype = Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;

            // 初期化機能の復元時に削除するファイル
            optionalList = new List<string>();
            // These paths are deleted at the start of a full restore. Upload then rewrites those
            // that have a non-negative record in the backup.
            optionalList.Add("/mnt_flash/etc/ssl/cert/servercert.pem");
            optionalList.Add("/mnt_flash/etc/ssl/key/serverkey.pem");
            optionalList.Add("/mnt_flash/etc/ssl/httpd/httpd.pem");
            // cid.txt has no entry in either table, so after a full restore it stays deleted.
            optionalList.Add("/mnt_flash/etc/ssl/httpd/cid.txt");
            optionalList.Add("/mnt_flash/etc/ssl/key/cakey.pem");
            optionalList.Add("/mnt_flash/etc/ssl/cert/cacert.pem");
            optionalList.Add("/mnt_flash/set/vba_ssl.conf");
            optionalList.Add("/mnt_flash/etc/racoon.conf");
            optionalList.Add("/mnt_flash/etc/racoon.psk");
            optionalList.Add("/mnt_flash/etc/ipsec.conf");
        }

        /// <summary>
        /// UUIDを取得する
        /// MACアドレスから生成したUUID
        /// </summary>
        /// <returns>UUID文字列</returns>
        public override string GetUuid()
        {
            string uuildstr = "";

            // The UUID text comes from Utils.GetUuidStr applied to the camera's MAC address; if
            // the helper does not assign it, "" is returned.
            Utilities.Utils.GetUuidStr(CamData.MacAddress, ref uuildstr, true);

            return uuildstr;
        }

        /// <summary>
        /// UUIDを取得する
        /// 指定文字列から生成したUUID
        /// </summary>
        /// <param name="wkBuf">取得文字列</param>
        /// <returns>UUID文字列</returns>
        public override string GetUuid(string wkBuf)
        {
            string uuildstr = "";

            // Same as the MAC-based overload, but the source text is supplied by the caller.
            Utilities.Utils.GetUuidStr(wkBuf, ref uuildstr, true);

            return uuildstr;
        }

        /// <summary>
        /// Syslogのファイル名取得
        /// </summary>
        /// <returns>ファイル名</returns>
        public override string GetCardSyslogFilename()
        {
            // A fixed path on the camera's card is used for every model handled by this class.
            return "/mnt/card/selnevel/log/msg";
        }

        /// <summary>
        /// 初回ブラウザアクセス時のデフォルトブラウザ有無
        /// </summary>
        /// <remarks>
        /// true:    Internet Explorerを仕様
        /// false:   標準ブラウザを使用
        /// </remarks>
        /// <returns>フラグ</returns>
        public override bool IsStandardBrowserPriority()
        {
            // Always false, so the standard browser is preferred for the first browser access.
            return false;
        }

        /// <summary>ファームウェアアップグレード機能対応</summary>
        /// <returns>対応するかどうか</returns>
        public override bool FirmUp()
        {
            // The decision is delegated to the base-class rule used for older models.
            return FirmUpBeforeNEmodel();         // 将来のことを考えて基底クラスで定義
        }

        /// <summary>
        /// カメラ名およびMACアドレスで日本語文字列を表示できるかどうか
        /// </summary>
        /// <returns>表示できるかどうか</returns>
        public override bool DoesDisplayMultibyteCameraName()
        {
            // Always false, so camera names and MAC addresses in Japanese are not displayed for
            // this class.
            return false;
        }

        /// <summary>
        /// カメラが再起動を要求されていない状態に変化するまで待つ処理
        /// </summary>
        /// <returns>エラーコード</returns>
        public override int WaitUntilRestorationIsComplete()
        {
            // カメラ再起動不要なら 0s
            return 0;
        }

        /// <summary>
        /// -wvdata-による初期化機能に対応しているかどうか
        /// </summary>
        public override bool SupportsInitializeByWVDATA { get { return false; } }

    }
}
