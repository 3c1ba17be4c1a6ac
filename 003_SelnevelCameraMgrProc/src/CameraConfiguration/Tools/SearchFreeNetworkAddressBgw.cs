/*
 * Searches an IP range for addresses that appear to be unused, using BackgroundWorker instances
 * that share static state. Every worker draws addresses from one static IPRangeIterator under a
 * lock. An address is skipped if it was already tried, is in the camera list, fails the
 * fourth-octet check or lies outside the network given by SubNetMask; every other address gets an
 * ARP request and, on a reply, a ping. An address with no ARP reply, or with an ARP reply but no
 * ping answer, is added to AddressList until FinishAddressCount is reached; then
 * IsSearchContinuing turns false and the workers stop taking addresses. The order of calls is
 * InitializeStaticData, then InitializeStaticIPRangeIterator, then BackgroundWorkerSendArpOn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ComponentModel;
using System.Threading;
using Selnevel.CameraMgrProc.Utilities.NetworkCmd;
using Selnevel.CameraMgrProc.Utilities.CheckData;
using Selnevel.CameraMgrProc.Utilities.ExceptionHandling;

namespace Selnevel.CameraMgrProc.CameraConfiguration.Tools
{
    internal class SearchFreeNetworkAddressBgw
    {
        /// <summary>発見した空きアドレスのリスト</summary>
        public static List<string> AddressList;
        /// <summary>
        /// Addresses already claimed for an ARP request by any worker. It is checked and extended
        /// under its own lock, so no address is tried twice.
        /// </summary>
        protected static List<string> sendAddressList;
        ///<summary>取得したカメラリスト保存</summary>
        public static List<string> CameraListIPList;

        /// <summary>
        /// MAC addresses of devices that answered both ARP and ping; their IP addresses are kept
        /// out of AddressList.
        /// </summary>
        protected static List<string> discoverMacList;

        /// <summary>
        /// Number of free addresses wanted. InitializeStaticData sets it to 1, so by default the
        /// search ends at the first free address.
        /// </summary>
        public static int FinishAddressCount;
        /// <summary>
        /// Count of StartArp runs that have ended. It is raised atomically in StartArp's finally
        /// block, whether the run ended normally or by an exception.
        /// </summary>
        public static int FinishBackGroundWorker;
        /// <summary>
        /// While this is true, every worker waits in 200 ms sleeps before its next ARP, which
        /// pauses the search without ending it.
        /// </summary>
        public static bool IsStopBackGroundWorker;
        public static bool IsSearchContinuing;
        /// <summary>
        /// Used by the network range check for each address. InitializeStaticData resets it to
        /// empty, and the subnetMask argument of InitializeStaticIPRangeIterator does not set it.
        /// </summary>
        public static string SubNetMask;                  //取得したサブネットマスク

        public BackgroundWorker BackgroundWorkerSendArp;
        private static IPRangeIterator ipRangeIterator;

        /// <summary>コンストラクタ </summary>
        public SearchFreeNetworkAddressBgw()
        {
        }
        /// <summary>
        /// デストラクタ
        /// </summary>
        ~SearchFreeNetworkAddressBgw()
        {
            ;
        }

        private void InitializeEditCameraProcSendArpBackgroundWorker()
        {
            try
            {
                BackgroundWorkerSendArp = new BackgroundWorker();
                BackgroundWorkerSendArp.WorkerSupportsCancellation = false;
                BackgroundWorkerSendArp.DoWork += BackgroundWorkerSendArpDoWork;
                BackgroundWorkerSendArp.RunWorkerCompleted += BackgroundWorkerSendArpCompleted;
            }
            catch (Exception e)
            {
                ExceptionHandling.OnException(e);
            }
        }
        ///<summary>
        /// スタティックデータの初期化
        /// </summary>
        public static void InitializeStaticData()
        {
            try
            {
                // リストの初期化
                if (AddressList == null)
                {
                    AddressList = new List<string>();
                }
                AddressList.Clear();

                if (sendAddressList == null)
                {
                    sendAddressList = new List<string>();
                }
                sendAddressList.Clear();

                //取得したカメラリストを保存
                CameraListIPList = CameraMgrProc.GetAllCmaeraIPList();
                // A null camera list becomes an empty one, so the Contains checks in
                // SendArpSaveAddress can run.
                if (CameraListIPList == null)
                {
                    CameraListIPList = new List<string>();
                }

                if (discoverMacList == null)
                {
                    discoverMacList = new List<string>();
                }
                discoverMacList.Clear();

                FinishAddressCount = 1;
                IsSearchContinuing = true;
                FinishBackGroundWorker = 0;
                IsStopBackGroundWorker = false;
                SubNetMask = string.Empty;
            }
            catch (Exception e)
            {
                ExceptionHandling.OnException(e);
            }
        }
        ///<summary>
        ///    InitializeStaticData()後に行うこと
        /// </summary>    
        public static void InitializeStaticIPRangeIterator(string minAddress, string maxAddress, string subnetMask)
        {
            IPRange range = new IPRange();
            // IPAddress.Parse throws on malformed text and nothing here catches it, so a bad
            // minAddress or maxAddress reaches the caller.
            range.InitializeByRange(IPAddress.Parse(minAddress), IPAddress.Parse(maxAddress));

            IPAddress subnetIpAddress = null;
            // A mask that fails the address check leaves subnetIpAddress null, and the iterator is
            // then built without a mask.
            if (CheckData.CheckAdressType(subnetMask))
            {
                subnetIpAddress = IPAddress.Parse(subnetMask);
            }

            ipRangeIterator = new IPRangeIterator(range, subnetIpAddress);
        }
        ///<summary>
        /// ARP送信のバックグラウンド処理を開始する
        ///</summary>
        public void BackgroundWorkerSendArpOn(string minAddress, string maxAddress)
        {
            try
            {
                List<string> addressList = new List<string>();

                addressList.Add(minAddress);
                addressList.Add(maxAddress);
                if (BackgroundWorkerSendArp == null)
                {
                    InitializeEditCameraProcSendArpBackgroundWorker();
                }
                // A call made while this instance's worker is still running is ignored; parallel
                // searches need separate instances, and those share the static state.
                if (!BackgroundWorkerSendArp.IsBusy)
                {
                    BackgroundWorkerSendArp.RunWorkerAsync(addressList);
                }
            }
            catch (Exception e)
            {
                ExceptionHandling.OnException(e);
            }
        }

        private void BackgroundWorkerSendArpDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (e == null)
                {
                    return;
                }
                List<string> value = (List<string>)e.Argument;

                StartArp(value[0], value[1]);
            }
            catch (Exception ex)
            {
                ExceptionHandling.OnException(ex);
            }
            return;
        }

        private void StartArp(string minAddress, string maxAddress)
        {
            try
            {
                // Worker threads come from the pool and can be reused, so a thread that already
                // has a name is not renamed.
                if (Thread.CurrentThread.Name == null)
                {
                    Thread.CurrentThread.Name = "SendArpBackgroundWorker";
                }

                while (true)
                {
                    IPAddress iP;

                    // Taking the current address and advancing within one locked step gives each
                    // address to exactly one worker.
                    lock (ipRangeIterator)
                    {
                        // 念のためIsSearchContinuingも併用して制御する
                        if (!ipRangeIterator.HasCurrent() || !IsSearchContinuing)
                        {
                            // Setting the flag false when the range is exhausted makes the other
                            // workers stop at their next check as well.
                            IsSearchContinuing = false;
                            break;
                        }

                        // 今回処理するアドレスを入手して
                        iP = ipRangeIterator.CurrentIPAddress;

                        // 次回取得を見据えて、Incrementしておく
                        ipRangeIterator.Increment();

                    }

                    SendArpSaveAddress(iP.ToString());
                }
            }
            catch (Exception e)
            {
                ExceptionHandling.OnException(e);
            }
            finally
            {
                // This runs even after an exception, so the counter goes up once for each run that
                // has ended.
                Interlocked.Increment(ref FinishBackGroundWorker);
            }
            return;
        }

        private void SendArpSaveAddress(string address)
        {
            try
            {
                while (IsStopBackGroundWorker)
                {
                    Thread.Sleep(200);
                }

                byte[] mac = new byte[6];
                var macAddressLen = mac.Length;
                var macAddress = "";
                var ipAddress = IPAddress.Parse(address);

                // ipをビッグエンディアンにつくりなおす↓
                //入力：32bit数字192.168.33.90
                // 0x5a212ac0 = 0x5a ハイアーオーダバイトから
                int destAddr = Convert.ToInt32(
                    ipAddress.GetAddressBytes()[3].ToString("X2") +
                    ipAddress.GetAddressBytes()[2].ToString("X2") +
                    ipAddress.GetAddressBytes()[1].ToString("X2") +
                    ipAddress.GetAddressBytes()[0].ToString("X2"), 16);

                // All the filters and the claim run under one lock, so two workers cannot both
                // pass the duplicate check for the same address.
                lock (sendAddressList)
                {
                    if ((sendAddressList.Contains(address)) && (sendAddressList != null))
                    {
                        return;
                    }

                    // 取得したカメラリストにIPが存在したら中止
                    if ((CameraListIPList.Contains(address)) && (CameraListIPList != null))
                    {
                        return;
                    }

                    // 第4オクテットのチェック
                    if (!CheckData.CheckFourthOctet0or255(address))
                    {
                        return;
                    }

                    // ネットワーク範囲チェック
                    if (!CheckData.CheckNetWorkAddress(address, SubNetMask))
                    {
                        return;
                    }

                    sendAddressList.Add(address);
                }

                // A zero result is treated as an ARP reply; any other result leaves the address
                // counted as free.
                var result = ArpCmd.SendARP(destAddr, 0, mac, ref macAddressLen);
                if (result == 0)
                {
                    macAddress = string.Format("{0:x2}-{1:x2}-{2:x2}-{3:x2}-{4:x2}-{5:x2}",
                                                   mac[0], mac[1], mac[2], mac[3], mac[4], mac[5]);
                    // An ARP reply alone does not exclude the address. The MAC is recorded and the
                    // address dropped only when the ping also succeeds; otherwise the address
                    // still falls through to AddressList.
                    lock (discoverMacList)
                    {
                        // ARP応答があればPINGで使用中か確認し、使用中なら除外する
                        if (PingCmd.IsSendPing(address, 3) == true)
                        {
                            discoverMacList.Add(macAddress);
                            return;
                        }
                    }
                }

                lock (AddressList)
                {
                    // FinishAddressCount minus the number found is how many are still wanted. At 0
                    // or below, the address is discarded and the search stops; at 1, the address
                    // is added as the last one and the search stops. With FinishAddressCount 3 and
                    // two found, the difference is 1, so the third address is added and
                    // IsSearchContinuing turns false.
                    if ((FinishAddressCount - AddressList.Count) <= 0)
                    {
                        IsSearchContinuing = false;
                        return;
                    }
                    else if ((FinishAddressCount - AddressList.Count) == 1)
                    {
                        AddressList.Add(ipAddress.ToString());
                        IsSearchContinuing = false;
                        return;
                    }
                    AddressList.Add(ipAddress.ToString());
                }
            }
            catch (Exception e)
            {
                ExceptionHandling.OnException(e);
            }
            return;
        }

        private void BackgroundWorkerSendArpCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Cancelled)
                {
                    //送信ARPタスク キャンセル
                }
                else if (e.Error != null)
                {
                    //送信ARPタスク Error
                }
                else
                {
                    // 処理完了
                }
            }
            catch (Exception er)
            {
                ExceptionHandling.OnException(er);
            }
        }
    }
}
