/*
 * Specializes the shared camera base class for one hardware series. The constructor sets base
 * flags, and each override either returns a fixed value or forwards to one base helper. Backup
 * download and restore upload use CGI helpers, firmware goes out as a multipart transfer, and a
 * Font update reads the camera version through CGI. The default camera name is looked up by
 * CamData.HWID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Selnevel.Common.NetWork;


namespace Selnevel.CameraMgrProc.Camera
{
  public class HWID_201_Series : Base.CameraBase
  {

    public HWID_201_Series()
    {
      // Set on every construction, so later base calls on this instance see IsCGIbkrs,
      // isDirEntirely and IsAcceptLongUserName as true and BKRSfileList as null.
      IsCGIbkrs = true;
      isDirEntirely = true;
      BKRSfileList = null;
      IsAcceptLongUserName = true;
    }

    /// <summary>
    /// If the runtime finalizes an instance, it disconnects through the same Disconnect(true) path
    /// as Cleanup, with the server-close flag set to true.
    /// </summary>
    ~HWID_201_Series()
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
      return 0;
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
      // DownloadFiles and Upload in this class both pass 0x20 to their CGI helpers, while the
      // other series in this document pass 0x1F in both places.
      return BkupCGIDownloadFiles(fs, 0x20);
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
      return UploadByCGI(fs, 0x20);
    }

    protected override int GetCameraVersion(List<string> VersionList)
    {
      // The version source depends on the firmware-update type: a Font update reads it with
      // GetCameraVersionCGI, and every other type uses the base implementation with the same list.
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
      return 0;
    }

    protected override int GetOnvifInstanceID()
    {
      return 0;
    }

    protected override int PutFile(string pFilePath, byte[] fileData)
    {
      return 0;
    }

    protected override int CreateDir(string tgtPath)
    {
      return 0;
    }

    protected override int RemoveUploadedImages()
    {
      return 0;
    }

    public override int FileUpload(string toPath, string fromPath)
    {
      return 0;
    }

    /// <summary>
    /// Names the firmware upload destination with a filetype=netcam query, not with the path= form
    /// used by some other series here.
    /// </summary>
    public override string UploadingFirmURL
    {
      get
      {
        return "/-wvdata-/FileData?filetype=netcam";
      }
    }

    protected override int TransferMobileData()
    {
      return TransferMobileDataMobileViewer();
    }

    public override bool DownLog(string strSaveDir)
    {
      return DownLogNE(strSaveDir);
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

    /// <summary>
    /// Only a lower bound is applied: 127 gives false, and 128 or any larger size gives true.
    /// </summary>
    protected override bool isFileSizeRange(long size)
    {
      return size >= 128L;
    }

    protected override void ApplicationDoEvents()
    {
    }

    /// <summary>
    /// Builds a new dictionary on every read and indexes it with CamData.HWID. A HWID outside the
    /// six keys 513, 514 and 517 to 520 makes the indexer throw KeyNotFoundException instead of
    /// returning a default.
    /// </summary>
    public override string DefaultCameraName
    {
      get
      {
        return new Dictionary<int, string>
        {
          [513] = "",
          [514] = "",
          [517] = "",
          [518] = "",
          [519] = "",
          [520] = ""
        }[CamData.HWID];
      }
    }

    public override string GetCardSyslogFilename()
    {
      return "/mnt/card/SELNEVEL003/LOG/MSG";
    }

    public override string GetCardSyslogFileExt()
    {
      return "MSG";
    }

    public override int AnalyzeFirmFile()
    {
      return 0;
    }

    public override string GetJavascriptAdminToolsUri(Base.CameraBase.SettingStatusType toolType)
    {
      return GetJavascriptAdminToolsUriAfterNEmodel(toolType);
    }

    /// <summary>
    /// Under [Flags], members test bitwise. SupportPTZ is 3, with bits 1 and 2 set. FixOrBox is 0,
    /// so HasFlag(FixOrBox) is true for every value. None is -1, with every bit set.
    /// </summary>
    [Flags]
    public enum CameraType
    {
      None = -1,
      SupportPTZ = 3,
      FixOrBox = 0
    }
  }
}
