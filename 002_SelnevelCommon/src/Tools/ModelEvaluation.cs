/*
 * Matches a camera against HardwareList. It asks the CameraInformation for the last values of the
 * hardware name and hardware ID parameters. It then returns the list entry equal to the ID or,
 * failing that, to the name, ignoring case. An empty string means a null camera, an empty list or
 * no match.
 */
using Selnevel.Common.NetWork.WVHttp;
using System;
using System.Collections.Generic;

namespace Selnevel.Common.Tools
{
    public class ModelEvaluation
    {
        public List<string> HardwareList { get; set; }
        /// <summary>
        /// Member order must match cameraInfoParameters, because the result index is cast to this
        /// enum.
        /// </summary>
        private enum CameraInfoParameter
        {
            Hardware,
            HWID
        }
        private String[] cameraInfoParameters =     { "s.hardware", "s.hardware.id" };
        private System.Type[] cameraInfoParametersType = { typeof(String), typeof(String) };
        public string CheckModel(CameraInformation cameraInfo)
        {
            // 初期化
            if (cameraInfo == null)
            {
                return string.Empty;
            }

            // カメラからハードウェア情報を取得する。
            CameraInformation.CameraOperator[] operatorType;
            // The returned array follows the order of cameraInfoParameters; a null slot leaves
            // that value empty.
            Object[] cameraInfomation = cameraInfo.GetLastCameraInformationArray(this.cameraInfoParameters, this.cameraInfoParametersType, out operatorType);
            string hardware = string.Empty;
            string hwid = string.Empty;
            for (int i = 0; i < cameraInfomation.Length; i++)
            {
                if (cameraInfomation[i] != null)
                {
                    switch ((CameraInfoParameter)i)
                    {
                        case CameraInfoParameter.Hardware:
                            hardware = (string)cameraInfomation[i];
                            break;
                        case CameraInfoParameter.HWID:
                            hwid = (string)cameraInfomation[i];
                            break;
                    }
                }
            }

            if (this.HardwareList != null && this.HardwareList.Count > 0)
            {
                // HardwareID照合
                string model = string.Empty;
                if (!string.IsNullOrEmpty(hwid))
                {
                    // The result is the list's own entry with its own casing. Find yields null
                    // when nothing matches, which IsNullOrEmpty handles.
                    model = this.HardwareList.Find(x => x.Equals(hwid, StringComparison.OrdinalIgnoreCase));
                    if (!string.IsNullOrEmpty(model)) return model;
                }

                // ハードウェア名照合
                model = string.Empty;
                if (!string.IsNullOrEmpty(hardware))
                {
                    // The hardware name is the fallback when the ID is missing or not listed.
                    model = this.HardwareList.Find(x => x.Equals(hardware, StringComparison.OrdinalIgnoreCase));
                    if (!string.IsNullOrEmpty(model)) return model;
                }
            }
            return string.Empty;
        }

    }
}
