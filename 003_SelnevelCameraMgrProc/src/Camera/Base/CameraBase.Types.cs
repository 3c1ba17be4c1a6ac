/*
 * Declares the shared delegate signatures, enums and version struct nested in the partial
 * CameraBase class, which callers refer to as CameraBase.X. Most of these types hold no logic, so
 * their behaviour depends on how their numeric values are set. Some enums number their members
 * explicitly. Others let the compiler count up from the previous member. CameraUsedTools is a bit
 * set, so its values are meant to be combined rather than compared one by one.
 */
using System;
using System.Windows;
using System.Security.Cryptography;
using System.Windows.Controls;

using Selnevel.CameraMgrProc.Message;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.CameraList;
using CamSearch = Selnevel.CameraMgrProc.Search;
using Selnevel.CameraMgrProc.Search;

using Selnevel.Common.NetWork.AdminSet;


namespace Selnevel.CameraMgrProc.Camera.Base
{
    public partial class CameraBase
    {
        /// <summary>置換え機能の初期化コールバック</summary>
        public delegate int GetSleepTimeDelegate();
        /// <summary>モバイルビルドナンバー通知コールバック用</summary>
        public delegate void MobileBuidNoNoticeDelegate(string strUuid, string strBuidNo);
        /// <summary>モバイルビルドナンバー通知コールバック用</summary>
        public delegate string GetMobileBuidNoNoticeDelegate(string strUuid);
        /// <summary>リストア中に実行できない機能の抑止用コールバック</summary>
        public delegate void RestorePassUseDelegate();
        /// <summary>リブート完了通知コールバック</summary>
        public delegate int StartRebootDelegate();
        /// <summary>設定値更新完了通知コールバック</summary>
        public delegate void InitializeSettingCompletedDelegate(CameraBase camera, AdminSetManager.Code code = 0);
        
        /// <summary>設定ステータス</summary>
        public enum SettingStatusType
        {
            //完了状態
            None = -1,
            //カメラ初期状態
            NoSettings,
            //管理画面
            AdminViewer,
            /// <summary>
            /// Members from here on get implicit numbers counting up from NoSettings = 0, so
            /// AdminViewer is 1, Mask is 2 and Record is 16. Inserting a member in the middle
            /// shifts every later number, and any stored or compared integer would then map to a
            /// different status.
            /// </summary>
            Mask,
            ViewRestrict,
            Preset,
            Intelligent,
            Panorama,
            Angle,
            SettingPage,
            BasicSetting,
            ExportCameraSettings,
            ImportCameraSettings,
            BackUp,
            ExecCommand,
            FileUpload,
            Log,
            Record,
        }

        /// <summary>
        /// ファイルの形式
        /// </summary>
        public enum FirmUpType
        {
            /// <summary>
            /// IPW
            /// </summary>
            Firm = 0,
            /// <summary>
            /// XML
            /// </summary>
            Font = 1,
            /// <summary>
            /// OFIRM1*.bin
            /// </summary>
            Old = 2
        }

        /// <summary>カメラのバージョン情報</summary>
        public struct VersionData
        {
            /// <summary>
            /// Public fields of a struct, so copies are independent. A default VersionData has all
            /// strings null and fileType Firm, because Firm is the FirmUpType member with value 0.
            /// </summary>
            public string cameraFirmVersion;     //! カメラファームバージョン
            public string cameraFirmBuildNum;    //! カメラファームビルドナンバー
            public string cameraFontVersion;     //! カメラフォントバージョン
            public string fileVersion;           //! ファイルバージョン
            public string fileBuildNum;          //! ファイルビルドナンバー
            public FirmUpType fileType;          //! ファームファイルタイプ
        }

         /// <summary>カメラステータス</summary>
        public enum CameraStatusType
        {
            /// <summary>
            /// None is -1 and Offline is 0, so a field left at default(CameraStatusType) reads as
            /// Offline, not None.
            /// </summary>
            None = -1,
            Offline = 0,
            Online,
            AuthError,
            OnlineError,
            FactoryDefault,
        }

        /// <summary>
        /// カメラ操作状況（予約設定機能用）
        /// </summary>
        [Flags]
        public enum CameraUsedTools
        {
            /// <summary>
            /// Each member is a single bit, so several tools combine with |, for example Preset |
            /// Record gives 0x14. Test for a tool with (value &amp; flag) != 0. HasFlag(None) is
            /// always true because None is 0.
            /// </summary>
            None = 0x00000000,
            Basic = 0x00000001,
            ForPTZ = 0x00000002,
            Preset = 0x00000004,
            PresetFix = 0x00000008,
            Record = 0x00000010,
            Angle = 0x00000020,
            DownLogOnly = 0x00000040,
            ViewRestrictFix = 0x00000080,
            DisableDetailSetting = 0x00000100,
            Action = 0x00000200,
            NetConfig = 0x00000400,
        }

        /// <summary>
        /// Values 0, 1 and 2 are explicit, so their numbers stay fixed if the members are
        /// reordered.
        /// </summary>
        public enum CompareResult
        {
            /// <summary>一致する</summary>
            ResultEqual = 0,
            /// <summary>文字列１が大きい</summary>
            ResultLarge1 = 1,
            /// <summary>文字列２が大きい</summary>
            ResultLarge2 = 2,
        }
    }
}
