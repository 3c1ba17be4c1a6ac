/*
 * Shows the outcome of commands sent to several cameras and lets the user save it to a file. The
 * caller sets SupportCameraList, then calls InitData. InitData adds one ResultInfo row per entry
 * in each camera's CmdExecResultList, in camera order and then command order. The save handler
 * walks the same list again, not the ListView rows, and writes the same four fields per line:
 * address, command, result text and response. getResultTypeString feeds both, so the screen and
 * the file show the same result wording.
 */
#pragma warning disable 1591

namespace Selnevel.CameraMgrProc.Maintenance.View {
    using Selnevel.CameraMgrProc.Camera.Base;
    using Selnevel.CameraMgrProc.Maintenance.Tools;
    using Selnevel.CameraMgrProc.Utilities;
    using Selnevel.CameraMgrProc.Utilities.FileDlg;
    using Selnevel.CameraMgrProc.Utilities.Log;
    using Selnevel.CameraMgrProc.Utilities.Msg;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security.AccessControl;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml;
    

    /// <summary>
    /// CmdExecResultWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class CmdExecResultWindow : Window
    {
        /// <summary>
        /// Must be set before InitData or a save, because both loop over it directly.
        /// </summary>
        public List<CameraBase> SupportCameraList { get; set; }
        public XmlDocument XmlDoc;

        public CmdExecResultWindow()
        {
            this.InitializeComponent();
            this.Control_ListView_ErrorList.SelectedItem = null;
            this.Control_Button_Save.IsEnabled = true;
            this.Control_Button_Back.IsEnabled = true;
        }

        /// <summary>
        /// Initialize.
        /// </summary>
        public void InitData()
        {
            try
            {
                // Any exception, such as a null list, silently stops filling: rows added before it
                // stay and the rest are dropped.
                for (Int32 ix = 0; ix < this.SupportCameraList.Count; ix++)
                {
                    for (Int32 jx = 0; jx < this.SupportCameraList[ix].CmdExecResultList.Count; jx++)
                    {
                        ResultInfo resultInfo = new ResultInfo();
                        resultInfo.IPaddr = this.SupportCameraList[ix].CamData.GetValidIPAddress();
                        resultInfo.CmdData = this.SupportCameraList[ix].CmdExecResultList[jx].CmdData;
                        // The result code is shown as resource text, not as the enum value.
                        resultInfo.ResCode = this.getResultTypeString(this.SupportCameraList[ix].CmdExecResultList[jx].ResultType);
                        resultInfo.ResData = this.SupportCameraList[ix].CmdExecResultList[jx].ResponseData;
                        this.Control_ListView_ErrorList.Items.Add(resultInfo);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
		/// Save.
		/// </summary>
        private void Control_Button_AbnOK_Click(object sender, RoutedEventArgs e)
        {
            CameraMgrSaveFileDialog csv = new CameraMgrSaveFileDialog();

            //  CSVダイアログ表示
            csv.Filter = Utils.GetResourceString("EditCamera_Setting_CSV_FileName");
            csv.Ext = ".csv";
            csv.MsgCode = CameraMgrMessageBox.MessageCode.Information_NotExistFileUpload;
            csv.OverwritePrompt = true;
            csv.ParentWindow = this;
            string filePath = string.Empty;

            bool? dialogRet = null;

            try
            {
                dialogRet = csv.OpenSaveFileDialog();
                // Only an explicit true proceeds; cancelling, or a null result, returns without a
                // message.
                if (dialogRet.HasValue && (bool)dialogRet)
                {
                    filePath = csv.FileName;
                }
                else
                {
                    csv = null;
                    return;
                }
            }
            catch
            {
                CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Error_EditCamera_Setting_Complete_Save_File_Fail, false);
                Log.PutLog(Log.LogLevel.ERROR, 0, "EXEC", "", "Save ResultList File Failed at showdialog.");
                csv = null;
                return;
            }

            csv = null;
            
            // This rule grants the world SID (Everyone) full control of the new file.
            FileSystemAccessRule               acc      = new FileSystemAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, AccessControlType.Allow);
            FileSecurity                       security = new FileSecurity();
            security.AddAccessRule(acc);

            try
            {
                // FileMode.Create replaces an existing file, FileShare.None stops other opens
                // while writing, and the buffer size is 8 bytes.
                FileStream stream = new FileStream(filePath, FileMode.Create, FileSystemRights.Write, FileShare.None, 8, FileOptions.None, security);
                // Text is written in the platform's default encoding.
                StreamWriter w = new StreamWriter(stream, System.Text.Encoding.Default);
                // Each line holds four tab-separated fields ending in Environment.NewLine. A value
                // that contains tabs or line breaks is written as is.
                for (Int32 ix = 0; ix < this.SupportCameraList.Count; ix++)
                {
                    for (Int32 jx = 0; jx < this.SupportCameraList[ix].CmdExecResultList.Count; jx++)
                    {
                        w.Write(this.SupportCameraList[ix].CamData.GetValidIPAddress());
                        w.Write("\t");
                        w.Write(this.SupportCameraList[ix].CmdExecResultList[jx].CmdData);
                        w.Write("\t");
                        w.Write(this.getResultTypeString(this.SupportCameraList[ix].CmdExecResultList[jx].ResultType));
                        w.Write("\t");
                        w.Write(this.SupportCameraList[ix].CmdExecResultList[jx].ResponseData);
                        w.Write(Environment.NewLine);
                    }
                }
                // Closing the writer flushes buffered text before the stream itself is closed.
                w.Close();
                stream.Close();
            }
            catch
            {
                // Failures opening or writing the file only show a message and write no log entry,
                // unlike a failure of the dialog itself.
                CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Error_EditCamera_Setting_Complete_Save_File_Fail, false);
            }
        }

        /// <summary>
        /// Close window.
        /// </summary>
        private void Control_Button_AbnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult needs the window to have been opened with ShowDialog, and the
            // window always reports true here.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Get Result string.
        /// </summary>
        private string getResultTypeString(CmdRetType pType)
        {
            String retStr = String.Empty;

            // The checks are independent; a type that matches none of them yields an empty string.
            if (pType == CmdRetType.retOK)
            {
                retStr = Utils.GetResourceString("Other_CmdResult_ResultOK");
            }

            if (pType == CmdRetType.NetErr)
            {
                retStr = Utils.GetResourceString("Other_CmdResult_ResultNG_Network");
            }

            if (pType == CmdRetType.AuthErr)
            {
                retStr = Utils.GetResourceString("Other_CmdResult_ResultNG_Auth");
            }

            if (pType == CmdRetType.SentErr)
            {
                retStr = Utils.GetResourceString("Other_CmdResult_Result_NGSentence");
            }
            
            if (pType == CmdRetType.FileErr)
            {
                retStr = Utils.GetResourceString("Other_CmdResult_ResultNG_File");
            }
            
            return retStr;
        }

        /// <summary>
        /// Selection changed.
        /// </summary>
        private void Control_ListView_ErrorList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Removes the title-bar icon once the window handle exists.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this, true);
        }
    }

    /// <summary>
    /// ResultInfo クラス
    /// </summary>
    internal class ResultInfo
    {
        /// <summary>
        /// ResultInfo holds one row of the result list; InitData fills its four strings.
        /// </summary>
        public String IPaddr
        {
            set;
            get;
        }

        public String CmdData
        {
            set;
            get;
        }

        public String ResCode
        {
            set;
            get;
        }

        public String ResData
        {
            set;
            get;
        }
    }
}
#pragma warning restore 1591
