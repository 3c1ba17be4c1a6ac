/*
 * Copies a camera's log files over HTTP into local text files, runs the firmware and mobile-app
 * update sequences, and writes a settings backup file. Every HTTP exchange follows the same order:
 * Connect, SendURL, read the whole response from HttpProt, then Disconnect. The update and backup
 * methods share instance state. ErrorCode carries the cause of a false return, and TempIPaddr
 * holds the target address for the whole run and is cleared on each exit. BgWorker receives
 * progress percentages, and IsStoped and IsAcceptCancel govern cancellation. transferLock wraps
 * the data transfer, and CamData.FirmData is released right after the transfer.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Threading;
using System.Linq;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Collections.Generic;

using Selnevel.CameraMgrProc.Camera.Data;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.Log;
using Selnevel.Common.NetWork;

namespace Selnevel.CameraMgrProc.Camera.Base
{
	/// <summary>
	/// カメラの基底クラスです。インスタンス化はせず継承して利用する
	/// </summary>
	public partial class CameraBase
	{
		/// <summary>
		/// カメラLOGデータのダウンロード
		/// </summary>
		/// <param name="strSaveDir"></param>
		/// <returns></returns>
		public virtual bool DownLog(String strSaveDir)
		{
			// True is returned when every download completes, or early when the card branch is
			// skipped. Any exception is caught at the end, logged, and leaves the result false.
			bool IsSucceed = false;
			FileStream fileStream = null;

			try
			{
				int code = 0;

				// This runs the authentication check before any request. Its return code is not
				// consulted in this method, unlike in Backup.
				this.ChkAuth();

				RequestSettings request = new RequestSettings();
				if (request == null)
				{
					return IsSucceed;
				}

				/// /var/log/messages を取得する
				// Connect
				this.Connect();

				// システムログのダウンロード
				// laODATAClient_30.book […/-wvdata-/FileData?path=/var/log/messages]
				String url = "/-wvdata-/FileData?path=/var/log/messages";
				// The response body length stays 0 when ReadAll returns null. In that case the
				// file below is still created, but nothing is written to it.
				System.Threading.Thread.Sleep(0);
				byte[] buff = null;
				int len = 0;
				// The code from SendURL is tested only after Disconnect, so the connection is
				// closed whether or not the request failed.
				code = this.SendURL(url, request);
				buff = HttpProt.ReadAll();
				if (buff != null)
				{
					len = buff.Length;
				}
				this.Disconnect();

				// Any nonzero code for the main messages log ends the method with false. Unlike
				// messages.old below, 304 is not tolerated here.
				if (code != 0)
				{
					Log.PutLog(Log.LogLevel.ERROR, code, "LOG", CamData.GetValidIPAddress(), "Body-File Download error at DownLog.");
					return IsSucceed;
				}

				// ★★★書き込むファイルは、Everyoneに対してFullControlで書き込む
				// 参考：http://msdn.microsoft.com/en-us/library/system.security.principal.wellknownsidtype.aspx
				FileSystemAccessRule rule = new FileSystemAccessRule(
						new SecurityIdentifier(WellKnownSidType.WorldSid, null),	// SID of Everyone.
						FileSystemRights.FullControl, 	// フルアクセスを許可
						AccessControlType.Allow
				);
				// This one FileSecurity object is reused for every file this method creates, so
				// each saved log gets the same rule granting the world SID full control.
				FileSecurity fileSec = new FileSecurity();
				fileSec.AddAccessRule(rule);
				
				// 保存先ファイルの作成
				String filenameOfMAC = CamData.MacAddress.Replace(':', '-');
				// The name is the MAC with colons turned into dashes, plus a suffix. For example,
				// 00:11:22:33:44:55 gives 00-11-22-33-44-55_B_1.txt under strSaveDir.
				// FileMode.Create overwrites any earlier file of that name.
				fileStream = new FileStream(strSaveDir + "\\" + filenameOfMAC + "_B_1" + ".txt", FileMode.Create, FileSystemRights.Write, FileShare.None, 8, FileOptions.None, fileSec);
				if (fileStream == null)
				{
					Log.PutLog(Log.LogLevel.ERROR, code, "LOG", CamData.GetValidIPAddress(), "Body-File Save error at DownLog.");
					return IsSucceed;
				}

				// バイナリライター初期化
				if (0 < len)
				{
					// The writer is not closed on its own. Closing fileStream below ends the
					// write.
					BinaryWriter writer = new BinaryWriter(fileStream);
					writer.Write(buff, 0, len);
					writer.Flush();
				}
				fileStream.Close();



				/// /var/log/messages.old を取得する
				// Connect
				this.Connect();

				// システムログのダウンロード
				// laODATAClient_30.book […/-wvdata-/FileData?path=/var/log/messages.old]
				url = "/-wvdata-/FileData?path=/var/log/messages.old";
				System.Threading.Thread.Sleep(0);
				buff = null;
				len = 0;
				code = this.SendURL(url, request);
				buff = HttpProt.ReadAll();
				if (buff != null)
				{
					len = buff.Length;
				}
				this.Disconnect();

				// A 304 for messages.old means there is no such file. No _B_2 file is then
				// written, and the method goes on to the card logs.
				if (code != 304)	// 304(NotModified)は 無いだけなので無視する
				{
					if (code != 0)
					{
						Log.PutLog(Log.LogLevel.ERROR, code, "LOG", CamData.GetValidIPAddress(), "Body-Old-File Download error at DownLog.");
						return IsSucceed;
					}

					// 保存先ファイルの作成
					filenameOfMAC = CamData.MacAddress.Replace(':', '-');
					fileStream = new FileStream(strSaveDir + "\\" + filenameOfMAC + "_B_2" + ".txt", FileMode.Create, FileSystemRights.Write, FileShare.None, 8, FileOptions.None, fileSec);
					if (fileStream == null)
					{
						Log.PutLog(Log.LogLevel.ERROR, code, "LOG", CamData.GetValidIPAddress(), "Body-Old-File Save error at DownLog.");
						return IsSucceed;
					}

					// バイナリライター初期化
					if (0 < len)
					{
						BinaryWriter writer = new BinaryWriter(fileStream);
						writer.Write(buff, 0, len);
						writer.Flush();
					}
					fileStream.Close();
				}



				/// カード内のsyslogファイルを取得する
				// カードの状態取得
				code = this.InformationMemCard();	// mode=4
				// The check below reads DetailErrorCode, which is left after this card query.
				if (code != 0)
				{
					Log.PutLog(Log.LogLevel.ERROR, code, "LOG", CamData.GetValidIPAddress(), "CARD-Status get error at DownLog.");
					return IsSucceed;
				}

				// カードが無い場合はカード内のsyslogを取得しないで正常終了する
				if (this.DetailErrorCode != 1002)	// 1002=NO_CARD_ACCESS
				{
					Log.PutLog(Log.LogLevel.INFO, code, "LOG", CamData.GetValidIPAddress(), "NoCARD at DownLog.");
					return true;
				}

				// get filename
				string syslog = this.GetCardSyslogFilename();

				// /-wvdata-/FileList?path=/mnt/card/selnevel002/log/msg.2014012502
				// wvrtif.dllにおける７日分ののオプション取得を１日に限定しない
				// カードルート/selnevel002/log/msg がオリジナルファイル。
				// 翌日以降はmsgファイルに拡張子に日付が付く。さらにmsgファイルサイズは別ファイルとして管理される。

				// カードフォルダに存在するmsgファイル(拡張子付き)の日付を取得する
				this.Connect();
				// cnt counts only card files actually saved, so the _C_ suffixes run 0, 1, 2
				// without gaps even when entries are skipped with 304.
				int cnt = 0;

				// This drops the last four characters to get the folder. For example,
				// "/mnt/card/x/log/msg" becomes "/mnt/card/x/log".
				string folder = syslog.Substring(0, syslog.Length - 4);
				string listUrl = "/-wvdata-/FileList?path=" + folder;

				List<string> logs = new List<string>(); 
				System.Threading.Thread.Sleep(0);
				// Only the listing text decides which card files are fetched. This request's code
				// is overwritten by the first download and never tested.
				code = this.SendURL(listUrl, request);
				string list = HttpProt.ReadAllString();
				if (!string.IsNullOrEmpty(list))
				{
					// The listing is lower-cased and matched with a leading space and a trailing
					// CRLF. " msg" matches the base file, and " msg.1" through " msg.5" match the
					// numbered ones; other extensions are not picked up. The match uses the
					// literal msg, while the requested name uses GetCardSyslogFileExt.
					list = list.ToLower();
					if (list.Contains(" msg" + "\r\n"))
					{
						logs.Add(this.GetCardSyslogFileExt());
					}
					for (int i = 1; i < 6; i++)
					{
						if (list.Contains(" msg." + i + "\r\n"))
						{
							logs.Add(this.GetCardSyslogFileExt() + "." + i);
						}
					}
				}
				// ページに存在するmsgファイルをダウンロードする
				for (int i = 0; i < logs.Count; i++)
				{
					// This drops the three-letter file name so that logs[i] can be appended. For
					// example, "/mnt/card/x/log/msg" gives "/mnt/card/x/log/", and appending
					// "msg.2" restores the full path.
					string fileonly = syslog.Substring(0, syslog.Length - 3);

					// Connect
					url = "/-wvdata-/FileData?path=" + fileonly + logs[i];

					// システムログのダウンロード
					// laODATAClient_30.book […/-wvdata-/FileData?path=/var/log/messages]
					System.Threading.Thread.Sleep(0);
					buff = null;
					len = 0;
					// The connection opened before the listing stays open across all card
					// downloads. It is closed only on a download error or after the loop.
					code = this.SendURL(url, request);
					buff = HttpProt.ReadAll();
					if (buff != null)
					{
						len = buff.Length;
					}

					// A 304 skips this file without creating anything or advancing cnt.
					if (code != 304)
					{
						if (code != 0)
						{
							Log.PutLog(Log.LogLevel.ERROR, code, "LOG", CamData.GetValidIPAddress(), "CARD-File Download error at DownLog.");
							this.Disconnect();
							return IsSucceed;
						}

						// 保存先ファイルの作成
						fileStream = new FileStream(strSaveDir + "\\" + filenameOfMAC + "_C_" + cnt + ".txt", FileMode.Create, FileSystemRights.Write, FileShare.None, 8, FileOptions.None, fileSec);
						if (fileStream == null)
						{
							Log.PutLog(Log.LogLevel.ERROR, code, "LOG", CamData.GetValidIPAddress(), "CARD-File Save error at DownLog.");
							// Leaving the loop here still reaches IsSucceed = true below, so a
							// failed card file creation does not make the method fail.
							break;
						}

						// バイナリライター初期化
						if (0 < len)
						{
							BinaryWriter writer = new BinaryWriter(fileStream);
							writer.Write(buff, 0, len);
							writer.Flush();
						}
						fileStream.Close();

						cnt++;
					}
				}
				this.Disconnect();

				IsSucceed = true;
			}
			catch
			{
				Log.PutLog(Log.LogLevel.ERROR, 0, "LOG", CamData.GetValidIPAddress(), "Exception occured at DownLog.");
				// The catch closes whichever stream was last assigned and disconnects.
				// FileStream.Close has no effect on a stream that is already closed.
				if (fileStream != null) fileStream.Close();
				this.Disconnect();	// ここでもコネクションクローズしとく。
			}

			return IsSucceed;
		}

		/// <summary>
		/// カメラLOGデータのダウンロード
		/// </summary>
		/// <param name="strSaveDir"></param>
		/// <returns></returns>
		public bool DownLogNE(String strSaveDir)
		{
			// This follows the same steps as DownLog, but selects logs by filetype and kind
			// queries instead of camera paths. The system log goes to _B_1, the error log to _C_0,
			// and the sd log to _C_1.
			bool IsSucceed = false;
			FileStream fileStream = null;

			try
			{
				int code = 0;

				this.ChkAuth();

				RequestSettings request = new RequestSettings();
				if (request == null)
				{
					return IsSucceed;
				}

				/// /var/log/messages を取得する
				// Connect
				this.Connect();

				// システムログのダウンロード
				// laODATAClient_30.book […/-wvdata-/FileData?filetype=log&kind=system]
				String url = "/-wvdata-/FileData?filetype=log&kind=system";
				System.Threading.Thread.Sleep(0);
				byte[] buff = null;
				int len = 0;
				code = this.SendURL(url, request);
				buff = HttpProt.ReadAll();
				if (buff != null)
				{
					len = buff.Length;
				}
				this.Disconnect();

				// Both the system and the error download must return 0. A 304 is only accepted for
				// the sd log further down.
				if (code != 0)
				{
					Log.PutLog(Log.LogLevel.ERROR, code, "LOG", CamData.GetValidIPAddress(), "SysLog Download error at DownLogNE.");
					return IsSucceed;
				}

				// ★★★書き込むファイルは、Everyoneに対してFullControlで書き込む
				// 参考：http://msdn.microsoft.com/en-us/library/system.security.principal.wellknownsidtype.aspx
				FileSystemAccessRule rule = new FileSystemAccessRule(
						new SecurityIdentifier(WellKnownSidType.WorldSid, null),	// SID of Everyone.
						FileSystemRights.FullControl, 	// フルアクセスを許可
						AccessControlType.Allow
				);
				FileSecurity fileSec = new FileSecurity();
				fileSec.AddAccessRule(rule);

				// 保存先ファイルの作成
				String filenameOfMAC = CamData.MacAddress.Replace(':', '-');
				fileStream = new FileStream(strSaveDir + "\\" + filenameOfMAC + "_B_1" + ".txt", FileMode.Create, FileSystemRights.Write, FileShare.None, 8, FileOptions.None, fileSec);
				if (fileStream == null)
				{
					Log.PutLog(Log.LogLevel.ERROR, code, "LOG", CamData.GetValidIPAddress(), "SysLog Save error at DownLogNE.");
					return IsSucceed;
				}

				// バイナリライター初期化
				if (0 < len)
				{
					BinaryWriter writer = new BinaryWriter(fileStream);
					writer.Write(buff, 0, len);
					writer.Flush();
				}
				fileStream.Close();

				/// /mnt/linux/var/log/error_log*.* を取得する
				// Connect
				this.Connect();

				// システムログのダウンロード
				// laODATAClient_30.book […/-wvdata-/FileData?filetype=log&kind=error]
				url = "/-wvdata-/FileData?filetype=log&kind=error";
				System.Threading.Thread.Sleep(0);
				buff = null;
				len = 0;
				code = this.SendURL(url, request);
				buff = HttpProt.ReadAll();
				if (buff != null)
				{
					len = buff.Length;
				}
				this.Disconnect();

				if (code != 0)
				{
					Log.PutLog(Log.LogLevel.ERROR, code, "LOG", CamData.GetValidIPAddress(), "ErrLog Download error at DownLogNE.");
					return IsSucceed;
				}

				// 保存先ファイルの作成
				fileStream = new FileStream(strSaveDir + "\\" + filenameOfMAC + "_C_0" + ".txt", FileMode.Create, FileSystemRights.Write, FileShare.None, 8, FileOptions.None, fileSec);
				if (fileStream == null)
				{
					Log.PutLog(Log.LogLevel.ERROR, code, "LOG", CamData.GetValidIPAddress(), "ErrLog Save error at DownLogNE.");
					return IsSucceed;
				}

				// バイナリライター初期化
				if (0 < len)
				{
					BinaryWriter writer = new BinaryWriter(fileStream);
					writer.Write(buff, 0, len);
					writer.Flush();
				}
				fileStream.Close();

				/// カード内のsdログファイルを取得する
				// カードの状態取得
				code = this.InformationMemCard();	// mode=4
				if (code != 0)
				{
					Log.PutLog(Log.LogLevel.ERROR, code, "LOG", CamData.GetValidIPAddress(), "CARD-Status get error at DownLogNE.");
					return IsSucceed;
				}

				// カードが無い場合はカード内のsyslogを取得しないで正常終了する
				if (this.DetailErrorCode != 1002)	// 1002=NO_CARD_ACCESS
				{
					// As in DownLog, the sd log is requested only when DetailErrorCode is 1002.
					// Otherwise the method ends with true.
					Log.PutLog(Log.LogLevel.INFO, code, "LOG", CamData.GetValidIPAddress(), "NoCARD at DownLogNE.");
					return true;
				}

				// Connect
				this.Connect();

				// カード内のsdログダウンロード
				// laODATAClient_30.book […/-wvdata-/FileData?filetype=log&kind=sd]
				url = "/-wvdata-/FileData?filetype=log&kind=sd";
				System.Threading.Thread.Sleep(0);
				buff = null;
				len = 0;
				code = this.SendURL(url, request);
				buff = HttpProt.ReadAll();
				if (buff != null)
				{
					len = buff.Length;
				}
				this.Disconnect();

				// For the sd log, a 304 logs INFO and returns true without creating _C_1.
				if (code == 304)
				{
					Log.PutLog(Log.LogLevel.INFO, code, "LOG", CamData.GetValidIPAddress(), "CARD NotFound at DownLogNE.");
					return true;
				}
				else if (code != 0)
				{
					Log.PutLog(Log.LogLevel.ERROR, code, "LOG", CamData.GetValidIPAddress(), "SdLog Download error at DownLogNE.");
					return IsSucceed;
				}

				// 保存先ファイルの作成
				fileStream = new FileStream(strSaveDir + "\\" + filenameOfMAC + "_C_1" + ".txt", FileMode.Create, FileSystemRights.Write, FileShare.None, 8, FileOptions.None, fileSec);
				if (fileStream == null)
				{
					Log.PutLog(Log.LogLevel.ERROR, code, "LOG", CamData.GetValidIPAddress(), "SdLog Save error at DownLogNE.");
					return IsSucceed;
				}

				// バイナリライター初期化
				if (0 < len)
				{
					BinaryWriter writer = new BinaryWriter(fileStream);
					writer.Write(buff, 0, len);
					writer.Flush();
				}
				fileStream.Close();

				IsSucceed = true;
			}
			catch
			{
				Log.PutLog(Log.LogLevel.ERROR, 0, "LOG", CamData.GetValidIPAddress(), "Exception occured at DownLogNE.");
				if (fileStream != null) fileStream.Close();
				this.Disconnect();	// ここでもコネクションクローズしとく。
			}

			return IsSucceed;
		}

		/// <summary>
		/// syslogファイルのファイル名を取得する
		/// </summary>
		/// <returns></returns>
		public virtual string GetCardSyslogFilename()
		{
			// DownLog cuts four, then three, characters off this path. An override must therefore
			// end in a slash followed by a three-character file name.
			return "/mnt/card/selnevel002/log/msg";
		}

		/// <summary>
		/// SDカードのボリュームラベルのサイズ
		/// </summary>
		/// <returns></returns>
		public virtual int GetVolumeLabelSize()
		{
			// The base class returns 0. Nothing in this file calls it.
			return 0;
		}

		/// <summary>
		/// syslogファイルのファイル拡張子を取得する
		/// </summary>
		/// <returns></returns>
		public virtual string GetCardSyslogFileExt()
		{
			// DownLog appends this name, optionally with ".1" to ".5", to the card folder to build
			// each download path.
			return "msg";
		}

		public void ReloadXml()
		{
            // CamAdminData is rebuilt from the detail settings only when needsReloadingXmlOnFirmUp
            // is set. Otherwise the existing dictionary is left as it is.
            if (needsReloadingXmlOnFirmUp)
            {
                CamAdminData = new AdminDataDictionary(
                    AdminDataDictionary.AdminDataInitCode.DeteilSetting, this);
            }
        }

		/// <summary>
		/// バックアップファイルのバージョンを返す。
		/// </summary>
        public virtual string BASE_BACKUPFILEVERSION { get { return "1.4"; } }


		/// <summary>
		/// NE機種用カメラ更新メソッド
		/// </summary>
		/// <returns></returns>
		protected bool FirmUpBeforeNEmodel()
		{
			// The update runs in fixed order: auth, file analysis, version check, process check,
			// condition check, transfer, update, then verification. Each failure returns false
			// with the cause in ErrorCode and TempIPaddr cleared. Progress is reported at 1, 4, 9,
			// 15, 20 and 25 percent.
			bool bRet = false;
			int tmpCode = 0;

			IsAcceptCancel = true;		//中止ボタン押下有効フラグを有効にする
			
			// UpdateMobile, for one, uses TempIPaddr in place of CamData's address when it is set.
			// That is why it is filled before any reboot step and emptied on every exit path.
			TempIPaddr = CamData.GetValidIPAddress();	//ターゲットIPアドレスをTEMPに退避

			// 工場出荷状態でなければ、認証を行う
			if (CameraStatus != CameraStatusType.FactoryDefault)
			{
				// 認証情報確認
				ErrorCode = ChkAuth();
				if (ErrorCode != 0)
				{
					if (ErrorCode == (int)ErrorMessage.errEnum.eaAuthCheckError)
					{
						CameraStatus = CameraStatusType.AuthError;
					}
					TempIPaddr = "";
					return bRet;
				}
			}
			else
			{
				// A factory-default camera skips authentication and has IsFirmReset forced to
				// false. DefaultSetRestore at the end therefore never runs for it.
				CamData.IsFirmReset = false;
			}

			// 進捗の通知
			if (BgWorker != null)
			{
				BgWorker.ReportProgress(1, this);
			}

			// ファームアップファイルの解析
			ErrorCode = AnalyzeFirmFile();
			if (ErrorCode != 0)
			{
				TempIPaddr = "";
				return bRet;
			}

			// 進捗の通知
			if (BgWorker != null)
			{
				BgWorker.ReportProgress(4, this);
			}

			// ファームアップ対象類確認
			List<string> checkedFirmVer = new List<String>();
			ErrorCode = CheckFirmVersion(checkedFirmVer);
			if (ErrorCode != 0)
			{
				TempIPaddr = "";
				return bRet;
			}
			// The file's version must come as exactly four entries. They are later compared one by
			// one with what the camera reports.
			if (checkedFirmVer == null || checkedFirmVer.Count != 4)
			{
				TempIPaddr = "";
				return bRet;
			}

			// 進捗の通知
			if (BgWorker != null)
			{
				BgWorker.ReportProgress(9, this);
			}

			// 管理プログラム起動確認（工場出荷状態の場合、この確認は不要）
			if (CameraStatus != CameraStatusType.FactoryDefault)
			{
				ErrorCode = ConfirmCameraProcessStarted();
				if (ErrorCode != 0)
				{
					TempIPaddr = "";
					return bRet;
				}
			}

			// 進捗の通知
			if (BgWorker != null)
			{
				BgWorker.ReportProgress(15, this);
			}

			// 本体状態確認 
			ErrorCode = CheckCameraCondition();
			if (ErrorCode != 0)
			{
				TempIPaddr = "";
				return bRet;
			}

			// 進捗の通知
			if (BgWorker != null)
			{
				BgWorker.ReportProgress(20, this);
			}
			
			// Under transferLock, only one transfer guarded by this lock runs at a time. Memory is
			// collected before and after it, and FirmData is dropped whether or not the transfer
			// succeeded.
			lock (transferLock)
			{
				System.Threading.Thread.Sleep(0);
				GC.Collect();
				GC.WaitForPendingFinalizers();
				GC.Collect();
				System.Threading.Thread.Sleep(0);

				// カメラへの転送
				ErrorCode = TransferFirmData();

				// ファイームアップ実行後は不要なので明示的にメモリ開放する
				CamData.FirmData = null;


				System.Threading.Thread.Sleep(0);
				GC.Collect();
				GC.WaitForPendingFinalizers();
				GC.Collect();
				System.Threading.Thread.Sleep(0);
			}


            if (ErrorCode != 0)
			{
				tmpCode = ErrorCode;
				// ErrorCode is saved before Reboot and restored afterward. The caller therefore
				// sees the transfer's code whatever Reboot does.
				Reboot(false);
				ErrorCode = tmpCode;
				TempIPaddr = "";
				return bRet;
			}

			// 進捗の通知
			if (BgWorker != null)
			{
				BgWorker.ReportProgress(25, this);
			}

			// ファームアップ
			ErrorCode = UpdateFirm();
			if (ErrorCode != 0)
			{
				tmpCode = ErrorCode;
				Reboot(false);
				// An error 309 from UpdateFirm is reported as eaDownGradeSucceed when both
				// Utils.IsVerDown and IsAllowedDownGrade are true. The method still returns false.
				if ((Utils.IsVerDown == true) && (IsAllowedDownGrade == true) && (tmpCode == 309))
				{
					ErrorCode = (int)ErrorMessage.errEnum.eaDownGradeSucceed;
				}
				else
				{
					ErrorCode = tmpCode;
				}
				TempIPaddr = "";
				return bRet;
				
			}


            // ファームアップ状況を確認       
            List<String> checkedVer = new List<String>();
            ErrorCode = GetCameraVersion(checkedVer);
            int ver_size = 0;
            if (checkedVer != null) ver_size = checkedVer.Count;
            // The logged numeric code is the number of version entries read, not an error code.
            Log.PutLog(Log.LogLevel.INFO, ver_size, "FWUP", CamData.GetValidIPAddress(), "GetCameraVersion in FWUP");
            if (ErrorCode != 0)
            {
                TempIPaddr = "";
                return bRet;
            }

            // バージョン情報が４つ取れていなかったらNG
            if (checkedVer == null || checkedVer.Count != 4)
            {
                ErrorCode = 301;
                TempIPaddr = "";
                return bRet;
            }

            // バージョン情報の数が一致しなかったらNG
            if (checkedVer.Count != checkedFirmVer.Count)
            {
                ErrorCode = 309;
                TempIPaddr = "";
                return bRet;
            }

            // バージョン情報が一致しなかったらNG
            int i = 0;
            // The loop stops at the first mismatch. For example, file ["1","2","3","45"] against
            // camera ["1","2","3","45"] ends with i = 4 and passes, while camera build "46" leaves
            // i = 3 and sets 309.
            for (i = 0; i < checkedVer.Count; i++)
            {
                if (checkedVer[i] != checkedFirmVer[i])
                {
                    break;
                }
            }
            if(i == checkedVer.Count)
            {
                // バージョンNO更新確認処理
                if( IsUpdateVerNo() )
                {
                    // カメラデータ更新
                    String str = checkedVer[0] + "." + checkedVer[1] + "." + checkedVer[2];
                    // The first three entries are joined with dots, giving "1.2.3", and the fourth
                    // becomes BuildNo. This is done only when IsUpdateVerNo allows it.
                    CamData.FirmVersion = str;
                    CamData.BuildNo = checkedVer[3];
                }
            }
            else
            {
                ErrorCode = 309;
                TempIPaddr = "";
                return bRet;
            }

            // The default settings are restored only after the new version has been verified.
            if (CamData.IsFirmReset)
			{
				ErrorCode = DefaultSetRestore();	// デフォルト設定復元
				if (ErrorCode != 0)
				{
					TempIPaddr = "";
					return bRet;
				}
				
			}


			// 成功フラグ設定
			bRet = true;
			// IsStoped is cleared only on this success path. Every failure leaves it as it was.
			IsStoped = false;
			TempIPaddr = "";
			return bRet;
		}

        /// <summary>
        /// モバイル連携用zipアップロードファームアップメソッド
        /// </summary>
        /// <returns></returns>
        public bool MobileUp()
		{
			// Unlike the firmware path, this has no auth check and no factory-default branch.
			// Progress is reported at 1, 9, 18, 23 and 30 percent before UpdateMobile takes over.
			bool bRet = false;
			int tmpCode = 0;

			IsAcceptCancel = true;		//中止ボタン押下有効フラグを有効にする
			TempIPaddr = CamData.GetValidIPAddress();	//ターゲットIPアドレスをTEMPに退避

			
			// 進捗の通知
			if (BgWorker != null)
			{
				BgWorker.ReportProgress(1, this);
			}

			// ファームアップファイルの解析
			List<string> buildNo = new List<string>();
			ErrorCode = AnalyzeMobileFile(buildNo);
			if (ErrorCode != 0)
			{
				TempIPaddr = "";
				return bRet;
			}
			// AnalyzeMobileFile must yield at least three build parts. These are the reference for
			// the check after the update.
			if (buildNo == null || buildNo.Count < 3)
			{
				TempIPaddr = "";
				return bRet;
			}
			// 進捗の通知
			if (BgWorker != null)
			{
				BgWorker.ReportProgress(9, this);
			}

			// 管理プログラム起動確認
			ErrorCode = ConfirmCameraProcessStarted();
			if (ErrorCode != 0)
			{
				TempIPaddr = "";
				return bRet;
			}

			// 進捗の通知
			if (BgWorker != null)
			{
				BgWorker.ReportProgress(18, this);
			}

			// 本体状態確認 
			ErrorCode = CheckCameraCondition();
			if (ErrorCode != 0)
			{
				TempIPaddr = "";
				return bRet;
			}

			if (BgWorker != null)
			{
				BgWorker.ReportProgress(23, this);
			}
			
			lock (transferLock)
			{
				System.Threading.Thread.Sleep(0);
				GC.Collect();
				GC.WaitForPendingFinalizers();
				GC.Collect();
				System.Threading.Thread.Sleep(0);

				// カメラへの転送
				ErrorCode = TransferMobileData();

				// ファームアップ実行後は不要なので明示的にメモリ開放する
				CamData.FirmData = null;
				System.Threading.Thread.Sleep(0);
				GC.Collect();
				GC.WaitForPendingFinalizers();
				GC.Collect();
				System.Threading.Thread.Sleep(0);
			}

			if (ErrorCode != 0)
			{
				tmpCode = ErrorCode;
				Reboot(false);
				// The transfer error is kept across Reboot, as in the firmware path.
				ErrorCode = tmpCode;
				TempIPaddr = "";
				return bRet;
			}

			// 進捗の通知
			if (BgWorker != null)
			{
				BgWorker.ReportProgress(30, this);
			}

            // アプリケーションアップ
            ErrorCode = UpdateMobile();
			if (ErrorCode != 0)
			{
				tmpCode = ErrorCode;
				Reboot(false);
				ErrorCode = tmpCode;
				TempIPaddr = "";
				return bRet;
			}

            // ファームアップ状況を確認       
            List<String> checkedVer = new List<String>();
            ErrorCode = GetAppVersion(checkedVer);
			if (ErrorCode != 0)
			{
				TempIPaddr = "";
				return bRet;
			}

            string[] checkedBuildNo = null;
            // GetAppVersion must return exactly one non-empty dotted string. For example, "2.1.7"
            // splits into ["2","1","7"], which must equal buildNo in both count and order.
            if (checkedVer.Count == 1 && !string.IsNullOrEmpty(checkedVer[0]))
            {
                checkedBuildNo = checkedVer[0].Split('.');
            }
            else
            {
                ErrorCode = 309;
                TempIPaddr = "";
                return bRet;
            }

            // バージョン情報が３つ取れていなかったらNG
			if (checkedBuildNo == null || checkedBuildNo.Length < 3)
			{
				ErrorCode = 309;
				TempIPaddr = "";
				return bRet;
			}

            // バージョン情報の数が一致しなかったらNG
            if (checkedBuildNo.Length != buildNo.Count)
            {
                ErrorCode = 309;
                TempIPaddr = "";
                return bRet;
            }

            // バージョン情報が一致しなかったらNG
            int i = 0;
            for (i = 0; i < checkedBuildNo.Length; i++)
            {
                if (checkedBuildNo[i] != buildNo[i])
                {
                    break;
                }
            }
            if (i == checkedBuildNo.Length)
            {
                // On a full match, subscribers to MobileBuidNoNotice receive the camera Uuid and
                // the unsplit version string.
                if( MobileBuidNoNotice != null )
                    MobileBuidNoNotice(CamData.Uuid, checkedVer[0]);
            }
            else
            {
                ErrorCode = 309;
                TempIPaddr = "";
                return bRet;
            }

            // 成功フラグ設定
            bRet = true;
			IsStoped = false;
			TempIPaddr = "";
			return bRet;
		}

		/// <summary>
		/// モバイル連携データ転送
		/// </summary>
		/// <returns></returns>
		protected virtual int TransferMobileData()
		{
			// Cancellation is checked before connecting. FirmData is then sent with PUT to
			// CamData.FirmSavePath with overwrite=yes.
			if (IsStoped)
			{
				return (int)ErrorMessage.errEnum.eaAlreadyCancelled;
			}

			int retCode = 0;

			// Connect
            Connect();

			// Create Parameters
			RequestSettings requestSettings = new RequestSettings();
			if (requestSettings == null)
			{
				return 301;
			}

			requestSettings.Method = RequestSettings.MethodType.PUT;
			requestSettings.ContentData = CamData.FirmData;

			// Create URL
			string strURL = "/-wvdata-/FileData?path=" + CamData.FirmSavePath + "&overwrite=yes";
			retCode = SendURL(strURL, requestSettings);

			// 状態取得
			if ((retCode == 0) && (String.IsNullOrEmpty(HttpProt.ReadAllString())))
			{
				retCode = 301;
			}

			// Disconnect
			Disconnect();

			return retCode;
		}

		// MobileViewerファイル転送(暫定対応)
		public int TransferMobileDataMobileViewer()
		{
			// This is the same PUT as TransferMobileData, but it targets the fixed mobileviewer
			// filetype instead of FirmSavePath.
			if (IsStoped)
			{
				return (int)ErrorMessage.errEnum.eaAlreadyCancelled;
			}

			int retCode = 0;

			// Connect
			Connect();

			// Create Parameters
			RequestSettings requestSettings = new RequestSettings();
			if (requestSettings == null)
			{
				return 301;
			}

			requestSettings.Method = RequestSettings.MethodType.PUT;
			requestSettings.ContentData = CamData.FirmData;

			// Create URL
			string strURL = "/-wvdata-/FileData?filetype=mobileviewer";
			retCode = SendURL(strURL, requestSettings);

			// 状態取得
			if ((retCode == 0) && (String.IsNullOrEmpty(HttpProt.ReadAllString())))
			{
				retCode = 301;
			}

			// Disconnect
			Disconnect();

			return retCode;
		}

		/// <summary>
		/// モバイル連携データ更新
		/// </summary>
		/// <returns></returns>
		protected virtual int UpdateMobile()
		{
			int retCode = 0;

			if (IsStoped)
			{
				return (int)ErrorMessage.errEnum.eaAlreadyCancelled;
			}
			// From here on, cancel requests are no longer accepted, since the camera is about to
			// reboot.
			IsAcceptCancel = false;		//中止ボタン押下無効フラグを設定する

			// ログ用にターゲットIPアドレスを取得しておく
			// Disconnectでターゲットが未定義になってしまうので先に取得しておく
			string ifIPAddr = CamData.GetValidIPAddress();
            if (!string.IsNullOrEmpty(TempIPaddr))
            {
                ifIPAddr = TempIPaddr;
            }

            // A failing reboot returns its code at once, with no waiting.
            retCode = Reboot(false);
			if (retCode != 0)
			{
				return retCode;
			}

			// The stopwatch is restarted at the reboot. It is not read in this method.
			cameraStopWatch.Reset();
			cameraStopWatch.Start();

			// 再起動後の管理プログラムの動作確立には35～40秒かかるので、
			// 再起動後の管理プログラム起動確認処理を始めるまでに
			// 30秒スリープしそのあとさらに30秒再起動を待つ。
			const int progressStart = 38;
			const int progressStep = 45;
			const int progressStep1 = 10;
			const int progressEnd = 90;
			const int progressFinish = 97;

			// Two fixed 30-second waits report 38 and then 45 percent. After that, each 15-second
			// poll adds 10, capped at 90.
			System.Threading.Thread.Sleep(30000);
			if (BgWorker != null) BgWorker.ReportProgress(progressStart, this);
			System.Threading.Thread.Sleep(30000);
			if (BgWorker != null) BgWorker.ReportProgress(progressStep, this);

			int waitCnt = 0;
			// The loop has no attempt limit. It exits only when IsStartImageService returns true,
			// and the method returns whatever retCode that call set through ref.
			while (true)
			{
				// 管理プログラム動作完了確認処理
				// okならwhile抜ける
				if (IsStartImageService(ref retCode))
				{
					break;
				}

				// 再起動後の管理プログラム起動確認終わるか、カメラ側のエラー
				// Sleep 15秒
				System.Threading.Thread.Sleep(15000);
				waitCnt++;
				if (BgWorker != null)
				{
					// For example, waitCnt 1 gives 55, 3 gives 75, and 5 or more gives 90, because
					// 95 exceeds progressEnd.
					int setProgress = (waitCnt * progressStep1) + progressStep <= progressEnd ? (waitCnt * progressStep1) + progressStep : progressEnd;
					BgWorker.ReportProgress(setProgress, this);
				}
			}
			// Progress表示のためにSleepする
			if (BgWorker != null)
			{
				// 97 percent is reported, then one second passes so the value can be shown before
				// returning.
				BgWorker.ReportProgress(progressFinish, this);
				System.Threading.Thread.Sleep(1000);
			}

			return retCode;
		}


        /// <summary>
        /// バックアップ
        /// </summary>
        /// <returns></returns>
        public bool Backup()
		{
			// Progress is reported at 1, 12, 25, 38, 46, 59, 72, 85 and 97 percent. Once
			// maintenance mode is entered, failures reboot the camera. Every exit after the file
			// opens closes fileStream.
			bool bRet = false;
			int tmpCode = 0;

			// 進捗の通知
			if (BgWorker != null)
			{
				BgWorker.ReportProgress(1, this);
			}

			// 認証情報確認
			TempIPaddr = CamData.GetValidIPAddress();	//ターゲットIPアドレスをTEMPに退避
			ErrorCode = ChkAuth();
			if (ErrorCode != 0)
			{
				if (ErrorCode == (int)ErrorMessage.errEnum.eaAuthCheckError)
				{
					CameraStatus = CameraStatusType.AuthError;
				}
				TempIPaddr = "";
				return bRet;
			}

			// This flag is set before the file is opened, and it stays set even if the backup
			// later fails.
			IsAllowedAllRestore = true;

			// バックアップファイルは保存先フォルダのアクセス権を引き継ぐ（設定値を含むため、Everyoneには開放しない）
			FileStream fileStream;
			try
			{
				// FileMode.Create truncates any existing file at BackupPath right away. A backup
				// that fails later leaves a partial or empty file there.
				fileStream = new FileStream(
							CamData.BackupPath,
							FileMode.Create,
							FileAccess.Write,
							FileShare.None, 8,
							FileOptions.None);
			}
			catch
			{
				ErrorCode = (int)ErrorMessage.errEnum.eaBackupFileOpenError;
				TempIPaddr = "";
				return bRet;
			}

			// 進捗の通知
			if (BgWorker != null)
			{
				BgWorker.ReportProgress(12, this);
			}

			// 管理プログラム起動確認
			ErrorCode = ConfirmCameraProcessStarted();
			if (ErrorCode != 0)
			{
				fileStream.Close();
				TempIPaddr = "";
				return bRet;
			}

			// 進捗の通知
			if (BgWorker != null)
			{
				BgWorker.ReportProgress(25, this);
			}

			// メンテナンスモード遷移
			ErrorCode = ChgRunlevelMaintenance();
			if (ErrorCode != 0)
			{
				tmpCode = ErrorCode;
				Reboot(false);
				ErrorCode = tmpCode;
				fileStream.Close();
				TempIPaddr = "";
				return bRet;
			}

			// 進捗の通知
			if (BgWorker != null)
			{
				BgWorker.ReportProgress(38, this);
			}

			// CCServerの動作確認(メンテナンスモード遷移フラグ根拠)
			// Backupの時にCanon_CCServerのStopはしない
			ErrorCode = CheckCameraServer();
			// The server check runs only after the maintenance-mode change and before anything is
			// written.
			if (ErrorCode != 0)
			{
				tmpCode = ErrorCode;
				Reboot(false);
				ErrorCode = tmpCode;
				fileStream.Close();
				TempIPaddr = "";
				return bRet;
			}

			// 進捗の通知
			if (BgWorker != null)
			{
				BgWorker.ReportProgress(46, this);
			}

			// ヘッダ情報書き込み
			ErrorCode = WriteBackupHeader(fileStream);
			if (ErrorCode != 0)
			{
				tmpCode = ErrorCode;
				Reboot(false);
				ErrorCode = tmpCode;
				fileStream.Close();
				TempIPaddr = "";
				return bRet;
			}

			// 進捗の通知
			if (BgWorker != null)
			{
				BgWorker.ReportProgress(59, this);
			}

			// 設定ファイルダウンロード
			ErrorCode = DownloadFiles(fileStream);
			if (ErrorCode != 0)
			{
				tmpCode = ErrorCode;
				Reboot(false);
				ErrorCode = tmpCode;
				fileStream.Close();
				TempIPaddr = "";
				return bRet;
			}

			// 進捗の通知
			if (BgWorker != null)
			{
				BgWorker.ReportProgress(72, this);
			}

			// This step does not reboot on failure. An eaDownGradeSucceed result from it is
			// reported as 301.
			ErrorCode = WaitAfterBK();
			if (ErrorCode != 0)
			{
				if (ErrorCode == (int)ErrorMessage.errEnum.eaDownGradeSucceed)
				{
					ErrorCode = 301;
				}
				fileStream.Close();
				TempIPaddr = "";
				return bRet;
			}

			// 進捗の通知
			if (BgWorker != null)
			{
				BgWorker.ReportProgress(85, this);
			}

			bRet = true;
			// The stream is closed before SetFooterString runs. The method's result is that call's
			// return value, which replaces the true set just above.
			fileStream.Close();

			// ファームアップ対象内容をファイルに追記する
			bRet = SetFooterString();
			TempIPaddr = "";
			if (BgWorker != null)
			{
				BgWorker.ReportProgress(97, this);
                System.Threading.Thread.Sleep(1000);
			}
			return bRet;
		}

    }
}
