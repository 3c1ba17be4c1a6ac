/*
 * Provides overridable per-camera operations whose defaults do nothing. The int-returning steps
 * give 0, the URI getters give an empty string, and the flag queries give fixed booleans. A
 * subclass overrides only the steps its camera needs. Waiting for restoration is the one default
 * that does real work: it forwards to the camera object passed to the constructor. That parent is
 * assigned only after InitializeData has run, so the order inside the constructor matters to
 * subclasses.
 */
using System;
using System.IO;

using Selnevel.Common.NetWork;

namespace Selnevel.CameraMgrProc.Camera.Base
{
    public class CameraBaseProc
    {
        /// <summary>
        /// Holds the camera given to the constructor, which the restoration wait forwards to; it is
        /// still null while InitializeData runs.
        /// </summary>
        protected CameraBase ParentCamera { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public CameraBaseProc(CameraBase parent)
        {
            // Because this call comes before the assignment below, an override of InitializeData
            // sees ParentCamera as null and must not use it.
            InitializeData();
            this.ParentCamera = parent;
        }

        /// <summary>
        /// Initialization
        /// </summary>
        protected virtual void InitializeData()
        {
            // Assigns through the virtual property, so a subclass that overrides isUseWvdata has
            // its setter run here, during base construction and before the subclass constructor
            // body.
            this.isUseWvdata = false;
        }

        /// <summary>Set value.</summary>
        public virtual void SetValue()
        {
            //Do nothing.
        }

        /// <summary>Clean up.</summary>
        public virtual void Cleanup()
        {
            //Do nothing.
        }

        /// <summary>Get option tools uri path.</summary>
        /// <param name="toolName">File name (Construct name).</param>
        /// <returns>Option tools URI path.</returns>
        public virtual string GetAdminToolsUri(string toolName)
        {
            // The empty string is the base result; a real path comes only from an override.
            return string.Empty;
        }

        /// <summary>Get admin viewer uri.</summary>
        /// <returns>Admin viewer URI</returns>
        public virtual string GetAdminViewerUri()
        {
            return string.Empty;
        }

        /// <summary>Checks camera server is in progress.</summary>
        public virtual int CheckCameraServer()
        {
            // From here through RequestSendReboot, each int-returning default returns 0 without
            // reading its arguments, so a step a subclass leaves alone reports 0.
            return 0;
        }

        /// <summary>Write Backup Header.</summary>
        public virtual int WriteBackupHeader(FileStream fs)
        {
            return 0;
        }

        /// <summary>Check file version.</summary>
        public virtual int CheckFileVersion(FileStream fs)
        {
            return 0;
        }

        /// <summary>Check Backup File.</summary>
        public virtual int CheckBackupFile(FileStream fs, long nFileSize)
        {
            return 0;
        }

        /// <summary>Transfer the files.</summary>
        public virtual int TransferFirmData()
        {
            return 0;
        }

        public virtual bool IsWPF()
        {
            return false;
        }

        /// <summary>
        /// True means the footer step succeeds by default, and the check below likewise passes
        /// unless overridden.
        /// </summary>
        public virtual bool SetFooterString()
        {
            return true;
        }

        public virtual bool ChkFooterString()
        {
            return true;
        }

        public virtual int ChgRunlevelMaintenance()
        {
            return 0;
        }

        public virtual int InitSendURL(RequestSettings reqSettingsData)
        {
            return 0;
        }

        public virtual int DownloadFiles(FileStream fs)
        {
            return 0;

        }

        public virtual int WaitAfterBK()
        {
            return 0;
        }

        public virtual int CheckBackupHeader(FileStream fs, long nFileSize)
        {
            return 0;

        }

        public virtual int Upload(FileStream fs)
        {
            return 0;
        }

        public virtual int ChgOnvifInstanceID()
        {
            return 0;
        }

        public virtual int ChangePermission()
        {
            return 0;
        }

        /// <summary>
        /// The base never invokes the delegate, so any callback work happens only in an override.
        /// </summary>
        public virtual int ChangeAddonFilePermission(string fileName, Func<string, int> method)
        {
            return 0;
        }

        public virtual int RequestSendReboot()
        {
            return 0;
        }

        #region プロパティ
        /// <summary>WVデータの使用の有無</summary>
        public virtual bool isUseWvdata { get; set; }
        #endregion

        /// <summary>
        /// モバイルビルドナンバー更新可能かどうか判断処理.
        /// </summary>
        /// <returns>モバイルビルドナンバー更新可能かどうか</returns>
        public virtual bool CanUpdateMobile()
        {
            return true;
        }

        /// <summary>
        /// 標準ブラウザを起動する機種かどうかを判定
        /// </summary>
        /// <returns>標準ブラウザを起動する場合：true, それ以外：false</returns>
        public virtual bool IsStandardBrowserPriority()
        {
            return true;
        }

        /// <summary>復旧完了待ち処理.</summary>
        /// <returns>処理結果. SettingResultXXXファイルに出力する結果ファイル番号</returns>
        public virtual int WaitUntilRestorationIsComplete()
        {
            // Returns the parent's result unchanged; a null parent passed to the constructor makes
            // this call throw NullReferenceException.
            return this.ParentCamera.WaitUntilRestorationIsComplete();
        }

    }
}
