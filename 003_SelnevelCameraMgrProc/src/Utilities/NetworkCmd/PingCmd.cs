/*
 * Reports whether a host answers an ICMP echo, resending up to twice when the first reply times
 * out. Any exception, such as an unresolvable or null address, makes the result false.
 */
using System;
using System.Net.NetworkInformation;
using System.Text;

namespace Selnevel.CameraMgrProc.Utilities.NetworkCmd
{
    static class PingCmd
    {
        /// <summary>
        /// Send Ping
        /// </summary>
        /// <param name="addr">send target</param>
        public static bool IsSendPing(string addr, int timeout = 3)
        {
            System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
            PingOptions pingOptions = new PingOptions();
            pingOptions.DontFragment = false;
            // TTL 255 is the largest hop count, and the payload is an empty ASCII buffer, so each
            // echo carries no data.
            pingOptions.Ttl = 255;

            String data = "";
            byte[] buffer = Encoding.ASCII.GetBytes(data);

            string ip = addr;

            try
            {
                // Ping.Send reads timeout in milliseconds, so the default of 3 waits three
                // milliseconds per attempt.
                PingReply reply = ping.Send(ip, timeout, buffer, pingOptions);

                if (reply.Status == IPStatus.Success)
                {
                    return true;
                }
                else if (reply.Status == IPStatus.TimedOut)
                {
                    // Resends happen only after a time-out; at most three echoes are sent in
                    // total, and a status other than time-out or success stops the loop.
                    for (int i = 0; i < 2; i++)
                    {
                        reply = ping.Send(ip, timeout, buffer, pingOptions);

                        if (reply.Status == IPStatus.Success)
                        {
                            return true;
                        }
                        else if (reply.Status != IPStatus.TimedOut)
                        {
                            break;
                        }
                    }
                }
            }
            catch
            {
                // Do Nothing
            }
            finally
            {
                ping.Dispose();
            }
            // Reached after three time-outs, after a failure status, or after a caught exception.
            return false;
        }
    }
}
