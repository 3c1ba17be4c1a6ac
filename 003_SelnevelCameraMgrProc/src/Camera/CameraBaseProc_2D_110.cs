/*
 * Adapts a CameraBase parent to a newer SDK block in which backup, restore and diagnostics use the
 * parent's CGI routines and firmware is sent as multipart. The constructor runs SetValue, which
 * switches the parent to CGI backup and restore, allows long user names and adds Preset and
 * DownLogOnly to its tool mask. Steps that the old-version path performs, such as footer handling,
 * run-level change, backup header check, permission change and reboot request, are answered here
 * with fixed success values. Status codes from the parent are passed back unchanged.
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
    /// AcapiVer2D, AcapiVer1.00をSDK1.10ブロックに入れた場合の固有処理
    /// </summary>
    public class CameraBaseProc_2D_110 : CameraBaseProc
    {
        public CameraBaseProc_2D_110(CameraBase parent) : base(parent)
        {
            // Running SetValue here means the parent's flags change as soon as this object exists;
            // with a null parent nothing changes.
            this.SetValue();
        }

        /// <summary>
        /// 種々のバージョン固有変数を設定する処理
        /// </summary>
        public override void SetValue()
        {
            if (ParentCamera != null)
            {
                ParentCamera.IsCGIbkrs = true;
                ParentCamera.IsAcceptLongUserName = true;
                // |= adds a bit without clearing others, so Preset and DownLogOnly join whatever
                // tools the parent already had.
                ParentCamera.CamUsedTools |= CameraBase.CameraUsedTools.Preset;
                ParentCamera.CamUsedTools |= CameraBase.CameraUsedTools.DownLogOnly;
                int HWID = ParentCamera.CamData.HWID;
                if (HWID == 69 || HWID == 70 || HWID == 75 || HWID == 76)
                {
                    // NetConfig is cleared only for these four HWID values; other HWIDs keep it if
                    // the parent had it.
                    ParentCamera.CamUsedTools &= ~(CameraBase.CameraUsedTools.NetConfig);
                }
            }
        }

        /// <summary>
        /// クリーンアップ
        /// </summary>
        public override void Cleanup()
        {
            // 切断
            ParentCamera.Disconnect(true);
        }

        /// <summary>
        /// ツールウィンドウのURIを取得して返す
        /// </summary>
        public override string GetAdminToolsUri(string toolName)
        {
            // toolName is ignored: every tool resolves to the same settings page.
            return ParentCamera.GetSettingPageUri();
        }

        /// <summary>
        /// adminviewerのURIを取得して返す
        /// </summary>
        public override string GetAdminViewerUri()
        {
            return ParentCamera.GetJSAdminViewerUri();
        }

        /// <summary>
        /// デバイス側ファームファイル転送指示処理
        /// (multipart指示)
        /// </summary>
        /// <returns></returns>
        public override int TransferFirmData()
        {
            return ParentCamera.TransferFirmDataMultipart();
        }

        /// <summary>
        /// WPFならではの処理のためのメソッド
        /// </summary>
        /// <returns>WPFの場合にtrueを返す</returns>
        public override bool IsWPF()
        {
            // Fixed false, so callers skip WPF-specific handling for this block.
            return false;
        }

        /// <summary>
        /// IDパスワードにフッタ文字列を除去する
        /// (旧バージョン用)
        /// </summary>
        /// <param name="">なし</param>
        /// <returns>なし</returns>
        public override bool SetFooterString()
        {
            // Returns true without touching the ID or password, so callers that check the result
            // carry on.
            return true;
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
            return true;
        }

        /// <summary>
        /// ランレベル変更処理
        /// </summary>
        /// <returns></returns>
        public override int ChgRunlevelMaintenance()
        {
            // No run-level change is made; 0 lets the caller continue.
            return 0;
        }
        /// <summary>
        /// 診断情報取得処理の初期化
        /// </summary>
        public override int InitSendURL(RequestSettings reqSettingsData)
        {
            // 初期化する
            return ParentCamera.InitCGISendURL(reqSettingsData);
        }

        /// <summary>
        /// 診断情報取得処理のダウンロード
        /// </summary>
        /// <param name="fs"></param>
        public override int DownloadFiles(FileStream fs)
        {
            // 取得するデータはバックアップのwvリソースフラグを流用する(SDKでの処理を流用)
            return ParentCamera.BkupCGIDownloadFiles(fs, 32);
        }

        /// <summary>
        /// バックアップ後待機時間取得
        /// </summary>
        /// <returns></returns>
        public override int WaitAfterBK()
        {
            // Only the sleep-time delegate is given; the start-reboot and restore-user delegates
            // are null, and the interval comes from GetRebootRetryInterval.
            return ParentCamera.setDelegateAndStartConf(
                null,
                null,
                new CameraBase.GetSleepTimeDelegate(ParentCamera.GetRebootRetryInterval));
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
            // The header check always passes: 0 is returned without reading fs.
            return 0;
        }

        /// <summary>
        /// バックアップファイルのUploadを実行
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        public override int Upload(FileStream fs)
        {
            // バックアップリソースのフラグにより判断
            return ParentCamera.UploadByCGI(fs, 32);
        }

        /// <summary>
        /// Onvifインスタンス対策
        /// </summary>
        /// <returns></returns>
        public override int ChgOnvifInstanceID()
        {
            // A non-zero ChangeRunlevel result skips writing the Onvif data, yet 0 is still
            // returned, so callers see the same result on both paths.
            if (ParentCamera.ChangeRunlevel() != 0)
            {
                return 0;
            }

            // Onvif情報を書き出す場合
            ParentCamera.ChgOnvifInstanceIDByWvData();

            // The result of ChgOnvifInstanceIDByWvData is not passed on; every path of this method
            // returns 0.
            return 0;
        }

        /// <summary>
        /// ファイルの権限を変更するを実行
        /// </summary>
        public override int ChangePermission()
        {
            return 0;
        }

        /// <summary>
        /// ファイルの権限を変更するを実行（2D用）
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="method">権限を変更するを実行するメソッド</param>
        public override int ChangeAddonFilePermission(string fileName, Func<string, int> method)
        {
            int ret = 0;

            // method runs only when isUseWvdata is set, and its code becomes the result; when the
            // flag is false nothing is called and 0 is returned.
            if (isUseWvdata)
            {
                // ファイルの権限を変更するを実行する
                ret = method(fileName);
            }

            return ret;
        }

        /// <summary>
        /// リセット情報送信
        /// </summary>
        /// <returns></returns>
        public override int RequestSendReboot()
        {
            // Nothing is sent; 0 lets the reboot step count as done.
            return 0;
        }

        /// <summary>
        /// ブラウザ標準を優先するか
        /// </summary>
        /// <returns>ブラウザ標準優先:true</returns>
        public override bool IsStandardBrowserPriority()
        {
            return false;
        }
    }
}
