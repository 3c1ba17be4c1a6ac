/*
 * Holds camera state, firmware-upgrade flow, footer checksums and list serialization for one
 * camera. The constructors set defaults or copy another instance, and each ends by pointing its
 * CameraData back at the new camera. FirmUp runs a fixed sequence of steps: load the firmware,
 * check auth, switch mode, wait for the camera, transfer, update, and read the version back. Each
 * step stores its result in ErrorCode and reports progress through BgWorker. StopImageService and
 * WaitUntilRestorationIsComplete poll the camera through cameraStopWatch, which they share with
 * FirmUp. GetCameraInfoForList and SetCameraInfoFromString write and read the same 28-position
 * field layout, so a change to one needs the matching change in the other.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Security.AccessControl;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Selnevel.CameraMgrProc.Camera.Data;
using Selnevel.CameraMgrProc.Camera.Network;
using Selnevel.CameraMgrProc.Maintenance.Tools;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.AdminSet;

namespace Selnevel.CameraMgrProc.Camera.Base
{
    public partial class CameraBase
    {
        public CameraBase()
        {
            // A fresh camera starts with empty data, no managers or HTTP protocol object, no
            // error, a 30-minute firmware timeout and cancel allowed. A new CameraData is created
            // here so the back-reference set at the end always has a target.
            CamData = new CameraData();
            CamAdminData = new AdminDataDictionary(AdminDataDictionary.AdminDataInitCode.None, null);
            ErrorCode = 0;
            IsStoped = false;
            GroupName = string.Empty;
            CameraStatus = CameraStatusType.None;
            tempCameraStatus = CameraStatusType.None;
            CameraCertStatus = CameraCertStatusType.CertNormal;
            SettingStatus = SettingStatusType.None;
            Notes = string.Empty;
            FirmUpTimeOutMinute = 30;
            AdminMan = null;
            WVHttpMan = null;
            HttpProt = null;
            IsAllowedDownGrade = false;
            IsAllowedAllRestore = false;
            IsRestorePasswordFile = false;
            BkConf = null;
            ExecAppResult = "";
            AbnormalDetectList = new System.Collections.ArrayList();
            IsFTP = false;
            IsUnknownHWID = false;
            IsSSLChecked = false;
            IsCertificateValidationCallback = false;
            IsChkCertificate = false;
            IsShowCertConfirm = false;
            IsAcceptCancel = true;
            TempIPaddr = "";
            this.MultiLanguage = string.Empty;
            IsAcceptLongUserName = false;
            Tasks = new Selnevel.CameraMgrProc.Camera.TaskManagement.TaskList();
            onvInstanceID = 0;
            IsAddingCameras = false;
            CmdExecResultList = new List<Maintenance.Tools.CmdExecResultInfo>();
            fwupType = FirmUpType.Old;
            IsBKNeedReboot = false;
            this.CamData.parentCamera = this;

        }

        public CameraBase(CameraBase data)
        {
            // Copies the other camera's data into a new CameraData instead of sharing it, so later
            // edits to the copy do not reach the source.
            CamData = new CameraData(data.CamData);
            // Admin data is cloned with the DeteilSetting init code and this instance as the new
            // owner, rather than shared with the source.
            CamAdminData = data.CamAdminData.Clone(AdminDataDictionary.AdminDataInitCode.DeteilSetting, this);
            //開始：複写処理用-cameraオブジェクト
            ModifyCameraToList = data.ModifyCameraToList;
            //終了：複写処理用-cameraオブジェクト

            ErrorCode = data.ErrorCode;
            IsStoped = data.IsStoped;
            GroupName = data.GroupName;
            CameraStatus = data.CameraStatus;
            tempCameraStatus = data.tempCameraStatus;
            CameraCertStatus = data.CameraCertStatus;
            SettingStatus = data.SettingStatus;
            Notes = data.Notes;
            FirmUpTimeOutMinute = data.FirmUpTimeOutMinute;
            // The backup/restore file list is not carried over, and CmdExecResultList below starts
            // empty. AdminMan, WVHttpMan, HttpProt, Tasks and BkConf are not copied at all.
            BKRSfileList = null;
            IsAllowedDownGrade = data.IsAllowedDownGrade;
            IsAllowedAllRestore = data.IsAllowedAllRestore;
            IsRestorePasswordFile = data.IsRestorePasswordFile;
            ExecAppResult = data.ExecAppResult;
            IsFTP = data.IsFTP;
            IsUnknownHWID = data.IsUnknownHWID;
            IsSSLChecked = data.IsSSLChecked;
            IsCertificateValidationCallback = data.IsCertificateValidationCallback;
            IsChkCertificate = data.IsChkCertificate;
            IsShowCertConfirm = data.IsShowCertConfirm;
            IsAcceptCancel = data.IsAcceptCancel;
            TempIPaddr = data.TempIPaddr;
            MultiLanguage = data.MultiLanguage;
            IsAcceptLongUserName = data.IsAcceptLongUserName;

            onvInstanceID = data.onvInstanceID;
            IsAddingCameras = data.IsAddingCameras;
            CmdExecResultList = new List<Maintenance.Tools.CmdExecResultInfo>();
            fwupType = data.fwupType;
            CameraCertStatus = data.CameraCertStatus;


            // Each copy gets its own stopwatch, so polling loops on the copy and on the source do
            // not reset each other's timing.
            cameraStopWatch = new Stopwatch();
            firmPath = data.firmPath;
            IsCGIbkrs = data.IsCGIbkrs;
            isDirEntirely = data.isDirEntirely;
            BKRSEncryptPassword = data.BKRSEncryptPassword;
            EXCLUDE_FILE_COUNT = data.EXCLUDE_FILE_COUNT;
            EXCLUDE_FILE_COUNT_NOT_FULL = data.EXCLUDE_FILE_COUNT_NOT_FULL;

            DetailErrorCode = data.DetailErrorCode;
            DetailCapacity = data.DetailCapacity;
            DetailUse = data.DetailUse;
            DetailSave = data.DetailSave;

            strOrgPass = data.strOrgPass;
            strOrgUser = data.strOrgUser;
            strNewPort = data.strNewPort;
            strNewPortS = data.strNewPortS;

            // The copy's CameraData must point at this camera and not at the source.
            this.CamData.parentCamera = this;
        }

        /// <summary>
        /// Replaces everything up to and including the second LF byte with two lines, aa01= and
        /// aa02=, each holding the Base64 of CamData.Password passed through Utils.CharEncode. The
        /// bytes after the second LF are kept as they are. Returns 0 on success, and -1 on null
        /// input or any exception.
        /// </summary>
        public virtual int OverwritePasswdInVbadminFile(byte[] pData, ref byte[] newData, ref int nSize)
        {
            var ret = -1;

            // A null buffer returns -1 before anything is allocated, and newData and nSize are
            // left untouched.
            if (pData == null)
            {
                return ret;
            }

            try
            {
                string PassWordBase64 = Utils.Base64Encode(this.CamData.Password);
                string strAA01 = "aa01=" + Utils.CharEncode(PassWordBase64) + "\n";
                string strAA02 = "aa02=" + Utils.CharEncode(PassWordBase64) + "\n";

                byte[] LF = System.Text.Encoding.ASCII.GetBytes("\n");
                byte[] AA01 = System.Text.Encoding.ASCII.GetBytes(strAA01);
                byte[] AA02 = System.Text.Encoding.ASCII.GetBytes(strAA02);

                int Count = 0;
                int i = 0;
                // Finds where the third line starts. For "a\nb\nrest", i ends at 4, the index of
                // 'r'. With fewer than two LFs the loop runs out and i equals pData.Length, so no
                // tail bytes are kept.
                for (i = 0; i < pData.Length; i++)
                {
                    if (pData[i] == LF[0])
                    {
                        Count++;
                        if (Count >= 2)
                        {
                            i++;
                            break;
                        }
                    }
                }

                // The output size is the two new lines plus the kept tail. In the "a\nb\nrest"
                // example the tail is 4 bytes.
                nSize = AA01.Length + AA02.Length + (pData.Length - i);
                newData = new byte[nSize];

                Array.Copy(pData, 0, newData, 0, 8);
                Array.Copy(AA01, 0, newData, 0, AA01.Length);
                Array.Copy(AA02, 0, newData, AA01.Length, AA02.Length);
                // Appends the kept tail straight after the two new lines, so the replaced header
                // lines are dropped.
                Array.Copy(pData, i, newData, AA01.Length + AA02.Length, pData.Length - i);

            }
            catch
            {
                return ret;
            }

            return 0;
        }

        /// <summary>
        /// Entering maintenance run level is done by stopping the image service, so callers get the
        /// same return codes as StopImageService.
        /// </summary>
        public virtual int ChgRunlevelMaintenance()
        {
            return StopImageService();
        }

        public virtual int WaitAfterBK()
        {
            // Passes StartReboot, RestorePassUser and GetRebootWaitTime as delegates to
            // setDelegateAndStartConf. WaitAfterRS passes the same three.
            return setDelegateAndStartConf(this.StartReboot, this.RestorePassUser, this.GetRebootWaitTime);
        }

        protected virtual int WaitAfterRS()
        {
            return setDelegateAndStartConf(this.StartReboot, this.RestorePassUser, this.GetRebootWaitTime);
        }

        /// <summary>
        /// Appends a checksum footer to the backup file: the MD5 of the current contents as 32
        /// lowercase hex characters. Every failure sets ErrorCode to 410 and returns false.
        /// </summary>
        public virtual bool SetFooterString()
        {
            FileStream configFile;
            try
            {
                // The file is opened read-only here and closed before it is reopened for append,
                // because the append step asks for FileShare.None.
                configFile =
                    new FileStream(CamData.BackupPath, FileMode.Open, FileSystemRights.Read, FileShare.Read, 8,
                        FileOptions.None);
            }
            catch
            {
                ErrorCode = 410;
                return false;
            }

            byte[] fileData = new byte[configFile.Length];

            try
            {
                configFile.Read(fileData, 0, fileData.Length);
            }
            catch
            {
                configFile.Close();
                configFile.Dispose();
                ErrorCode = 410;
                return false;
            }

            configFile.Close();
            configFile.Dispose();

            var md5 = System.Security.Cryptography.MD5.Create();
            // The hash covers only the bytes that were there before the footer is added.
            // ChkFooterString relies on this when it drops the last 32 bytes before hashing.
            byte[] sum = GetMd5Hash(md5, fileData);

            if (sum == null)
            {
                ErrorCode = 410;
                return false;
            }

            try
            {
                // FileMode.Append writes the 32 hex bytes at the end of the file and leaves the
                // existing contents in place.
                configFile =
                    new FileStream(CamData.BackupPath, FileMode.Append, FileAccess.Write, FileShare.None, 8,
                        FileOptions.None);

                configFile.Write(sum, 0, sum.Length);
                configFile.Close();
                configFile.Dispose();
            }
            catch
            {
                configFile.Close();
                configFile.Dispose();
                ErrorCode = 410;
                return false;
            }

            return true;
        }

        public virtual bool SetFooterStringOldVer()
        {
            return true;
        }

        /// <summary>
        /// Checks a restore file written by SetFooterString. The last 32 bytes are the stored hex
        /// checksum, and everything before them is hashed again and compared byte by byte. Returns
        /// false if the file cannot be opened or read, or on any mismatch.
        /// </summary>
        public virtual bool ChkFooterString()
        {
            FileStream configFile;

            try
            {
                configFile =
                    new FileStream(CamData.RestorePath, FileMode.Open, FileSystemRights.Read, FileShare.Read, 8,
                        FileOptions.None);
            }
            catch
            {
                return false;
            }

            // Splits the file into payload and footer. For a 1000-byte file, 968 bytes are hashed
            // and bytes 968–999 are the stored checksum.
            byte[] fileData = new byte[configFile.Length - 32];
            byte[] fileSum = new byte[32];
            try
            {
                configFile.Read(fileData, 0, fileData.Length);
                configFile.Read(fileSum, 0, fileSum.Length);
            }
            catch
            {
                configFile.Close();
                configFile.Dispose();
                return false;
            }

            configFile.Close();
            configFile.Dispose();

            var md5 = System.Security.Cryptography.MD5.Create();

            byte[] calcSum = GetMd5Hash(md5, fileData);

            if (calcSum == null)
            {
                return false;
            }

            // Both arrays are 32 bytes of lowercase hex, so comparing the raw bytes is enough. A
            // footer written in uppercase would not match.
            for (int i = 0; i < calcSum.Length; i++)
            {
                if (calcSum[i] != fileSum[i])
                {
                    return false;
                }
            }

            return true;
        }

        public virtual bool ChkFooterStringOldVer()
        {
            return true;
        }

        /// <summary>
        /// Computes the MD5 of input and returns it as 32 ASCII bytes of lowercase hex, high nibble
        /// first. Returns null if the hash is not 16 bytes long.
        /// </summary>
        protected virtual byte[] GetMd5Hash(System.Security.Cryptography.MD5 md5Hash, byte[] input)
        {
            var hash = md5Hash.ComputeHash(input);

            if (hash.Length != 16)
            {
                return null;
            }

            byte[] retHash = new byte[32];
            byte[] c = new byte[16] 
            { 
                (byte)'0',(byte)'1',(byte)'2',(byte)'3',(byte)'4',(byte)'5',(byte)'6',(byte)'7',
                (byte)'8',(byte)'9',(byte)'a',(byte)'b',(byte)'c',(byte)'d',(byte)'e',(byte)'f' 
            };

            int i, j;
            for (i = 0, j = 0; i < 16; i++)
            {
                // Each hash byte becomes two characters. For example, 0x3C gives c[3] = '3' and
                // then c[12] = 'c'.
                retHash[j++] = c[hash[i] >> 4];
                retHash[j++] = c[hash[i] & 0xf];
            }

            return retHash;
        }

        public virtual int RequestSendReboot()
        {
            // The base class sends the reboot request by calling RebootCamera, and its return code
            // is passed on as is.
            return RebootCamera();
        }

        /// <summary>
        /// Asks the camera for the fields ra01 and ra13 and appends to VersionList: first the
        /// dot-separated parts of the software version, padded with "999" to at least three, then
        /// the build number. Entries are added in the order the matching lines appear in the reply.
        /// Returns 301 if the reply is empty or anything throws.
        /// </summary>
        protected virtual int GetCameraVersion(List<string> VersionList)
        {
            int retErrorCode = 0;

            try
            {
                Connect();
                string retValue = string.Empty;
                // The request and the read of its reply stay under connectLock, so another thread
                // cannot send on the shared connection between the two steps.
                lock (connectLock)
                {
                    retErrorCode = SendURL("admin/-set-?em=2&el=ra01,ra13");

                    if (retErrorCode == 0)
                    {
                        retValue = HttpProt.ReadAllString();

                        if (string.IsNullOrEmpty(retValue))
                        {
                            retErrorCode = 301;
                        }
                    }
                }

                Disconnect();

                if (retErrorCode == 0)
                {
                    var separator = new[] { '\r', '\n' };
                    // Splitting on both CR and LF leaves empty entries between the two characters
                    // of each CRLF. Those entries match neither key and are skipped.
                    var split = retValue.Split(separator);

                    if (split == null)
                    {
                        return 301;
                    }

                    for (var i = 0; i < split.Length; i++)
                    {
                        //1.SoftVersion.String=Ver.+MAJOR.MINOR.PATCH
                        int VersionIndex = split[i].ToLower().IndexOf("Valra01=Ver.+".ToLower());
                        // The keys are matched without regard to case. Because the keys are ASCII,
                        // the index found in the lowercased line is also valid for Substring on
                        // the original line.
                        int BuildIndex = split[i].ToLower().IndexOf("Valra13=".ToLower());

                        if (VersionIndex >= 0)
                        {
                            var VersionStr = split[i].Substring(VersionIndex + "Valra01=Ver.+".Length);

                            var separator2 = new[] { '.' };
                            var split2 = VersionStr.Split(separator2);

                            if (split2 == null)
                            {
                                return 301;
                            }

                            for (var j = 0; j < split2.Length; j++)
                            {
                                VersionList.Add(split2[j]);
                            }

                            // Pads short versions. "Valra01=Ver.+2.10" adds "2", "10" and "999",
                            // so FirmUp can always read three version parts.
                            for (var j = split2.Length; j < 3; ++j)
                            {
                                VersionList.Add("999");
                            }
                        }

                        //2.SoftBuildNumber.Integer=BUILD_NUMBER
                        if (BuildIndex >= 0)
                        {
                            var BuildStr = split[i].Substring(BuildIndex + "Valra13=".Length);

                            // Everything after "Valra13=" on that line is taken as the build
                            // number, without trimming or checking that it is a number.
                            VersionList.Add(BuildStr);
                        }
                    }
                }
            }
            catch
            {
                retErrorCode = 301;
                Disconnect();
            }

            return retErrorCode;
        }

        //バグ3889対応
        //#63457 Call api by overridding
        public virtual int GetAppVersion(List<string> VersionList)
        {
            //#63457 Modify methodname "GetAppVersionWV" to "GetAppVersion"  
            return GetAppVersionFAUTILS(VersionList);
        }

        public virtual bool IsUpdateVerNo()
        {
            return true;
        }

        /// <summary>
        /// Switches the camera with SendReboot(4, ...) and then polls IsStoppedImageService once a
        /// second for up to 20 seconds. Returns 0 when the service stops and 3 if IsStoped is
        /// already set. On timeout it sends SendReboot(0, ...) and then returns 3 if IsStoped is
        /// now set, 215 if no error was seen, or the last poll's error code otherwise.
        /// </summary>
        public virtual int StopImageService()
        {
            if (IsStoped)
                return 3;

            int errorCode = 0;
            string sendIPAddr = CamData.GetValidIPAddress(false, false);

            // A non-empty TempIPaddr overrides the address taken from CamData for the reboot
            // requests.
            if (!String.IsNullOrEmpty(TempIPaddr))
            {
                sendIPAddr = TempIPaddr;
            }
            errorCode = SendReboot(4, sendIPAddr, CamData.PortNum, CamData.User, CamData.Password, CamData.IsUseSSL);

            if (errorCode != 0)
            {
                return errorCode;
            }

            cameraStopWatch.Reset();
            cameraStopWatch.Start();

            var startTime = cameraStopWatch.ElapsedMilliseconds;
            var isTimeOut = false;

            // The loop sleeps before it checks, so the first status poll happens about one second
            // after the request. The timeout test runs at the top of each pass.
            do
            {
                var currentTime = cameraStopWatch.ElapsedMilliseconds;

                double eTime ;
                if (startTime <= currentTime)
                {
                    eTime = currentTime - startTime;
                }
                else
                {
                    // This branch handles the current reading being earlier than the start
                    // reading, by counting up to UInt32.MaxValue and then adding the current time.
                    eTime  = UInt32.MaxValue-startTime;
                    eTime += currentTime; 
                }

                //#817 停止処理で状態確認のタイムアウト時間を変更
                if (20000 < eTime)
                {
                    isTimeOut = true;
                    break;
                }

                System.Threading.Thread.Sleep(1000);
            }
            while (!IsStoppedImageService(ref errorCode));

            if (!isTimeOut)
            {
                return 0;
            }

            // After a timeout the camera is sent the other SendReboot mode, 0. Its result is
            // ignored, and the return code comes from the checks below.
            SendReboot(0, sendIPAddr, CamData.PortNum, CamData.User, CamData.Password, CamData.IsUseSSL);

            if (IsStoped)
                return 3;

            if (errorCode == 0)
            {
                return 215;
            }

            return errorCode;
        }

        /// <summary>
        /// Reads onvif.conf from the camera and parses the integer after "onv_app_inst_id=" up to
        /// the next LF into onvInstanceID, which is reset to 0 first. A missing key, a value with
        /// no LF after it, or a parse exception leaves the ID at 0 while keeping the 0 returned by
        /// SendURL.
        /// </summary>
        protected virtual int GetOnvifInstanceID()
        {
            var retErrorCode = 301;

            onvInstanceID = 0;

            try
            {
                Connect();

                var retValue = string.Empty;
                var reqSettingsData = new RequestSettings();
                var Url = "/-wvdata-/FileData?path=/mnt_flash/set/onvif.conf";

                retErrorCode = SendURL(Url, reqSettingsData);

                if (retErrorCode != 0)
                {
                    Disconnect();
                    return retErrorCode;
                }

                retValue = HttpProt.ReadAllString();

                if (!string.IsNullOrEmpty(retValue))
                {
                    var id = retValue.IndexOf("onv_app_inst_id=");

                    if (id >= 0)
                    {
                        id = id + "onv_app_inst_id=".Length;
                        // The value must end with an LF. A key on the last line with no newline
                        // after it is not parsed.
                        var end = retValue.IndexOf('\n', id);

                        if (end > id)
                        {
                            var Buff = retValue.Substring(id, end - id);
                            onvInstanceID = Int32.Parse(Buff);
                            retErrorCode = 0;
                        }
                    }
                }
            }
            catch
            {
            }

            Disconnect();
            return retErrorCode;
        }

        public virtual int ChgOnvifInstanceID()
        {
            // The base class changes the ONVIF instance ID through ChgOnvifInstanceIDByWvData.
            return ChgOnvifInstanceIDByWvData();
        }

        public virtual void ExchangeProc()
        {
        }

        public virtual bool IsWPF()
        {
            return true;
        }

        public virtual int InitSendURL(RequestSettings reqSettingsData)
        {
            // Sends the initialising request admin/-set-?em=2&pt=7 with the caller's request
            // settings, and returns SendURL's code.
            return SendURL("admin/-set-?em=2&pt=7", reqSettingsData);
        }

        /// <summary>
        /// Accepts sizes from 128 bytes to 20 MiB (20,971,520 bytes), both limits included. So 127
        /// and 20,971,521 are rejected.
        /// </summary>
        protected virtual bool isFileSizeRange(long size)
        {
            if ((size > 20 * 1024 * 1024) || (size < 128))
            {
                return false;
            }

            return true;
        }

        protected virtual void ApplicationDoEvents()
        {
            // Processes pending WinForms messages, so the UI stays responsive while long
            // operations run on the UI thread.
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// モバイル画面の更新が可能かどうか
        /// </summary>
        /// <returns>IsUpdateMobile</returns>
        public virtual bool CanUpdateMobile()
        {
            return false;
        }

        /// <summary>
        /// Standard Browser優先かどうか
        /// </summary>
        /// <returns>IsMobileBrowserPriority</returns>
        public virtual bool IsStandardBrowserPriority()
        {
            return true;
        }

        /// <summary>
        /// ファームアップ
        /// </summary>
        /// <returns>ステータス</returns>
        public virtual bool FirmUp()
        {
            // Runs the full upgrade in order and reports progress 1, 9, 15, 20 and 25 to BgWorker
            // as steps finish. Any failing step sets ErrorCode and returns false. After the auth
            // step, failures also clear TempIPaddr. Failures while waiting or transferring also
            // call FirmUpErrorReboot. On success the camera's new version and build are stored in
            // CamData.
            var retValue = false;

            ErrorCode = LoadFirmFileData();

            if (ErrorCode != 0)
            {
                return retValue;
            }

            if (BgWorker != null)
            {
                this.BgWorker.ReportProgress(1, this);
            }

            string sendIPAddr = CamData.GetValidIPAddress(false, false);

            if (!String.IsNullOrEmpty(TempIPaddr))
            {
                sendIPAddr = TempIPaddr;
            }

            // A camera in FactoryDefault status skips the auth check and has IsFirmReset cleared.
            // Any other status must pass ChkAuth, and code 302 marks the camera as AuthError.
            if (CameraStatus != CameraStatusType.FactoryDefault)
            {
                ErrorCode = ChkAuth();

                if (ErrorCode != 0)
                {
                    if (ErrorCode == 302)
                    {
                        CameraStatus = CameraStatusType.AuthError;
                    }

                    TempIPaddr = "";

                    return retValue;
                }
            }
            else
            {
                CamData.IsFirmReset = false;
            }

            // This reboot request has no TempIPaddr clear on failure, unlike the failures after
            // it.
            ErrorCode = SendReboot(4, sendIPAddr, CamData.PortNum, CamData.User, CamData.Password, CamData.IsUseSSL);

            if (ErrorCode != 0)
            {
                return retValue;
            }

            if (BgWorker != null)
            {
                this.BgWorker.ReportProgress(9, this);
            }

            try
            {
                Connect();
                cameraStopWatch.Reset();
                cameraStopWatch.Start();
                // Polls admin/config?el=bc01 once a second until it returns 304. The limit is
                // FirmUpTimeOutMinute × 60000 ms, which is 1,800,000 ms with the default of 30. On
                // timeout it throws into the catch block, which reboots and sets 301.
                while (true)
                {
                    lock (connectLock)
                    {
                        if (SendURL("admin/config?el=bc01") == 304)
                            break;
                    }
                    // The 60000L literal makes the product a long, so large minute values do not
                    // overflow int.
                    if (cameraStopWatch.ElapsedMilliseconds > FirmUpTimeOutMinute * 60000L)
                    {
                        throw new TimeoutException();
                    }
                    System.Threading.Thread.Sleep(1000);
                }
                Disconnect();
            }
            catch
            {
                Disconnect();
                FirmUpErrorReboot();
                ErrorCode = 301;
                TempIPaddr = "";
                return false;
            }

            if (BgWorker != null)
            {
                this.BgWorker.ReportProgress(15, this);
            }

            try
            {
                Connect();
                RequestSettings reqSettingsData;
                cameraStopWatch.Reset();
                cameraStopWatch.Start();

                // Retries sending to UploadingFirmURL with fresh request settings once a second
                // until SendURL returns 0, under the same timeout as the previous wait.
                do
                {
                    reqSettingsData = new RequestSettings();
                    if (reqSettingsData == null)
                        return false;

                    string postUrl = UploadingFirmURL;
                    if (SendURL(postUrl, reqSettingsData) == 0)
                        break;
                    if (cameraStopWatch.ElapsedMilliseconds > FirmUpTimeOutMinute * 60000L)
                    {
                        throw new TimeoutException();
                    }
                    System.Threading.Thread.Sleep(1000);
                }
                while (true);

                Disconnect();
            }
            catch
            {
                Disconnect();
                FirmUpErrorReboot();
                ErrorCode = 301;
                TempIPaddr = "";
                return false;
            }

            if (BgWorker != null)
            {
                this.BgWorker.ReportProgress(20, this);
            }

            // The transfer runs under transferLock with a full garbage collection before and after
            // it. CamData.FirmData is set to null so the firmware image buffer can be collected
            // once it has been sent.
            lock (transferLock)
            {
                System.Threading.Thread.Sleep(0);
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                System.Threading.Thread.Sleep(0);

                ErrorCode = TransferFirmData();
                CamData.FirmData = null;

                System.Threading.Thread.Sleep(0);
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                System.Threading.Thread.Sleep(0);
            }

            if (ErrorCode != 0)
            {
                // The code is saved before FirmUpErrorReboot and restored after it, so the caller
                // sees the transfer error whatever the reboot leaves in ErrorCode.
                int errCode = ErrorCode;
                FirmUpErrorReboot();
                ErrorCode = errCode;
                TempIPaddr = "";

                return retValue;
            }

            if (BgWorker != null)
            {
                this.BgWorker.ReportProgress(25, this);
            }

            ErrorCode = UpdateFirm();

            if (ErrorCode != 0)
            {
                TempIPaddr = "";

                return retValue;
            }

            var VersionList = new List<string>();
            ErrorCode = GetCameraVersion(VersionList);

            // Four entries are needed: three version parts and a build number. A successful call
            // that yields fewer is still treated as failure with 301.
            if (ErrorCode != 0 || VersionList.Count < 4)
            {
                if (ErrorCode == 0)
                {
                    ErrorCode = 301;
                }
                TempIPaddr = "";

                return retValue;
            }

            // Joins the first three parts as the firmware version, for example "2.10.999", and
            // takes the fourth as BuildNo.
            var tVer = VersionList[0] + "." + VersionList[1] + "." + VersionList[2];
            CamData.FirmVersion = tVer;
            CamData.BuildNo = VersionList[3];
            retValue = true;
            IsStoped = false;
            TempIPaddr = "";

            return retValue;
        }
        //#3682 MultiLanguage対応(CameraMgr Ver3.0 Update)
        public virtual bool DoesDisplayMultibyteCameraName()
        {
            // The base class reports that multibyte camera names are shown.
            return true;
        }

        //#1245 CGI転送でOS再起動後にステータスが回復しない旨の修正
        public virtual int WaitUntilRestorationIsComplete()
        {
            // Waits 5 seconds, then polls the image-service status every 15 seconds until it
            // reports stopped or leaves its error code at 0. Returns 301 once more than 300
            // seconds have passed and 0 otherwise.
            cameraStopWatch.Reset();
            cameraStopWatch.Start();

            var startTime = cameraStopWatch.ElapsedMilliseconds;

            System.Threading.Thread.Sleep(5000);

            do
            {
                var currentTime = cameraStopWatch.ElapsedMilliseconds;

                double eTime ;
                if (startTime <= currentTime)
                {
                    eTime = currentTime - startTime;
                }
                else
                {
                    eTime = UInt32.MaxValue - startTime;
                    eTime += currentTime;
                }

                if (300000 < eTime)
                {
                    return 301;
                }

                int dumy =0;
                // Either a stopped service or a poll that ends with error code 0 counts as
                // complete, so only a poll that fails with a nonzero code keeps the loop waiting.
                if (IsStoppedImageService(ref dumy) || dumy == 0)
                {
                    break;
                }
                else
                {
                    //テータス監視画面と同じ频度の15秒おき
                    System.Threading.Thread.Sleep(15000);
                }
            }
            while (true);

            return 0;
        }

        public virtual bool SupportsInitializeByWVDATA
        {
            get
            {
                // The base class supports initialising through WVDATA.
                return true;
            }
        }

        public virtual void Cleanup()
        {
            // Closes the connection with Disconnect(true) before clearing the stored connection
            // and language data from the registry.
            Disconnect(true);
            ClearConnectionDataFromRegistory();
            ClearLangModeFromRegistory();
        }
    
        /// <summary>
        /// 設定された値から内部パラメータを初期化する
        /// </summary>
        /// <param name="cameraData">Camera情報</param>
        public void InitializeSetting(CameraData cameraData)
        {
            // Replaces CamData through its setter, which points the new data back at this camera.
            // The fields below are then built from the new data.
            CamData = cameraData;

            var setting = new ConnectionData();

            // HostName is the valid address plus ":" and the port, or the bare address when
            // PortNum is 0.
            setting.HostName = CamData.GetValidIPAddress(false, false) + (CamData.PortNum == 0 ? string.Empty : ":" + CamData.PortNum.ToString());
            setting.ConnectType = CamData.IsUseSSL ? ConnectionData.ConnectionType.SSL : ConnectionData.ConnectionType.Nomal;
            setting.UserName = CamData.User;
            setting.Password = CamData.Password;
            setting.ProxyUserName = "";
            setting.ProxyPassword = "";

            if (CurrentTask == null)
            {
                CurrentTask = new Selnevel.CameraMgrProc.Camera.TaskManagement.TaskData(Selnevel.CameraMgrProc.Camera.TaskManagement.TaskData.EnumTaskName.NONE);
            }
            //#63613 ロゴテキスト画像化対応
            AdminMan = new AdminSetManagerForCameraMgr(setting);
            // The completion and exception handlers are attached before GetCameraInfo is called,
            // so results from that call reach AdminGetCompleted and AdminException.
            AdminMan.GetCompleted += new AdminSetManager.AdminGetSetCompletedDelegate(AdminGetCompleted);
            AdminMan.Except += new AdminSetManager.AdminTransactionCompletedDelegate(AdminException);
            AdminMan.OpenExcept += new AdminSetManager.AdminTransactionCompletedDelegate(AdminException);

            // Delay
            System.Threading.Thread.Sleep(200);

            //#2728 SSL+HTTP対応
            if (IsSSLChecked)
            {
                // When SSL has been checked, this sets the static notDiplayConfirm flag on
                // CameraMgrProc, so the setting applies beyond this one camera.
                CameraMgrProc.notDiplayConfirm = true;
            }

            AdminMan.GetCameraInfo();
        }

        /// <summary>
        /// Builds one list row of 28 fields whose positions SetCameraInfoFromString reads back.
        /// Group name, camera name, password, notes, backup path and multibyte name are passed
        /// through AddDoubleQuotation.
        /// </summary>
        public List<string> GetCameraInfoForList(int containsPassword)
        {
            List<string> retArray = new List<string>();

            retArray.Insert(0, CamData.Uuid);
            retArray.Insert(1, Utils.AddDoubleQuotation(this.GroupName));
            retArray.Insert(2, Utils.AddDoubleQuotation(this.CamData.CameraName));
            retArray.Insert(3, ((int)this.CameraStatus).ToString());
            retArray.Insert(4, this.ExecAppResult);
            retArray.Insert(5, this.CamData.IPv4Address);
            retArray.Insert(6, this.CamData.AutoIP);
            retArray.Insert(7, this.CamData.IPv6Address);
            retArray.Insert(8, this.CamData.ModelName);
            retArray.Insert(9, this.CamData.FirmVersion);
            retArray.Insert(10, this.CamData.SerialNumber);
            retArray.Insert(11, this.CamData.MacAddress);

            //Encode password
            string userPass = string.Empty;
            // containsPassword 1 writes the original password as plain text, and 2 writes it
            // through Utils.EncryptString. Any other value writes an empty quoted field.
            if (containsPassword == 1)
            {
                userPass = this.CamData.PasswordOriginal;
            }
            else if (containsPassword == 2)
            {
                userPass = Utils.EncryptString(this.CamData.PasswordOriginal);
            }

            retArray.Insert(12, Utils.AddDoubleQuotation(userPass));
            retArray.Insert(13, this.CamData.PortNumForList.ToString());
            retArray.Insert(14, (this.CamData.IsUseSSL == true) ? "1" : "0");
            retArray.Insert(15, Utils.AddDoubleQuotation(this.Notes));
            retArray.Insert(16, CamData.BuildNo);
            retArray.Insert(17, Utils.AddDoubleQuotation(CamData.BackupPath));
            // HWID is written as uppercase hex with at least two digits, for example 10 becomes
            // "0A". The reader parses it back as hex.
            retArray.Insert(18, string.Format("{0:X2}", CamData.HWID));
            retArray.Insert(19, CamData.SubnetMask);
            retArray.Insert(20, CamData.IPv4DefaultGateway);
            retArray.Insert(21, CamData.FirmPath);
            retArray.Insert(22, CamData.IsFirmReset == true ? "1" : "0");
            retArray.Insert(23, CamData.UserOriginal);
            retArray.Insert(24, CamData.IsUseIPv4DHCP == true ? "1" : "0");
            retArray.Insert(25, CamData.IPv4AddressFirst);
            // A PortNumFirst of 0 is written as an empty field, so on reading TryParse fails and
            // the value is left unchanged.
            retArray.Insert(26, CamData.PortNumFirst != 0 ? CamData.PortNumFirst.ToString() : string.Empty);
            //#63865 マルチバイト化対応
            retArray.Insert(27, Utils.AddDoubleQuotation(CamData.CameraNameMulti)); // for 2.5+

            return retArray;
        }

        /// <summary>
        /// Reads a row in the layout GetCameraInfoForList writes. Numeric fields that fail to parse
        /// keep their current values. Positions 21–26 are read only when the row has more than 21
        /// fields, and position 27 only when fileVersion is 2.5 or more. infoArray must have at
        /// least 21 entries.
        /// </summary>
        public void SetCameraInfoFromString(string[] infoArray, int containsPassword, string fileVersion)
        {
            //CamDataに値を設定
            this.GroupName = infoArray[1];

            int tempValue = -1;
            if (int.TryParse(infoArray[3], out tempValue))
            {
                this.CameraStatus = (CameraStatusType)tempValue;
            }

            // Results of two characters or fewer are ignored, and the current ExecAppResult is
            // kept.
            if (infoArray[4].Length > 2)
            {
                this.ExecAppResult = infoArray[4];
            }

            this.Notes = infoArray[15];

            if (CamData == null)
            {
                CamData = new CameraData();
            }

            CamData.Uuid = infoArray[0];
            CamData.CameraName = infoArray[2];
            CamData.IPv4Address = infoArray[5];
            CamData.AutoIP = infoArray[6];
            CamData.IPv6Address = infoArray[7];
            CamData.ModelName = infoArray[8];
            CamData.FirmVersion = infoArray[9];
            CamData.SerialNumber = infoArray[10];
            CamData.MacAddress = infoArray[11];

            // Parsed with the US culture, so "2.5" is read the same way on machines that use a
            // comma as the decimal separator.
            if (Double.Parse(fileVersion, Utils.CultureInfoUS) >= 2.5)
            {
                // For V2.5 and later
                CamData.CameraNameMulti = infoArray[27];
            }
            else
            {
                // For V2.4 and lower
                CamData.CameraNameMulti = string.Empty;
            }

            string tempPassword = infoArray[12];
            if (containsPassword == 2)
            {
                //パスワードは暗号化しない
                string Password = Utils.DecryptString(Convert.FromBase64String(tempPassword));
                CamData.Password = Password;
            }
            else
            {
                CamData.Password = tempPassword;
            }

            int tempIsSSL = -1;
            // The SSL flag is parsed before the port, because the port is stored as HttpPortNum or
            // HttpsPortNum depending on it. For example, a row with "1" at position 14 and "443"
            // at 13 sets HttpsPortNum to 443.
            if (int.TryParse(infoArray[14], out tempIsSSL))
            {
                CamData.IsUseSSL = Convert.ToBoolean(tempIsSSL);
            }

            int tempPortNum = -1;
            if (int.TryParse(infoArray[13], out tempPortNum))
            {
                if (CamData.IsUseSSL == false)
                {
                    CamData.HttpPortNum = tempPortNum;
                }
                else
                {
                    CamData.HttpsPortNum = tempPortNum;
                }
            }

            CamData.BuildNo = infoArray[16];
            CamData.BackupPath = infoArray[17];

            //HWID
            int tmpHWID = -1;
            if (int.TryParse(infoArray[18], System.Globalization.NumberStyles.HexNumber, Utils.CultureInfoUS, out tmpHWID))
            {
                CamData.HWID = tmpHWID;
            }

            CamData.SubnetMask = infoArray[19];
            CamData.IPv4DefaultGateway = infoArray[20];
            if (infoArray.Length > 21)
            {
                CamData.FirmPath = infoArray[21];

                var tmpIsFirmReset = -1;

                if (int.TryParse(infoArray[22], out tmpIsFirmReset))
                {
                    CamData.IsFirmReset = Convert.ToBoolean(tmpIsFirmReset);
                }


                //Add For Bug#2518
                CamData.User = infoArray[23];

                var tmpIsUseIPv4DHCP = -1;

                if (int.TryParse(infoArray[24], out tmpIsUseIPv4DHCP))
                {
                    CamData.IsUseIPv4DHCP = Convert.ToBoolean(tmpIsUseIPv4DHCP);
                }

                CamData.IPv4AddressFirst = infoArray[25];

                var tempPortNumFirst = -1;

                if (int.TryParse(infoArray[26], out tempPortNumFirst))
                {
                    CamData.PortNumFirst = tempPortNumFirst;
                }
            }

            //#5559
            if (string.IsNullOrEmpty(CamData.Uuid) && !string.IsNullOrEmpty(CamData.MacAddress))
            {
                // Rows saved without a UUID get one from GetUuid, but only when a MAC address is
                // present.
                CamData.Uuid = GetUuid();
            }

        }


        #region パラメータ

        /// <summary>
        /// Guards each send-and-read pair on the shared connection, as in GetCameraVersion and
        /// FirmUp.
        /// </summary>
        protected object connectLock = new object();

        protected object httpManLock = new object();
        #endregion パラメータ

        #region プロパティ
        /// <summary>
        /// カメラ設定値
        /// </summary>
        public CameraData CamData
        {
            get
            {
                return _camData;
            }
            // Every assignment, including the constructors', points the data's parentCamera back
            // at this camera.
            set
            {
                _camData = value;
                _camData.parentCamera = this;
            }
        }

        /// <summary>
        /// カメラの拡張設定値
        /// </summary>
        public AdminDataDictionary CamAdminData
        {
            get;
            set;
        }

        /// <summary>
        /// グループ名
        /// </summary>
        public string GroupName
        {
            get;
            set;
        }

        public int CamType = -1;

        /// <summary>
        /// Paired by index with cameraInfoParametersType, 22 entries each. An added name needs its
        /// type added at the same position.
        /// </summary>
        private string[] cameraInfoParameters = 
        {
            //Common      
            "s.control",
            //CamaraSettings               
            "c.1.pan.limit.min",
            "c.1.pan.limit.max",       
            "c.1.pan",                       
            
            "c.1.tilt.limit.min",      
            "c.1.tilt.limit.max",      
            "c.1.tilt",           

            "c.1.zoom.limit.min",      
            "c.1.zoom.limit.max",      
            "c.1.zoom",                

            "c.1.is",                   
            "c.1.view.restriction",    

            //EncoderSettings         
            "e.1",                     
            //WindowSettings          
            "w.1.pan.min",              
            "w.1.pan.max",              
            "w.1.pan",                 

            "w.1.tilt.min",            
            "w.1.tilt.max",            
            "w.1.tilt",               

            "w.1.zoom.min",            
            "w.1.zoom.max",            
            "w.1.zoom",   
        };

        /// <summary>
        /// The type for each name at the same index: string for s.control and c.1.is, bool for
        /// c.1.view.restriction, and int for all the others.
        /// </summary>
        private Type[] cameraInfoParametersType = 
        {
            //Common      
            typeof(string),
            //CamaraSettings               
            typeof(int),
            typeof(int),
            typeof(int),
            
            typeof(int),
            typeof(int),
            typeof(int),
        
            typeof(int),
            typeof(int),
            typeof(int),

            typeof(string),
            typeof(bool),

            //EncoderSettings         
            typeof(int),
            //WindowSettings          
            typeof(int),
            typeof(int),
            typeof(int),

            typeof(int),
            typeof(int),
            typeof(int),

            typeof(int),
            typeof(int),
            typeof(int),
        };


        /// <summary>
        /// Administration設定パラメータ管理
        /// </summary>
        public AdminSetManagerForCameraMgr AdminMan
        {
            get;
            set;
        }

        /// <summary>
        /// Job data配置用ディクショナリを管理する。
        /// 現状、AdminSettingの場所を配置するManager。
        /// </summary>
        public WVHttpManagerForCameraMgr WVHttpMan
        {
            get;
            set;
        }

        /// <summary>
        /// カメラ状態
        /// </summary>
        public CameraStatusType CameraStatus
        {
            get;
            set;
        }

        /// <summary>
        /// カメラ状態
        /// </summary>
        public CameraStatusType tempCameraStatus
        {
            get;
            set;
        }


        public CameraCertStatusType CameraCertStatus
        {
            get;
            set;
        }


        /// <summary>
        /// カメラの状態
        /// </summary>
        public SettingStatusType SettingStatus
        {
            get;
            set;
        }


        /// <summary>
        /// 備考
        /// </summary>
        public string Notes
        {
            get;
            set;
        }

        public int ErrorCode
        {
            get;
            set;
        }

        /// <summary>
        /// 停止しているものは、falseで、動作しているものがTrueにする。状態確認のためのフラグ
        /// </summary>
        public bool IsStoped
        {
            get;
            set;
        }

        /// <summary>
        /// ファーム更新のタイムアウト時間
        /// </summary>
        public int FirmUpTimeOutMinute
        {
            get;
            set;
        }

        /// <summary>
        /// ○○はダウングレード可能になります
        /// </summary>
        public bool IsAllowedDownGrade
        {
            get;
            set;
        }

        /// <summary>
        /// 全リストア処理を行う
        /// </summary>
        public bool IsAllowedAllRestore
        {
            get;
            set;
        }
        
        /// <summary>
        /// リバートを有効にする
        /// </summary>
        public bool IsRestorePasswordFile
        {
            get;
            set;
        }

        public string BKRSEncryptPassword { get; set; }

        // 追加API用
        /// <summary>
        /// Detail Storage Information - Error Code
        /// </summary>
        public int DetailErrorCode { get; set; }

        /// <summary>
        /// Detail Storage Information - Capacity
        /// </summary>
        public long DetailCapacity { get; set; }

        /// <summary>
        /// Detail Storage Information - Use
        /// </summary>
        public long DetailUse { get; set; }

        /// <summary>
        /// Detail Storage Information - Save
        /// </summary>
        public string DetailSave { get; set; }

        /// <summary>
        /// 実行アプリケーション情報
        /// </summary>
        public string ExecAppResult
        {
            get;
            set;
        }

        /// <summary>
        /// FW、事前設定の複数アップロードに利用します。
        /// </summary>
        public string[] UploadFromFiles
        {
            get;
            set;
        }

        /// <summary>
        /// グリッド反映時に必要
        /// </summary>
        public System.ComponentModel.BackgroundWorker BgWorker
        {
            get;
            set;
        }

        public bool IsFTP
        {
            get;
            set;
        }

        public bool IsUnknownHWID
        {
            get;
            set;
        }

        public bool IsSSLChecked
        {
            get;
            set;
        }

        public bool IsCertificateValidationCallback
        {
            get;
            set;
        }

        public bool IsChkCertificate
        {
            get;
            set;
        }

        public bool IsShowCertConfirm
        {
            get;
            set;
        }

        public bool IsAcceptCancel
        {
            get;
            set;
        }

        /// <summary>
        /// カメラ メニュー画面
        /// </summary>
        public bool IsAddingCameras
        {
            get;
            set;
        }

        public string TempIPaddr
        {
            get;
            set;
        }

        public string MultiLanguage
        {
            get;
            set;
        }

        protected int onvInstanceID
        {
            get;
            set;
        }

        public bool IsAcceptLongUserName
        {
            get;
            set;
        }

        public List<CmdExecResultInfo> CmdExecResultList
        {
            get;
            set;
        }

        public bool IsBKNeedReboot
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// HTTPプロトコル設定パラメータ管理
        /// </summary>
        public HttpProtocolForCameraMgr HttpProt { get; set; }

        /// <summary>
        /// Shared by StopImageService, FirmUp and WaitUntilRestorationIsComplete. Each of them
        /// resets it when it starts, so two of these running at once on one camera would disturb
        /// each other's timeouts.
        /// </summary>
        protected System.Diagnostics.Stopwatch cameraStopWatch = new Stopwatch();

        protected string strOrgPass = "";
        protected string strOrgUser = "";
        protected string strNewPort = "";
        protected string strNewPortS = "";

        private object thumbLock = new Object();

		//バグ2961対応 // 事前設定のみ、リストア確認のため変更
        public virtual bool needsReloadingXmlOnFirmUp { get { return false; } }

        /// <summary>
        /// FirmUp sends to this path until the camera accepts it. A derived camera can override it
        /// to change where the firmware goes.
        /// </summary>
        public virtual string UploadingFirmURL { get { return "/-wvdata-/FileData?path=/tmp/netcam_fw.0000"; } }
    }
}
