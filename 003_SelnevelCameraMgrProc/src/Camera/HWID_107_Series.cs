/*
 * Implements another camera model family on top of CameraBase, overriding its firmware-update,
 * backup and restore, viewer and connection steps. Firmware checks run in order: AnalyzeFirmFile
 * loads the file and confirms that the camera's HWID is in the file's HWID list, then
 * CheckFirmVersion compares the file's version and build with the camera's and fills the caller's
 * version list. Both read fixed offsets of CamData.FirmData, so isFileSizeRange requires at least
 * 240 bytes. DefaultCameraName maps exactly two HWIDs to model names, and several old-version
 * steps return fixed success values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.IO;
using System.Windows;

using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Maintenance.Tools;
using MT = Selnevel.CameraMgrProc.Camera.Base.CameraBase;

using Selnevel.CameraMgrProc.Utilities;

using Selnevel.Common.NetWork;
using System.Windows.Resources;

using System.Net; // For ExtendedWebCient.cs

namespace Selnevel.CameraMgrProc.Camera
{
    /// <summary>
    /// M25、M26などの機種に対応するための機種固有の処理を記述していくクラス
    /// Acapi ver1.01でSDK1.10ブロックに入れた場合の固有処理
    /// </summary>
    public class HWID_107_Series : CameraBase
    {
        /// <summary>
        /// Vega機種の型番を表現する属性
        /// </summary>
        [FlagsAttribute]
        public enum CameraType
        {
            None = -1,   // 未定義
            SupportPTZ = 3,
            VD_MD = 6,
            Box = 2
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public HWID_107_Series()
            : base()
        {
            // These four settings choose CGI backup and restore by whole directory, so no per-file
            // BKRSfileList is kept, and allow long user names.
            this.IsCGIbkrs = true;                // バックアップ・リストア処理CGI版
            this.isDirEntirely = true;         // バックアップ・リストア処理ディレクトリ指定
            this.BKRSfileList = null;              // バックアップリストア対象ディレクトリ
            this.IsAcceptLongUserName = true;
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~HWID_107_Series()
        {
            // The finalizer repeats Cleanup's Disconnect(true), so the HTTP manager link is also
            // dropped when the object is collected.
            Disconnect(true);
        }

        /// <summary>
        /// クリーンアップ
        /// </summary>
        public override void Cleanup()
        {
            Disconnect(true);
        }

        /// <summary>
        /// ツールウィンドウのURIを取得して返す
        /// </summary>
        public override string GetAdminToolsUri(string toolName)
        {
            // 設定ページを返す
            return GetSettingPageUri();
        }

        /// <summary>
        /// adminviewerのURIを取得して返す
        /// </summary>
        public override string GetAdminViewerUri()
        {
            // The scheme follows CamData.IsUseSSL, and the port is always written out explicitly.
            string scheme = (CamData.IsUseSSL) ? "https://" : "http://";
            string ipaddress = CamData.GetValidIPAddress(false, true);

            string uriString = scheme + ipaddress + ":" + CamData.PortNum.ToString() + "/viewer/index.html";
            string paramString = LANGUAGE_PARAM + System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

            return uriString + paramString;
        }

        /// <summary>
        /// JavaScript版判定処理
        /// </summary>
        /// <returns></returns>
        public override string GetJavascriptAdminToolsUri(CameraBase.SettingStatusType toolType)
        {
            return this.GetJavascriptAdminToolsUriVega(toolType);
        }

        /// <summary>
        /// ファームファイルのバージョンをチェックする
        /// </summary>
        /// <param name="versionList"></param>
        /// <returns></returns>
        public override int CheckFirmVersion(List<string> versionList)
        {
            // errCode starts at 0 and is overwritten in order: 204 for an older file, 0 when
            // downgrade is allowed, 3 when stopped, 202 if the version list cannot be filled.
            int errCode = 0;
            byte[] fileVersion = new byte[16];
            // The version text is the 16 bytes at offset 224, so FirmData must hold at least 240
            // bytes.
            System.Array.Copy(CamData.FirmData, 224, fileVersion, 0, 16);
            string fileVersion2 = System.Text.Encoding.UTF8.GetString(fileVersion);
            // The text is cut at the first double NUL; without one all 16 characters stay and the
            // length check rejects the file with 202.
            int index = fileVersion2.IndexOf("\0\0");
            if (index >= 0)
            {
                fileVersion2 = fileVersion2.Substring(0, index);
            }

            if (fileVersion2.Length >= 16)
            {
                //ファイルの構成が不正です
                return 202;
            }

            // Exactly one space must separate version and build: "1.02.00 15" yields version
            // "1.02.00" and build "15"; any other number of parts is 202.
            string[] splitSpace = fileVersion2.Split(' ');

            if (splitSpace.Length != 2)
            {
                //ファイルの構成が不正です
                return 202;
            }

            string strversion = splitSpace[0];
            string strBuildNo = splitSpace[1];
            string[] splitPeriod = strversion.Split('.');
            string[] splitcamverdot = this.CamData.FirmVersion.Split('.');
            bool isVerincluded = false;

            // File and camera versions need the same number of dot-separated parts, since they are
            // compared position by position.
            if (splitPeriod.Length != splitcamverdot.Length)
            {
                //ファイルの構成が不正です
                return 202;
            }

            for (int ii = 0; ii < splitPeriod.Length; ii++)
            {
                int num;
                // Each part from the file is checked with TryParse first, so a non-numeric part
                // returns 202 directly instead of throwing.
                if (!int.TryParse(splitPeriod[ii], out num))
                {
                    //ファイルの構成が不正です
                    return 202;
                }
                // The first differing part decides. Against camera "1.01.05", file "1.02.00"
                // becomes newer at the second part, while "1.00.09" gets 204 there and the loop
                // stops.
                if (System.Convert.ToInt32(splitPeriod[ii]) > System.Convert.ToInt32(splitcamverdot[ii]))
                {
                    isVerincluded = true;
                    break;
                }
                else if (System.Convert.ToInt32(splitPeriod[ii]) != System.Convert.ToInt32(splitcamverdot[ii]))
                {
                    //バージョンが古いファイルです
                    errCode = 204;
                    break;
                }
            }

            // When no part was higher, the build decides: with equal versions, file build 15
            // against camera build 20 gives 204, and build 25 passes. A higher build does not
            // clear a 204 already set by the loop.
            if (isVerincluded == false)
            {
                int build;
                // A non-numeric build returns 202 before the comparison below can throw.
                if (!int.TryParse(strBuildNo, out build))
                {
                    //ファイルの構成が不正です
                    return 202;
                }
                if (System.Convert.ToInt32(strBuildNo) <= System.Convert.ToInt32(this.CamData.BuildNo))
                {
                    //バージョンが古いファイルです
                    errCode = 204;
                }
                else
                {
                    isVerincluded = true;
                }
            }

            // Allowing downgrade clears 204, so an older file is accepted.
            if (this.IsAllowedDownGrade == true)
            {
                errCode = 0;
            }

            // A stop request overrides any version outcome with 3.
            if (IsStoped)
            {
                errCode = 3;
            }

            try
            {
                // Appends major, minor, third part and build in that order; fewer than three
                // version parts throw and the result becomes 202, replacing even 3.
                versionList.Add(splitPeriod[0]);
                versionList.Add(splitPeriod[1]);
                versionList.Add(splitPeriod[2]);
                versionList.Add(strBuildNo);
            }
            catch
            {
                errCode = 202;
            }

            return errCode;
        }

        /// <summary>
        /// ファームファイルの転送を行う
        /// </summary>
        /// <returns></returns>
        public override int TransferFirmData()
        {
            // Firmware is always sent as a multipart transfer here.
            return TransferFirmDataMultipart();
        }

        /// <summary>
        /// 異常状態検出処理を開始する
        /// </summary>
        public override void AbnDetectStart()
        {
            StartAbnomalityDetection();
        }

        /// <summary>
        /// カメラの切断を行う
        /// </summary>
        /// <param name="isCloseCameraServer">WV_HTTP_MANAGERの終了を行うか否か</param>
        public override void Disconnect(bool isCloseCameraServer)
        {
            // WV_HTTP_MANAGERとの接続を切る
            DisconnectforWVHttpMan(isCloseCameraServer);
        }

        /// <summary>
        /// WPFならではの処理のためのメソッド
        /// </summary>
        /// <returns>WPFの場合にtrueを返す</returns>
        public override bool IsWPF()
        {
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
            return 0;
        }

        /// <summary>
        /// バックアップの転送開始を行う
        /// </summary>
        /// <param name="fs">バックアップファイル格納先</param>
        /// <returns>成否</returns>
        public override int DownloadFiles(System.IO.FileStream fs)
        {
            // Upload passes the same value 31 to UploadByCGI; the two are kept equal here.
            return BkupCGIDownloadFiles(fs, 31);
        }

        /// <summary>
        /// バックアップファイル情報のチェック
        /// (DigestStringは32バイトヘッダDATAのヘッダサイズ(1332))
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="nFileSize"></param>
        /// <returns></returns>
        protected override int CheckBackupHeader(FileStream fs, long nFileSize)
        {
            // The header check always passes without reading fs.
            return 0;
        }

        /// <summary>
        /// ファイルの権限を変更するを実行（2D用）
        /// </summary>
        public override int ChangePermission()
        {
            return 0;
        }

        /// <summary>
        /// バックアップファイルのアップロードを行う
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        public override int Upload(FileStream fs)
        {
            return UploadByCGI(fs, 31);
        }

	    /// <summary>
	    /// リセット情報送信
	    /// </summary>
	    /// <returns></returns>
        public override int RequestSendReboot()
        {
            return 0;
	    }

        /// <summary>
        /// カメラのバージョンを取得する
        /// </summary>
        /// <returns></returns>
        protected override int GetCameraVersion(List<string> VersionList)
        {
            // Only a Font update reads the version through CGI; every other update type uses the
            // base implementation.
            if (fwupType != MT.FirmUpType.Font)
            {
                return base.GetCameraVersion(VersionList);
            }
            return GetCameraVersionCGI(VersionList);
        }

        /// <summary>
        /// バックアップ後、再起動完了まで待機時間を取得する
        /// </summary>
        /// <returns>ステータスコード(0:成功、11:異常終了)</returns>
        public override int WaitAfterBK()
        {
            // Only the sleep-time delegate is supplied, taken from GetRebootRetryInterval; the
            // reboot and restore-user delegates are null.
            return setDelegateAndStartConf(null, null, new CameraBase.GetSleepTimeDelegate(GetRebootRetryInterval));
        }

        /// <summary>
        /// 診断情報取得処理の初期化
        /// </summary>
        public override int InitSendURL(RequestSettings reqSettingsData)
        {
            // 初期化する
            return InitCGISendURL(reqSettingsData);
        }

        /// <summary>
        /// アプリケーションバージョンを取得する
        /// </summary>
        public override int GetAppVersion(List<string> VersionList)
        {
            return GetMobileAppVersion(VersionList);
        }

        /// <summary>
        /// バージョン番号の比較処理を行う
        /// </summary>
        public override bool IsUpdateVerNo()
        {
            // Newer or not is judged by the build number alone.
            return this.IsUpdateBuildNo();
        }

       /// <summary>
       /// Onvifインスタンス対策
       /// </summary>
       /// <returns></returns>
        public override int ChgOnvifInstanceID()
        {
            // When the run-level change fails the Onvif data is not written, but 0 is returned on
            // both paths.
            if (ChangeRunlevel() != 0)
            {
                return 0;
            }

            // Onvif情報を書き出す
            base.ChgOnvifInstanceID();

            return 0;
        }

        /// <summary>
        /// UpLoadファイルパス名を取得する
        /// </summary>
        public override string FirmFileName { get { return "/tmp/ex/netcam_fw.0000"; } }

        /// <summary>
        /// ファームファイルのHWID格納サイズを取得する
        /// </summary>
        public override int HwidListSize { get { return 64; } }

        /// <summary>
        /// ファームファイルの最大最小サイズのサイズ判定
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        /// <remarks>先頭部から" 64 x Hw.vrs 文字列" 以降 
        /// をチェック</remarks>
        protected override bool isFileSizeRange(long size)
        {

            // 240 is the end of the version field (224 + 16), the last fixed field read; the HWID
            // list ends at 208. No upper limit is checked.
            if (size < 240) return false;

            return true;
        }


        /// <summary>
        /// イベント処理(本機種では何もしない)
        /// </summary>
        protected override void ApplicationDoEvents()
        {
        }

        /// <summary>
        /// ファームファイルを解析する
        /// </summary>
        /// <returns></returns>
        public override int AnalyzeFirmFile()
        {
            int ret = 0;
            try
            {
                // HWID 0 means no camera data is loaded yet, so 301 is returned before the file is
                // read.
                if (CamData.HWID == 0)
                {
                    // 未接続
                    return 301;
                }

                // A non-zero code from loading the file ends the check with that code.
                ret = LoadFirmFileData();
                if (ret != 0)
                {
                    return ret;
                }

                byte[] HWIDList = new byte[HwidListSize];
                // The HWID list is the 64 bytes at offset 144, ending at byte 208.
                Array.Copy(CamData.FirmData, 144, HWIDList, 0, HwidListSize);
                string strHWIDList = System.Text.Encoding.UTF8.GetString(HWIDList);
                int index = strHWIDList.IndexOf("\0\0");
                // Without a double NUL inside those 64 bytes the list has no end and the file is
                // rejected with 202.
                if (index < 0)
                {
                    //ファイルの構成が不正です
                    return 202;
                }
                strHWIDList = strHWIDList.Substring(0, index);
                bool hasNonHwidStr = false;

                // Layout is three hex digits then a colon, repeated: index i with i % 4 == 3 must
                // be ':' and all others hex digits. "107:108" passes; "0107:0108" fails because
                // index 3 is '7'. A failure only marks the list invalid, which skips the search
                // and leads to 206.
                for (int i = 0; i < strHWIDList.Length; i++)
                {
                    // 4バイト目ごとにコロン(:)をチェック
                    if (i % 4 == 3)
                    {
                        if (HWIDList[i] == ':')
                        {
                            continue;
                        }
                        else
                        {
                            hasNonHwidStr = true;
                            break;
                        }
                    }
                    // コロン以外が16進数でないかを判定
                    if (Utils.IsXDigit((char)HWIDList[i]) == false)
                    {
                        hasNonHwidStr = true;
                        break;
                    }
                }

                string[] strHWIDArry = strHWIDList.Split(':');

                bool isIncluded = false;
                if (hasNonHwidStr == false)
                {
                    // Each piece is parsed as hexadecimal, e.g. "107" to 0x107 (263), and compared
                    // with CamData.HWID; a piece that does not parse, such as an empty one after a
                    // trailing colon, is skipped by the empty catch.
                    for (int i = 0; i < strHWIDArry.Length; i++)
                    {
                        try
                        {
                            if (System.Convert.ToInt32(strHWIDArry[i], 16) == CamData.HWID)
                            {
                                isIncluded = true;
                                break;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                // No match leaves 206, the code for a file built for another model.
                if (isIncluded == false)
                {
                    // 本体モデルIDが含まれない場合
                    ret = 206;
                }

                // 本体モデルIDが違うファイルの場合でも、受け付けるファームファイルのモデルID一覧と
                // モデル名が同じなら、M20などの一つのモデル名に複数のモデルIDがある機種のために、中断しない
                if (ret == 206 &&
                    string.IsNullOrEmpty(CamData.ModelName) == false &&
                    string.IsNullOrEmpty(strHWIDList) == false &&
                    CamData.ModelName.IndexOf(strHWIDList) == 0)
                {
                    // Reached only when CamData.ModelName begins with the whole trimmed list text
                    // (IndexOf returns 0); the mismatch is then forgiven.
                    ret = 0;
                }
            }
            catch
            {
                //ファイルの構成が不正です
                ret = 202;
            }

            // ret is 0, 202, 206 or a code from LoadFirmFileData; any exception inside the try,
            // such as a FirmData too short for the copy, became 202.
            return ret;
        }

        /// <summary>
        /// ImageServiceがStopしていることを確認する
        /// </summary>
        /// <param name="errorCode">エラーコード(FileDataから取得)</param>
        /// <returns>true:stop中/false:起動中</returns>
        protected override bool IsStoppedImageService(ref int errorCode)
        {
            // 現在のwvFileDataAPIでは該当ファイルがカメラ内にコピーされている状態で
            // は304エラーがリターンされ、該当ファイルが存在しなければ207エラーが
            // リターンされる。したがって戻り値をチェックし応じた処理を行う。

            bool bStopedImageService = false;

            // Uses its own short connection for one request, and hands the status code back
            // through errorCode as well.
            this.Connect();
            errorCode = this.SendURL("/-wvdata-/FileData?path=/tmp/netcam_fw.0000", null);
            this.Disconnect();

            // Only 304 means stopped; 207 or any other code gives false.
            if (errorCode == 304)
            {
                // カードにコピーされている場合
                bStopedImageService = true;
            }

            return bStopedImageService;
        }


        /// <summary>
        /// デフォルトカメラ名を取得する
        /// </summary>
        public override string DefaultCameraName
        {
            get
            {
                // HWIDごとのモデル名
                var dicModelName = new System.Collections.Generic.Dictionary<int, string>()
                {
                    { 0x107, "Vega119" },
                    { 0x108, "Vega119c" }
                };
                // The map is rebuilt on every read, and any HWID other than 0x107 (263) or 0x108
                // (264) makes the indexer throw KeyNotFoundException. Example: HWID 263 returns
                // "Vega119".
                return dicModelName[this.CamData.HWID];
            }
        }

        /// <summary>
        /// カードに出力するsyslogファイル名を返す
        /// </summary>
        /// <returns></returns>
        public override string GetCardSyslogFilename()
        {
            // Vega
            return "/mnt/card/SELNEVEL003/LOG/MSG";
        }

        /// <summary>
        /// カードに出力する診断情報ファイルの拡張子を返す
        /// </summary>
        /// <returns></returns>
        public override string GetCardSyslogFileExt()
        {
            // Vega
            return "MSG";
        }

        /// <summary>
        /// 許容したモバイルからの更新要求を受けるか
        /// </summary>
        /// <returns>受ける:true</returns>
        public override bool CanUpdateMobile()
        {
            // Fixed true: update requests from mobile clients are accepted.
            return true;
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
        /// ファームアップ処理
        /// </summary>
        public override bool FirmUp()
        {
            // The update itself runs through the base routine FirmUpBeforeNEmodel.
            return FirmUpBeforeNEmodel();
        }

        /// <summary>
        /// 名前フィールドに多バイト文字が表示できるか
        /// </summary>
        /// <returns>できる:true</returns>
        public override bool DoesDisplayMultibyteCameraName()
        {
            return false;
        }

        /// <summary>
        /// wvdataでカメラを初期化することができるか
        /// </summary>
        /// <returns>できる:true</returns>
        public override bool SupportsInitializeByWVDATA
        {
            get
            {
                // Fixed false, so wvdata is not used to initialize this camera.
                return false;
            }
        }
    }
}
