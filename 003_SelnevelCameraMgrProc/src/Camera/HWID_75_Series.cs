/*
 * Specializes the camera base class for a hardware series that backs up and restores through CGI
 * and sends firmware as a multipart transfer. Version data goes through CheckVersionData and
 * update eligibility through JudgeWhetherPossibleToUpdate2016, and a Font update reads the camera
 * version through CGI. The default camera name comes from a fixed table keyed by CamData.HWID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Selnevel.Common.NetWork;


namespace Selnevel.CameraMgrProc.Camera
{
  public class HWID_75_Series : Base.CameraBase
  {

    public HWID_75_Series()
    {
      // Set on every construction, so base calls on this instance see the three flags as true and
      // BKRSfileList as null.
      IsCGIbkrs = true;
      isDirEntirely = true;
      BKRSfileList = null;
      IsAcceptLongUserName = true;
    }

    /// <summary>
    /// If the runtime finalizes an instance, it disconnects through the same Disconnect(true) path
    /// as Cleanup.
    /// </summary>
    ~HWID_75_Series()
    {
      Disconnect(true);
    }

    public override void Cleanup()
    {
      Disconnect(true);
    }

    public override string GetAdminToolsUri(string toolName)
    {
      return GetSettingPageUri();
    }

    public override string GetAdminViewerUri()
    {
      return GetJSAdminViewerUri();
    }

    public override int CheckFirmVersion(List<string> versionList)
    {
      return CheckVersionData(versionList);
    }

    protected override int JudgeWhetherPossibleToUpdate(Base.CameraBase.VersionData verData)
    {
      return JudgeWhetherPossibleToUpdate2016(verData);
    }

    public override int TransferFirmData()
    {
      return TransferFirmDataMultipart();
    }

    public override void AbnDetectStart()
    {
      StartAbnomalityDetection();
    }

    public override void Disconnect(bool isCloseCameraServer)
    {
      DisconnectforWVHttpMan(isCloseCameraServer);
    }

    public override bool IsWPF()
    {
      return false;
    }

    public override bool SetFooterString()
    {
      return true;
    }

    public override bool ChkFooterString()
    {
      return true;
    }

    public override int ChgRunlevelMaintenance()
    {
      return 0;
    }

    public override int DownloadFiles(FileStream fs)
    {
      // DownloadFiles and Upload both pass 0x1F to their CGI helpers.
      return BkupCGIDownloadFiles(fs, 0x1F);
    }

    protected override int CheckBackupHeader(FileStream fs, long nFileSize)
    {
      return 0;
    }

    public override int ChangePermission()
    {
      return 0;
    }

    public override int Upload(FileStream fs)
    {
      return UploadByCGI(fs, 0x1F);
    }

    public override int RequestSendReboot()
    {
      return 0;
    }

    protected override int GetCameraVersion(List<string> VersionList)
    {
      // A Font update reads the version with GetCameraVersionCGI, and every other update type uses
      // the base implementation.
      return fwupType != FirmUpType.Font ? base.GetCameraVersion(VersionList) : GetCameraVersionCGI(VersionList);
    }

    public override int WaitAfterBK()
    {
      return setDelegateAndStartConf(null, null, GetRebootRetryInterval);
    }

    public override int InitSendURL(RequestSettings reqSettingsData)
    {
      return InitCGISendURL(reqSettingsData);
    }

    public override bool IsUpdateVerNo()
    {
      return IsUpdateBuildNo();
    }

    public override int ChgOnvifInstanceID()
    {
      // The base step runs only when ChangeRunlevel returns 0. Either way this method returns 0,
      // and the base call's result is discarded.
      if (ChangeRunlevel() != 0)
        return 0;
      base.ChgOnvifInstanceID();
      return 0;
    }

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
      // Lower bound only: 127 gives false, and 128 or larger gives true.
      return size >= 128L;
    }

    protected override void ApplicationDoEvents()
    {
    }

    public override string DefaultCameraName
    {
      get
      {
        // Rebuilt on each read and indexed with CamData.HWID. The eight keys form four pairs ten
        // apart, 0x75 with 0x7F up to 0x78 with 0x82, and both keys of a pair give the same name.
        // Any other HWID, such as 0x79, makes the indexer throw KeyNotFoundException.
        return new Dictionary<int, string>
        {
          [0x75] = "VB-H45",
          [0x7F] = "VB-H45",
          [0x76] = "VB-M44",
          [0x80] = "VB-M44",
          [0x77] = "VB-H730F Mk II",
          [0x81] = "VB-H730F Mk II",
          [0x78] = "VB-M720F Mk II",
          [0x82] = "VB-M720F Mk II"
        }[CamData.HWID];
      }
    }

    public override bool CanUpdateMobile()
    {
      return true;
    }

    public override bool IsStandardBrowserPriority()
    {
      return false;
    }

    public override bool FirmUp()
    {
      return FirmUpBeforeNEmodel();
    }

    public override bool DoesDisplayMultibyteCameraName()
    {
      return false;
    }

    public override bool SupportsInitializeByWVDATA
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Under [Flags], Box (2) lies inside both SupportPTZ (3) and VD_MD (6), so HasFlag(Box) is
    /// true for either. None (-1) has every bit set.
    /// </summary>
    [Flags]
    public enum CameraType
    {
      None = -1,
      SupportPTZ = 3,
      VD_MD = 6,
      Box = 2
    }
  }
}
