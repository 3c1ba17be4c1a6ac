/*
 * Reads two values from the camera's -wvhttp-01-/info.cgi reply: the hardware ID and the SD card
 * mount status. Each method sends its own request, scans the reply line by line up to the first
 * empty line, keeps the value from the last matching line and disconnects in a finally block.
 */
using Selnevel.Common.NetWork;

namespace Selnevel.RecordedVideoUtility.Network.WVHttp
{
    /// <summary>
    /// WVHttp/CameraInformationの処理を行うクラスです。
    /// </summary>
    public class CameraInformation : Common.NetWork.WVHttp.CameraInformation
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="connectionData">接続情報</param>
        public CameraInformation(ConnectionData connectionData)
            : base(connectionData)
        {
        }

        /// <summary>
        /// カメラからHWIDを取得します。
        /// </summary>
        /// <param name="requestSetting">コマンドリクエストの設定</param>
        /// <returns>HWID</returns>
        public string GetHWID(RequestSettings requestSetting = null)
        {
            // 情報の取得
            string hwid = string.Empty;
            try
            {
                if (this.Connect(
                    "-wvhttp-01-/info.cgi",
                    requestSetting ?? new RequestSettings()))
                {
                    string item = string.Empty;
                    // Reading stops at the first empty line; if no line starts with the prefix,
                    // the empty string is returned.
                    while (string.Empty != (item = this.ReadLine()))
                    {
                        //HWIDの応答が取れた場合は
                        if (item.StartsWith("s.hardware.id:="))
                        {
                            hwid = item.Replace("s.hardware.id:=", string.Empty);
                        }
                    }
                }
            }
            finally
            {
                this.Disconnect();
            }

            return hwid;
        }

        /// <summary>
        /// SDカードのマウント状態を取得
        /// </summary>
        /// <param name="requestSetting">コマンドリクエストの設定</param>
        /// <returns>取得した状態</returns>
        public int GetSDCardMountStatus(RequestSettings requestSetting = null)
        {
            // 情報の取得
            int status = 0;

            try
            {
                if (this.Connect(
                    "-wvhttp-01-/info.cgi",
                    requestSetting ?? new RequestSettings()))
                {
                    string item = string.Empty;
                    // Reading stops at the first empty line and the status stays 0 when no line
                    // matches.
                    while (string.Empty != (item = this.ReadLine()))
                    {
                        // SDカードのマウント状態取得成功した場合
                        if (item.StartsWith("f.sd:=") || item.StartsWith("f.sd=="))
                        {
                            // Both accepted prefixes, "f.sd:=" and "f.sd==", are six characters
                            // long, so removing six characters works for either; "f.sd:=2" yields
                            // 2.
                            status = int.Parse(item.Remove(0, "f.sd:=".Length));
                        }
                    }
                }
            }
            finally
            {
                this.Disconnect();
            }

            return status;
        }
    }
}
