using System;
using System.Linq;
using System.ComponentModel;

namespace Selnevel.Common.NetWork.WVData
{
  /// <summary>
  /// FileDelete WorkVolution command
  /// </summary>
  public class FileDelete : HttpProtocol
	{
    /// <summary>
    /// Completed delegate type
    /// </summary>
    public delegate void FileDeleteCompletedDelegate();
    /// <summary>
    /// file delete completed event delegate
    /// </summary>
    public FileDeleteCompletedDelegate FileDeleteCompleted;
    /// <summary>
    /// constructor of the FileDelete class.
    /// </summary>
    /// <param name="connectionData">connectionData</param>
    public FileDelete(ConnectionData connectionData)
      : base(connectionData)
    { 
    }

    /// <summary>
    /// By using HTTP connection, trance FileDelete command to camera, and delete the file from the camera. <br/>
    /// This method return right away.
    /// </summary>
    /// <param name="filePath">path of the file to be get</param>
    /// <returns>true if successful</returns>
    public bool StartFileDelete(string filePath)
    {
      return StartFileDelete(filePath, null);
    }

    /// <summary>
    /// By using HTTP connection, trance FileDelete command to camera, and delete the file from the camera.<br/>
    /// This method return right away.
    /// </summary>
    /// <param name="filePath">path of the file to be get</param>
    /// <param name="requestSetting">requestSetting</param>
    /// <returns>true if successful</returns>
    public bool StartFileDelete(string filePath, RequestSettings requestSetting)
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
      backgroundWorker.DoWork += FileDeleteWorker;
      backgroundWorker.RunWorkerCompleted += FileDeleteWorkerCompleted;

      object[] obj = { filePath, requestSetting };
      backgroundWorker.RunWorkerAsync(obj);

      return true;
    }

    /// <summary>
    /// DoWork event handler of the backgroundWorker
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="args">args</param>
    private void FileDeleteWorker(object sender, DoWorkEventArgs args)
    {
      object[] param = args.Argument as object[];
      String filePath = param[0] as string;
      RequestSettings requestSetting = param[1] as RequestSettings;


      BackgroundWorker worker = (BackgroundWorker)sender;
      try
      {
        if (Connect("-wvdata-/FileDelete?path=" + (filePath == null ? string.Empty : Uri.EscapeDataString(filePath).Replace("%2F", "/")), (requestSetting == null ? new RequestSettings() : requestSetting)))
        {
          ReadAll();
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
    /// RunWorkerCompleted event handler of the backgroundWorker
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="args">args</param>
    private void FileDeleteWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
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
      else if (null != FileDeleteCompleted)
      {
        FileDeleteCompleted();
      }
    }
  }
}
