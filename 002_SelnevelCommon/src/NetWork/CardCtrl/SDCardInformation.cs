using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.Common.NetWork.CardCtrl
{
  /// <summary>
  /// Class that carries information from the HttpProtocol of ControlSDCard.
  /// </summary>
  public class SDCardInformation
  {
    /// <summary>
    /// List of SD card status
    /// </summary>
    public enum StatusList
    {
      /// <summary>
      /// None
      /// </summary>
      None = -1,
      /// <summary>
      /// Not inserted
      /// </summary>
      NotInsert = 0,
      /// <summary>
      /// Unmount
      /// </summary>
      Unmount = 1,
      /// <summary>
      /// Mount
      /// </summary>
      Mount = 2,
      /// <summary>
      /// The camera is acting on the SD card (state not settled yet)
      /// </summary>
      CameraAction = 3,
    }

    /// <summary>
    /// List of SD card operating state
    /// </summary>
    public enum OperatingStateList
    {
      /// <summary>
      /// None
      /// </summary>
      None = -1,
      /// <summary>
      /// Other
      /// </summary>
      Other = 0,
      /// <summary>
      /// Reconstruction image management information now
      /// </summary>
      ReconstructImageManagementInfo = 1,
      /// <summary>
      /// Removing image data now
      /// </summary>
      RemoveImage = 2,
      /// <summary>
      /// Making file list now
      /// </summary>
      MakeFileList = 3,
      /// <summary>
      /// The camera is operating the SD card, so other access is refused
      /// </summary>
      CameraAction = 4,
    }

    /// <summary>
    /// List of SD card Image management information state
    /// </summary>
    public enum ImageManagementInfoStateList
    {
      /// <summary>
      /// None
      /// </summary>
      None = -1,
      /// <summary>
      /// Normal
      /// </summary>
      Normal = 0,
      /// <summary>
      /// Abnormal
      /// </summary>
      Abnormal = 1,
    }

    /// <summary>
    /// List of SD card using state
    /// </summary>
    public enum UsingStateList
    {
      /// <summary>
      /// None
      /// </summary>
      None = -1,
      /// <summary>
      /// Non
      /// </summary>
      PreservationPossible = 0,
      /// <summary>
      /// Used, corrupted
      /// </summary>
      PreservationImpossible = 1,
    }

    /// <summary>
    /// SD card status
    /// </summary>
    public StatusList Status { get; set; }
    /// <summary>
    /// SD card operating state
    /// </summary>
    public OperatingStateList OperatingState { get; set; }
    /// <summary>
    /// List of SD card Image management information state
    /// </summary>
    public ImageManagementInfoStateList[] ImageManagementInfoStates { get; set; }
    /// <summary>
    /// List of SD card using state
    /// </summary>
    public UsingStateList[] UsingStates { get; set; }
    /// <summary>
    /// Total capacity (MBytes) of SD card
    /// </summary>
    public int Capacity { get; set; }
    /// <summary>
    /// Used capacity (MBytes) of SD card
    /// </summary>
    public int Used { get; set; }

    /// <summary>
    /// constructor
    /// </summary>
    public SDCardInformation()
    {
      int count = Enum.GetNames(typeof(DirectoryList)).Length;
      Status = StatusList.None;
      OperatingState = OperatingStateList.None;
      ImageManagementInfoStates = new ImageManagementInfoStateList[count];
      UsingStates = new UsingStateList[count];
      Capacity = int.MinValue;
      Used = int.MinValue;

      for (int i = 0; i < ImageManagementInfoStates.Length; i++)
      {
        ImageManagementInfoStates[i] = ImageManagementInfoStateList.None;
      }
      for (int i = 0; i < UsingStates.Length; i++)
      {
        UsingStates[i] = UsingStateList.None;
      }
    }

    /// <summary>
    /// List of SD card directory 
    /// </summary>
    public enum DirectoryList
    {
      /// <summary>
      /// camera recorded video saved.
      /// </summary>
      Rec = 0,
      /// <summary>
      /// Automatic flush data. Only generic earth cameras.
      /// </summary>
      Upload = 1,
      /// <summary>
      /// event flash image saved.
      /// </summary>
      Event = 2,
      /// <summary>
      /// Alarm flush image saved.
      /// </summary>
      Timer = 3,
      /// <summary>
      /// trans manual image saved.
      /// </summary>
      Man = 4,
      /// <summary>
      /// trans image for ONVIF events saved.
      /// </summary>
      ONVIF = 5,
    }
  }
}
