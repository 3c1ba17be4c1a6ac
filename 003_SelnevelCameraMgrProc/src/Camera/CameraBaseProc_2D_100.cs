/*
 * Adapts a CameraBase parent to one SDK block by forwarding each override either to the parent's
 * old-version or wvdata routines or to a fixed answer. Construction runs SetValue right away,
 * which rewrites the parent's capability flags and its CamUsedTools bitmask, so creating this
 * object changes the parent's state. Backup, restore, firmware transfer, footer handling,
 * diagnostics and reboot all go through the parent, and its status codes are passed back
 * unchanged. Apart from SetValue, the methods use ParentCamera without a null check, so they need
 * a parent.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using Selnevel.Common.NetWork;

using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Maintenance.Tools;
using Selnevel.CameraMgrProc.Utilities;
using MT = Selnevel.CameraMgrProc.Camera.Base.CameraBase;

namespace Selnevel.CameraMgrProc.Camera
{
    /// <summary>
    /// AcapiVer2D, AcapiVer1.00をSDK1.01ブロックに入れた場合の固有処理
    /// </summary>
    public class CameraBaseProc_2D_100 : CameraBaseProc
    {
        public CameraBaseProc_2D_100(CameraBase parent) : base(parent)
        {
            // SetValue runs here so the parent's flags are already adjusted before any caller can
            // reach the other overrides.
            this.SetValue();
        }

        /// <summary>
        /// 種々のバージョン固有変数を設定する処理
        /// </summary>
        public override void SetValue()
        {
            // With a null parent nothing is changed and construction does not throw.
            if (ParentCamera != null)
            {
                ParentCamera.IsCGIbkrs = false;
                ParentCamera.IsAcceptLongUserName = false;
                ParentCamera.IsBKNeedReboot = true;
                // Each &= ~flag clears only that bit and keeps the rest of CamUsedTools, so Action
                // and NetConfig are removed whatever the parent had set before.
                ParentCamera.CamUsedTools &= ~(CameraBase.CameraUsedTools.Action);
                ParentCamera.CamUsedTools &= ~(CameraBase.CameraUsedTools.NetConfig);
                int HWID = ParentCamera.CamData.HWID;
                // Only these four HWID values gain the Angle tool; for any other HWID the mask
                // keeps just the two removals above.
                if (HWID == 69 || HWID == 70 || HWID == 75 || HWID == 76)
                {
                    ParentCamera.CamUsedTools |= (CameraBase.CameraUsedTools.Angle);
                }
            }
        }

        /// <summary>
        /// クリーンアップ
        /// </summary>
        public override void Cleanup()
        {
            // The order is disconnect first, then clear the stored connection data and language
            // mode from the registry, so neither outlives this camera's session.
            ParentCamera.Disconnect(true);
            ParentCamera.ClearConnectionDataFromRegistory();
            ParentCamera.ClearLangModeFromRegistory();
        }

        /// <summary>
        /// ツールウィンドウのURIを取得して返す
        /// </summary>
        public override string GetAdminToolsUri(string toolName)
        {
            // toolName is passed straight to the parent, which decides the page for each tool.
            return ParentCamera.GetAdminToolsUri(toolName);
        }

        /// <summary>
        /// adminviewerのURIを取得して返す
        /// </summary>
        public override string GetAdminViewerUri()
        {
            // The viewer URI takes no argument and comes from the parent's old-version builder.
            return ParentCamera.GetAdminViewerUriOldVer();
        }

        /// <summary>
        /// CameraServerバージョンを取得する
        /// </summary>
        public override int CheckCameraServer()
        {
            return ParentCamera.CheckCameraServerOldVer();
        }

        /// <summary>
        /// BackUpファイルを生成する前のヘッダを生成する
        /// (OLD_VERSION用)
        /// </summary>
        /// <param name="fs"></param>
        public override int WriteBackupHeader(FileStream fs)
        {
            return ParentCamera.WriteBackupHeaderOldVer(fs);
        }

        /// <summary>
        /// BackUpファイルのバージョンをチェックする
        /// (OLD_VERSION用)
        /// </summary>
        /// <param name="fs"></param>
        public override int CheckFileVersion(FileStream fs)
        {
            return ParentCamera.CheckFileVersionOldVer(fs);
        }

        /// <summary>
        /// BackUpヘッダ情報の妥当性をチェックする
        /// (OLD_VERSION用)
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        public override int CheckBackupFile(FileStream fs, long nFileSize)
        {
            return ParentCamera.CheckBackupFileOldVer(fs, nFileSize);
        }

        /// <summary>
        /// デバイス側ファームファイル転送指示処理
        /// (OLD_VERSION用)
        /// </summary>
        /// <returns></returns>
        public override int TransferFirmData()
        {
            return ParentCamera.TransferFirmDataOldVer();
        }

        /// <summary>
        /// WPFならではの処理のためのメソッド
        /// </summary>
        /// <returns>WPFの場合にtrueを返す</returns>
        public override bool IsWPF()
        {
            // Fixed true for this block; callers use it to pick WPF-specific handling.
            return true;
        }

        /// <summary>
        /// IDパスワードにフッタ文字列を除去する
        /// (旧バージョン用)
        /// </summary>
        /// <param name="">なし</param>
        /// <returns>なし</returns>
        public override bool SetFooterString()
        {
            return ParentCamera.SetFooterStringOldVer();
        }

        /// <summary>
        /// IDパスワードにフッタ文字列を付与し、
        /// プロパティに設定する
        /// (旧バージョン用)
        /// </summary>
        /// <param name="">なし</param>
        /// <returns>なし</returns>
        /// <remarks></remarks>
        public override bool ChkFooterString()
        {
            return ParentCamera.ChkFooterStringOldVer();
        }

        /// <summary>
        /// ランレベル変更処理
        /// </summary>
        /// <returns></returns>
        public override int ChgRunlevelMaintenance()
        {
            // The run-level change is done by stopping the image service, and that call's status
            // code is the result.
            return ParentCamera.StopImageService();
        }

        /// <summary>
        /// 診断情報取得処理の初期化
        /// </summary>
        public override int InitSendURL(RequestSettings reqSettingsData)
        {
            // The diagnostic fetch is started by sending this fixed relative admin request with
            // the caller's settings; the code from SendURL is returned as is.
            return ParentCamera.SendURL("admin/-set-?em=2&pt=7", reqSettingsData);
        }

        /// <summary>
        /// 診断情報取得処理のダウンロード
        /// </summary>
        /// <param name="fs"></param>
        public override int DownloadFiles(FileStream fs)
        {
            return ParentCamera.WvDataDownloadFiles(fs);
        }

        /// <summary>
        /// バックアップ後待機時間取得
        /// </summary>
        /// <returns></returns>
        public override int WaitAfterBK()
        {
            // All three delegates are supplied, so the parent's wait can start the reboot, restore
            // the password user and take its sleep time from GetRebootWaitTime.
            return ParentCamera.setDelegateAndStartConf(
                new CameraBase.StartRebootDelegate(ParentCamera.StartReboot),
                new CameraBase.RestorePassUseDelegate(ParentCamera.RestorePassUser),
                new CameraBase.GetSleepTimeDelegate(ParentCamera.GetRebootWaitTime));
        }

        /// <summary>
        /// バックアップファイル情報のチェック
        /// (DigestStringは32バイトヘッダDATAのヘッダサイズ(1332))
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="nFileSize"></param>
        /// <returns></returns>
        public override int CheckBackupHeader(FileStream fs, long nFileSize)
        {
            return ParentCamera.CheckBackupHeaderOldVer(fs, nFileSize);
        }

        /// <summary>
        /// バックアップファイルのUploadを実行
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        public override int Upload(FileStream fs)
        {
            // Restore goes through the wvdata upload rather than the CGI route.
            return ParentCamera.UploadByWvData(fs);
        }

        /// <summary>
        /// Onvifインスタンス対策
        /// </summary>
        /// <returns></returns>
        public override int ChgOnvifInstanceID()
        {
            return ParentCamera.ChgOnvifInstanceIDByWvData();
        }

        /// <summary>
        /// ファイルの権限を変更するを実行（2D用）
        /// </summary>
        public override int ChangePermission()
        {
            return ParentCamera.ChangePermissionOldVer();
        }

        /// <summary>
        /// リセット情報送信
        /// </summary>
        /// <returns></returns>
        public override int RequestSendReboot()
        {
            return ParentCamera.RebootCamera();
        }

        /// <summary>
        /// 許容したモバイルからの更新要求を受けるか
        /// </summary>
        /// <returns>受ける:true</returns>
        public override bool CanUpdateMobile()
        {
            // Fixed false: update requests from mobile clients are not accepted for this block.
            return false;
        }

        /// <summary>
        /// ブラウザ標準を優先するか
        /// </summary>
        /// <returns>ブラウザ標準優先:true</returns>
        public override bool IsStandardBrowserPriority()
        {
            return false;
        }

        /// <summary>
        /// リストア完了まで待機する
        /// </summary>
        /// <returns></returns>
        public override int WaitUntilRestorationIsComplete()
        {
            // Returns success at once; no waiting for restoration happens here.
            return 0;
        }
    }
}
