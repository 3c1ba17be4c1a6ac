using System;
using System.Linq;
using System.ComponentModel;

namespace Selnevel.Common.NetWork.AdminSet
{
  /// <summary>
  /// AdminSet class.
  /// </summary>
  public class AdminSet : HttpProtocol
	{
    /// <summary>
    /// Completed delegate type
    /// </summary>
    /// <param name="param">AdminSet request param</param>
    /// <param name="outputString">Received data from camera</param>
    public delegate void AdminSetCompletedDelegate(AdminSetParameter param, string outputString);
    /// <summary>
    /// AdminSet card completed event delegate
    /// </summary>
    public AdminSetCompletedDelegate AdminSetCompleted;


    /// <summary>
    /// constructor of the AdminSet class.
    /// </summary>
    /// <param name="connectionData">connectionData</param>
    public AdminSet(ConnectionData connectionData)
      : base(connectionData)
    {
    }

    /// <summary>
    /// By using HTTP connection, trance AdminSet command to camera. <br/>
    /// This method return right away.
    /// </summary>
    /// <param name="adminSetParam">admin set param</param>
    /// <returns>true if successful</returns>
    public bool StartAdminSet(AdminSetParameter adminSetParam)
    {
      return StartAdminSet(adminSetParam, null);
    }

    /// <summary>
    /// By using HTTP connection, trance AdminSet command to camera. <br/>
    /// This method return right away.
    /// </summary>
    /// <param name="adminSetParam">admin set param</param>
    /// <param name="requestSetting">requestSetting</param>
    /// <returns>true if successful</returns>
    public bool StartAdminSet(AdminSetParameter adminSetParam, RequestSettings requestSetting)
    {
      if ((null != backgroundWorker) && (backgroundWorker.IsBusy))
      {
        return false;
      }
      if (adminSetParam == null)
      {
        return false;
      }

      backgroundWorker = new BackgroundWorker();
      backgroundWorker.WorkerSupportsCancellation = true;
      backgroundWorker.DoWork += AdminSetWorker;
      backgroundWorker.RunWorkerCompleted += AdminSetWorkerCompleted;

      object[] obj = { adminSetParam, requestSetting };
      backgroundWorker.RunWorkerAsync(obj);

      return true;
    }

    /// <summary>
    /// DoWork event handler of the backgroundWorker
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="args">args</param>
    private void AdminSetWorker(object sender, DoWorkEventArgs args)
    {
      object[] param = args.Argument as object[];
      AdminSetParameter adminSetParam = param[0] as AdminSetParameter;
      RequestSettings requestSetting = param[1] as RequestSettings;

      BackgroundWorker worker = (BackgroundWorker)sender;
      try
      {
        if (Connect(GetCommandString(adminSetParam), (requestSetting == null ? new RequestSettings() : requestSetting)))
        {
          // Get all response string
          String lineBuff = ReadAllString();
          object[] result = { adminSetParam, lineBuff };
          args.Result = result;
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
        if (worker.CancellationPending)
        {
          args.Cancel = true;
        }
      }
    }

    /// <summary>
    /// RunWorkerCompleted event handler of the backgroundWorker
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="args">args</param>
    private void AdminSetWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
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
      else if (null != AdminSetCompleted)
      {
        if (args.Result != null && args.Result is object[] && ((object[])args.Result).Length == 2)
        {
          // It passes back the response string
          object[] results = (object[])args.Result;
          AdminSetCompleted(results[0] as AdminSetParameter, results[1] as string);
        }
        else
        {
          AdminSetCompleted(null, null);
        }
      }
    }

    /// <summary>
    /// Execute the AdminSet camera control command synchronously. <br/>
    /// This mehtod return after finishing the AdminSet.
    /// </summary>
    /// <param name="adminSetParam">admin set param</param>
    /// <returns>true if successful</returns>
    public bool DoAdminSetSync(AdminSetParameter adminSetParam)
    {
      return DoAdminSetSync(adminSetParam, null);
    }

    /// <summary>
    /// Execute the AdminSet camera control command synchronously. <br/>
    /// This mehtod return after finishing the AdminSet.
    /// </summary>
    /// <param name="adminSetParam">admin set param</param>
    /// <param name="requestSetting">requestSetting</param>
    /// <returns>true if successful</returns>
    public bool DoAdminSetSync(AdminSetParameter adminSetParam, RequestSettings requestSetting)
    {
      if (adminSetParam == null)
      {
        return false;
      }

      try
      {
        if (Connect(GetCommandString(adminSetParam), (requestSetting == null ? new RequestSettings() : requestSetting)))
        {
          //response read.
          ReadAllString();
        }
        else
        {
          return false;
        }
      }
      catch
      {
        return false;
      }
      finally
      {
        Disconnect();
      }

      return true;
    }

    /// <summary>
    /// Execute the AdminSet camera control command synchronously. <br/>
    /// This mehtod return after finishing the AdminSet.
    /// </summary>
    /// <param name="adminSetParam">admin set param</param>
    /// <returns>Response from camera</returns>
    public string DoAdminSetSyncStr(AdminSetParameter adminSetParam)
    {
      return DoAdminSetSyncStr(adminSetParam, null);
    }

    /// <summary>
    /// Execute the AdminSet camera control command synchronously. <br/>
    /// This mehtod return after finishing the AdminSet.
    /// </summary>
    /// <param name="adminSetParam">admin set param</param>
    /// <param name="requestSetting">requestSetting</param>
    /// <returns>Response from camera</returns>
    public string DoAdminSetSyncStr(AdminSetParameter adminSetParam, RequestSettings requestSetting)
    {
      if (adminSetParam == null)
      {
        return string.Empty;
      }

      string retVal = string.Empty;

      try
      {
        if (Connect(GetCommandString(adminSetParam), (requestSetting == null ? new RequestSettings() : requestSetting)))
        {
          //response read.
          retVal = ReadAllString();
        }
      }
      catch
      {
        //do nothing
      }
      finally
      {
        Disconnect();
      }

      return retVal;
    }

    /// <summary>
    /// Get a HTTP command string
    /// </summary>
    /// <param name="adminSetParam">admin set param</param>
    /// <returns>HTTP command string</returns>
    private string GetCommandString(AdminSetParameter adminSetParam)
    {
      string sendString = "admin/-set-?";

      bool firstParam = true;
      if (null != adminSetParam)
      {
        if (adminSetParam.Pt > -1) // if negative, not regist to request string
        {
          sendString += "pt=" + adminSetParam.Pt.ToString();
          firstParam = false;
        }
        if (AdminSetParameter.TransactionAttributeType.none != adminSetParam.Pa)
        {
          if (false == firstParam)
          {
            sendString += "&";
          }
          firstParam = false;
          sendString += "pa=" + adminSetParam.Pa.ToString();
        }
        if (false == string.IsNullOrEmpty(adminSetParam.El))
        {
          if (false == firstParam)
          {
            sendString += "&";
          }
          firstParam = false;
          sendString += "el=" + adminSetParam.El;
        }
        if (false == string.IsNullOrEmpty(adminSetParam.Tl))
        {
          if (false == firstParam)
          {
            sendString += "&";
          }
          firstParam = false;
          sendString += "tl=" + adminSetParam.Tl;
        }
        if (false == string.IsNullOrEmpty(adminSetParam.Id))
        {
          if (false == firstParam)
          {
            sendString += "&";
          }
          firstParam = false;
          sendString += "id=" + adminSetParam.Id;
        }
        if (adminSetParam.Em > -1)
        {
          if (false == firstParam)
          {
            sendString += "&";
          }
          firstParam = false;
          sendString += "em=" + adminSetParam.Em.ToString();
        }
        if (false == string.IsNullOrEmpty(adminSetParam.Lg))
        {
          if (false == firstParam)
          {
            sendString += "&";
          }
          firstParam = false;
          sendString += "lg=" + adminSetParam.Lg;
        }

        if (0 != adminSetParam.Settings.Length)
        {
          foreach (string element in adminSetParam.Settings)
          {
            if (false == firstParam)
            {
              sendString += "&";
            }
            firstParam = false;
            sendString += element;
          }
        }
      }
      return sendString;
    }
  }

}
