using System.Runtime.InteropServices;
using Selnevel.CameraMgrProc.Utilities;

namespace Selnevel.CameraMgrProc.Utilities.NetworkCmd
{
    internal static class ArpCmd
    {
        /// <summary>
        /// IPヘルパーのAPIであるSendARP
        /// </summary>
        /// <param name="dstIp">（IPAddress → int32）ターゲットのip</param>
        /// <param name="srcIp">送信元のip</param>
        /// <param name="mac">MACアドレスの格納先</param>
        /// <param name="macLen">MACアドレスの長さ</param>
        /// <returns>結果コード</returns>
        [DllImport("iphlpapi.dll", EntryPoint = "SendARP", ExactSpelling = true)]
        public static extern uint SendARP(int dstIp, int srcIp, byte[] mac, ref int macLen);
    }
}
