/*
 * Carries the values for one camera control request as plain settable properties, grouped by
 * feature: exposure, white balance, shading, defog, ICE, focus, pan, tilt, zoom, day/night and
 * output. It also declares the enums those properties use. No property is validated. Instead, the
 * constructor puts almost every field into a "not specified" marker state: none (-1) for mode
 * enums, -1 for most numbers, int.MinValue for brightness and the Result positions, and empty
 * strings for text. Code reading an instance can therefore tell which values a caller set by
 * comparing them against these markers.
 */
using System.Security.Cryptography.X509Certificates;

/// <summary>ControlCameraParameterクラスの実装が含まれています。</summary>

namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// カメラ制御操作の実行時のパラメータ用データ構造です。
    /// HTTP ProtocolのControlCameraOperateクラスで使用します。
    /// <seealso cref="ControlCameraOperate"/>
    ///</summary>
    public class ControlCameraParameter
    {
        /// <summary>露出制御モードを記述</summary>
        public enum ExposureMode
        {
            /// <summary>
            /// none = -1 is the "not specified" marker set by the constructor. The selectable modes
            /// start at 0.
            /// </summary>
            none = -1,
            auto = 0,
            flickerfree = 1,
            tv = 2,
            manual = 3
        }
        /// <summary>測光モードを記述</summary>
        public enum PhotometryMode
        {
            /// <summary>
            /// Same pattern: none marks an unset photometry mode, and the real modes run from 0 to
            /// 2.
            /// </summary>
            none = -1,
            center = 0,
            average = 1,
            spot = 2
        }
        /// <summary>ホワイトバランスモードを記述</summary>
        public enum WhiteBalanceMode
        {
            /// <summary>
            /// After the none marker, the remaining nine values run from 0 (auto) to 8 (one_shot).
            /// </summary>
            none = -1,
            auto = 0,
            manual = 1,
            fluorescent_l = 2,
            fluorescent_h = 3,
            fluorescent_w = 4,
            sodium = 5,
            halogen = 6,
            mercury = 7,
            one_shot = 8
        }
        /// <summary>シェーディング補正モードを記述</summary>
        public enum ShadeCorrectionMode
        {
            /// <summary>
            /// ShadeCorrectionMode and DefogMode share one layout: none, then auto, on and off as
            /// 0, 1 and 2.
            /// </summary>
            none = -1,
            auto = 0,
            on = 1,
            off = 2
        }
        /// <summary>デフォグモードを記述</summary>
        public enum DefogMode
        {
            none = -1,
            auto = 0,
            on = 1,
            off = 2
        }
        /// <summary>フォーカス制御モードを記述</summary>
        public enum FocusMode
        {
            /// <summary>
            /// Besides modes, this enum holds focus actions (stop, near, far), numbered 4 to 6.
            /// </summary>
            none = -1,
            auto = 0,
            manual = 1,
            infinity = 2,
            one_shot = 3,
            stop = 4,
            near = 5,
            far = 6
        }
        /// <summary>パン・チルトの動作モードを記述</summary>
        public enum PanTiltSpeedMode
        {
            /// <summary>
            /// auto1 is 0 and auto2 is 2, with manual between them.
            /// </summary>
            none = -1,
            auto1 = 0,
            manual = 1,
            auto2 = 2
        }
        /// <summary>パンの動作方向リストを記述</summary>
        public enum DirectionPanList
        { 
            /// <summary>
            /// The direction enums have no none member, so their default value is the first
            /// direction (right, up, Tele), not stop.
            /// </summary>
            right = 0,
            left = 1,
            stop = 2
        }
        /// <summary>チルトの動作方向リストを記述</summary>
        public enum DirectionTiltList
        { 
            up = 0,
            down = 1,
            stop = 2
        }
        /// <summary>ズームの動作方向リストを記述</summary>
        public enum DirectionZoomList
        { 
            /// <summary>
            /// These members are capitalised, unlike the pan and tilt lists, but follow the same 0,
            /// 1, 2 order, ending in Stop.
            /// </summary>
            Tele = 0,
            Wide = 1,
            Stop = 2
        }
        /// <summary>オン/オフを記述</summary>
        public enum OnOff
        {
            /// <summary>
            /// on is 0 and off is 1, the reverse of reading 1 as true, so compare by name rather
            /// than treating the value as a flag.
            /// </summary>
            none = -1,
            on = 0,//オン
            off = 1 //オフ
        }
        /// <summary>DAY/NIGHT切換モードを記述</summary>
        public enum DayNightChangeMode
        {
            /// <summary>
            /// Only manual (0) and auto1 (1) follow the none marker.
            /// </summary>
            none = -1,
            manual = 0,
            auto1 = 1
        }
        /// <summary>ICE(Intelligent Contrast Enhancer：電子的なコントラスト補正機能)</summary>
        public enum ISType
        {
            /// <summary>
            /// off is 0, and the two on levels are 1 and 2.
            /// </summary>
            none = -1,
            off = 0,
            on1 = 1,
            on2 = 2
        }

        /// <summary>カメラ設定を操作するセッションIDを記述</summary>
        public string SessionID       { get; set; }
        /// <summary>カメラ番号を記述</summary>
        public int CameraNumber       { get; set; }
        /// <summary>W番号を記述</summary>
        public int WNumber            { get; set; }
        /// <summary>切換先のカメラ番号を記述</summary>
        public int ChangeCameraNumber { get; set; }
        /// <summary>優先度を記述</summary>
        public int Priority           { get; set; }

        #region 露出
        /// <summary>
        /// 露出制御モードを記述
        /// </summary>
        public ExposureMode Exposure { get; set; }
        /// <summary>
        /// 旧オートアイリス相当ゲイン制御スローオートモード指定値取得・設定
        /// </summary>
        public int AEAutoSS { get; set; }
        /// <summary>旧オートアイリス相当ゲイン制御SSモード指定値取得・設定</summary>
        public int AESS { get; set; }
        /// <summary>輝度を記述</summary>
        public int AEBrightness { get; set; }
        /// <summary>測光モードを記述</summary>
        public PhotometryMode AEPhotometry { get; set; }

        /// <summary>固定シャッタ値設定・取得(マニュアル露出時)</summary>
        public int MESS { get; set; }
        /// <summary>固定アイリス値設定・取得(マニュアル露出時)</summary>
        public int MEIris { get; set; }
        /// <summary>固定ゲイン値設定・取得(マニュアル露出時)</summary>
        public int MEGain { get; set; }
        #endregion

        #region ホワイトバランス
        /// <summary>ホワイトバランスモードを記述</summary>
        public WhiteBalanceMode WhiteBlance { get; set; }
        /// <summary>固定ホワイトバランス(Rゲイン)設定・取得(マニュアルホワイトバランス時)</summary>
        public int WhiteBlanceRGain { get; set; }
        /// <summary>固定ホワイトバランス(Bゲイン)設定・取得(マニュアルホワイトバランス時)</summary>
        public int WhiteBlanceBGain { get; set; }
        #endregion

        #region シェーディング補正
        /// <summary>シェーディング補正モードを記述</summary>
        public ShadeCorrectionMode Shade { get; set; }
        /// <summary>シェーディング補正強度を記述</summary>
        public int ShadeParam { get; set; }
        #endregion

        #region デフォグ
        /// <summary>デフォグモードを記述</summary>
        public DefogMode Defog { get; set; }
        /// <summary>デフォグレベルを記述</summary>
        public int DefogParam { get; set; }
        #endregion

        #region ICE
        /// <summary>ICE機能強度を記述</summary>
        public ISType IS { get; set; }
        #endregion

        #region ピント補正
        /// <summary>ピント補正モードを記述</summary>
        public FocusMode Focus { get; set; }
        /// <summary>ピント補正値を記述</summary>
        public int FocusValue { get; set; }
        #endregion
        #region パン
        /// <summary>パン制御動作有無を記述</summary>
        public string Pan { get; set; }
        /// <summary>パン動作の速度を記述</summary>
        public int PanSpeed { get; set; }
        /// <summary>パン動作の速度(角度に比例しない/位置動作)を記述</summary>
        public int PanSpeedPosition { get; set; }
        /// <summary>パン動作の速度(角度に比例する/位置動作)を記述</summary>
        public int PanSpeedPositionProportionalToAngle { get; set; }
        /// <summary>パン動作の速度モード(位置動作)を記述</summary>
        public PanTiltSpeedMode PanSpeedModePosition { get; set; }
        /// <summary>パン動作の速度(方向動作)を記述</summary>
        public int PanSpeedDirection { get; set; }
        /// <summary>パン動作の速度(角度に比例する/方向動作)を記述</summary>
        public int PanSpeedDirectionProportionalToAngle { get; set; }
        /// <summary>パン動作の速度モード(方向動作)を記述</summary>
        public PanTiltSpeedMode PanSpeedModeDirection { get; set; }
        /// <summary>パンの移動位置を記述する数値</summary>
        public int ResultPan { get; set; }
        /// <summary>パンの移動位置を記述する文字列</summary>
        public string ResultPanString { get; set; }
        #endregion
        #region チルト
        /// <summary>チルト制御動作有無を記述</summary>
        public string Tilt { get; set; }
        /// <summary>チルト動作の速度を記述</summary>
        public int TiltSpeed { get; set; }
        /// <summary>チルト動作の速度(角度に比例しない/位置動作)を記述</summary>
        public int TiltSpeedPosition { get; set; }
        /// <summary>チルト動作の速度(角度に比例する/位置動作)を記述</summary>
        public int TiltSpeedPositionProportionalToAngle { get; set; }
        /// <summary>チルト動作の速度モード(位置動作)を記述</summary>
        public PanTiltSpeedMode TiltSpeedModePosition { get; set; }
        /// <summary>チルト動作の速度(方向動作)を記述</summary>
        public int TiltSpeedDirection { get; set; }
        /// <summary>チルト動作の速度(角度に比例する/方向動作)を記述</summary>
        public int TiltSpeedDirectionProportionalToAngle { get; set; }
        /// <summary>チルト動作の速度モード(方向動作)を記述</summary>
        public PanTiltSpeedMode TiltSpeedModeDirection { get; set; }
        /// <summary>チルトの移動位置を記述する数値</summary>
        public int ResultTilt { get; set; }
        /// <summary>チルトの移動位置を記述する文字列</summary>
        public string ResultTiltString { get; set; }
        #endregion
        #region ズーム
        /// <summary>ズーム制御動作有無を記述</summary>
        public string Zoom { get; set; }
        /// <summary>ズーム速度を記述</summary>
        public int ZoomSpeed { get; set; }
        /// <summary>ズーム速度(位置動作)を記述</summary>
        public int ZoomSpeedPosition { get; set; }
        /// <summary>ズーム速度(方向動作)を記述</summary>
        public int ZoomSpeedDirection { get; set; }
        /// <summary>ズームの倍率を記述する数値</summary>
        public int ResultZoom { get; set; }
        /// <summary>ズームの倍率を記述する文字列</summary>
        public string ResultZoomString { get; set; }
        #endregion

        #region DAY/NIGHT機能
        /// <summary>DAY/NIGHT機能のオン/オフを記述</summary>
        public OnOff DayNight { get; set; }
        /// <summary>DAY/NIGHT切換モードを記述</summary>
        public DayNightChangeMode DayNightChange { get; set; }
        /// <summary>
        /// 白黒切換時のIRライトのオン/オフを記述
        /// </summary>
        public OnOff DayNightIRLight { get; set; }
        /// <summary>
        /// IRライトのパラメータを記述
        /// </summary>
        public int IRLightParam { get; set; }
        #endregion

        #region ノイズリダクション
        /// <summary>
        /// Starts at -1, the same "not specified" marker as most numeric settings.
        /// </summary>
        public int NoiseReduction { get; set; }
        #endregion

        #region 絞り補正
        public int ApertureCompensation { get; set; }
        #endregion

        #region 彩度
        public int Saturation { get; set; }
        #endregion

        #region 視野制限
        /// <summary>
        /// Uses the shared OnOff enum and starts at none, so leaving it unset differs from asking
        /// for on (0) or off (1).
        /// </summary>
        public OnOff ViewRestriction { get; set; }
        #endregion

        #region 出力操作
        /// <summary>
        /// Starts at none. OutputDeviceNumber and RMeta start at 0 instead of -1.
        /// </summary>
        public OnOff OutputDeviceControl { get; set; }
        public int OutputDeviceNumber { get; set; }
        public int RMeta { get; set; }
        #endregion

        #region リストア機能
        /// <summary>リストア機能で使用します</summary>
        public int RRestart { get; set; }
        #endregion

        /// <summary>カメラ設定クラスのデフォルトコンストラクタです。</summary>
        public ControlCameraParameter()
        {
            // 必須属性項目の初期化
            SessionID = string.Empty;
            // The camera, W and target camera numbers start at 0 rather than the -1 marker, so for
            // these fields 0 is the default.
            CameraNumber = 0;
            WNumber = 0;
            ChangeCameraNumber = 0;
            // Priority uses -1 as "not specified".
            Priority = -1;
            Exposure = ExposureMode.none;
            AEAutoSS = -1;
            AESS = -1;
            // AEBrightness uses int.MinValue as its unset marker, so -1 and other negative numbers
            // remain ordinary values for it.
            AEBrightness = int.MinValue;
            AEPhotometry = PhotometryMode.none;
            MESS = -1;
            MEIris = -1;
            MEGain = -1;
            WhiteBlance = WhiteBalanceMode.none;
            WhiteBlanceRGain = -1;
            WhiteBlanceBGain = -1;
            Shade = ShadeCorrectionMode.none;
            ShadeParam = -1;
            Defog = DefogMode.none;
            DefogParam = -1;
            Focus = FocusMode.none;
            FocusValue = -1;
            // The pan, tilt and zoom action strings start empty, which is their "not specified"
            // state.
            Pan = string.Empty;
            PanSpeed = -1;
            PanSpeedPosition = -1;
            PanSpeedPositionProportionalToAngle = -1;
            PanSpeedModePosition = PanTiltSpeedMode.none;
            PanSpeedDirection = -1;
            PanSpeedDirectionProportionalToAngle = -1;
            PanSpeedModeDirection = PanTiltSpeedMode.none;
            Tilt = string.Empty;
            TiltSpeed = -1;
            TiltSpeedPosition = -1;
            TiltSpeedPositionProportionalToAngle = -1;
            TiltSpeedModePosition = PanTiltSpeedMode.none;
            TiltSpeedDirection = -1;
            TiltSpeedDirectionProportionalToAngle = -1;
            TiltSpeedModeDirection = PanTiltSpeedMode.none;
            Zoom = string.Empty;
            ZoomSpeed = -1;
            ZoomSpeedPosition = -1;
            ZoomSpeedDirection = -1;
            // The numeric Result positions also use int.MinValue, while their string forms start
            // empty.
            ResultPan = int.MinValue;
            ResultPanString = string.Empty;
            ResultTilt = int.MinValue;
            ResultTiltString = string.Empty;
            ResultZoom = int.MinValue;
            ResultZoomString = string.Empty;
            DayNight = OnOff.none;
            DayNightChange = DayNightChangeMode.none;
            DayNightIRLight = OnOff.none;
            IRLightParam = -1;
            // IS starts at none, not off (0).
            IS = ISType.none;
            NoiseReduction = -1;
            ApertureCompensation = -1;
            Saturation = -1;
            ViewRestriction = OnOff.none;
            OutputDeviceControl = OnOff.none;
            // The output device number, RMeta and RRestart start at 0.
            OutputDeviceNumber = 0;
            RMeta = 0;
            RRestart = 0;
            // Preset is declared after the constructor, but as an auto-property it can be set
            // here, and it starts at -1.
            Preset = -1;
        }
        /// <summary>プリセット名変更で使うパラメータ</summary>
        public int Preset { get; set; }
    }
}
