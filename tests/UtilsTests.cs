/*
 * Unit tests fix the behaviour of the Utils helpers by calling each one directly and asserting on
 * its output. They cover a randomized reversible password cipher, a hex XOR padding scheme, Base64
 * plus character encoding, CSV quoting, version comparison, and building a UUID from a MAC
 * address.
 */
using System;
using Selnevel.CameraMgrProc.Utilities;
using Xunit;

namespace Selnevel.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void ExportedPasswordRoundTripsAndRejectsBadData()
        {
            string first = Utils.EncryptString("pass,wörd\"1");
            // Encrypting the same text twice gives different output, so round trips must be
            // checked by decrypting.
            Assert.NotEqual(first, Utils.EncryptString("pass,wörd\"1"));
            Assert.Equal("pass,wörd\"1", Utils.DecryptString(Convert.FromBase64String(first)));
            Assert.Equal(string.Empty, Utils.DecryptString(Convert.FromBase64String(Utils.EncryptString(string.Empty))));
            byte[] broken = Convert.FromBase64String(first);
            // One flipped byte must make decryption return an empty string, not garbage.
            broken[15] ^= 0x55;
            Assert.Equal(string.Empty, Utils.DecryptString(broken));
            Assert.Equal(string.Empty, Utils.DecryptString(new byte[3]));
        }

        [Fact]
        public void PasswordPaddedByRandomNumberHasFixedLength()
        {
            string sent = Utils.EncryptStringByRandomNum("secret", 32);
            // Output is a two-hex-digit key followed by 32 hex-encoded bytes: 2 + 32 * 2 = 66
            // characters.
            Assert.Equal(2 + 32 * 2, sent.Length);
            byte key = Convert.ToByte(sent.Substring(0, 2), 16);
            var plain = new System.Text.StringBuilder();
            for (int i = 2; i < sent.Length; i += 2)
            {
                byte b = (byte)(Convert.ToByte(sent.Substring(i, 2), 16) ^ key);
                // After XOR with the key, a zero byte marks where the padding starts.
                if (b == 0) break;
                plain.Append((char)b);
            }
            Assert.Equal("secret", plain.ToString());
            Assert.Equal(2 + 6 * 2, Utils.EncryptStringByRandomNum("secret", 6).Length);
            // Seven characters cannot fit in length 6, so the result is empty, while the
            // six-character "secret" fits exactly.
            Assert.Equal(string.Empty, Utils.EncryptStringByRandomNum("secret!", 6));
        }

        [Fact]
        public void EncodingsUsedInAdminValuesAndCsv()
        {
            string pw = "a+b/c=d&é";
            string encoded = Utils.CharEncode(Utils.Base64Encode(pw));
            // CharEncode must remove the '=' padding that Base64 produces.
            Assert.DoesNotContain("=", encoded);
            Assert.Equal(pw, Utils.Base64Decode(Utils.CharDecode(encoded)));
            Assert.Equal("\"say \"\"hi\"\", ok\"", Utils.AddDoubleQuotation("say \"hi\", ok"));
        }

        /// <summary>
        /// Cases show that missing parts count as zero ("1.1" equals "1.1.0") and that a "Ver. "
        /// prefix is ignored.
        /// </summary>
        [Theory]
        [InlineData("1.10.0", "1.9.2", 1)]
        [InlineData("1.1", "1.1.0", 0)]
        [InlineData("Ver. 1.0.9", "1.1.0", -1)]
        [InlineData("999.999.999", "3.0.0", 1)]
        public void CompareVersionComparesNumberByNumber(string a, string b, int sign)
        {
            Assert.Equal(sign, Math.Sign(Utils.CompareVersion(a, b)));
        }

        [Fact]
        public void UuidIsBuiltFromTheMacInBothCases()
        {
            string upper = "", lower = "", bad = "x";
            Utils.GetUuidStr("00:80:45:ab:CD:EF", ref upper);
            Utils.GetUuidStr("00-80-45-AB-CD-EF", ref lower, false);
            // A MAC with only three octets clears the ref argument to empty.
            Utils.GetUuidStr("00:80:45", ref bad);
            Assert.Equal("00000000-0000-1000-8000-008045ABCDEF", upper);
            Assert.Equal("00000000-0000-1000-8000-008045abcdef", lower);
            Assert.Equal(string.Empty, bad);
        }
    }
}
