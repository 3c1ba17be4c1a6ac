/*
 * Adapts the shared camera base to one camera series, where most public operations are forwarded
 * to myProc. ExchangeProc picks the processor from the camera's firmware version, and the
 * constructor starts with the older one. The *OldVer members hold this class's own legacy backup
 * and firmware steps. SetConfig builds the exclusion and target lists, and CheckCameraServerOldVer
 * then walks the four root directories over /-wvdata-/FileList to collect the file list.
 * WriteBackupHeaderOldVer writes that list into a fixed layout, and CheckBackupFileOldVer reads
 * the same layout back. Upload runs the legacy checks first and sends any file that passes through
 * the base upload path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Data;
using Selnevel.CameraMgrProc.Camera.Base;
using System.IO;
using System.Text;
using Selnevel.CameraMgrProc.Maintenance.Tools;
using Selnevel.Common.NetWork;
using System.Net;

namespace Selnevel.CameraMgrProc.Camera
{
class HWID_2D_Series : CameraBase
{
/* CameraType - DI Value */
	[Flags]
	public enum CameraType
	{
		None = -1,
		SupportPTZ = 3,
		FixOrBox = 2
	}
/*--------------------------------------------------*/

	protected BackupFileInfo[] tgtDirList;
	/// <summary>
	/// Full paths of files found by SetBackupFileListSub. Only SetConfig resets it, so every scan
	/// must be preceded by SetConfig or it appends to the previous result.
	/// </summary>
	private ArrayList strArray;
	protected CameraBaseProc myProc;
	/// <summary>
	/// Base offset of the data region in a legacy backup file; the list length is added to it, so
	/// data really begins at 1536 plus the list length.
	/// </summary>
	protected const int FILEDATASTARTPOS = 1536;
	/// <summary>
	/// Offset where the file count and path list start; the text header before it is padded with
	/// zero bytes up to here.
	/// </summary>
	public const int FILELISTSTARTPOS = 512;
	/// <summary>
	/// Number of root directories scanned; SetConfig fills exactly this many tgtDirList entries.
	/// </summary>
	public const int TGT_DIR_COUNT = 4;

	public HWID_2D_Series()
	{
		isDirEntirely=true;
		BKRSfileList=null;
		// SetConfig fills exactly 33 exclusion entries into an array of this size, so the two must
		// stay equal.
		EXCLUDE_FILE_COUNT=33;
		// When all-restore is allowed only the first three exclusion entries are checked (see
		// GetExcludeCount).
		EXCLUDE_FILE_COUNT_NOT_FULL=3;
		// The older processor is used until ExchangeProc replaces it once the firmware version is
		// known.
		myProc=new CameraBaseProc_2D_100(this);
		myProc.SetValue();
	}
	
	~HWID_2D_Series()
	{
		Disconnect(true);
	}

	public override void Cleanup()
	{ 
		myProc.Cleanup();
	}

	public override bool needsReloadingXmlOnFirmUp
	{
		get
		{	
			return true;
		}
	}	

	/// <summary>
	/// Get UploadURL of Firmware
	/// </summary>
	public override string UploadingFirmURL
	{
		get
		{
			// Same path as FirmFileName, so the firmware is written to the file the camera
			// expects.
			return "/-wvdata-/FileData?path=/tmp/ex/netcam_fw.0000";
		}
	}
/*--------------------------------------------------*/

	public override string BASE_BACKUPFILEVERSION
	{
		get
		{
			return "2.0";
		}
	}

	protected override string GetRegistryConnectionDataPath()
	{
		return "SOFTWARE\\Selnevel\\WebView\\VBAdminWeb\\1.4";
	}

	public override string GetAdminViewerUri()
	{
		return myProc.GetAdminViewerUri();
	}

	public override string GetAdminViewerUriOldVer()
	{
		return base.GetAdminViewerUri();
	}
	/// <summary>
	/// Only rebuilds the lists and makes no request; any exception from SetConfig becomes 410,
	/// otherwise 0.
	/// </summary>
	protected override int CheckCameraServerRS()
	{
		try
		{
			SetConfig();
		}
		catch
		{
			return 410;
		}

		return 0;
	}

	public override int CheckCameraServer()
	{
		return myProc.CheckCameraServer();
	}

	/// <summary>
	/// Rebuilds the lists, then scans each target root in order and stops at the first nonzero
	/// result. The collected paths are copied to BKRSfileList only if the scan succeeded and found
	/// files. Otherwise BKRSfileList keeps its earlier value, which is null after construction.
	/// </summary>
	public override int CheckCameraServerOldVer()
	{
		try
		{
			SetConfig();
		}
		catch
		{
			return 410;
		}

		int ret=0;

		for (int y=0; y < TGT_DIR_COUNT; y++)
		{
			// None of the four roots set in SetConfig is in the exclusion list, so all of them are
			// scanned.
			if (!IsExcludeFile(tgtDirList[y].BKRSpath))
			{
				ret=SetBackupFileListSub(tgtDirList[y].BKRSpath);
				if (ret != 0)
				{
					break;
				}
			}
		}

		if (ret == 0)
		{
			if (strArray.Count > 0)
			{
				BKRSfileList = (string[])strArray.ToArray(typeof(string));
			}
		}

		return ret;
	}

	/// <summary>
	/// Depth-first listing of one camera directory. It requests FileList for the path and reads the
	/// whole reply into one string, which is parsed twice: first for files, which are added to
	/// strArray, then for subdirectories, which are recursed into. Each name is joined as path +
	/// "/" + name and dropped if it exactly matches an exclusion entry. An empty reply returns 301.
	/// </summary>
	protected virtual int SetBackupFileListSub(string path)
	{
		int ret=0;
		string[]  Files;
		string[]  Dirs;
		string[]  dirList=null;
		ArrayList dirArray=new ArrayList();
		int c;
		int i;
		string  stTxt;
		int dirCnt;
		RequestSettings reqSettingsData=new RequestSettings();
		string url="/-wvdata-/FileList?path=";
		url+=path;

		Connect();

		ret=SendURL(url, reqSettingsData);
		if (ret != 0)
		{
			Disconnect();
			return ret;
		}

		string res_Message=string.Empty;
		res_Message=HttpProt.ReadAllString();
		if (res_Message == String.Empty)
		{
			ret=301;
			Disconnect();
			return ret;
		}
	
		c=GetFileList(res_Message, out Files, true);
		if ( (c > 0) )
		{
			for(i = 0; i < c; i++)
			{
				stTxt=path+"/"+Files[i];
				if (!IsExcludeFile(stTxt))
				{
					// For example, "/mnt_flash/etc" plus "hostname" gives
					// "/mnt_flash/etc/hostname", which is excluded when all 33 entries are
					// checked.
					strArray.Add(stTxt);
				}
			}
		}

		// The second parse passes false, and its names are treated as subdirectories to descend
		// into.
		dirCnt=GetFileList(res_Message, out Dirs, false /*isFileOnly*/);
		if( (dirCnt > 0) )
		{
			for(i = 0; i < dirCnt; i++)
			{
				stTxt=path+"/"+Dirs[i];
				if (!IsExcludeFile(stTxt))
				{
					dirArray.Add(stTxt);
				}
			}
			if (dirArray.Count > 0)
			{
				dirList=(string[])dirArray.ToArray(typeof(string));
			}
		}

		// The loop runs over dirArray.Count, so when no subdirectory survives the filter the null
		// dirList is never indexed.
		for (i=0; i < dirArray.Count; i++)
		{
			// A failure in any subtree stops the remaining siblings, but paths already added to
			// strArray stay there.
			ret=SetBackupFileListSub(dirList[i]);
			if (ret != 0)
			{
				break;
			}
		}
		Disconnect();
		return ret;
	}

	/// <summary>
	/// Matching is exact string equality, not a prefix test. Excluding a directory such as
	/// "/mnt_flash/etc/ssl" stops recursion into it because subdirectory paths are checked before
	/// descending.
	/// </summary>
	protected virtual bool IsExcludeFile(string filepath)
	{
		for (int y=0; y < GetExcludeCount(); y++)
		{
			if (filepath == excludeList[y].BKRSpath)
			{
				return (true);
			}
		}
		return (false);
	}

	/// <summary>
	/// Returns 33 when all-restore is not allowed and 3 when it is. With 3, only rw_id,
	/// http_auth.inc and localtime are skipped, because they are entries 0 to 2 of the list.
	/// </summary>
	protected virtual int GetExcludeCount()
	{
		if (!IsAllowedAllRestore)
			return EXCLUDE_FILE_COUNT;
		else
			return EXCLUDE_FILE_COUNT_NOT_FULL;
	}

	public override int WriteBackupHeader(FileStream fs)
	{
		return myProc.WriteBackupHeader(fs);
	}

	/// <summary>
	/// Writes the legacy header: a text block padded to 512, then at 512 the file count and one
	/// path per line, then padding to 1536 plus the list length. It leaves the stream positioned
	/// there for the file data. Character counts are used as byte counts, which relies on
	/// Encoding.Default writing one byte per character for this text. Any exception returns 410.
	/// </summary>
	public override int WriteBackupHeaderOldVer(FileStream fs)
	{
		int ret=0;
		try 
		{
			int nFileSize = 1536;
			int nStrSize = 0;
			byte pad=0;

			// Text goes through the writer while padding goes straight to fs, so each text section
			// is flushed before raw bytes follow it.
			StreamWriter sw=new StreamWriter(fs, Encoding.Default);

			// ファイルバージョン
			sw.Write(GetBkFileVersion()+Environment.NewLine+Environment.NewLine);
			nStrSize += GetBkFileVersion().Length + Environment.NewLine.Length * 2;

			// モデル名
			sw.Write(GetModelVersion()+Environment.NewLine);
			nStrSize += GetModelVersion().Length + Environment.NewLine.Length;

			// 作成日時 yyyy/mm/dd hh:mm:ss
			DateTime Nw=DateTime.Now;
			sw.Write("Created : ");
			sw.Write(Nw.ToString("yyyy/MM/dd HH:mm:ss") + Environment.NewLine);
			// Counted from the literal pattern rather than the written text; both are 29
			// characters when the date and time separators are single characters.
			nStrSize += "Created : yyyy/MM/dd HH:mm:ss".Length + Environment.NewLine.Length;

			// ホスト名
			string mesg=string.Format("Host Name : {0}", CamData.GetValidIPAddress(false, false));
			sw.Write(mesg + Environment.NewLine);
			sw.Flush();
			nStrSize += mesg.Length + Environment.NewLine.Length;

			// リストヘッダ長
			int   Size=0;
			// Size is the byte length of the path list. For example, paths of 16 and 8 characters
			// with a two-character newline give 18 + 10 = 28.
			for (int i=0; i < BKRSfileList.Count(); i++)
			{
				Size+=BKRSfileList[i].Length + Environment.NewLine.Length;
			}
			mesg=string.Format("List Length : {0}",Size.ToString());
			sw.Write(mesg + Environment.NewLine);
			sw.Flush();
			nStrSize += mesg.Length + Environment.NewLine.Length;

			// 最小データ容量・・・データ開始位置＋ファイルリストサイズ
			nFileSize += Size;

			// ファイルリスト開始位置まで更に空白で埋める
			for (int i=0; i < FILELISTSTARTPOS-nStrSize; i++)
			{
				fs.WriteByte(pad);
			}
			int  Cnt=FILELISTSTARTPOS;
			nStrSize=0;

			fs.Seek(Cnt, SeekOrigin.Begin);

			sw.Write(BKRSfileList.Count().ToString() + Environment.NewLine);
			// With two entries the count line "2\r\n" adds 3, and adding Size at 319 gives 31.
			nStrSize += BKRSfileList.Count().ToString().Length + Environment.NewLine.Length;

			for (int i=0; i < BKRSfileList.Count(); i++)
			{
				sw.Write(BKRSfileList[i] + Environment.NewLine);
			}
			sw.Flush();

			nStrSize +=  Size;

			// ファイルリスト部を空白で埋めて、ファイルデータ開始位置へ
			for (int i=0; i < (nFileSize - nStrSize - Cnt); i++)
			{
				fs.WriteByte(pad);
			}

			fs.Seek(nFileSize, SeekOrigin.Begin);
		}
		catch
		{
			ret=410;
		}

		return ret;
	}

	public override int CheckFileVersion(FileStream fs)
	{
		return myProc.CheckFileVersion(fs);
	}

	/// <summary>
	/// Returns 0 only when GetFileVersion finds a version equal to "2.0"; a null or different
	/// version gives 212.
	/// </summary>
	public override int CheckFileVersionOldVer(FileStream fs)
	{
		int nResult=212;
		string  sVer=GetFileVersion(fs);

		if (sVer != null)
		{
			if (String.Compare(sVer, BASE_BACKUPFILEVERSION)==0)
			{
				nResult=0;
			}
		}
		return nResult;
	}

	public override int CheckBackupFile(FileStream fs, long nFileSize)
	{
		return myProc.CheckBackupFile(fs, nFileSize);
	}

	/// <summary>
	/// Parses the layout written by WriteBackupHeaderOldVer, rebuilds BKRSfileList from the path
	/// list, and fills BkConf with the size and offset of each data record. Any failed bound check
	/// or exception returns 205.
	/// </summary>
	public override int CheckBackupFileOldVer(FileStream fs, long nFileSize)
	{
		int nResult=0;
		int nListSize=0;

		try 
		{
			BinaryReader rdfs=new BinaryReader(fs);
			StreamReader sr=new StreamReader(fs);
			int nPos=0;
			string  strAll;

			//ファイル先頭部
			fs.Seek(0, SeekOrigin.Begin);

			strAll=sr.ReadToEnd();

			//リストヘッダ長取得部
			nPos=0;
			// The list length is the text after "List Length : " up to the next CRLF. It must lie
			// between 0 and the file size.
			nPos=strAll.IndexOf("List Length : ")+"List Length : ".Length;
			int sPos=strAll.IndexOf("\r\n", nPos);
			nListSize=int.Parse(strAll.Substring(nPos,sPos-nPos));
			if (nListSize < 0 || nListSize > nFileSize)
			{
				nResult=205;
				return nResult;
			}

			int nPtr=FILELISTSTARTPOS;
			int  nDataEndPos=FILEDATASTARTPOS+nListSize;

			//リストの取得
			fs.Seek(nPtr, SeekOrigin.Begin);
			strAll=sr.ReadToEnd();

			//ファイルリスト
			nPos=0;
			int nFileCount=0;
			int nNextPos=0;

			// The count is the text before the first "/mnt_flash"; for "2\r\n/mnt_flash..." that
			// is "2\r\n", which int.Parse accepts because trailing whitespace is allowed.
			nNextPos=strAll.IndexOf("/mnt_flash");
			nFileCount=int.Parse(strAll.Substring(nPos,nNextPos));
			// Each listed path takes at least 12 characters ("/mnt_flash" plus CRLF), which bounds
			// the count by the remaining text length.
			if (nFileCount < 0 || nFileCount > strAll.Length / ("/mnt_flash".Length + 2))
			{
				nResult=205;
				return nResult;
			}
			nPos=nNextPos;
			ArrayList tsList=new ArrayList();

			for (int i=0; i < nFileCount; i++)
			{
				// Each entry runs from its start to the next CRLF found after the "/mnt_flash"
				// prefix; the next entry begins two characters later.
				nNextPos=strAll.IndexOf("\r\n", (nPos+"/mnt_flash".Length));
				tsList.Add(strAll.Substring(nPos, nNextPos-nPos));
				nPos=nNextPos+2;
			}
			if (nResult == 0)
			{
				if (tsList.Count > 0)
				{
					// An empty list leaves BKRSfileList unchanged.
					BKRSfileList = (string[])tsList.ToArray(typeof(string));
				}
			}

			//サーバファイル部取得部
			BkConf = new BackupDataInfo[nFileCount];
			for (int i=0; i<nFileCount; i++)
			{
				BkConf[i] = new BackupDataInfo();
			}

			fs.Seek(nDataEndPos, SeekOrigin.Begin);
			// Each record is a 4-byte size and a 4-byte 1-based index in the platform's byte
			// order, followed by the data. For example, with data at 1564 and a first record of
			// size 100 and index 1, nPos is 1572 and the next record starts at 1672.
			for (int i=0; i < nFileCount; i++)
			{
				// Checks that the 8-byte prefix fits before reading it; the size check then
				// ensures the data cannot run past the end of the file.
				if (nFileSize < (long)nDataEndPos+8)
				{
					nResult=205;
					return nResult;
				}
				int nSize=BitConverter.ToInt32(rdfs.ReadBytes(4), 0);
				if (nSize < 0 || nSize > nFileSize - ((long)nDataEndPos+8))
				{
					nResult=205;
					return nResult;
				}
				// Records must appear in order; an index other than i+1 rejects the file.
				if (BitConverter.ToInt32(rdfs.ReadBytes(4), 0) != (i+1))
				{
					nResult=205;
					return nResult;
				}
				BkConf[i].nSize=nSize;
				nDataEndPos+=8;
				BkConf[i].nPos=nDataEndPos;
				if (nSize > 0)
				{
					nDataEndPos+=nSize;
					fs.Seek(nDataEndPos, SeekOrigin.Begin);
				}
			}
		}
		catch
		{
			nResult=205;
		}
	
		return nResult;
	}

	/// <summary>
	/// Reallocates all lists on each call, so a scan after SetConfig starts from an empty strArray.
	/// </summary>
	protected virtual void SetConfig()
	{
		excludeList = new BackupFileInfo[EXCLUDE_FILE_COUNT];
		for (int y = 0; y < EXCLUDE_FILE_COUNT; y++)
		{
			excludeList[y] = new BackupFileInfo();
		}
		tgtDirList=new BackupFileInfo[TGT_DIR_COUNT];
		for (int y = 0; y < TGT_DIR_COUNT; y++)
		{
			tgtDirList[y] = new BackupFileInfo();
		}

		strArray=new ArrayList();

		int p=0;

		// Order matters: the first three entries are the only ones checked when all-restore is
		// allowed.
		p = 0;
		excludeList[p].BKRSpath="/mnt_flash/etc/rw_id";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/etc/http_auth.inc";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/etc/localtime";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/etc/hostname";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/etc/htdigest.user";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/etc/htpasswd.user";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/etc/inittab";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/etc/ipsec.conf";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/etc/net.conf";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/etc/openssl.cnf";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/etc/racoon.conf";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/etc/racoon.psk";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/etc/server_ssl_wo_ca.inc";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/etc/server_ssl_w_ica.inc";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/etc/server_ssl_w_sca.inc";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/etc/sysctl.conf";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/etc/syslog.conf.SD";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/etc/syslog.conf.tmpfs";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/etc/wpa_supplicant.conf";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/etc/keystore.db";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/etc/ca/cacert.pem";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/etc/ca/cakey.pem";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/etc/ieee8021x";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/etc/onvif/cacert/0";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/etc/onvif/cacert/1";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/etc/onvif/cert/0";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/etc/onvif/cert/1";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/etc/ssl";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_OPTION;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/etc/ssl/cert.pem";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/etc/ssl/httpd.pem";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/etc/ssl/key.pem";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/etc/ssl/cacert.pem";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
		p++;
		excludeList[p].BKRSpath="/mnt_flash/set/vba_ssl.conf";
		excludeList[p].BKRStype=BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
									
		// Scan order for CheckCameraServerOldVer; the paths in BKRSfileList follow this order.
		p = 0;
		tgtDirList[p].BKRSpath = "/mnt_flash/etc";
		tgtDirList[p].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
		p++;
		tgtDirList[p].BKRSpath = "/mnt_flash/set";
		tgtDirList[p].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
		p++;
		tgtDirList[p].BKRSpath = "/mnt_flash/var/cron";
		tgtDirList[p].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;
		p++;
		tgtDirList[p].BKRSpath = "/addon";
		tgtDirList[p].BKRStype = BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED;

		// Every path added here is also in the exclusion list above.
		optionalList = new List<string>();
		optionalList.Add("/mnt_flash/etc/ssl/cert.pem");
		optionalList.Add("/mnt_flash/etc/ssl/httpd.pem");
		optionalList.Add("/mnt_flash/etc/ssl/key.pem");
		optionalList.Add("/mnt_flash/etc/ssl/cacert.pem");
		optionalList.Add("/mnt_flash/set/vba_ssl.conf");
		optionalList.Add("/mnt_flash/etc/racoon.conf");
		optionalList.Add("/mnt_flash/etc/racoon.psk");
		optionalList.Add("/mnt_flash/etc/ipsec.conf");
	}
	
	public override int CheckFirmVersion(List<string> versionList)
	{
		return CheckVersionData(versionList);
	}

	protected override int JudgeWhetherPossibleToUpdate(VersionData verData)
	{
		return JudgeWhetherPossibleToUpdate2015(verData);
	}
/*--------------------------------------------------*/

	public override int TransferFirmData()
	{
		return myProc.TransferFirmData();
	}

	/// <summary>
	/// Returns 3 without connecting if the operation was stopped. Otherwise it PUTs
	/// CamData.FirmData to UploadingFirmURL with the timeout converted from seconds to
	/// milliseconds. Success needs SendURL to return 0 and a non-empty reply; an empty reply gives
	/// 301.
	/// </summary>
	public override int TransferFirmDataOldVer()
	{
		if (IsStoped)
		{
			return 3;
		}

		int  Rslt=0;

		Connect();
		RequestSettings  reqSettingsData=new RequestSettings();
		if (reqSettingsData == null)
		{
			return 301;
		}
		reqSettingsData.Method = RequestSettings.MethodType.PUT;
		reqSettingsData.ContentData = CamData.FirmData;		
		reqSettingsData.ConnectTimeout = AppData.fwupConnectionTimeout * 1000;
		reqSettingsData.Headers = new WebHeaderCollection();
		reqSettingsData.Headers.Set("X-VBtool", "VBfwtool");

		Rslt=SendURL(UploadingFirmURL, reqSettingsData);
		
		string revMesg=string.Empty;
		if (Rslt == 0)
		{
			revMesg=HttpProt.ReadAllString();
			if (string.IsNullOrEmpty(revMesg))
			{
				Rslt=301;
			}
		}
	
		Disconnect();

		return Rslt;
		
	}
/*--------------------------------------------------*/

	public override void AbnDetectStart()
	{
		StartAbnomalityDetection();  
	}
	public override void Disconnect(bool isCloseCameraServer)
	{
		DisconnectforWVHttpMan(isCloseCameraServer);
	}
/*--------------------------------------------------*/
	protected override int GetCameraVersion(List<string> VersionList)
	{
		// Only font updates use the CGI version query.
		if (fwupType != FirmUpType.Font)
		{
			return base.GetCameraVersion(VersionList);
		}

		return GetCameraVersionCGI(VersionList);
	}
/*--------------------------------------------------*/

	public override void ExchangeProc()
	{
		// Selects the newer processor when CompareVersion reports the firmware at or above
		// "1.1.0", and the older one otherwise.
		if (Utils.CompareVersion(CamData.FirmVersion, "1.1.0") >= 0)
		{
			myProc=new CameraBaseProc_2D_110(this);
		}
		else
		{
			myProc=new CameraBaseProc_2D_100(this);
		}
	}

/*--------------------------------------------------*/
	public override bool IsWPF()
	{
		return myProc.IsWPF();
	}
/*--------------------------------------------------*/

	public override bool SetFooterString()
	{
		return myProc.SetFooterString();
	}

	public override bool SetFooterStringOldVer()
	{
		return base.SetFooterString();
	}

	public override bool ChkFooterString()
	{
		return myProc.ChkFooterString();
	}

	public override bool ChkFooterStringOldVer()
	{
		return base.ChkFooterString();
	}
	public override int ChgRunlevelMaintenance()
	{
		return myProc.ChgRunlevelMaintenance();
	}

	public override int InitSendURL(RequestSettings reqSettingsData)
	{
		return myProc.InitSendURL(reqSettingsData);
	}

	public override int DownloadFiles(FileStream fs)
	{
		return myProc.DownloadFiles(fs);
	}
/*--------------------------------------------------*/

	public override int WaitAfterBK()
	{
		return myProc.WaitAfterBK();
	}

/*--------------------------------------------------*/

	protected override int CheckBackupHeader(FileStream fs, long nFileSize)
	{
		return myProc.CheckBackupHeader(fs, nFileSize);
	}

	public override int CheckBackupHeaderOldVer(FileStream fs, long nFileSize)
	{
		return base.CheckBackupHeader(fs, nFileSize);
	}

	/// <summary>
	/// All three legacy checks must return 0, evaluated left to right with short-circuiting. Each
	/// check moves the stream position, and a passing CheckBackupFileOldVer also replaces
	/// BKRSfileList and BkConf.
	/// </summary>
	protected bool IsUseWvData(FileStream fs)
	{
		return ((CheckBackupHeaderOldVer(fs, fs.Length) == 0)
			&&(CheckFileVersionOldVer(fs) == 0)
			&&(CheckBackupFileOldVer(fs, fs.Length) == 0) );
	}

	public override int Upload(FileStream fs)
	{
		// The result is stored on the processor as well as used for the choice of upload path
		// below.
		myProc.isUseWvdata=IsUseWvData(fs);

		if (myProc.isUseWvdata)
		{
			return base.Upload(fs);
		}

		return myProc.Upload(fs);
	}

	public override int ChgOnvifInstanceID()
	{
		return myProc.ChgOnvifInstanceID();
	}

	public override int ChangePermission()
	{
		return myProc.ChangePermission();
	}

	public override int ChangePermissionOldVer()
	{
		return base.ChangePermission();
	}

	public override int ChangeAddonFilePermission(string fileName)
	{
		return myProc.ChangeAddonFilePermission(fileName, (string addonFile) => ChangeAddonFilePermissionImpl(addonFile));
	}

	/// <summary>
	/// Only paths starting with "/addon" produce a request; any other path returns 0 without
	/// connecting. For "/addon/app.bin" the request is
	/// "/-wvdata-/FileAttrib?path=/addon/app.bin&amp;owner=999&amp;group=999". An exception gives
	/// 301, and Disconnect runs in every case that reached the try.
	/// </summary>
	private int ChangeAddonFilePermissionImpl(string fileName)
	{
		int enResult = 0;
		if(fileName.IndexOf("/addon") == 0)
		{
			try
			{
				this.Connect();
				RequestSettings reqSettingsData = new RequestSettings();
				string filename = "/-wvdata-/FileAttrib?path=" + fileName + "&owner=999&group=999";
				enResult = this.SendURL(filename, reqSettingsData);
			}
			catch
			{
				enResult = 301;
			}
			finally
			{
				Disconnect();
			}
		}
		return (enResult);
	}

	public override int RequestSendReboot()
	{
		return myProc.RequestSendReboot();
	}

	public override bool IsUpdateVerNo()
	{
		return IsUpdateBuildNo();
	}
/*--------------------------------------------------*/
	public override int HwidListSize
	{
		get
		{
			return 64;
		}
	}

	public override string FirmFileName
	{
		get
		{
			return "/tmp/ex/netcam_fw.0000";
		}
	}

	protected override bool isFileSizeRange(long size)
	{
		// Files under 128 bytes are rejected; there is no upper limit.
		if (size<128)
		{
			return false;
		}
		return true;
	}

/*--------------------------------------------------*/
	protected override void ApplicationDoEvents()
	{
	}
/*--------------------------------------------------*/

	public override bool CanUpdateMobile()
	{
		return myProc.CanUpdateMobile();
	}

/*--------------------------------------------------*/

	public override bool IsStandardBrowserPriority()
	{
		return (myProc.IsStandardBrowserPriority());
	}
	
	public override bool FirmUp()
	{	
		return(FirmUpBeforeNEmodel());	
	}

	public override bool DoesDisplayMultibyteCameraName()
	{
		return (false);
	}


	public override int WaitUntilRestorationIsComplete()
	{
		return myProc.WaitUntilRestorationIsComplete();
	}

	public override bool SupportsInitializeByWVDATA
	{
		get
		{
			return false;
		}
	}

/*--------------------------------------------------*/
}
}
