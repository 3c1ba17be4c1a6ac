namespace Selnevel.CameraMgrProc.CameraConfiguration.Tools
{
    /// <summary>
    /// 管理者コマンドの項目名定義
    /// </summary>
    public class AdminDataName
    {
        /// <summary>
        /// AdminID
        /// </summary>
        public struct AdminID
        {
            /// <summary>
            /// IPv4
            /// </summary>
            public const string IPV4_METHOD = "ca01"; // IPv4。

            /// <summary>
            /// IPアドレス
            /// </summary>
            public const string IPV4_ADDRESS = "ca02"; // IPアドレス。

            /// <summary>
            /// サブネットマスク
            /// </summary>
            public const string SUBNETMASK = "ca03"; // サブネットマスク。

            /// <summary>
            /// 自動判別結果
            /// </summary>
            public const string AUTO_IPV4_ADDRESS = "ca30"; // 自動判別結果。

            /// <summary>
            /// AutoIP
            /// </summary>
            public const string AUTO_IP = "ca34"; // AutoIP。

            /// <summary>
            /// デフォルトゲートウェイ
            /// </summary>
            public const string DEFAULT_GATEWAY = "cc01"; // デフォルトゲートウェイ。

            /// <summary>
            /// HTTPポート番号
            /// </summary>
            public const string HTTP_PORT = "ia00"; // HTTPポート番号。

            /// <summary>
            /// HTTPSポート番号
            /// </summary>
            public const string HTTPS_PORT = "ia05"; // HTTPSポート番号。

            /// <summary>
            /// サイズセット
            /// </summary>
            public const string SIZESET = "dp00"; // サイズセット。

            /// <summary>
            /// H.264(1)-有効/無効
            /// </summary>
            public const string H264_1_BIT_BOOL = "dh00-0"; // H.264(1)-有効/無効。

            /// <summary>
            /// H.264(1)-H.264プロファイル
            /// </summary>
            public const string H264_1_LEVEL = "dh01-0"; // H.264(1)-H.264プロファイル。

            /// <summary>
            /// H.264(1)-ビットレート(kbps)
            /// </summary>
            public const string H264_1_BITRATE = "dh02-0"; // H.264(1)-ビットレート(kbps)。

            /// <summary>
            /// H.264(1)-サイズ
            /// </summary>
            public const string H264_1_SIZE = "dh03-0"; // H.264(1)-サイズ。

            /// <summary>
            /// H.264(1)-最大フレームレート
            /// </summary>
            public const string H264_1_FRAMERATE = "dh04-0"; // H.264(1)-最大フレームレート。

            /// <summary>
            /// Iフレーム間隔
            /// </summary>
            public const string H264_008_013_IFRAME = "dh05"; // Iフレーム間隔。

            /// <summary>
            /// H.264(1)-Iフレーム間隔 (008-010, 012, 014 only)
            /// </summary>
            public const string H264_1_IFRAME = "dh05-0"; // Iフレーム間隔 (008-010, 012, 014 only)。

            /// <summary>
            /// H.264(2)-有効/無効
            /// </summary>
            public const string H264_2_BIT_BOOL = "dh00-1"; // H.264(2)-有効/無効。

            /// <summary>
            /// H.264(2)-H.264プロファイル
            /// </summary>
            public const string H264_2_LEVEL = "dh01-1"; // H.264(2)-H.264プロファイル。

            /// <summary>
            /// H.264(2)-ビットレート(kbps)
            /// </summary>
            public const string H264_2_BITRATE = "dh02-1"; // H.264(2)-ビットレート(kbps)。

            /// <summary>
            /// H.264(2)-サイズ
            /// </summary>
            public const string H264_2_SIZE = "dh03-1"; // H.264(2)-サイズ。

            /// <summary>
            /// H.264(2)-最大フレームレート
            /// </summary>
            public const string H264_2_FRAMERATE = "dh04-1"; // H.264(2)-最大フレームレート。

            /// <summary>
            /// H.264(2)-Iフレーム間隔
            /// </summary>
            public const string H264_2_IFRAME = "dh05-1"; // H.264(2)-Iフレーム間隔。

            /// <summary>
            /// 動画配信サイズ (008-010, 012, 014 only)
            /// </summary>
            public const string VIDEO_TRANS_SIZE = "dr01"; // 動画配信サイズ (008-010, 012, 014 only)。

            /// <summary>
            /// 画像アップロードサイズ
            /// </summary>
            public const string IMAGE_UPLOAD_SIZE = "dr03"; // 画像アップロードサイズ。

            /// <summary>
            /// H.264数
            /// </summary>
            public const string H264_COUNT = "dh10"; // H.264数。

            /// <summary>
            /// 動画設定構成 1-動画圧縮方式
            /// </summary>
            public const string STREAM1_VIDEO_COMP_METHOD = "dc02-0"; // 動画設定構成 1-動画圧縮方式。

            /// <summary>
            /// 動画設定構成 1-画像サイズ
            /// </summary>
            public const string STREAM1_SIZE = "dc22-0"; // 動画設定構成 1-画像サイズ。

            /// <summary>
            /// 動画設定構成 1-フレームレート
            /// </summary>
            public const string STREAM1_FRAMERATE = "dc06-0"; // 動画設定構成 1-フレームレート。

            /// <summary>
            /// 動画設定構成 1-H.264 プロファイル
            /// </summary>
            public const string STREAM1_PROFILE_H264 = "dc10-0"; // 動画設定構成 1-H.264 プロファイル。

            /// <summary>
            /// 動画設定構成 1-ビットレートコントロール
            /// </summary>
            public const string STREAM1_BITRATE_CONTROL = "dc08-0"; // 動画設定構成 1-ビットレートコントロール。

            /// <summary>
            /// 動画設定構成 1-動画品質
            /// </summary>
            public const string STREAM1_VIDEO_QUALITY = "dc05-0"; // 動画設定構成 1-動画品質。

            /// <summary>
            /// 動画設定構成 1-VBR最大ビットレート(kbps)
            /// </summary>
            public const string STREAM1_TARGET_MAX_BITRATE = "dc09-0"; // 動画設定構成 1-VBR最大ビットレート(kbps)。

            /// <summary>
            /// 動画設定構成 1-Iフレーム間隔
            /// </summary>
            public const string STREAM1_IFRAME = "dc07-0"; // 動画設定構成 1-Iフレーム間隔。

            /// <summary>
            /// 動画設定構成 2-動画圧縮方式
            /// </summary>
            public const string STREAM2_VIDEO_COMP_METHOD = "dc02-1"; // 動画設定構成 2-動画圧縮方式。

            /// <summary>
            /// 動画設定構成 2-画像サイズ
            /// </summary>
            public const string STREAM2_SIZE = "dc22-1"; // 動画設定構成 2-画像サイズ。

            /// <summary>
            /// 動画設定構成 2-フレームレート
            /// </summary>
            public const string STREAM2_FRAMERATE = "dc06-1"; // 動画設定構成 2-フレームレート。

            /// <summary>
            /// 動画設定構成 2-H.264 プロファイル
            /// </summary>
            public const string STREAM2_PROFILE_H264 = "dc10-1"; // 動画設定構成 2-H.264 プロファイル。

            /// <summary>
            /// 動画設定構成 2-ビットレートコントロール
            /// </summary>
            public const string STREAM2_BITRATE_CONTROL = "dc08-1"; // 動画設定構成 2-ビットレートコントロール。

            /// <summary>
            /// 動画設定構成 2-動画品質
            /// </summary>
            public const string STREAM2_VIDEO_QUALITY = "dc05-1"; // 動画設定構成 2-動画品質。

            /// <summary>
            /// 動画設定構成 2-VBR最大ビットレート(kbps)
            /// </summary>
            public const string STREAM2_TARGET_MAX_BITRATE = "dc09-1"; // 動画設定構成 2-VBR最大ビットレート(kbps)。

            /// <summary>
            /// 動画設定構成 2-Iフレーム間隔
            /// </summary>
            public const string STREAM2_IFRAME = "dc07-1"; // 動画設定構成 2-Iフレーム間隔。
            /// <summary>
            /// タイムゾーン
            /// </summary>
            public const string TIMEZONE = "bc00"; // タイムゾーン。

            /// <summary>
            /// 時刻設定
            /// </summary>
            public const string TIMEMETHOD = "bc01"; // 時刻設定。

            /// <summary>
            /// NTPサーバ
            /// </summary>
            public const string NTPSERVER = "bc10"; // NTPサーバ。

            /// <summary>
            /// NTP
            /// </summary>
            public const string NTP = "bc11"; // NTP。

            /// <summary>
            /// 現在時刻
            /// </summary>
            public const string DAYTIME = "bc20"; // 現在時刻。

            /// <summary>
            /// サマータイム 選択肢はOFF ON 日時は東京時間で表現ON Date(yyyyMMdd,HH:mm:ss),Start(yyyyMMdd,HH:mm:ss)End(yyyyMMdd,HH:mm:ss),Time=600
            /// </summary>
            public const string SUMMERTIME = "bc30"; // サマータイム

            /// <summary>
            /// サマータイム国補足情報
            /// </summary>
            public const string TIMECOUNTRY = "bc31"; // サマータイム国補足情報。

            /// <summary>
            /// 国
            /// </summary>
            public const string COUNTRY = "bc34"; // 国。

            /// <summary>
            /// IPv6
            /// </summary>
            public const string IPv6 = "ca20"; // IPv6。

            /// <summary>
            /// DHCPv6
            /// </summary>
            public const string DHCPv6 = "ca46"; // DHCPv6。

            /// <summary>
            /// MPS
            /// </summary>
            public const string MPS = "cf00"; // MPS。

            /// <summary>
            /// 管理者名
            /// </summary>
            public const string ADMINISTRATOR_NAME = "aa00"; // 管理者名。

            /// <summary>
            /// パスワード
            /// </summary>
            public const string PASSWORD = "aa01"; // パスワード。

            /// <summary>
            /// パスワード(確認)
            /// </summary>
            public const string COMFIRM_PASSWORD = "aa02"; // パスワード(確認)。

            /// <summary>
            /// カメラ名
            /// </summary>
            public const string CAMERA_NAME = "db01-0"; // カメラ名。

            /// <summary>
            /// カメラ名一括
            /// </summary>
            public const string CAMERA_NAME_MULTI = "db02-0"; // カメラ名一括。

            /// <summary>
            /// 動画ファイル圧縮形式
            /// </summary>
            public const string GENERALUPLOAD_VIDEOFORMAT = "ja01"; // 動画ファイル圧縮形式。

            /// <summary>
            /// 場所
            /// </summary>
            public const string GENERALUPLOAD_UPLOAD = "ja03"; // 場所。

            /// <summary>
            /// 動作設定
            /// </summary>
            public const string MEMORYCARD_OPERATIONS_OPERATIONSETTINGS = "sd00"; // 動作設定。

            /// <summary>
            /// 動画ファイル圧縮形式-動画ファイル圧縮形式
            /// </summary>
            public const string MEMORYCARD_OPERATIONS_VIDEOFORMAT = "sd01"; // 動画ファイル圧縮形式-動画ファイル圧縮形式。

            /// <summary>
            /// アップロード設定-動画種別
            /// </summary>
            public const string GENERALUPLOAD_VIDEOTYPE = "ja30"; // 動画種別。

            /// <summary>
            /// SDカード設定-動画種別
            /// </summary>
            public const string MEMORYCARD_OPERATIONS_VIDEOTYPE = "sd30"; // SDカード設定-動画種別。
            /// <summary>
            /// 製品サポート言語
            /// </summary>
            public const string DEVICEINFO_SUPPORTED_LANG = "ra11"; // 製品サポート言語。
        }
    }
}
