/*
 * Holds the diagnostic values read from the camera as ints that start at int.MinValue, meaning
 * "not received", plus a temperature converted to degrees Celsius.
 */
using System.Security.Cryptography.X509Certificates;

/// <summary>ControlDiagnoseParameterクラスの実装が含まれています。</summary>
namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// カメラ機能診断のパラメータ用データ構造です。
    /// HTTP ProtocolのControlDiagnoseクラスで使用します。
    /// <seealso cref="ControlDiagnose"/>
    /// </summary>
    public class ControlDiagnoseParameter
    {
        #region カメラ機能診断のパラメータ用プロパティ

        /// <summary>内部温度を記述します。</summary>
        public int Temperature { get; set; }
        /// <summary>内部温度(℃単位)を記述します。</summary>
        public int TemperatureDegreeCelsius
        {
            get
            {
                // The int.MinValue marker passes through unchanged, so "not received" is still
                // recognisable after conversion.
                if (Temperature != int.MinValue)
                {
                    // Subtracts 273 from the raw value, so a reading of 300 gives 27.
                    return Temperature - 273;
                }
                else
                {
                    return int.MinValue;
                }
            }
        }
        /// <summary>カメラ時刻を記述します。</summary>
        public int CameraTime { get; set; }
        /// <summary>設置台時刻を記述します。</summary>
        public int PlatformTime { get; set; }
        /// <summary>パン方向の回転回数を記述します。</summary>
        public int PanCount { get; set; }
        /// <summary>チルト方向の回転回数を記述します。</summary>
        public int TiltCount { get; set; }

        #endregion

        #region 必須属性項目の初期化

        /// <summary>カメラ機能診断パラメータクラスのデフォルトコンストラクタです。</summary>
        public ControlDiagnoseParameter()
        {
            // [Point]必須属性項目の初期化処理
            Temperature = int.MinValue;
            // ControlDiagnose overwrites only the fields whose keys appear in the response.
            CameraTime = int.MinValue;
            PlatformTime = int.MinValue;
            PanCount = int.MinValue;
            TiltCount = int.MinValue;
        }

        #endregion
    }
}
