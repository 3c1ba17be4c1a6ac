/*
 * Compares, counts and steps IPv4 addresses by working on their byte arrays, with the first byte
 * as most significant. IsLess and IsEqual are the two primitives; every other comparison negates
 * or combines them. DistanceCount gives an inclusive address count, and NextIPAddress gives the
 * following address with carry. IsInRange uses the CheckIPAddress shape tests to decide whether an
 * input text covers no more addresses than a given limit.
 */
using System;
using System.Net;

namespace Selnevel.CameraMgrProc.Utilities.CheckData
{
    /// <summary>
    /// IPアドレス計算クラス
    /// </summary>
    public static class IPCalc
    {
        /// <summary>
        /// 同値チェック
        /// </summary>
        /// <param name="lhs">比較アドレス(左)</param>
        /// <param name="rhs">比較アドレス(右)</param>
        /// <returns>等しければ true</returns>
        public static bool IsEqual(IPAddress lhs, IPAddress rhs)
        {
            byte[] lhsAddressBytes = lhs.GetAddressBytes();
            byte[] rhsAddressBytes = rhs.GetAddressBytes();
            // Bytes are compared over the length of lhs only, so both addresses are expected to
            // have the same length.
            for (int idx = 0; idx < lhsAddressBytes.Length; ++idx)
            {
                if (lhsAddressBytes[idx] != rhsAddressBytes[idx])
                    return false;
            }
            return true;
        }
        /// <summary>
        /// 不等値チェック
        /// </summary>
        /// <param name="lhs">比較アドレス(左)</param>
        /// <param name="rhs">比較アドレス(右)</param>
        /// <returns>異なれば true</returns>
        public static bool IsNotEqual(IPAddress lhs, IPAddress rhs)
        {
            return !IPCalc.IsEqual(lhs, rhs);
        }
        /// <summary>
        /// 小なりチェック
        /// </summary>
        /// <param name="lhs">比較アドレス(左)</param>
        /// <param name="rhs">比較アドレス(右)</param>
        /// <returns>左値が小さければ true</returns>
        public static bool IsLess(IPAddress lhs, IPAddress rhs)
        {
            byte[] lhsAddressBytes = lhs.GetAddressBytes();
            byte[] rhsAddressBytes = rhs.GetAddressBytes();
            for (int idx = 0; idx < lhsAddressBytes.Length; ++idx)
            {
                if (lhsAddressBytes[idx] < rhsAddressBytes[idx])
                    return true;
                if (lhsAddressBytes[idx] > rhsAddressBytes[idx])
                    return false;
            }
            return false;
        }
        /// <summary>
        /// 大なりイコールチェック
        /// </summary>
        /// <param name="lhs">比較アドレス(左)</param>
        /// <param name="rhs">比較アドレス(右)</param>
        /// <returns>左値が小さければ false</returns>
        public static bool IsGreaterOrEqual(IPAddress lhs, IPAddress rhs)
        {
            // Equal addresses count as greater or equal, because only a strictly smaller lhs gives
            // false.
            return !IsLess(lhs, rhs);
        }
        /// <summary>
        /// 小なりイコールチェック
        /// </summary>
        /// <param name="lhs">比較アドレス(左)</param>
        /// <param name="rhs">比較アドレス(右)</param>
        /// <returns>左値が小さいか等しければ true</returns>
        public static bool IsLessOrEqual(IPAddress lhs, IPAddress rhs)
        {
            if (IsLess(lhs, rhs))
                return true;
            if (IsEqual(lhs, rhs))
                return true;
            return false;
        }
        /// <summary>
        /// 大なりチェック
        /// </summary>
        /// <param name="lhs">比較アドレス(左)</param>
        /// <param name="rhs">比較アドレス(右)</param>
        /// <returns>左値が小さいか等しければ false</returns>
        public static bool IsGreater(IPAddress lhs, IPAddress rhs)
        {
            return !IsLessOrEqual(lhs, rhs);
        }
        /// <summary>
        /// 距離(IPアドレス数)取得
        /// </summary>
        /// <param name="lhs">終端側IPアドレス</param>
        /// <param name="rhs">接頭側IPアドレス</param>
        /// <returns>IP距離(IPアドレス数)</returns>
        public static long DistanceCount(IPAddress lhs, IPAddress rhs)
        {
            byte[] lhsAddressBytes = lhs.GetAddressBytes();
            byte[] rhsAddressBytes = rhs.GetAddressBytes();
            int bytesLength = lhsAddressBytes.Length;
            // The bytes are widened to int so that a byte can reach 256 or more after a borrow,
            // and a higher byte can drop below 0.
            int[] lhsIntegerAddress = new int[bytesLength];
            int[] rhsIntegerAddress = new int[bytesLength];
            for (int cnt = 0; cnt < bytesLength; ++cnt)
            {
                lhsIntegerAddress[cnt] = System.Convert.ToInt32(lhsAddressBytes[cnt]);
                rhsIntegerAddress[cnt] = System.Convert.ToInt32(rhsAddressBytes[cnt]);
            }
            long distanceCount = 1;
            for (int cnt = 0; cnt < bytesLength; ++cnt)
            {
                int addressBytesIdx = bytesLength - cnt;
                int lhsBytesAddress = lhsIntegerAddress[addressBytesIdx - 1];
                int rhsBytesAddress = rhsIntegerAddress[addressBytesIdx - 1];
                if (lhsBytesAddress < rhsBytesAddress)
                {
                    lhsBytesAddress += 256;
                    lhsIntegerAddress[addressBytesIdx - 1 - 1] -= 1;
                }
                // Math.Pow(256, cnt) weights each byte by its place, up to 16777216 for the first
                // byte; the long factor keeps the product out of int range limits.
                distanceCount += (lhsBytesAddress - rhsBytesAddress) * (long)(Math.Pow(256, cnt));
            }
            return distanceCount;
        }
        /// <summary>
        /// IPアドレス次値
        /// </summary>
        /// <param name="currentIPAddress">IPアドレス現在値</param>
        /// <returns>IPアドレス次値</returns>
        public static IPAddress NextIPAddress(IPAddress currentIPAddress)
        {
            byte[] bytes = currentIPAddress.GetAddressBytes();
            int bytesLength = bytes.Length;
            // ↓Octetの終わりから順に参照
            for (int cnt = 0; cnt < bytesLength; ++cnt)
            {
                int bytesIdx = bytesLength - cnt;
                int currentIPAddressByte = bytes[bytesIdx - 1];
                currentIPAddressByte += 1;
                if (currentIPAddressByte < 256)
                {
                    bytes[bytesIdx - 1] = (byte)currentIPAddressByte;
                    return new IPAddress(bytes);
                }
                else // = 256 繰り上がりが発生
                {
                    if (bytesIdx > 1)
                    {
                        bytes[bytesIdx - 1] = 0;
                    }
                    else
                    {
                        return currentIPAddress;
                    }
                }
            }
            return currentIPAddress;
        }

        /// <summary>
        /// 検索対象の機器数以下かどうかを返す
        /// <br>同等であっても、検索対象には含まれないが</br>
        /// 目安として利用する
        /// </summary>
        /// <param name="sIPRange">ipアドレス範囲</param>
        /// <param name="range">登録機器の数</param>
        /// <returns>検索対象の機器数以下ならtrue</returns>
        public static bool IsInRange(string sIPRange, int range)
        {
            // サブネットマスク形式（a.b.c.*）の時
            if( CheckIPAddress.IsSubnetMask24(sIPRange) )
            {
                // A /24 wildcard counts as 256 addresses, so it fits only when the limit is at
                // least 256.
                if( 256 <= range ) {
                    return true;
                }
                return false;
            }
            // サブネットマスク形式（a.b.\*.*）の時
            if( CheckIPAddress.IsSubnetMask16(sIPRange) )
            {
                // A /16 wildcard counts as 65536 addresses.
                if( 65536 <= range ) {
                    return true;
                }
                return false;
            }
            // サブネットマスク形式（a.*.*.*）の時
            if( CheckIPAddress.IsSubnetMask8(sIPRange) )
            {
                // The a.*.*.* form is never within the limit.
                return false;
            }
            // IPアドレス範囲形式（a.b.c.d - a.b.c.d）の時
            if( CheckIPAddress.IsIPAddressRange(sIPRange) )
            {
                if( IPCalc.DistanceCount(sIPRange) <= range ) {
                    return true;
                }
                return false;
            }
            // IPアドレス形式（a.b.c.d）の時
            if( CheckIPAddress.IsIPv4Address(sIPRange) )
            {
                // A single address gives true for any limit value.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Splits the text at its first '-' and counts the inclusive addresses between the two
        /// ends, whichever end is larger. The larger address is passed first, as the address-based
        /// DistanceCount needs. Text without a '-' makes IndexOf return -1, and Substring then
        /// throws.
        /// </summary>
        public static long DistanceCount(string sIPRange)
        {
            long ipCount = 0;

            string startAddr = sIPRange.Substring(0, sIPRange.IndexOf("-"));
            string endAddr = sIPRange.Substring(startAddr.Length + 1);

            // IPアドレス範囲の取得
            if (IsLessOrEqual(IPAddress.Parse(startAddr), IPAddress.Parse(endAddr)))
            {
                ipCount = IPCalc.DistanceCount(IPAddress.Parse(endAddr), IPAddress.Parse(startAddr));
            }
            else
            {
                ipCount = IPCalc.DistanceCount(IPAddress.Parse(startAddr), IPAddress.Parse(endAddr));
            }
            return ipCount;
        }
    }
}
