/*
 * Expands an address specification into a list of target IPv4 addresses and then tracks each
 * target's probe state during a search. Initialize creates the list and picks one expansion by
 * pattern: a /24 wildcard, a /16 wildcard, a start-end range or a single address, with any other
 * input leaving the list empty. Callers then mark targets alive or done by address or index and
 * read back counts and alive addresses. Initialize has to run first, because only some members
 * check TargetList for null and the rest iterate it directly.
 */
using Selnevel.CameraMgrProc.Utilities.CheckData;
using Selnevel.CameraMgrProc.Utilities.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Selnevel.CameraMgrProc.Camera.Data
{
    /// <summary>
    /// 探索中使用するターゲット情報
    /// </summary>
    public class TargetIPInfoStore
    {
        /// <summary>
        /// Null until Initialize runs; IsInitialized and Count use that null to tell the two states
        /// apart.
        /// </summary>
        public List<Target> TargetList;

        public TargetIPInfoStore()
        {
        }

        #region Locked method

        /// <summary>
        /// 探索IP情報の初期化
        /// </summary>
        /// <param name="sIPRange">探索範囲のIP</param>
        public void Initialize(string sIPRange)
        {
            // A new list is made on every call, so initializing again discards earlier targets and
            // their states.
            TargetList = new List<Target>();
            IPRangeCheckAndConvertToList(sIPRange);
        }

        /// <summary>
        /// IPアドレスの範囲処理
        /// </summary>
        /// <param name="sIPRange">探索範囲のIP</param>
        void IPRangeCheckAndConvertToList(string sIPRange)
        {
            // Checks run in this order and the first match wins; input that matches none gives an
            // empty, non-null list, so IsInitialized is true while Count is 0.
            if (CheckIPAddress.IsSubnetMask24(sIPRange))
            {
                this.IPRangeToListSubnetMask24(sIPRange);
            }
            else if (CheckIPAddress.IsSubnetMask16(sIPRange))
            {
                this.IPRangeToListSubnetMask16(sIPRange);
            }
            else if (CheckIPAddress.IsIPAddressRange(sIPRange))
            {
                IPRangeToList(sIPRange);
            }
            else if (CheckIPAddress.IsIPv4Address(sIPRange))
            {
                TargetList.Add(new Target(sIPRange));
            }
        }

        /// <summary>
        /// 指定されたIPアドレスの範囲からリストを作成する(SubnetMask 255.255.255.0)
        /// </summary>
        /// <param name="sIPRange">*が含まれているIPアドレス</param>
        private void IPRangeToListSubnetMask24(string sIPRange)
        {
            IPAddress ip;
            // With the asterisk replaced by 1, a spec such as 10.0.0.* starts at 10.0.0.1.
            ip = IPAddressUtil.Parse(sIPRange.Replace('*', '1'));
            for (int i = 0; i < 254; i++)
            {
                TargetList.Add(new Target(ip.ToString()));
                ip = IPCalc.NextIPAddress(ip);
            }
        }

        /// <summary>
        /// 指定されたIPアドレスの範囲からリストを作成する(SubnetMask 255.255.0.0)
        /// </summary>
        /// <param name="sIPRange">*が含まれているIPアドレス</param>
        private void IPRangeToListSubnetMask16(string sIPRange)
        {
            // For 172.16.*.* the walk starts at 172.16.0.1.
            IPAddress IP = IPAddressUtil.Parse(sIPRange.Replace("*.*", "0.1"));
            IPAddress Last = IPAddressUtil.Parse(sIPRange.Replace("*.*", "255.254"));

            // The loop ends at the first address whose text ends in 255.255, and that address is
            // not added.
            while (IP.ToString().EndsWith("255.255") == false)
            {
                // Addresses flagged by IsFourthOctet0or255 are passed over without being added,
                // while the walk still advances to the next address.
                if (CheckIPAddress.IsFourthOctet0or255(IP))
                {
                    IP = IPCalc.NextIPAddress(IP);
                    continue;
                }

                TargetList.Add(new Target(IP.ToString()));
                IP = IPCalc.NextIPAddress(IP);
            }
       }

        /// <summary>
        /// IPアドレスの範囲からリストを作成する
        /// </summary>
        /// <param name="sIPRange">指定されたIPアドレスの範囲</param>
        private void IPRangeToList(string sIPRange)
        {
            string sIP1, sIP2;
            sIP1 = sIPRange.Substring(0, sIPRange.IndexOf("-"));
            sIP2 = sIPRange.Substring((sIP1.Length + 1));

            //ネットワークでサーチ
            IPRangeToList(sIP1, sIP2);
        }

        /// <summary>
        /// IPアドレスの範囲からリストを作成する 
        /// </summary>
        /// <param name="startIP">IPアドレスの範囲(始点)</param>
        /// <param name="endIP">IPアドレスの範囲(終点)</param>
        private void IPRangeToList(string startIP, string endIP)
        {
            IPAddress IP = IPAddressUtil.Parse(startIP);

            // The end address is included because of IsLessOrEqual; it is parsed again on every
            // pass, and a start above the end adds nothing.
            while (IPCalc.IsLessOrEqual(IP, IPAddressUtil.Parse(endIP)))
            {
                // Addresses flagged by IsFourthOctet0or255 are skipped here too, even when they
                // are the start or end of the range.
                if (CheckIPAddress.IsFourthOctet0or255(IP))
                {
                    IP = IPCalc.NextIPAddress(IP);
                    continue;
                }

                TargetList.Add(new Target(IP.ToString()));
                IP = IPCalc.NextIPAddress(IP);
            }
        }

        public bool IsInitialized()
        {
            if (TargetList == null)
            {
                return false;
            }
            return true;
        }

        public int Count()
        {
            if (TargetList == null)
            {
                return 0;
            }
            return TargetList.Count();
        }

        /// <summary>
        /// Updates every target whose stored address string equals address exactly, so the caller
        /// must use the same text form that was stored during expansion.
        /// </summary>
        public void SetAliveStatus(string address, bool status)
        {
            foreach (Target target in TargetList)
            {
                if (target.IPAddress.Equals(address))
                {
                    target.IsAlive = status;
                }
            }
        }

        /// <summary>
        /// Marking a target done also clears IsAlive, so it drops out of GetAliveCount and
        /// GetAliveAddress; before Initialize the call does nothing.
        /// </summary>
        public void SetDone(string address)
        {
            if (TargetList == null)
            {
                return;
            }

            foreach (Target target in TargetList)
            {
                if (target.IPAddress.Equals(address))
                {
                    target.IsAlive = false;
                    target.IsDone = true;
                }
            }
        }

        public void SetDone(int index)
        {
            if (TargetList == null)
            {
                return;
            }

            // The index refers to TargetList as built, so a value outside 0 to Count()-1 makes the
            // list throw ArgumentOutOfRangeException.
            TargetList[index].IsAlive = false;
            TargetList[index].IsDone = true;
        }

        public int GetDoneCount()
        {
            int i = 0;
            foreach (Target target in TargetList)
            {
                if (target != null && target.IsDone == true)
                {
                    i++;
                }
            }

            return i;
        }

        public int GetAliveCount()
        {
            int i = 0;
            foreach (Target target in TargetList)
            {
                if (target != null && target.IsAlive == true)
                {
                    i++;
                }
            }

            return i;
        }

        public List<string> GetAliveAddress()
        {
            // Returns null before Initialize; otherwise a new list of alive addresses in target
            // order, empty when no target is alive.
            if(TargetList == null)
            {
                return null;
            }
            List<string> aliveAddress = new List<string>();
            foreach (Target target in TargetList)
            {
                if (target.IsAlive)
                {
                    aliveAddress.Add(target.IPAddress);
                }
            }
            return aliveAddress;
        }

        #endregion

        #region Inner class

        /// <summary>
        /// ターゲット
        /// </summary>
        public class Target
        {
            public string IPAddress 
            { 
                get; 
                set; 
            }
            public bool IsAlive 
            { 
                get; 
                set; 
            }
            public bool IsDone
            {
                get;
                set;
            }
            public long StartTime
            {
                get;
                set;
            }
            public HttpWebRequest Webreq
            {
                get;
                set;
            }
            public IAsyncResult Result
            {
                get;
                set;
            }

            /// <summary>
            /// A new target starts neither alive nor done, with StartTime 0 and with Webreq and
            /// Result left null until a caller sets them.
            /// </summary>
            public Target(string address)
            {
                this.IPAddress = address.ToString();
                this.IsAlive = false;
                this.IsDone = false;
                this.StartTime = 0;
            }
        }

        #endregion
    }
}
