using System;
using System.Linq;
using System.ComponentModel;

namespace Selnevel.Common.NetWork.CardCtrl
{
  /// <summary>
  /// ControlSDCard class.
  /// </summary>
  public class ControlSDCard : HttpProtocol
  {
    /// <summary>
    /// Completed delegate type
    /// </summary>
    /// <param name="sdCardInformation">Class that carries information from the HttpProtocol of ControlSDCard</param>
    public delegate void ControlSDCardCompletedDelegate(SDCardInformation sdCardInformation);
    /// <summary>
    /// ControlSDCard card completed event delegate
    /// </summary>
    public ControlSDCardCompletedDelegate ControlSDCardCompleted;

    /// <summary>
    /// Authentication method for camera
    /// </summary>
    private RequestSettings.AuthenticMethodType cameraAuthenticMethod = RequestSettings.AuthenticMethodType.Unknown;
    /// <summary>
    /// Authentication method for Proxy server
    /// </summary>
    private RequestSettings.AuthenticMethodType proxyAuthenticMethod = RequestSettings.AuthenticMethodType.Unknown;

    /// <summary>
    /// constructor of the ControlSDCard class.
    /// </summary>
    /// <param name="connectionData">connectionData</param>
    public ControlSDCard(ConnectionData connectionData)
      : base(connectionData)
    {
      base.CameraAuthenticMethodChanged += CameraAuthenticMethodChanged;
      base.ProxyAuthenticMethodChanged += ProxyAuthenticMethodChanged;
    }

    /// <summary>
    /// Authentication method of the camera is changed
    /// </summary>
    /// <param name="authorizationType">authorizationType</param>
    private void CameraAuthenticMethodChanged(RequestSettings.AuthenticMethodType authorizationType)
    {
      cameraAuthenticMethod = authorizationType;
    }

    /// <summary>
    /// Authentication method of Proxy server is changed
    /// </summary>
    /// <param name="authorizationType">authorizationType</param>
    private void ProxyAuthenticMethodChanged(RequestSettings.AuthenticMethodType authorizationType)
    {
      proxyAuthenticMethod = authorizationType;
    }

    /// <summary>
    /// By using HTTP connection, trance ControlSDCard command to camera, and get the SD card information from camera. <br/>
    /// This method return right away.
    /// </summary>
    /// <returns>true if successful</returns>
    public bool StartControlSDCard()
    {
      return StartControlSDCard(null);
    }

    /// <summary>
    /// By using HTTP connection, trance ControlSDCard command to camera, and get the SD card information from camera. <br/>
    /// This method return right away.
    /// </summary>
    /// <param name="requestSetting">requestSetting</param>
    /// <returns>true if successful</returns>
    public bool StartControlSDCard(RequestSettings requestSetting)
    {
      if ((null != backgroundWorker) && (backgroundWorker.IsBusy))
      {
        return false;
      }
      if (null == requestSetting)
      {
        requestSetting = new RequestSettings();
      }

      //Bottleneck of using event transfers settings (Camera instance)

      requestSetting.AuthenticMethodForCamera = this.cameraAuthenticMethod;
      requestSetting.AuthenticMethodForProxy = this.proxyAuthenticMethod;

      backgroundWorker = new BackgroundWorker();
      backgroundWorker.WorkerSupportsCancellation = true;
      backgroundWorker.DoWork += RecordVideoSDCardWorker;
      backgroundWorker.RunWorkerCompleted += RecordVideoSDCardWorkerCompleted;

      backgroundWorker.RunWorkerAsync(requestSetting);

      return true;
    }

    /// <summary>
    /// DoWork event handler of the backgroundWorker
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="args">args</param>
    private void RecordVideoSDCardWorker(object sender, DoWorkEventArgs args)
    {
      RequestSettings requestSetting = args.Argument as RequestSettings;

      try
      {
        args.Result = ReadInformation(requestSetting);
      }
      catch (Exception ex)
      {
        //When an error occurs, the causes exception
        throw ex;
      }
      finally
      {
        Disconnect();
      }
    }

    /// <summary>
    /// RunWorkerCompleted event handler of the backgroundWorker
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="args">args</param>
    private void RecordVideoSDCardWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
    {
      if (null != args)
      {
        if (null != args.Error)
        {
          if (null != Except)
          {
            Except(args.Error);
          }
        }
        else
        {
          if (null != ControlSDCardCompleted)
          {
            ControlSDCardCompleted(args.Result as SDCardInformation);
          }
        }
      }
    }

    /// <summary>
    /// By using HTTP connection, trance ControlSDCard command to camera, and get the SD card information from camera. <br/>
    /// This method return after finishing the get SD card information.
    /// </summary>
    /// <param name="requestSetting">requestSetting</param>
    /// <returns>SD card information class</returns>
    public SDCardInformation GetSDCardInformation(RequestSettings requestSetting)
    {
      SDCardInformation ret = null;
      try
      {
        ret = ReadInformation(requestSetting);
      }
      finally
      {
        Disconnect();
      }
      return ret;
    }

    /// <summary>
    /// read SD card information.
    /// </summary>
    /// <param name="requestSetting">requestSetting</param>
    /// <returns>SD card information class</returns>
    private SDCardInformation ReadInformation(RequestSettings requestSetting)
    {
      SDCardInformation ret = null;
      if (Connect("cgi-bin/cardctrl?i=1", (requestSetting == null ? new RequestSettings() : requestSetting)))
      {
        ret = new SDCardInformation();
        String line_buf = string.Empty;
        String[] delimiter1 = { " " };
        int dicCount = Enum.GetNames(typeof(SDCardInformation.DirectoryList)).Length;
        while (string.Empty != (line_buf = ReadLine()))
        {
          String[] tempList1 = line_buf.Split(delimiter1, StringSplitOptions.RemoveEmptyEntries);
          if (2 == tempList1.Length)
          {
            int data;
            switch (tempList1[0])
            {
              case "sdst":
                if (int.TryParse(tempList1[1], out data))
                {
                  ret.Status = (SDCardInformation.StatusList)data;
                }
                break;
              case "sdac":
                if (int.TryParse(tempList1[1], out data))
                {
                  ret.OperatingState = (SDCardInformation.OperatingStateList)data;
                }
                break;
              case "sdmi":
                if ((dicCount == tempList1[1].Length) && (int.TryParse(tempList1[1], out data)))
                {
                  ret.ImageManagementInfoStates[(int)SDCardInformation.DirectoryList.Rec] = (SDCardInformation.ImageManagementInfoStateList)(int.Parse(tempList1[1][(int)SDCardInformation.DirectoryList.Rec].ToString()));
                  ret.ImageManagementInfoStates[(int)SDCardInformation.DirectoryList.Upload] = (SDCardInformation.ImageManagementInfoStateList)(int.Parse(tempList1[1][(int)SDCardInformation.DirectoryList.Upload].ToString()));
                  ret.ImageManagementInfoStates[(int)SDCardInformation.DirectoryList.Event] = (SDCardInformation.ImageManagementInfoStateList)(int.Parse(tempList1[1][(int)SDCardInformation.DirectoryList.Event].ToString()));
                  ret.ImageManagementInfoStates[(int)SDCardInformation.DirectoryList.Timer] = (SDCardInformation.ImageManagementInfoStateList)(int.Parse(tempList1[1][(int)SDCardInformation.DirectoryList.Timer].ToString()));
                  ret.ImageManagementInfoStates[(int)SDCardInformation.DirectoryList.Man] = (SDCardInformation.ImageManagementInfoStateList)(int.Parse(tempList1[1][(int)SDCardInformation.DirectoryList.Man].ToString()));
                  ret.ImageManagementInfoStates[(int)SDCardInformation.DirectoryList.ONVIF] = (SDCardInformation.ImageManagementInfoStateList)(int.Parse(tempList1[1][(int)SDCardInformation.DirectoryList.ONVIF].ToString()));
                }
                break;
              case "sddr":
                if ((dicCount == tempList1[1].Length) && (int.TryParse(tempList1[1], out data)))
                {
                  ret.UsingStates[(int)SDCardInformation.DirectoryList.Rec] = (SDCardInformation.UsingStateList)(int.Parse(tempList1[1][(int)SDCardInformation.DirectoryList.Rec].ToString()));
                  ret.UsingStates[(int)SDCardInformation.DirectoryList.Upload] = (SDCardInformation.UsingStateList)(int.Parse(tempList1[1][(int)SDCardInformation.DirectoryList.Upload].ToString()));
                  ret.UsingStates[(int)SDCardInformation.DirectoryList.Event] = (SDCardInformation.UsingStateList)(int.Parse(tempList1[1][(int)SDCardInformation.DirectoryList.Event].ToString()));
                  ret.UsingStates[(int)SDCardInformation.DirectoryList.Timer] = (SDCardInformation.UsingStateList)(int.Parse(tempList1[1][(int)SDCardInformation.DirectoryList.Timer].ToString()));
                  ret.UsingStates[(int)SDCardInformation.DirectoryList.Man] = (SDCardInformation.UsingStateList)(int.Parse(tempList1[1][(int)SDCardInformation.DirectoryList.Man].ToString()));
                  ret.UsingStates[(int)SDCardInformation.DirectoryList.ONVIF] = (SDCardInformation.UsingStateList)(int.Parse(tempList1[1][(int)SDCardInformation.DirectoryList.ONVIF].ToString()));
                }
                break;
              case "sdcc":
                if (int.TryParse(tempList1[1], out data))
                {
                  ret.Capacity = data;
                }
                break;
              case "sduc":
                if (int.TryParse(tempList1[1], out data))
                {
                  ret.Used = data;
                }
                break;
            }
          }
        }
      }
      return ret;
    }
  }
}
