/*
 * Asks the user where to save a camera's settings XML and writes an XmlDocument to that path.
 * XmlSaveFileDialog returns the chosen path, or null on cancel or failure. SaveXmlFile then writes
 * through MakeFileAccessRight, which creates the file with an access rule giving every user full
 * control. TreeWin is used as the dialog's owner window.
 */
using System;
using System.Windows;
using System.Xml;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Selnevel.CameraMgrProc.Utilities.ExceptionHandling;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Utilities.FileDlg;
using Selnevel.CameraMgrProc.Utilities.Msg;

namespace Selnevel.CameraMgrProc.CameraConfiguration.Tools
{
    public static class CameraConfigurationFileIO
    {
        public static System.Windows.Window TreeWin { get; set; }

        /// <summary>
        /// Xmlファイルの保存ダイアログ
        /// </summary>
        /// <param name="camera"></param>
        /// <returns></returns>
        public static string XmlSaveFileDialog(CameraBase camera)
        {
            CameraMgrSaveFileDialog camSaveDlg;
            try
            {
                camSaveDlg = new CameraMgrSaveFileDialog();
                camSaveDlg.Filter = Selnevel.CameraMgrProc.Utilities.Utils.GetResourceString("EditCamera_Setting_XML_FileName");
                // The suggested name is the camera's model name plus ".xml", and OverwritePrompt
                // makes the dialog ask before an existing file is replaced.
                camSaveDlg.FileName = camera.CamData.ModelName + ".xml";
                camSaveDlg.Ext = ".xml";
                camSaveDlg.MsgCode = CameraMgrMessageBox.MessageCode.None;
                camSaveDlg.ParentWindow = TreeWin;
                camSaveDlg.OverwritePrompt = true;
                bool? ret = camSaveDlg.OpenSaveFileDialog();
                // A false result means the user cancelled, which returns null just as a failure
                // does below.
                if (ret.Value == false)
                {
                    return null;
                }
                return camSaveDlg.FileName;
            }
            catch (Exception e)
            {
                ExceptionHandling.OnException(e);

                // Only an over-long file name gets an error message box; any other exception just
                // returns null after being handled.
                if (e is PathTooLongException) // 長すぎる名前のファイルをダイアログが受け取った際発生。
                {
                    CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Error_EditCamera_Setting_Complete_Save_File_Fail, false);
                }
                camSaveDlg = null;
                return null;
            }
        }
        /// <summary>
        /// Xmlファイルの保存
        /// </summary>
        /// <param name="xmlElementData"></param>
        /// <param name="fileName"></param> 
        public static bool SaveXmlFile(XmlDocument xmlElementData, string fileName)
        {
            try
            {
                string outputFileName = fileName;
                // An invalid destination folder returns false without creating any file.
                if (!FileDlg.IsValidFolder(outputFileName))
                {
                    return false;
                }

                // The stream is opened with no sharing, so no other handle can open the file until
                // the document is saved and the stream is disposed.
                using (FileStream fileStrem = MakeFileAccessRight(outputFileName))
                {
                    xmlElementData.Save(fileStrem);
                    fileStrem.Close();
                }
                return true;
            }
            catch (Exception e)
            {
                // The return value is whatever the exception handler returns, so a failure is not
                // necessarily reported as false.
                return ExceptionHandling.OnException(e);
            }
        }
        /// <summary>
        /// ファイルにアクセス権を付与する
        /// </summary>
        /// <param name="outputFileName"></param>
        /// <returns></returns>
        private static FileStream MakeFileAccessRight(string outputFileName)
        {
            try
            {
                // WorldSid is the Everyone group. The rule gives it full control over the file,
                // while this process opens the file with write-data rights only.
                FileSystemAccessRule rule = new FileSystemAccessRule(
                                                new SecurityIdentifier(
                                                    WellKnownSidType.WorldSid, null),
                                                FileSystemRights.FullControl,
                                                AccessControlType.Allow);
                FileSecurity sec = new FileSecurity();
                sec.AddAccessRule(rule);
                // FileMode.Create makes a new file or truncates an existing one; any exception
                // here returns null.
                FileStream fileStrem = new FileStream(outputFileName,
                                                      FileMode.Create,
                                                      FileSystemRights.WriteData,
                                                      FileShare.None,
                                                      8,
                                                      FileOptions.None,
                                                      sec);
                return fileStrem;
            }
            catch (Exception e)
            {
                ExceptionHandling.OnException(e);
                return null;
            }
        }
    }
}
