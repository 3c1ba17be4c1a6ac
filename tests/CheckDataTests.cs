/*
 * These tests check CheckData's static validators on literal input: single addresses against
 * ranges and wildcards, masks and gateways, PC-to-camera reachability, scan-range normalisation,
 * date and time strings, and admin values against their declared data types. No test shares state
 * with another. Several calls take ref arguments that the method rewrites, and the tests assert
 * both the returned bool and the rewritten values.
 */
using Selnevel.CameraMgrProc.CameraConfiguration.Tools;
using Selnevel.CameraMgrProc.Utilities.CheckData;
using Xunit;

namespace Selnevel.Tests
{
    public class CheckDataTests
    {
        /// <summary>
        /// An expected type of 1 marks a single address, 2 a wildcard or an ascending range, and 0
        /// a rejected input: a reversed range, a first octet of 0, an octet of 256 or an empty
        /// string.
        /// </summary>
        [Theory]
        [InlineData("192.168.0.10", 1)]
        [InlineData("192.168.0.*", 2)]
        [InlineData("192.168.*.*", 2)]
        [InlineData("192.168.0.10-192.168.0.20", 2)]
        [InlineData("192.168.0.20-192.168.0.10", 0)]
        [InlineData("0.1.2.3", 0)]
        [InlineData("192.168.0.256", 0)]
        [InlineData("", 0)]
        public void AddressTypeTellsSingleAddressFromRange(string address, int expected)
        {
            // Starting at -1 shows that the method writes the type even when it rejects the input,
            // where it becomes 0.
            int type = -1;
            // The bool result is true exactly when the type is not 0.
            Assert.Equal(expected != 0, CheckData.CheckAdressType(address, ref type));
            Assert.Equal(expected, type);
            // The one-argument overload is true only for type 1, so wildcards and ranges are false
            // there.
            Assert.Equal(expected == 1, CheckData.CheckAdressType(address));
        }

        [Fact]
        public void AddressFieldAndMaskRules()
        {
            // A wildcard last octet is accepted, but "10.*.*.*" and a last octet of 255 are not.
            Assert.True(CheckData.CheckIPv4Address("192.168.0.*"));
            Assert.False(CheckData.CheckIPv4Address("10.*.*.*"));
            Assert.False(CheckData.CheckIPv4Address("192.168.0.255"));
            Assert.True(CheckData.CheckSubNetMask("255.255.255.252"));
            Assert.False(CheckData.CheckSubNetMask("255.255.0.255"));
            Assert.False(CheckData.CheckSubNetMask("0.0.0.0"));
            Assert.False(CheckData.CheckSubNetMask("255.255.255.255"));
            // A multicast address is refused as a gateway.
            Assert.False(CheckData.CheckDefaultGateway("224.0.0.1"));
        }

        [Fact]
        public void IpChangeCombinationOfAddressMaskAndGateway()
        {
            Assert.True(CheckData.CheckAddressCombination("192.168.0.10", "255.255.255.0", "192.168.0.1"));
            Assert.False(CheckData.CheckAddressCombination("192.168.0.10", "255.255.255.0", "192.168.1.1"));
            Assert.False(CheckData.CheckAddressCombination("192.168.0.10", "255.255.255.0", "192.168.0.10"));
            Assert.False(CheckData.CheckAddressCombination("192.168.0.10", "255.255.255.0", "192.168.0.255"));
            Assert.False(CheckData.CheckAddressCombination("192.168.0.0", "255.255.255.0", "192.168.0.1"));
            Assert.False(CheckData.CheckNetWorkAddress("192.168.0.255", "255.255.255.0"));
            Assert.True(CheckData.CheckNetWorkAddress("192.168.1.0", "255.255.0.0"));
            Assert.True(CheckData.CheckNetWorkAddress("192.168.0.0", string.Empty));
            // Per the assertions, a last octet of 0 gives false and a last octet of 1 gives true.
            Assert.False(CheckData.CheckFourthOctet0or255("192.168.1.0"));
            Assert.True(CheckData.CheckFourthOctet0or255("192.168.1.1"));
            Assert.True(CheckData.CheckAddressTypeCombination("192.168.0.*", "255.255.255.0", "192.168.0.1"));
            Assert.False(CheckData.CheckAddressTypeCombination("192.168.0.*", "255.0.0.0", "10.0.0.1"));
        }

        [Fact]
        public void PcAndCameraMustBeInEachOthersSubnet()
        {
            Assert.True(CheckData.CheckConnectPCAndCamera("192.168.0.2", "255.255.255.0", "192.168.0.20", "255.255.0.0"));
            Assert.False(CheckData.CheckConnectPCAndCamera("192.168.0.2", "255.255.0.0", "192.168.5.20", "255.255.255.0"));
            Assert.False(CheckData.CheckConnectPCAndCamera("169.254.1.2", "255.255.0.0", "192.168.0.20", "255.255.255.0"));
        }

        [Fact]
        public void ScanRangeIsNormalisedFromTheAddressField()
        {
            // All three strings are rewritten through ref: for a wildcard, end and last become .0
            // and .255, whatever they held before, and type becomes 2.
            string start = "192.168.0.*", end = "0.0.0.1", last = "255.255.255.254";
            int type = 0;
            Assert.True(CheckData.CheckRestrictionAddressSetting(ref start, ref end, ref last, ref type));
            Assert.Equal(new[] { "192.168.0.0", "192.168.0.255" }, new[] { end, last });
            Assert.Equal(2, type);

            // Leading zeros are removed, and a single address is copied into all three strings
            // with type 1.
            start = "192.168.000.010";
            Assert.True(CheckData.CheckRestrictionAddressSetting(ref start, ref end, ref last, ref type));
            Assert.Equal(new[] { "192.168.0.10", "192.168.0.10", "192.168.0.10" }, new[] { start, end, last });
            Assert.Equal(1, type);

            // An address with only three octets fails and resets type to 0.
            start = "192.168.0";
            Assert.False(CheckData.CheckRestrictionAddressSetting(ref start, ref end, ref last, ref type));
            Assert.Equal(0, type);

            IPRange range = CheckData.GetIPRangeAddressCombination("192.168.*.*", "255.255.255.0", "192.168.5.1");
            Assert.Equal("192.168.5.0-192.168.5.255", range.StartIP + "-" + range.EndIP);
            // A mismatch returns the shared IPRange.InvalidIPRange instance, so it can be compared
            // by reference.
            Assert.Same(IPRange.InvalidIPRange, CheckData.GetIPRangeAddressCombination("192.168.0.*", "255.255.255.0", "10.0.0.1"));
            // Two wildcard octets give 256 × 256 = 65536 addresses.
            Assert.Equal(65536, CheckData.GetIPRange("10.1.*.*", string.Empty, string.Empty).Counter);
            // A range across more than a /16 is not capped at 65536.
            Assert.True(CheckData.GetIPRange("10.0.0.1-10.2.0.0", string.Empty, string.Empty).Counter > 65536);
        }

        [Fact]
        public void DateAndTimeStrings()
        {
            // 29 February passes in 2024 and fails in 2023. Month 13 and the time 24:60:00 are
            // rejected, and midnight 000000 is accepted.
            Assert.True(CheckData.CheckDayTimeString("20240229:235959"));
            Assert.False(CheckData.CheckDayTimeString("20230229:120000"));
            Assert.False(CheckData.CheckDayTimeStringDay("20241301"));
            Assert.False(CheckData.CheckDayTimeStringTime("246000"));
            Assert.True(CheckData.CheckDayTimeStringTime("000000"));
        }

        /// <summary>
        /// The limits sit in the type string: (min,max) for values or lengths, [n] for sizes and
        /// &lt;n&gt; for how many comma-separated items are allowed. An empty char[8] value fails
        /// under attribute RW and passes under RWO.
        /// </summary>
        [Theory]
        [InlineData("int(0,100)", "", "50", true)]
        [InlineData("int(0,100)", "", "101", false)]
        [InlineData("int(-,-)", "", "abc", false)]
        [InlineData("uint", "", "-1", false)]
        [InlineData("fixed(-12,14)", "", "-9.5", true)]
        [InlineData("hport", "", "80", true)]
        [InlineData("hport", "", "443", false)]
        [InlineData("hsport", "", "443", true)]
        [InlineData("lport(1,1023)", "", "1024", false)]
        [InlineData("pass(8,31)", "", "abc", false)]
        [InlineData("pass(8,31)", "", "abcdefgh", true)]
        [InlineData("name[8]", "", "user name", false)]
        [InlineData("hex[2]", "", "0aFF", true)]
        [InlineData("hex[2]", "", "0a0b0c", false)]
        [InlineData("inaddr<2>", "", "192.168.0.1,192.168.0.2", true)]
        [InlineData("inaddr<2>", "", "192.168.0.1,192.168.0.2,192.168.0.3", false)]
        [InlineData("inaddr6", "", "fe80::1", true)]
        [InlineData("host[64]", "", "ntp.example.com", true)]
        [InlineData("host[64]", "", "ntp server", false)]
        [InlineData("date", "", "20240101", true)]
        [InlineData("char[8]", "RW", "", false)]
        [InlineData("char[8]", "RWO", "", true)]
        public void ValueAgainstItsAdminDataType(string dataType, string attribute, string value, bool expected)
        {
            Assert.Equal(expected, CheckData.IsValidValue(new AdminDataSet { DataType = dataType, Attribute = attribute, Value = value }));
        }

        [Fact]
        public void UserAccountListChecksNameAndPasswordTypes()
        {
            // Each comma-separated entry must be name=pass, and each half is checked against its
            // own type in DataFomat. "abc" is shorter than the minimum of 4, and "user1" has no
            // '='.
            var data = new AdminDataSet { DataType = "uaccent<2>", DataFomat = "name(1,8)=pass(4,8)" };
            data.Value = "user1=abcd,user2=efgh";
            Assert.True(CheckData.IsValidValue(data));
            data.Value = "user1=abc";
            Assert.False(CheckData.IsValidValue(data));
            data.Value = "user1";
            Assert.False(CheckData.IsValidValue(data));
        }
    }
}
