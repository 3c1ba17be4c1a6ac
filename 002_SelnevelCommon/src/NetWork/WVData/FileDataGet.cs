using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;

namespace Selnevel.Common.NetWork.WVData
{
  /// <summary>
  /// FileDataGet WorkVolution command
  /// </summary>
  public class FileDataGet : HttpProtocol
	{
    /// <summary>
    /// Completed delegate type
    /// </summary>
    /// <param name="fileData">fileData array</param>
    public delegate void FileDataGetCompletedDelegate(Byte[] fileData);
    /// <summary>
    /// file data get completed event delegate
    /// </summary>
    public FileDataGetCompletedDelegate FileDataGetCompleted;

    /// <summary>
    /// FileDataGet Progress changed delegate
    /// </summary>
    /// <param name="progressPercentage">progressPercentage</param>
    public delegate void FileDataGetProgressChangedDelegate(int progressPercentage);
    /// <summary>
    /// Progress event delegate
    /// </summary>
    public FileDataGetProgressChangedDelegate FileDataGetProgressChanged;

    /// <summary>
    /// constructor of the FileDataGet class.
    /// </summary>
    /// <param name="connectionData">connectionData</param>
    public FileDataGet(ConnectionData connectionData) : base(connectionData)
    {
    }

    /// <summary>
    /// By using HTTP connection, trance FileDataGet command to camera, and get the file data. <br/>
    /// This method return right away.
    /// </summary>
    /// <param name="filePath">path of the file to be get</param>
    /// <returns>true if successful</returns>
    public bool StartFileDataGet(string filePath)
    {
      return StartFileDataGet(filePath, null);
    }

    /// <summary>
    /// By using HTTP connection, trance FileDataGet command to camera, and get the file data. <br/>
    /// This method return right away.
    /// </summary>
    /// <param name="filePath">path of the file to be get</param>
    /// <param name="requestSetting">requestSetting</param>
    /// <returns>true if successful</returns>
    public bool StartFileDataGet(string filePath, RequestSettings requestSetting)
    {
      if ((null != backgroundWorker) && (backgroundWorker.IsBusy))
      {
        return false;
      }

      if ((string.IsNullOrEmpty(filePath)))
      {
        return false;
      }

      backgroundWorker = new BackgroundWorker();
      backgroundWorker.WorkerSupportsCancellation = true;
      backgroundWorker.WorkerReportsProgress = true;

      backgroundWorker.DoWork += FileDataGetWorker;
      backgroundWorker.ProgressChanged += FileDataGetPrgChanged;
      backgroundWorker.RunWorkerCompleted += FileDataGetWorkerCompleted;

      object[] obj = { filePath, requestSetting };
      backgroundWorker.RunWorkerAsync(obj);

      return true;
    }

    /// <summary>
    /// DoWork event handler of the backgroundWorker
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="args">args</param>
    private void FileDataGetWorker(object sender, DoWorkEventArgs args)
    {
      object[] param = args.Argument as object[];
      String filePath = param[0] as string;
      RequestSettings requestSetting = param[1] as RequestSettings;

      BackgroundWorker worker = (BackgroundWorker)sender;
      try
      {
        if (Connect("-wvdata-/FileData?path=" + (filePath == null ? string.Empty : Uri.EscapeDataString(filePath).Replace("%2F", "/")), (requestSetting == null ? new RequestSettings() : requestSetting)))
        {
          //Get FileData
          if (httpWebResponse.ContentLength > 0)
          {
            Byte[] totalreceiveddata = new Byte[httpWebResponse.ContentLength];

            Byte[] receiveddata = null;
            int recvdatalength = 0;
            do
            {
              if (worker.CancellationPending)
              {
                args.Cancel = true;
                break;
              }

              receiveddata = ReadByte(1024);
              if (receiveddata != null)
              {
                receiveddata.CopyTo(totalreceiveddata, recvdatalength);
                recvdatalength += receiveddata.Length;
                worker.ReportProgress((int)(((double)recvdatalength / (double)httpWebResponse.ContentLength) * 100));
              }

            } while (receiveddata != null);

            if (recvdatalength != httpWebResponse.ContentLength)
            {
              throw new WebException("The reception data is not enough.", null, WebExceptionStatus.Success, httpWebResponse);
            }
            args.Result = totalreceiveddata;
          }
          else if (httpWebResponse.ContentLength < 0)
          {
            List<Byte> totalreceiveddata = new List<Byte>();

            Byte[] receiveddata = null;
            do
            {
              if (worker.CancellationPending)
              {
                args.Cancel = true;
                break;
              }

              receiveddata = ReadByte(1024);
              if (receiveddata != null)
              {
                totalreceiveddata.AddRange(receiveddata);
              }

            } while (receiveddata != null);

            args.Result = totalreceiveddata.ToArray();
            worker.ReportProgress(100);
          }
          else
          {
            worker.ReportProgress(100);
          }
        }
      }
      catch
      {
        //Do not process if WorkerSupportsCancellation is true and CancelAsync is request
        if (worker.CancellationPending)
        {
          args.Cancel = true;
        }
        else
        {
          throw;
        }
      }
      finally
      {
        Disconnect();
      }
    }

    /// <summary>
    /// ProgressChanged event handler of the backgroundWorker
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">e</param>
    private void FileDataGetPrgChanged(object sender, ProgressChangedEventArgs e)
    {
      if (null != FileDataGetProgressChanged)
      {
        FileDataGetProgressChanged(e.ProgressPercentage);
      }
    }

    /// <summary>
    /// RunWorkerCompleted event handler of the backgroundWorker
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="args">args</param>
    private void FileDataGetWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
    {
      if (true == args.Cancelled)
      {
        if (null != Cancelled)
        {
          Cancelled();
        }
      }
      else if (null != args.Error)
      {
        if (null != Except)
        {
          Except(args.Error);
        }
      }
      else if (null != FileDataGetCompleted)
      {
        FileDataGetCompleted((args.Result == null ? null : (Byte[])args.Result));
      }
    }
	}
}
