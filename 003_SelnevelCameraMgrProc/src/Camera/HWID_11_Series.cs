/*
 * Handles configuration backup and restore for one camera family, and also builds the admin viewer
 * URL and gives fixed answers to several capability queries. SetConfig builds two ordered tables
 * of camera-side file paths, each tagged required, optional or password: one for the current
 * backup layout and one for version 1.2 files. On backup, CheckCameraServer probes each path over
 * HTTP and records in BKRSfileList which files exist, and WriteBackupHeader writes a text header
 * padded with zeros up to offset 0x200. On restore, CheckFileVersion sets isConfig100 to choose
 * the table, CheckBackupFile walks the records after 0x200 and fills BkConf with positions and
 * sizes, and Upload sends each record back. Upload also needs the BKRSfileList filled by
 * CheckCameraServer, so all four calls must have run first, in that order.
 */
using Selnevel.Common;
using Selnevel.Common.NetWork;
using Selnevel.Common.Tools;
using Selnevel.CameraMgrProc.Maintenance.Tools;
using Selnevel.CameraMgrProc.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

///////////////////////////////////////////////////
// Note :HWID=11,16共通
///////////////////////////////////////////////////
namespace Selnevel.CameraMgrProc.Camera
{
    /// <summary>
    /// カメラの機能を管理するクラス（HWID=11,16共通）
    /// </summary>
    class HWID_11_Series : Base.CameraBase
    {
        /// <summary>
        ///  バックアップファイルのバージョン
        /// </summary>
        protected BackupFileInfo[] confList;

        /// <summary>
        /// Table for version 1.2 backup files, filled by SetConfig alongside confList. It has 20
        /// entries: the current table without preset_tour.conf and zone.conf, so every entry from
        /// the IPsec files on sits two places earlier.
        /// </summary>
        protected BackupFileInfo[] confList_100;
        /// <summary>
        /// True only after CheckFileVersion has matched the version string "1.2". It selects
        /// confList_100 and the _100 counts in CheckBackupFile and Upload.
        /// </summary>
        protected bool isConfig100;

        /// <summary>
        /// Byte offset where the records begin. WriteBackupHeader pads the text header with zeros
        /// up to here, and CheckBackupFile starts reading from here.
        /// </summary>
        protected const int FILEDATASTARTPOS = 0x200;

        /// <summary>
        /// Two version strings accepted by CheckFileVersion besides the base class's
        /// BASE_BACKUPFILEVERSION. A "1.3" file is read with the current 22-entry table, and a
        /// "1.2" file with confList_100.
        /// </summary>
        public const string BASE_BACKUPFILEVERSION_CONFIG101 = "1.3";
        public const string BASE_BACKUPFILEVERSION_CONFIG100 = "1.2";
        /// <summary>
        /// Flag-style enum. FixOrBox is 0, so it can't be tested with &amp;; compare it for
        /// equality. None is -1, which has every bit set.
        /// </summary>
        [Flags]
        public enum CameraType
        {
            None = -1,
            FixOrBox = 0x00,
            SupportPTZ = 0x01,
            //指定ビットの反転を行う場合は、~演算子を利用し、Typeの値を取得する場合は、&演算子を利用する
        }

        /// <summary>
        /// Counts that bound the record loops. 22 and 20 are the full table sizes. The NOT_FULL
        /// counts (18 and 16) stop before the trailing IPsec entries and net.conf (indices 18–21 in
        /// confList, 16–19 in confList_100) when full restore isn't allowed.
        /// </summary>
        public const int CONFIG_FILE_COUNT = 22; // 設定バックアップファイル
        public const int CONFIG_FILE_COUNT_NOT_FULL = 18;
        public const int CONFIG_FILE_COUNT_100 = 20; // 設定バックアップファイル
        public const int CONFIG_FILE_COUNT_NOT_FULL_100 = 16;

        protected const string ONVIF_EXCLUDE_VER = "1.0.0";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public HWID_11_Series()
        {
            // Flags that the base class reads. BKRSfileList stays null until CheckCameraServer
            // allocates it, and Upload reads its Length, so that probe must have run before a
            // restore.
            IsCGIbkrs = false;
            isDirEntirely = false;
            BKRSfileList = null;
            isConfig100 = false;
            IsFTP = true;
            IsBKNeedReboot = true;
        }

        /// <summary>
        /// レジストリPATHを返す
        /// </summary>
        /// <returns>取得したパス</returns>
        protected override string GetRegistryConnectionDataPath()
        {
            // Fixed registry key from which the base class reads the saved connection data for
            // this series.
            return ("SOFTWARE\\Selnevel\\WebView\\VBAdminWeb\\1.0");
        }

        /// <summary>
        /// 管理者画面URIをカメラを判定して、指定する
        /// </summary>
        /// <returns>URI</returns>
        public override string GetAdminViewerUri()
        {
            // ブラウザ対応:URI→URL
            string baseUrl = (CamData.IsUseSSL ? "https://" : "http://") +
                             CamData.GetValidIPAddress(true) + ":" +
                             CamData.PortNum;

            // To-Be WebView ライブ画面は4言語で表示する
            string language = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
            // Models with HWID below 17 accept six viewer languages. Higher ones accept only
            // ViewLanguage.EN and ViewLanguage.ZH. Any other UI language falls back to
            // ViewLanguage.EN.
            if (CamData.HWID < 17)
            {
                // The UI culture's two-letter code is kept only if it matches one of the six
                // allowed constants.
                if (!(language == ViewLanguage.JA
                    || language == ViewLanguage.EN
                    || language == ViewLanguage.FR
                    || language == ViewLanguage.IT
                    || language == ViewLanguage.DE
                    || language == ViewLanguage.ES
                    ))
                {
                    language = ViewLanguage.EN;
                }
            }
            else if (!(language == ViewLanguage.EN
                    || language == ViewLanguage.ZH
                    ))
            {
                language = ViewLanguage.EN;
            }
            string addr = String.Format("/viewer/admin/{0}/admin.html", language);
            return (baseUrl + addr);
        }

        // 07Jun['18 モデル名、バージョン番号を記述するように変更
        /// <summary>
        /// バックアップファイルヘッダを書き込む
        /// </summary>
        /// <param name="fs">FileStreamオブジェクト</param>
        /// <returns>処理結果</returns>
        public override int WriteBackupHeader(FileStream fs)
        {
            // Any exception while writing turns into RTN.E_ACCESS_FILE below. The caller then gets
            // a header that may be incomplete.
            int result = RTN.OK;
            try
            {
                // Header lines are version, a blank line, model/version, creation time and host
                // address. headersize adds up the characters written so the zero padding can end
                // exactly at 0x200.
                int filedatastartpos = FILEDATASTARTPOS;
                int headersize = 0;
                byte char0 = 0x00;
                // The writer is flushed but not disposed. Disposing a StreamWriter would also
                // close fs, which the caller goes on writing records into.
                StreamWriter sw = new StreamWriter(fs, Encoding.Default);
                sw.Write(GetBkFileVersion() + System.Environment.NewLine + System.Environment.NewLine); // ファイルバージョン
                headersize += (GetBkFileVersion().Length + System.Environment.NewLine.Length * 2);

                sw.Write(GetModelVersion() + System.Environment.NewLine); // モデル/バージョン
                headersize += (GetModelVersion().Length + System.Environment.NewLine.Length);

                DateTime createtime = DateTime.Now;
                sw.Write("Created : ");
                sw.Write(createtime.ToString("yyyy/MM/dd HH:mm:ss") + System.Environment.NewLine); // 作成日時
                // The length of the format pattern is used in place of the formatted text, because
                // "yyyy/MM/dd HH:mm:ss" gives exactly 19 characters. With a two-character NewLine
                // this line counts as 10 + 19 + 2 = 31.
                headersize += (("Created : " + "yyyy/MM/dd HH:mm:ss").Length + System.Environment.NewLine.Length);

                String strHostName = String.Format("Host Name : {0}", CamData.GetValidIPAddress());
                sw.Write(strHostName + System.Environment.NewLine); // ホスト名
                headersize += (strHostName.Length + System.Environment.NewLine.Length);

                sw.Flush();
                // Zero bytes fill the gap from the end of the header to 0x200. A 120-character
                // header gets 512 − 120 = 392 zero bytes. If the header ran past 512 the loop
                // would write nothing, and the seek below would move back to 512.
                fs.Seek(headersize, SeekOrigin.Begin);
                for (int i = 0; i < (filedatastartpos - headersize); i++)
                {
                    fs.WriteByte(char0);
                }
                // The stream is left at 0x200, where the caller appends the records that
                // CheckBackupFile later reads back from the same offset.
                fs.Seek(filedatastartpos, SeekOrigin.Begin);
            }
            catch
            {
                // Any exception from writing or seeking is reported as a file access error.
                result = RTN.E_ACCESS_FILE;
            }
            return result;
        }

        /// <summary>
        /// リモコンストレージへのアクセスが可能か確認
        /// </summary>
        /// <returns>ステータスコード</returns>
        protected override int CheckCameraServerRS()
        {
            // Checking remote storage uses the same per-file HTTP probe as the camera check.
            return CheckCameraServer();
        }

        /// <summary>
        /// ネットワークカメラにアクセスする
        /// </summary>
        /// <returns>処理結果</returns>
        public override int CheckCameraServer()
        {
            int result = RTN.OK;
            try
            {
                // BKRSfileList always has the 22-entry size of the current table. Its order
                // matches confList, and Upload relies on that to line it up with BkConf.
                BKRSfileList = new string[CONFIG_FILE_COUNT];
                // SetConfig rebuilds both tables. If it throws, that is reported as a file access
                // error before any request is sent.
                SetConfig();
            }
            catch
            {
                return RTN.E_ACCESS_FILE;
            }
            RequestSettings http = new RequestSettings();
            try
            {
                // Each file gets its own connect and disconnect. The loop stops at the first
                // failure that the optional-file rule below doesn't forgive.
                for (int i = 0; i < CONFIG_FILE_COUNT; i++)
                {
                    Connect();
                    string url = "/-wvdata-/FileData?path=" + confList[i].BKRSpath;
                    // Asks the camera for the file's data. RTN.OK means it exists, and 304 is
                    // handled as "not found", which leads to a folder check.
                    result = SendURL(url, http);
                    switch (result)
                    {
                        case RTN.OK:
                            // A found file is stored under its path. Upload matches on this path
                            // and deletes or restores by it.
                            BKRSfileList[i] = confList[i].BKRSpath;
                            break;
                        // The parent folder is found by cutting at the last '/'. For
                        // "/mnt_flash/etc/tz.conf" the last '/' is at index 14, so
                        // "/mnt_flash/etc" is listed. A path whose only '/' is at index 0 lists
                        // with an empty path.
                        case 304:
                            url = "/-wvdata-/FileList?path="; // フォルダ位置情報取得
                            string s = confList[i].BKRSpath;
                            int pos = s.LastIndexOf('/'); // 最後の'/'から
                            if (pos > 0)
                            {
                                url += s.Substring(0, pos);
                            }
                            result = SendURL(url, http); // フォルダの有無を取得する
                            // In the folder check, 304 becomes RTN.AD_SRVERR (folder missing) and
                            // any other failure becomes RTN.NG_SENDURL.
                            if (result != RTN.OK)
                            {
                                if (result == 304)
                                    result = RTN.AD_SRVERR; // フォルダ位置 無し
                                else
                                    result = RTN.NG_SENDURL; // 他のエラー
                            }
                            // If the folder exists but a required or password file is missing, the
                            // result is an error. The break leaves that entry null rather than "".
                            if (result == RTN.OK)
                            {
                                if (confList[i].BKRStype == BackupFileInfo.BKRSfileType.CONFIG_TYPE_PASSWD ||
                                    confList[i].BKRStype == BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED)
                                {
                                    // フォルダは見つかったが、ファイルが無い場合はエラーとする
                                    result = RTN.AD_SRVERR;
                                    break;
                                }
                            }
                            // "" marks a file known to be absent. This covers optional files, and
                            // any file whose folder is missing too, since the line also runs after
                            // a failed folder check.
                            BKRSfileList[i] = ""; // まとめて処理をすると自カメラの処理もまとめて処理されるので、１つづつ処理を行う。
                            break;
                        // Results other than OK, 304 and NG_SENDURL pass through unchanged and end
                        // the loop below.
                        case RTN.NG_SENDURL:
                            result = RTN.NG_SENDURL;
                            break;
                    }
                    Disconnect();
                    // A missing optional file or folder doesn't stop the probe. For example, a
                    // missing audio/0.raw folder gives AD_SRVERR, which becomes OK here, and the
                    // entry stays "".
                    if (result == RTN.AD_SRVERR && confList[i].BKRStype == BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION)
                        result = RTN.OK;
                    if (result != RTN.OK)
                        break;
                }
            }
            catch
            {
                // An exception thrown mid-loop reports a send failure. The Disconnect below still
                // closes any open connection.
                result = RTN.NG_SENDURL;
            }
            Disconnect();
            return result;
        }

        /// <summary>
        /// ファイルのバージョンチェックを行う
        /// </summary>
        /// <param name="fs">FileStreamオブジェクト</param>
        /// <returns>処理結果(0以外はエラー)</returns>
        public override int CheckFileVersion(FileStream fs)
        {
            // Defaults to a version error. An unreadable version (null) or any string outside the
            // three accepted ones returns RTN.BK_VERSIONERR.
            int result = RTN.BK_VERSIONERR;
            String verStr = GetFileVersion(fs);
            // Cleared first so that a "1.2" flag from an earlier file can't carry over to this
            // one.
            isConfig100 = false;
            if (verStr != null)
            {
                // Only whole-string equality is accepted. The base version and "1.3" both keep the
                // current table.
                if (String.Compare(verStr, BASE_BACKUPFILEVERSION) == 0)
                {
                    result = RTN.OK;
                }
                else if (String.Compare(verStr, BASE_BACKUPFILEVERSION_CONFIG101) == 0)
                {
                    result = RTN.OK;
                }
                else if (String.Compare(verStr, BASE_BACKUPFILEVERSION_CONFIG100) == 0)
                {
                    // Only a "1.2" file switches CheckBackupFile and Upload to confList_100 and
                    // its smaller counts.
                    isConfig100 = true;
                    result = RTN.OK;
                }
            }
            return result;
        }

        /// <summary>
        /// ファイルのチェックを行う
        /// </summary>
        /// <param name="fs">FileStreamオブジェクト</param>
        /// <returns>処理結果(0以外はエラー)</returns>
        public override int CheckBackupFile(FileStream fs, long nFileSize)
        {
            int result = RTN.OK;
            try
            {
                // The tables are rebuilt so the record types checked below match the selected
                // layout.
                SetConfig();
            }
            catch
            {
                return RTN.E_ACCESS_FILE;
            }
            int nPos = FILEDATASTARTPOS;
            int loopCount = 0;
            BackupFileInfo[] backupFileInfos = null;
            // The layout comes from isConfig100, so CheckFileVersion must run first. The count
            // depends on IsAllowedAllRestore as it stands on entry.
            if (isConfig100)
            {
                if (IsAllowedAllRestore)
                {
                    loopCount = CONFIG_FILE_COUNT_100;
                }
                else
                {
                    loopCount = CONFIG_FILE_COUNT_NOT_FULL_100;
                }
                backupFileInfos = confList_100;
            }
            else
            {
                if (IsAllowedAllRestore)
                {
                    loopCount = CONFIG_FILE_COUNT;
                }
                else
                {
                    loopCount = CONFIG_FILE_COUNT_NOT_FULL;
                }
                backupFileInfos = confList;
            }
            try
            {
                // BkConf gets one slot per record to be read. Upload indexes it with the same i as
                // the table and BKRSfileList.
                BkConf = new BackupDataInfo[loopCount];
                for (int i = 0; i < loopCount; i++)
                    BkConf[i] = new BackupDataInfo();
                for (int i = 0; i < loopCount; i++)
                {
                    // The file must hold more than nPos + 8 bytes before the 8-byte record header
                    // is read.
                    if (nFileSize <= (nPos + 8))  //終端確認
                        return RTN.BK_DATAERR;

                    fs.Seek(nPos, SeekOrigin.Begin);
                    // The reader is not disposed, because that would close fs. BitConverter
                    // decodes both ints in the machine's byte order.
                    BinaryReader br = new BinaryReader(fs);
                    // Each record is a 4-byte data size, then a 4-byte index, then the data. A
                    // negative size means the file wasn't saved.
                    int nData = BitConverter.ToInt32(br.ReadBytes(4), 0);
                    int ind = BitConverter.ToInt32(br.ReadBytes(4), 0);

                    // Records must be in table order with a 1-based index. The record at table
                    // position 3 must carry index 4.
                    if (ind != (i + 1))
                        return RTN.BK_DATAERR;

                    if (backupFileInfos[i].BKRStype == BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED ||
                        backupFileInfos[i].BKRStype == BackupFileInfo.BKRSfileType.CONFIG_TYPE_PASSWD)
                    {
                        // A missing required or password file is fatal in the first 16 positions.
                        // From position 16 on, it only turns off full restore, and Upload then
                        // processes fewer records. For example, a missing net.conf at position 21
                        // in the current layout cuts Upload to 18 records.
                        if (nData < 0)
                        {
                            if (i < CONFIG_FILE_COUNT_NOT_FULL_100)
                                return RTN.BK_DATAERR;

                            IsAllowedAllRestore = false;
                        }
                    }
                    BkConf[i].nSize = nData; // data size
                    // Data starts right after the 8-byte header. A record at 0x200 (512) with size
                    // 100 has data at 520, and the next header is at 620.
                    nPos = nPos + 4 * 2; // data
                    BkConf[i].nPos = nPos;
                    // The end check is done in long, so a large size can't overflow int. A missing
                    // file (negative size) takes up no data bytes.
                    if (nData > 0 && nFileSize < ((long)nPos + nData))
                        return RTN.BK_DATAERR;
                    if (nData > 0)
                    {
                        nPos = nPos + nData;  // data
                    }
                }
            }
            catch
            {
                // Any read or seek exception is reported as a data error.
                result = RTN.BK_DATAERR;
            }
            return result;
        }

        /// <summary>
        /// ディレクトリを作成する
        /// </summary>
        /// <param name="tgtPath">作成するディレクトリパス</param>
        /// <returns>処理結果</returns>
        protected override int CreateDir(string tgtPath)
        {
            int result = RTN.OK;
            // A null path returns the raw code 301 without touching the camera.
            if (tgtPath == null)    //対象フォルダデータ不正
                return 301;
            // ディレクトリ作成
            result = CreateDirByFTP(tgtPath);

            return result;
        }


        /// <summary>
        /// カメラのパスワードを含むファイルのリストア
        /// HTTPを含む
        /// </summary>
        /// <param name="fs">FileStreamオブジェクト</param>
        /// <returns>処理結果(0以外はエラー)</returns>
        public override int Upload(FileStream fs)
        {
            // Record positions come from BkConf and the layout from isConfig100. CheckBackupFile
            // may have turned off IsAllowedAllRestore, which shrinks loopCount here.
            int result = RTN.OK;
            int loopCount = 0;
            BackupFileInfo[] backupFileInfos = null;
            if (isConfig100)
            {
                if (IsAllowedAllRestore)
                {
                    loopCount = CONFIG_FILE_COUNT_100;
                }
                else
                {
                    loopCount = CONFIG_FILE_COUNT_NOT_FULL_100;
                }
                backupFileInfos = confList_100;
            }
            else
            {
                if (IsAllowedAllRestore)
                {
                    loopCount = CONFIG_FILE_COUNT;
                }
                else
                {
                    loopCount = CONFIG_FILE_COUNT_NOT_FULL;
                }
                backupFileInfos = confList;
            }
            try
            {
                // One connection is opened for the whole restore. Every exit path below calls
                // Disconnect.
                Connect();
                // SSL証明書のリストア
                if ((IsAllowedAllRestore) && (optionalList != null))
                {
                    for (int i = 0; i < optionalList.Count; i++)
                    {
                        String url = "/-wvdata-/FileDelete?path=" + optionalList[i];
                        RequestSettings http = new RequestSettings();
                        SendURL(url, http);
                    }
                }

                //passwdファイルがある場合
                for (int i = 0; i < BKRSfileList.Length; i++)
                {
                    if ((String.Compare(BKRSfileList[i], "/mnt_flash/set/vbadmin.conf") == 0)
                        && (IsRestorePasswordFile == true))
                    {
                        byte[] buffer = null;
                        BinaryReader br = new BinaryReader(fs);
                        fs.Seek(BkConf[i].nPos, SeekOrigin.Begin);
                        buffer = br.ReadBytes(BkConf[i].nSize);

                        result = GetAuthInVbadminFile(buffer, ref strOrgPass, ref strOrgUser);
                        if (result == RTN.OK)
                            break;

                        Disconnect();
                        return result;
                    }
                }

                // vbadmin.conf のポート番号取得
                for (int i = 0; i < BKRSfileList.Length; i++)
                {
                    if (String.Compare(BKRSfileList[i], "/mnt_flash/set/vbadmin.conf") == 0)
                    {
                        byte[] buffer = null;
                        BinaryReader br = new BinaryReader(fs);
                        fs.Seek(BkConf[i].nPos, SeekOrigin.Begin);
                        buffer = br.ReadBytes(BkConf[i].nSize);

                        GetPortNoInVbadminFile(buffer, ref strNewPort, ref strNewPortS);
                    }
                }


                // Only records with a size of zero or more are written. A negative size means the
                // file wasn't in the backup.
                for (int i = 0; i < loopCount; i++)
                {
                    if (BkConf[i].nSize >= 0)
                    {
                        //パスワードは上記で書込み済みなのでスキップする。すでにカメラファイルに書き込みされているため、入れ替えなくてよい。
                        if (backupFileInfos[i].BKRStype == BackupFileInfo.BKRSfileType.CONFIG_TYPE_PASSWD)
                            if (IsRestorePasswordFile == false)
                                continue;
                        // IPSec 無し仕様機では復元対象から外す オプション項目を上書きして除外
                        if (BKRSfileList[i] == "/mnt_flash/set/vbadmin.conf")
                        {
                            byte[] buffer = null;
                            BinaryReader br = new BinaryReader(fs);
                            fs.Seek(BkConf[i].nPos, SeekOrigin.Begin);
                            buffer = br.ReadBytes(BkConf[i].nSize);

                            // Without full restore, the IPsec options in the buffered vbadmin.conf
                            // are overwritten before it is sent.
                            if (IsAllowedAllRestore == false)
                            {
                                result = OverwriteIPsecInVbadminFile(buffer);
                            }
                            // paSSwdを含まない場合は、アダプタの値を吸い出して、書き込む。
                            if (IsRestorePasswordFile == false)
                            {
                                int size = BkConf[i].nSize;
                                byte[] overWriteData = null;
                                // When passwords aren't restored, a new vbadmin.conf buffer is
                                // built and sent in place of the backed-up bytes.
                                result = OverwritePasswdInVbadminFile(buffer, ref overWriteData, ref size);
                                if (result == RTN.OK)
                                {
                                    result = PutFile(BKRSfileList[i], overWriteData);
                                }
                            }
                            else
                            {
                                result = PutFile(BKRSfileList[i], buffer);
                            }
                        }
                        else if (backupFileInfos[i].BKRSpath == "/mnt_flash/set/onvif.conf")
                        {
                            byte[] buffer = null;

                            // バックアップファイルからモデル名、FWバージョンの情報を取得
                            fs.Seek(0, SeekOrigin.Begin);
                            // The backup header must give a model and version pair. If it doesn't,
                            // the restore stops with RTN.BK_DATAERR.
                            String[] modelAndVersion = ReadModelAndVerSion(fs);
                            if (modelAndVersion == null)
                            {
                                Disconnect();
                                return RTN.BK_DATAERR;
                            }
                            String targetModelName = modelAndVersion[0];
                            String targetFwVersion = modelAndVersion[1];

                            fs.Seek(BkConf[i].nPos, SeekOrigin.Begin);
                            BinaryReader br = new BinaryReader(fs);
                            buffer = br.ReadBytes(BkConf[i].nSize);
                            result = PutFile(backupFileInfos[i].BKRSpath, buffer);
                        }
                        else
                        {
                            // Other files are copied byte-for-byte to their table path, and the
                            // connection is closed after each one.
                            fs.Seek(BkConf[i].nPos, SeekOrigin.Begin);
                            BinaryReader br = new BinaryReader(fs);
                            byte[] buffer = br.ReadBytes(BkConf[i].nSize);
                            result = PutFile(backupFileInfos[i].BKRSpath, buffer);
                            Disconnect();
                        }
                    }
                    else if (BKRSfileList[i] != "")
                    {
                        // ファイルはあるが復元しないファイルの場合は、削除して復元する
                        String url = "/-wvdata-/FileDelete?path=";
                        // The file isn't in the backup but the camera had it ("" means absent), so
                        // it is deleted.
                        url += backupFileInfos[i].BKRSpath;

                        SendURL(url, null);
                    }
                    // A 304 from a write is reported as RTN.NG_PRE. Any other failure becomes
                    // RTN.NG_SENDURL, and the loop stops at the first failed file.
                    if (result != RTN.OK)
                    {
                        if (result == 304)
                        {
                            Disconnect();
                            return RTN.NG_PRE; // パスワードの書き込み権限がない場合
                        }
                        Disconnect();
                        return RTN.NG_SENDURL;
                    }
                }
            }
            catch
            {
                // Any exception, such as a read past the end of the stream, reports a data error.
                result = RTN.BK_DATAERR;
            }
            Disconnect();
            return result;
        }

        // Private method ==============================================
        /// <summary>
        /// バックアップ対象ファイルのファイル情報を取得する。
        /// BackupFileInfo配列を設定する
        /// </summary>
        protected virtual void SetConfig()
        {
            // 設定バックアップファイルのリスト
            confList = new BackupFileInfo[CONFIG_FILE_COUNT];
            // The order of entries in the table is the order of records in the backup file. Moving
            // or adding an entry changes which record index each file must carry.
            for (int i = 0; i < CONFIG_FILE_COUNT; i++)
            {
                confList[i] = new BackupFileInfo();
            }
            // バージョン1.2用設定バックアップファイルのリスト
            confList_100 = new BackupFileInfo[CONFIG_FILE_COUNT_100];
            for (int i = 0; i < CONFIG_FILE_COUNT_100; i++)
            {
                confList_100[i] = new BackupFileInfo();
            }

            // The type decides which files CheckCameraServer and CheckBackupFile must find.
            // REQUIRED and PASSWD files are enforced, and OPTION files may be missing.
            int index = 0;
            confList[index].BKRSpath = "/mnt_flash/etc/tz.conf";
            confList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            confList[index].BKRSpath = "/mnt_flash/etc/ntp.conf";
            confList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            confList[index].BKRSpath = "/mnt_flash/etc/ipv4tbl";
            confList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            confList[index].BKRSpath = "/mnt_flash/etc/ipv6tbl";
            confList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            confList[index].BKRSpath = "/mnt_flash/etc/passwd";
            confList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_PASSWD;
            index++;
            confList[index].BKRSpath = "/mnt_flash/etc/snmpd.conf";
            confList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            confList[index].BKRSpath = "/mnt_flash/etc/nsupdate.conf";
            confList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            confList[index].BKRSpath = "/mnt_flash/etc/server_port.inc";
            confList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            confList[index].BKRSpath = "/mnt_flash/set/onvif.conf";
            confList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            confList[index].BKRSpath = "/mnt_flash/set/audio/0.raw";
            confList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            confList[index].BKRSpath = "/mnt_flash/set/audio/1.raw";
            confList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            confList[index].BKRSpath = "/mnt_flash/set/audio/2.raw";
            confList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            confList[index].BKRSpath = "/mnt_flash/set/onvif/Access_Policy.dat";
            confList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            confList[index].BKRSpath = "/mnt_flash/set/camera1.jpg";
            confList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            // vbadmin.conf sits at index 14 in both tables. Upload finds it by path in
            // BKRSfileList and reads BkConf at the same index.
            confList[index].BKRSpath = "/mnt_flash/set/vbadmin.conf";
            confList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            confList[index].BKRSpath = "/mnt_flash/var/cron/crontabs/root";
            confList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            // preset_tour.conf and zone.conf appear only in the current table. They are why it has
            // 22 entries to the 1.2 table's 20.
            confList[index].BKRSpath = "/mnt_flash/set/preset_tour.conf";
            confList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            confList[index].BKRSpath = "/mnt_flash/set/zone.conf";
            confList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            /* IPSecのオプション項目 */
            confList[index].BKRSpath = "/mnt_flash/etc/racoon.psk";
            // The three IPsec files and net.conf come last. That puts them beyond the NOT_FULL
            // counts, so a partial restore leaves them out.
            confList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            confList[index].BKRSpath = "/mnt_flash/etc/racoon.conf";
            confList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            confList[index].BKRSpath = "/mnt_flash/etc/ipsec.conf";
            confList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            // unique項目
            confList[index].BKRSpath = "/mnt_flash/etc/net.conf";
            // The last entry (index 21) is set without a further increment.
            confList[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;

            //
            // confList_100 ver1.2 用、ファイル項目
            index = 0;
            // Same entries in the same order as confList up to crontabs/root, then the IPsec files
            // and net.conf at indices 16–19.
            confList_100[index].BKRSpath = "/mnt_flash/etc/tz.conf";
            confList_100[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            confList_100[index].BKRSpath = "/mnt_flash/etc/ntp.conf";
            confList_100[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            confList_100[index].BKRSpath = "/mnt_flash/etc/ipv4tbl";
            confList_100[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            confList_100[index].BKRSpath = "/mnt_flash/etc/ipv6tbl";
            confList_100[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            confList_100[index].BKRSpath = "/mnt_flash/etc/passwd";
            confList_100[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_PASSWD;
            index++;
            confList_100[index].BKRSpath = "/mnt_flash/etc/snmpd.conf";
            confList_100[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            confList_100[index].BKRSpath = "/mnt_flash/etc/nsupdate.conf";
            confList_100[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            confList_100[index].BKRSpath = "/mnt_flash/etc/server_port.inc";
            confList_100[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            confList_100[index].BKRSpath = "/mnt_flash/set/onvif.conf";
            confList_100[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
            index++;
            confList_100[index].BKRSpath = "/mnt_flash/set/audio/0.raw";
            confList_100[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            confList_100[index].BKRSpath = "/mnt_flash/set/audio/1.raw";
            confList_100[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            confList_100[index].BKRSpath = "/mnt_flash/set/audio/2.raw";
            confList_100[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            confList_100[index].BKRSpath = "/mnt_flash/set/onvif/Access_Policy.dat";
            confList_100[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            confList_100[index].BKRSpath = "/mnt_flash/set/camera1.jpg";
            confList_100[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            confList_100[index].BKRSpath = "/mnt_flash/set/vbadmin.conf";
            confList_100[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            confList_100[index].BKRSpath = "/mnt_flash/var/cron/crontabs/root";
            confList_100[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            /* IPSecのオプション項目 */
            confList_100[index].BKRSpath = "/mnt_flash/etc/racoon.psk";
            confList_100[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            confList_100[index].BKRSpath = "/mnt_flash/etc/racoon.conf";
            confList_100[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            confList_100[index].BKRSpath = "/mnt_flash/etc/ipsec.conf";
            confList_100[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
            index++;
            // unique項目
            confList_100[index].BKRSpath = "/mnt_flash/etc/net.conf";
            confList_100[index].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;


            // Paths deleted on the camera at the start of a full restore. The IPsec paths here
            // also appear in both tables, so they are written back afterwards when their records
            // hold data.
            optionalList = new List<string>();
            optionalList.Add("/mnt_flash/etc/ssl/cert/servercert.pem");
            optionalList.Add("/mnt_flash/etc/ssl/key/serverkey.pem");
            optionalList.Add("/mnt_flash/etc/ssl/httpd/httpd.pem");
            optionalList.Add("/mnt_flash/etc/ssl/httpd/cid.txt");
            optionalList.Add("/mnt_flash/etc/ssl/key/cakey.pem");
            optionalList.Add("/mnt_flash/etc/ssl/cert/cacert.pem");
            optionalList.Add("/mnt_flash/set/vba_ssl.conf");
            // IPSec 復元項目
            optionalList.Add("/mnt_flash/etc/racoon.conf");
            optionalList.Add("/mnt_flash/etc/racoon.psk");
            optionalList.Add("/mnt_flash/etc/ipsec.conf");
        }

        /// <summary>
        /// MACアドレスからUUID文字列を取得する
        /// </summary>
        /// <returns>文字列</returns>
        public override string GetUuid()
        {
            string baseString = "";
            // The UUID string comes from the camera's MAC address through Utils.GetUuidStr. An
            // empty string is returned if nothing is written to the ref argument.
            Utils.GetUuidStr(CamData.MacAddress, ref baseString, true);

            return baseString;
        }

        /// <summary>
        /// 指定文字列からUUID文字列を取得する
        /// </summary>
        /// <param name="wkBuf"></param>
        /// <returns>文字列</returns>
        public override string GetUuid(string wkBuf)
        {
            string baseString = "";
            // The same conversion as above, applied to the caller's string in place of the MAC
            // address.
            Utils.GetUuidStr(wkBuf, ref baseString, true);

            return baseString;
        }

        /// <summary>
        /// リモートストレージのsyslogファイル名を返す
        /// </summary>
        /// <returns></returns>
        public override string GetCardSyslogFilename()
        {
            // Fixed syslog path on the camera's card storage for this series.
            return ("/mnt/card/selnevel/log/msg");
        }

        public override bool IsStandardBrowserPriority()
        {
            // This series doesn't give priority to the standard browser.
            return false;
        }
        public override bool FirmUp()
        {
            // Firmware update delegates to FirmUpBeforeNEmodel and returns its result.
            return (FirmUpBeforeNEmodel());
        }

        /// <summary>
        /// マルチバイト文字のカメラ表示に対する処理
        /// </summary>
        /// <returns>
        /// 常にfalse
        /// </returns>
        public override bool DoesDisplayMultibyteCameraName()
        {
            // Multibyte camera names are never shown for this series.
            return false;
        }

        /// <summary>
        /// 復元終了まで待機する
        /// </summary>
        /// <returns>
        /// 処理結果
        /// </returns>
        public override int WaitUntilRestorationIsComplete()
        {
            // 正常
            return RTN.OK;
        }
        /// <summary>
        /// WVDATA CGIによる初期化をサポートしているかどうか
        /// </summary>
        /// <returns>TRUE:支援している FALSE:支援していない</returns>
        public override bool SupportsInitializeByWVDATA
        {
            // This series doesn't support initialization through the WVDATA CGI.
            get { return false; }
        }
    }
}
