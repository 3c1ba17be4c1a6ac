/*
 * Holds an inclusive IPv4 range as start and end addresses, an address count and a validity flag.
 * The range is built from explicit bounds or from a gateway and mask, and two ranges can be
 * intersected with &. IPRangeIterator walks an IPRange one address at a time with
 * IPCalc.NextIPAddress. It skips addresses whose last octet is 0 or 255 and the network and
 * broadcast addresses of the given mask. It finishes on a shared sentinel address that HasCurrent
 * compares by reference.
 */
using System.Net;
using Selnevel.CameraMgrProc.Utilities.Net;

namespace Selnevel.CameraMgrProc.Utilities.CheckData
{
    /// <summary>
    /// IPアドレス範囲クラス
    /// </summary>
    public class IPRange
    {
        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public IPRange()
        {
            // A new range starts in the invalid, empty state that Reset defines.
            this.Reset();
        }

        /// <summary>
        /// リセット
        /// </summary>
        private void Reset()
        {
            // Both Initialize methods call this first, so a failed call leaves the range invalid
            // instead of keeping the old bounds.
            this.StartIP = null;
            this.EndIP = null;
            this.Counter = 0;
            this.IsValid = false;
        }

        /// <summary>
        /// IPアドレス開始終了アドレスで初期化
        /// </summary>
        /// <param name="start">IPアドレス範囲開始アドレス</param>
        /// <param name="end">IPアドレス範囲終了アドレス</param>
        /// <returns>成功/失敗</returns>
        public bool InitializeByRange(IPAddress start, IPAddress end)
        {
            Reset();
            // A start above the end fails and leaves the reset state; equal bounds are allowed and
            // give a Counter of 1.
            if (IPCalc.IsGreater(start, end))
            {
                return false;
            }
            this.StartIP = start;
            this.EndIP = end;
            this.Counter = IPCalc.DistanceCount(EndIP, StartIP);
            this.IsValid = true;
            return true;
        }

        /// <summary>
        /// ゲートウェイアドレスとマスクアドレスでIPアドレス開始終了アドレス範囲計算
        /// </summary>
        /// <param name="maskIP">サブネットマスクのアドレス</param>
        /// <param name="gatewayIP">ゲートウェイのアドレス</param>
        /// <returns>成功/失敗</returns>
        public bool InitializeByMaskGateway(IPAddress maskIP, IPAddress gatewayIP)
        {
            Reset();
            byte[] maskBytes = maskIP.GetAddressBytes();
            byte[] gatewayBytes = gatewayIP.GetAddressBytes();
            byte[] startBytes = new byte[gatewayBytes.Length];
            byte[] endBytes = new byte[gatewayBytes.Length];
            for (int idx = 0; idx < gatewayBytes.Length; ++idx)
            {
                startBytes[idx] = (byte)(gatewayBytes[idx] & maskBytes[idx]);   // ネットワークアドレス算出
                endBytes[idx] = (byte)(gatewayBytes[idx] | ~maskBytes[idx]);    // ブロードキャストアドレス算出

            }
            
            return InitializeByRange(new IPAddress(startBytes), new IPAddress(endBytes));
        }

        /// <summary>
        /// IPアドレス範囲が妥当かどうか
        /// </summary>
        public bool IsValid { get; private set; }

        /// <summary>
        /// IPアドレス数
        /// </summary>
        public long Counter { get; private set; }

        /// <summary>
        /// IPアドレス範囲開始アドレス
        /// </summary>
        public IPAddress StartIP { get; private set; }

        /// <summary>
        /// IPアドレス範囲終了アドレス
        /// </summary>
        public IPAddress EndIP { get; private set; }

        /// <summary>
        /// IPアドレス範囲の共通部分
        /// </summary>
        public static IPRange operator &(IPRange lhs, IPRange rhs)
        {
            // Both operands need non-null bounds, which only a successful Initialize call sets.
            // Ranges that do not overlap return the shared InvalidIPRange instance.
            if (IPCalc.IsLess(lhs.EndIP, rhs.StartIP))
            {
                // 代入先開始終了アドレス より代入元開始アドレスが大きい
                return IPRange.InvalidIPRange;
            }
            if (IPCalc.IsLess(rhs.EndIP, lhs.StartIP))
            {
                // 代入先開始終了アドレス より代入元終了アドレスが小さい
                return IPRange.InvalidIPRange;
            }
            /////////////////////////////////////
            // 開始IPアドレス 算出
            IPAddress startIP = lhs.StartIP;
            if (IPCalc.IsLess(lhs.StartIP, rhs.StartIP))
            {
                startIP = rhs.StartIP;
            }

            // 終了IPアドレス 算出
            IPAddress endIP = lhs.EndIP;
            if (IPCalc.IsGreater(lhs.EndIP, rhs.EndIP))
            {
                endIP = rhs.EndIP;
            }

            IPRange result = new IPRange();
            result.InitializeByRange(startIP, endIP);
            return result;
        }

        /// <summary>
        /// A single shared instance in the reset state, returned for every pair of ranges that do
        /// not overlap.
        /// </summary>
        public static readonly IPRange InvalidIPRange = new IPRange();
    }

    /// <summary>
    /// IPアドレス範囲アドレスぃテレータクラス
    /// </summary>
    public class IPRangeIterator
    {
        /// <summary>
        /// A null mask turns off the network and broadcast test, leaving only the last-octet test.
        /// If the start address would be skipped, Increment moves to the first acceptable address
        /// or to EndIPAddress.
        /// </summary>
        public IPRangeIterator(IPRange ipRange, IPAddress subnetMask)
        {
            _ipRange = ipRange;
            _subnetMask = subnetMask;
            this.CurrentIPAddress = ipRange.StartIP;

            if( CheckIPAddress.IsFourthOctet0or255(this.CurrentIPAddress) || CheckIPAddress.IsNetworkOrBroadcastAddress(this.CurrentIPAddress, _subnetMask) )
            {
                 Increment();
            }
        }

        /// <summary>
        /// IPアドレス範囲を繰りかえすごとに得られるIPアドレス
        /// </summary>
        public IPAddress CurrentIPAddress { get; private set; }
        /// <summary>
        /// 端値チェック
        /// </summary>
        /// <returns>範囲終了から先に到達していなければ true</returns>
        public bool HasCurrent()
        {
            return !object.ReferenceEquals(this.CurrentIPAddress, EndIPAddress);
        }
        /// <summary>
        /// 次値繰りかえし
        /// </summary>
        public void Increment()
        {
            while (IPCalc.IsLess(this.CurrentIPAddress, _ipRange.EndIP))
            {
                this.CurrentIPAddress = IPCalc.NextIPAddress(this.CurrentIPAddress);

                if ( !CheckIPAddress.IsFourthOctet0or255(this.CurrentIPAddress) && !CheckIPAddress.IsNetworkOrBroadcastAddress(this.CurrentIPAddress, _subnetMask))
                {
                    return;
                }
            }
            this.CurrentIPAddress = EndIPAddress;
        }
        /// <summary>
        /// 終端値
        /// </summary>
        public static readonly IPAddress EndIPAddress = IPAddress.Parse("255.255.255.255");

        /// <summary>
        /// Kept for Increment, which reads the end bound and the mask again on every step.
        /// </summary>
        private IPRange _ipRange;
        private IPAddress _subnetMask;
    }
}
