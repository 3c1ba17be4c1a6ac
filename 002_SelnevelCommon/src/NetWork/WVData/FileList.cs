using System;
using System.Linq;
using System.ComponentModel;
using System.Collections;

namespace Selnevel.Common.NetWork.WVData
{
  /// <summary>
  /// FileList WorkVolution command
  /// </summary>
  public class FileList : HttpProtocol
	{
    /// <summary>
    /// Completed delegate type
    /// </summary>
    /// <param name="fileList">file list array</param>
    public delegate void FileListCompletedDelegate(FileProperty[] fileList);
    /// <summary>
    /// file list completed event delegate
    /// </summary>
    public FileListCompletedDelegate FileListCompleted;
    /// <summary>
    /// constructor of the FileList class.
    /// </summary>
    /// <param name="connectionData">connectionData</param>
    public FileList(ConnectionData connectionData)
      : base(connectionData)
    {
    }

    /// <summary>
    /// By using HTTP connection, trance FileList command to camera, and get the file propaty.<br/>
    /// This method return right away.
    /// </summary>
    /// <param name="directoryPath">path of the directory to be get</param>
    /// <returns>true if successful</returns>
    public bool StartFileList(string directoryPath)
    {
      return StartFileList(directoryPath, null);
    }

    /// <summary>
    /// By using HTTP connection, trance FileList command to camera, and get the file propaty.<br/>
    /// This method return right away.
    /// </summary>
    /// <param name="directoryPath">path of the directory to be get</param>
    /// <param name="requestSetting">requestSetting</param>
    /// <returns>true if successful</returns>
    public bool StartFileList(string directoryPath, RequestSettings requestSetting)
    {
      if ((null != backgroundWorker) && (backgroundWorker.IsBusy))
      {
        return false;
      }
      if ((string.IsNullOrEmpty(directoryPath)))
      {
        return false;
      }

      backgroundWorker = new BackgroundWorker();
      backgroundWorker.WorkerSupportsCancellation = true;
      backgroundWorker.DoWork += FileListWorker;
      backgroundWorker.RunWorkerCompleted += FileListWorkerCompleted;

      object[] obj = { directoryPath, requestSetting };
      backgroundWorker.RunWorkerAsync(obj);

      return true;
    }

    /// <summary>
    /// DoWork event handler of the backgroundWorker
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="args">args</param>
    private void FileListWorker(object sender, DoWorkEventArgs args)
    {
      object[] param = args.Argument as object[];
      String directoryPath = param[0] as string;
      RequestSettings requestSetting = param[1] as RequestSettings;


      BackgroundWorker worker = (BackgroundWorker)sender;
      try
      {
        if (Connect("-wvdata-/FileList?path=" + (directoryPath == null ? string.Empty : Uri.EscapeDataString(directoryPath).Replace("%2F", "/")), (requestSetting == null ? new RequestSettings() : requestSetting)))
        {

          //FileList response
          // -rwxrwxrwx 158427 2009/09/30 10:53   Rec/130nn0005.JPG
          // -rwxrwxrwx 199162 2009/12/14 23:27   Rec/10dscn21.JPG
          // -rwxrwxrwx 233032 2009/12/14 23:27   Rec/11dscn3241.jpg

          string line_buf = string.Empty;
          ArrayList props = new ArrayList();

          while (string.Empty != (line_buf = ReadLine()))
          {
            if (worker.CancellationPending)
            {
              args.Cancel = true;
              break;
            }

            String[] strList = line_buf.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if (strList.Length >= 7)
            {
              FileProperty fp = new FileProperty();
              for (int i = 0; i < strList.Length; i++)
              {
                switch (i)
                {
                  case 0:
                    fp.IsDirectory = strList[i].StartsWith("d");
                    break;
                  case 1:
                    fp.FileSize = strList[i];
                    break;
                  default:
                    if (i < 6)
                    {
                      fp.TimeStamp = fp.TimeStamp + strList[i] + " ";
                    }
                    else // space name
                    {
                      fp.FileName = fp.FileName + strList[i] + " ";
                    }
                    break;
                }
              }
              fp.TimeStamp = fp.TimeStamp.TrimEnd();
              fp.FileName = fp.FileName.TrimEnd();
              props.Add(fp);
            }
          }
          if (props.Count > 0)
          {
            args.Result = (FileProperty[])props.ToArray(typeof(FileProperty));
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
    /// RunWorkerCompleted event handler of the backgroundWorker
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="args">args</param>
    private void FileListWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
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
      else if (null != FileListCompleted)
      {
        FileListCompleted((args.Result == null ? null : (FileProperty[])args.Result));
      }
    }
  }

  /// <summary>
  /// Class FileProperty
  /// </summary>
  public class FileProperty
  {
    /// <summary>
    /// IsDirectory
    /// </summary>
    public Boolean IsDirectory { get; set; }
    /// <summary>
    /// FileName
    /// </summary>
    public String FileName { get; set; }
    /// <summary>
    /// Time Stamp
    /// </summary>
    public String TimeStamp { get; set; }
    /// <summary>
    /// FileSize
    /// </summary>
    public String FileSize { get; set; }

    /// <summary>
    /// constructor
    /// </summary>
    public FileProperty()
    {
      IsDirectory = false;
      FileName = string.Empty;
      TimeStamp = string.Empty;
      FileSize = string.Empty;
    }
  }
}
