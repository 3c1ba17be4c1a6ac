/*
 * Configures the base camera for a series that backs up and restores through CGI rather than the
 * wvdata file listing. The constructor switches on CGI backup, whole-directory handling and long
 * user names. Download and upload both use the CGI helpers, and firmware goes by multipart
 * transfer. Header, footer, runlevel, permission and reboot steps are overridden to succeed
 * without doing anything.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Data;
using Selnevel.CameraMgrProc.Camera.Base;
using System.IO;
using Selnevel.Common.NetWork;
using Selnevel.CameraMgrProc.Maintenance.Tools;
using System.Collections.Generic;

namespace Selnevel.CameraMgrProc.Camera
{
class HWID_4F_Series : CameraBase
{
/* CameraType - DI Value */
	[Flags]
	public enum CameraType
	{
		None = -1,
		SupportPTZ = 3,
		VD_MD = 6,
		Box = 2
	}
/*--------------------------------------------------*/

	public HWID_4F_Series()
	{
		IsCGIbkrs=true;
		isDirEntirely=true;
		BKRSfileList=null;
		IsAcceptLongUserName=true;
	}
	
	~HWID_4F_Series()
	{
		Disconnect(true);
	}
/*--------------------------------------------------*/

	/// <summary>
	/// Get UploadURL of Firmware
	/// </summary>
	public override string UploadingFirmURL
	{
		get
		{
			return "/-wvdata-/FileData?path=/tmp/ex/netcam_fw.0000";
		}
	}

	public override void Cleanup()
	{
		Disconnect(true);
	}

	public override string GetAdminToolsUri(string toolName/*unused*/)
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

	protected override int JudgeWhetherPossibleToUpdate(VersionData verData)
	{
		return JudgeWhetherPossibleToUpdate2016(verData);
	}
/*--------------------------------------------------*/
	
	public override int TransferFirmData()
	{
		return TransferFirmDataMultipart();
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
	public override bool IsWPF()
	{
		return (false);
	}
/*--------------------------------------------------*/

	public override bool SetFooterString()
	{
		return (true);
	}

	public override bool ChkFooterString()
	{
		return(true);
	}
/*--------------------------------------------------*/
	public override int ChgRunlevelMaintenance()
	{
		return 0;
	}

	public override int DownloadFiles(FileStream fs)
	{
		// The same 31 is passed to UploadByCGI, so backup and restore use matching arguments.
		return BkupCGIDownloadFiles(fs, 31);
	}

	protected override int CheckBackupHeader(FileStream fs, long nFileSize)
	{
		// Every backup header is accepted; no header check is made for this series.
		return 0;
	}
/*--------------------------------------------------*/

	public override int ChangePermission()
	{
		return 0;
	}

	public override int Upload(FileStream fs)
	{
		return UploadByCGI(fs, 31);
	}
	
	public override int RequestSendReboot()
	{
		return 0;
	}
/*--------------------------------------------------*/

	protected override int GetCameraVersion(List<string> VersionList)
	{
		if (fwupType != FirmUpType.Font)
		{
			return base.GetCameraVersion(VersionList);
		}

		// Only font updates query the version through CGI.
		return GetCameraVersionCGI(VersionList);
	}
/*--------------------------------------------------*/
	public override int WaitAfterBK()
	{
		// No delegates are passed, only the reboot retry interval.
		return setDelegateAndStartConf(null, null, this.GetRebootRetryInterval);
	}

	public override int InitSendURL(RequestSettings reqSettingsData)
	{
		return InitCGISendURL(reqSettingsData);
	}

	public override bool IsUpdateVerNo()
	{
		return IsUpdateBuildNo();
	}

	/// <summary>
	/// Always returns 0. If changing the runlevel fails the instance ID step is skipped, and the
	/// base method's own result is not used.
	/// </summary>
	public override int ChgOnvifInstanceID()
	{
		int  Rslt=ChangeRunlevel();

		if(Rslt != 0)
		{
			return 0;
		}
		base.ChgOnvifInstanceID();
		return 0;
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
	    if(size < 128)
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
		return true;
	}

	public override bool IsStandardBrowserPriority()
	{
		return (false);
	}
	
	public override bool FirmUp()
	{	
		return(FirmUpBeforeNEmodel());	
	}

	public override bool DoesDisplayMultibyteCameraName()
	{
		return (false);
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
