/*
 * Extends the camera control parameters with values for day/night option commands. These are the
 * option slot number, the command to run, and a separate set of exposure values for that slot.
 */
using System.Net.Security;

/// <summary>DAY/NIGHT機能用カメラ制御操作の実行時のパラメータ用データ構造です。</summary>
namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// Inherits every ControlCameraParameter property and default, including the AE and ME exposure
    /// fields, alongside its own AutoSS, Brightness, Photometry, SS, Iris and Gain.
    /// </summary>
    public class OperateDayNightCameraControlParameter : ControlCameraParameter
    {
        /// <summary>DAY/NIGHT機能用カメラ制御操作で使用するコマンドの種類を記述するパラメータ</summary>
        public enum CommandList
        {
            /// <summary>現在有効になっているカメラ制御の設定値を、第1オプションのカメラ制御設定登録領域に登録します</summary>
            save1 = 0,
            /// <summary>現在有効になっているカメラ制御の設定値を、第2オプションのカメラ制御設定登録領域に登録します</summary>
            save2 = 1, 
            /// <summary>第1、第2オプションの各カメラ制御設定登録領域に登録されているカメラ制御の設定値を返却します</summary>
            show = 2, 
            /// <summary>第1、第2オプションの各カメラ制御設定登録領域に登録されているカメラ制御の設定値を削除します</summary>
            clear = 3, 
            /// <summary>第1、第2オプションの各カメラ制御設定登録領域に登録されているカメラ制御の設定値に基づき、DAY/NIGHT機能のオン/オフが設定します</summary>
            apply = 4
        }

        /// <summary>DAY/NIGHT機能オプション番号を記述</summary>
        public int ParamNum { get; set; }
        /// <summary>DAY/NIGHT機能用カメラ制御操作で使用するコマンドの種類を記述</summary>
        public CommandList Command { get; set; }
        /// <summary>旧オートアイリス相当ゲイン制御スローオートモード指定値取得・設定</summary>
        public int AutoSS { get; set; }
        /// <summary>輝度を記述</summary>
        public int Brightness { get; set; }
        /// <summary>測光モードを記述</summary>
        public PhotometryMode Photometry { get; set; }

        /// <summary>固定シャッタ値設定・取得(マニュアル露出時)</summary>
        public int SS { get; set; }
        /// <summary>固定アイリス値設定・取得(マニュアル露出時)</summary>
        public int Iris { get; set; }
        /// <summary>固定ゲイン値設定・取得(マニュアル露出時)</summary>
        public int Gain { get; set; }

        public OperateDayNightCameraControlParameter()
        {
            // Defaults to option 1 and save1 (0), so an instance left as constructed describes
            // saving the current settings to the first option area.
            ParamNum = 1;
            Command = CommandList.save1;
            AutoSS = -1;
            // Follows the base class markers: -1 for unset numbers, int.MinValue for brightness,
            // and none for the photometry mode.
            Brightness = int.MinValue;
            Photometry = PhotometryMode.none;
            SS = -1;
            Iris = -1;
            Gain = -1;
        }
    }
}
