using System;
using System.Net;
using System.Text.RegularExpressions;

namespace Selnevel.CameraMgrProc.Utilities.Net
{
    public class IPAddressUtil
    {
        #region Instance Function.

        /// <summary>
        /// Parse ip address. (IPv4 only)
        /// </summary>
        /// <param name="address">The IP address.</param>
        /// <returns> An IPAddress instance. </returns>
        /// <exception cref="FormatException"></exception>
        /// <exception cref="ArgumentNullException"></exception>
        public static IPAddress Parse(string address)
        {
            string parsedAddress = null;
            // src is IPv4 ?
            Match matchObj = Regex.Match(address, @"^(\d+)\.(\d+)\.(\d+)\.(\d+)$");
            // Each part is any run of digits, so a part too long for int makes int.Parse throw
            // OverflowException, and a part above 255 is left for IPAddress.Parse to reject.
            if (matchObj.Success)
            {
                // Leading zero exclusion.
                parsedAddress = int.Parse(matchObj.Groups[1].Value).ToString() + "." +
                    int.Parse(matchObj.Groups[2].Value).ToString() + "." +
                    int.Parse(matchObj.Groups[3].Value).ToString() + "." +
                    int.Parse(matchObj.Groups[4].Value).ToString();
            }
            else
            {
                // Non-matching input such as an IPv6 address goes through as is; a null address
                // never reaches here, because Regex.Match throws ArgumentNullException first.
                parsedAddress = address.ToString();
            }
            return IPAddress.Parse(parsedAddress);
        }

        #endregion
    }
}
