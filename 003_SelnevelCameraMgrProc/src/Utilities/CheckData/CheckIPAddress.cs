/*
 * Decides whether IPv4 input text has an accepted shape, and whether an address is a network or
 * broadcast address. Each text check matches an anchored regular expression whose groups capture
 * runs of digits. It then passes every captured run through IsCorrectOctetString, which allows at
 * most three characters that parse as a byte (0 to 255). IsCorrectInputIPString chains these
 * checks: it accepts a.b.c.* and a.b.*.* wildcards, full dash ranges and single addresses, and
 * refuses a.*.*.*. The ordering of range ends relies on IPCalc comparisons.
 */
using System.Net;
using Selnevel.CameraMgrProc.Utilities.Net;

namespace Selnevel.CameraMgrProc.Utilities.CheckData
{
    /// <summary>
    /// IPアドレスチェッククラス
    /// </summary>
    public class CheckIPAddress
    {
        /// <summary>
        /// ネットワークアドレスまたはブロードキャストアドレスかどうか取得
        /// </summary>
        /// <param name="ipAddress">IPアドレス</param>
        /// <param name="subnetMask">サブネットマスク</param>
        /// <returns>true:ネットワークアドレスまたはブロードキャストアドレス</returns>
        public static bool IsNetworkOrBroadcastAddress(IPAddress ipAddress, IPAddress subnetMask)
        {
            // A null mask leaves no network or broadcast address to work out, so the address is
            // treated as an ordinary host and the result is false.
            if(subnetMask == null)
            {
                return false;
            }
    
            // Both byte arrays are indexed by the address length, so the mask must be at least as
            // long as the address (4 bytes for IPv4).
            byte[] address      = ipAddress.GetAddressBytes();
            byte[] subnet       = subnetMask.GetAddressBytes();
            byte[] networkByte  = new byte[address.Length];
            byte[] braodcastByte = new byte[address.Length];
    
            for (int cnt = 0; cnt < address.Length; cnt++)
            {
                networkByte[cnt] = (byte)(address[cnt] & subnet[cnt]);  // ネットワークアドレス算出
                braodcastByte[cnt] = (byte)( networkByte[cnt] | ~subnet[cnt] ); // ブロードキャストアドレス算出
            }
            // ネットワークアドレスでないか判定
            if (IPCalc.IsEqual(ipAddress, new IPAddress(networkByte)))
            {
                return true;
            }
            // ブロードキャストアドレスでないか判定
            if (IPCalc.IsEqual(ipAddress, new IPAddress(braodcastByte)))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 複数octetで変換できる文字列かどうか取得
        /// </summary>
        /// <param name="str">文字列</param>
        /// <returns>変換結果</returns>
        private static bool IsByteRangeString(string str)
        {
            // byte.TryParse succeeds only for values 0 to 255, so "255" passes and "256" fails;
            // the parsed value is discarded.
            byte b = 0;
            return byte.TryParse( str, out b );
        }
        /// <summary>
        /// 複数octetで変換できる文字列かどうか取得
        /// </summary>
        /// <param name="str">文字列</param>
        /// <returns>変換結果</returns>
        private static bool IsCorrectOctetString(string str)
        {
            // The length limit rejects padded text such as "0001" even though it would parse as 1,
            // while "010" still passes.
            if( 3 < str.Length )
            {
                return false;
            }
            return IsByteRangeString(str);
        }
        /// <summary>
        ///  4octet目が0or255かどうか取得
        /// </summary>
        /// <param name="ipAddress">対象のアドレス</param>
        /// <returns>ネットワークアドレスまたはブロードキャストアドレス</returns>
        public static bool IsFourthOctet0or255(IPAddress ipAddress)
        {
            byte[] address = ipAddress.GetAddressBytes();

            if (0 == address[3] || 255 == address[3])
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 文字列先頭が0かどうか
        /// 文字列先頭が0ならtrue, それ以外はfalseを返す
        /// </summary>
        public static bool IsFirstOctet0(string address)
        {
            int dot = address.IndexOf('.');
            if( dot < 0 ) {
                return false;
            }
            string firstOctetString = address.Substring(0, dot);
            if (firstOctetString.Equals("0")) {
                return true;
            }
            if (firstOctetString.Equals("00")) {
                return true;
            }
            if (firstOctetString.Equals("000")) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// IPv4アドレスかどうか取得
        /// </summary>
        /// <param name="address">文字列</param>
        /// <returns>IPv4アドレスかどうか</returns>
        public static bool IsIPv4Address(string address)
        {
            // 入力された値が正しいかどうか、正規表現でチェック
            System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(address, @"^(\d+)\.(\d+)\.(\d+)\.(\d+)$");
            if( match.Success )
            {
                for( int cnt = 1; cnt < match.Groups.Count; cnt++ )
                {
                    if( !CheckIPAddress.IsCorrectOctetString( match.Groups[cnt].Value ) )
                    {
                        return false;
                    }
                }            
                return true;
            }
            return false;
        }
        /// <summary>
        /// サブネットマスクが/24かどうか取得
        /// </summary>
        /// <param name="address">文字列</param>
        /// <returns>サブネットマスクが/24かどうか</returns>
        public static bool IsSubnetMask24(string address)
        {
            // 入力された値が正しいかどうか、正規表現でチェック
            System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(address, @"^(\d+)\.(\d+)\.(\d+)\.\*$");
            if( match.Success )
            {
                for( int cnt = 1; cnt < match.Groups.Count; cnt++ )
                {
                    if( !CheckIPAddress.IsCorrectOctetString(match.Groups[cnt].Value) )
                    {
                        return false;
                    }
                }            
                return true;
            }
            return false;
        }
        /// <summary>
        /// サブネットマスクが/16かどうか取得
        /// </summary>
        /// <param name="address">文字列</param>
        /// <returns>サブネットマスクが/16かどうか</returns>
        public static bool IsSubnetMask16(string address)
        {
            // 入力された値が正しいかどうか、正規表現でチェック
            System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(address, @"^(\d+)\.(\d+)\.\*\.\*$");
            // The same scheme with two checked octets and two literal wildcards, as in
            // "172.16.*.*".
            if( match.Success )
            {
                for( int cnt = 1; cnt < match.Groups.Count; cnt++ )
                {
                    if( !CheckIPAddress.IsCorrectOctetString(match.Groups[cnt].Value) )
                    {
                        return false;
                    }
                }            
                return true;
            }
            return false;
        }
        /// <summary>
        /// サブネットマスクが/8かどうか取得
        /// </summary>
        /// <param name="address">文字列</param>
        /// <returns>サブネットマスクが/8かどうか</returns>
        public static bool IsSubnetMask8(string address)
        {
            // Only the shape is tested here; the leading digit run does not go through
            // IsCorrectOctetString, so any number of digits is accepted.
            System.Text.RegularExpressions.Match match8_1 = System.Text.RegularExpressions.Regex.Match(address, @"^(\d+)\.\*\.\*\.\*$");
            if( match8_1.Success )
            {
                return true;
            }
            // A short form with a single wildcard, as in "10.*", also counts.
            System.Text.RegularExpressions.Match match8_2 = System.Text.RegularExpressions.Regex.Match(address, @"^(\d+)\.\*$");
            if (match8_2.Success)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// IPアドレス範囲テキストかどうか
        /// ※3octet目までで範囲をしていたもの
        /// </summary>
        /// <param name="range">IPアドレス範囲テキスト</param>
        /// <returns>IPアドレス範囲テキストかどうか</returns>
        public static bool IsIPAddressRangeSubnetMask16(string range)
        {
            // 入力された値が正しいかどうか、正規表現でチェック
            System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(range, @"^(\d+)\.(\d+)\.(\d+)\-(\d+)$");
            if( match.Success )
            {
                // Groups 3 and 4 are the start and end of the third octet. When both are valid
                // octets and the start is not below the end, the text is refused: "10.0.5-3" and
                // "10.0.5-5" give false, while "10.0.3-5" goes on. The && order means int.Parse
                // only runs on text already shown to be a byte; invalid values fall through to the
                // loop, which refuses them.
                if( CheckIPAddress.IsCorrectOctetString( match.Groups[3].Value ) && CheckIPAddress.IsCorrectOctetString( match.Groups[4].Value ) && int.Parse( match.Groups[3].Value ) >= int.Parse( match.Groups[4].Value ) )
                {
                    return false;
                }
                for( int cnt = 1; cnt < match.Groups.Count; cnt++ )
                {
                    if( !CheckIPAddress.IsCorrectOctetString(match.Groups[cnt].Value) )
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// IPアドレス範囲テキストかどうか
        /// ※4octet目までで範囲をしていたもの
        /// </summary>
        /// <param name="range">IPアドレス範囲テキスト</param>
        /// <returns>IPアドレス範囲テキストかどうか</returns>
        public static bool IsIPAddressRangeSubnetMask24(string range)
        {
            System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(range, @"^(\d+)\.(\d+)\.(\d+)\.(\d+)\-(\d+)$");
            if( match.Success )
            {
                if( CheckIPAddress.IsCorrectOctetString( match.Groups[4].Value ) && CheckIPAddress.IsCorrectOctetString( match.Groups[5].Value ) && int.Parse( match.Groups[4].Value ) >= int.Parse( match.Groups[5].Value ) )
                {
                    return false;
                }
                for( int cnt = 1; cnt < match.Groups.Count; cnt++ )
                {
                    if( !CheckIPAddress.IsCorrectOctetString(match.Groups[cnt].Value) )
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// IPアドレス範囲テキストかどうか
        /// </summary>
        /// <param name="range">IPアドレス範囲テキスト</param>
        /// <returns>IPアドレス範囲テキストかどうか</returns>
        public static bool IsIPAddressRange(string range)
        {
            System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(range, @"^(\d+)\.(\d+)\.(\d+)\.(\d+)\-(\d+)\.(\d+)\.(\d+)\.(\d+)$");
            if( match.Success )
            {
                // All eight octets are checked before any parsing, so the split and the parse
                // below see only well-formed text.
                for( int cnt = 1; cnt < match.Groups.Count; cnt++ )
                {
                    if( !CheckIPAddress.IsCorrectOctetString( match.Groups[cnt].Value ) )
                    {
                        return false;
                    }
                }

                // IPアドレスの開始と終了
                string startAddr = range.Substring(0, range.IndexOf("-"));
                // The start is everything before the first '-', and the end is everything after
                // it.
                string endAddr = range.Substring(startAddr.Length + 1);

                // 大小の比較
                if (IPCalc.IsGreaterOrEqual(IPAddressUtil.Parse(startAddr), IPAddressUtil.Parse(endAddr)))
                {
                    return false;
                }

                return true;
            }
            return false;
        }
        /// <summary>
        /// 正しい入力値かどうかの判定
        /// </summary>
        /// <param name="sIPRange">入力値範囲テキスト</param>
        /// <returns>正しい入力値かどうか</returns>
        public static bool IsCorrectInputIPString(string sIPRange)
        {
            // サブネットマスク形式（a.b.c.*）の時のみ対応
            if( IsSubnetMask24(sIPRange) ) {
                // The checks run in a fixed order, and the first shape that matches decides the
                // result. The /24 and /16 wildcard forms are accepted, a.*.*.* and a.* are
                // refused, a full dash range is accepted, and a single address is accepted unless
                // its last octet is 0 or 255.
                return true;
            }
            // サブネットマスク形式（a.b.\*.*）の時のみ対応
            if( IsSubnetMask16(sIPRange) ) {
                return true;
            }
            // サブネットマスク形式（a.*.*.*）は非対応
            if( IsSubnetMask8(sIPRange) ) {
                return false;
            }
            // IPアドレス範囲形式（a.b.c.d - a.b.c.d）の時のみ対応
            if( IsIPAddressRange(sIPRange) ) {
                return true;
            }
            // IPアドレス形式（a.b.c.d）の時のみ対応
            if( IsIPv4Address(sIPRange) ) {
                if( IsFourthOctet0or255(IPAddressUtil.Parse(sIPRange)) ) {
                    // ネットワークアドレスやブロードキャストアドレスはエラー
                    return false;
                }
                return true;
            }
            // Any other text is refused here, including the shorter range forms a.b.c-d and
            // a.b.c.d-e.
            return false;
        }
    }
}
