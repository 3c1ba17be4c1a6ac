/*
 * Checks firmware update files against the connected camera, sends firmware and other files to it,
 * reboots it, and checks or rewrites parts of backup files. Firmware bytes pass through
 * CamData.FirmData: LoadMobileFileData fills it with the raw file, AnalyzeMobileFile checks a
 * chain of four containers and swaps in the verified payload, the version checks read a 16-byte
 * version field from it, and TransferFirmData posts it to the camera. The version checks share two
 * flags: IsAllowedDownGrade turns a rejection into success, and IsStoped, applied after it, turns
 * any result into a cancel. HTTP requests are wrapped in Connect and Disconnect around SendURL,
 * and FTP transfers in FtpConnect and FtpClose. Backup headers pair GetModelVersion, which writes
 * a "Model : ... Ver. ..." line, with ReadModelAndVerSion, which searches for the same markers.
 * Many virtual members here only return ErrorDefine.NO_ERROR.
 */
using Selnevel.CameraMgrProc.Data;
using System;
using System.IO;
using System.Collections.Generic;
using Selnevel.Common.NetWork;
using Selnevel.Common;
using System.Text;
using System.Security.Cryptography;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Selnevel.CameraMgrProc.Camera.Base
{
    public partial class CameraBase
    {
        /// <summary>
        /// Analyze MOBILE file for firmware update
        /// </summary>
        /// <param name="buildList">store a specified build number</param>
        /// <returns></returns>
        protected virtual int AnalyzeMobileFile(List<string> buildList)
        {
            // Walks four containers laid end to end. Each has a 4-byte type marker, a 4- or 8-byte
            // big-endian length and then that many payload bytes. Container 1 holds a digest,
            // container 2 a list of hardware IDs and builds, container 3 the file's version text,
            // and container 4 the firmware payload whose SHA-1 must equal container 1. On success
            // CamData.FirmData is replaced by container 4. The result can still be
            // FIMRWA_SAME_VERSION when the downgrade check rejects the version.
            int nRet = 0;
            try
            {
                // MOBILE file header check(container length)
                if (CamData.HWID == 0)
                {
                    // A HWID of zero can match no entry in container 2, so the method stops before
                    // the file is read.
                    return ErrorDefine.FIMRWA_INTERNAL_ERROR;
                }

                // load Mobile file data
                nRet = LoadMobileFileData();
                // LoadMobileFileData fills CamData.FirmData with the whole file. Its error code is
                // passed back unchanged.
                if (nRet != 0) return nRet;

                // MOBILE file header check(container data)
                string datatype1 = "00010100";
                string datatype2 = "10010100";
                // The 4 bytes after a container's marker hold its length. A second marker value
                // doubles the length field to 8 bytes.
                int lengthSize = 4;

                // The bounds checks before each container keep the marker and length reads inside
                // the file. A payload length larger than the data left in the file makes
                // Array.Copy throw, and the outer catch turns that into FIMRWA_INVALID_FILE_NG.
                if (CamData.FirmData.Length < lengthSize)
                {
                    return ErrorDefine.FIMRWA_INVALID_FILE_NG;
                }

                // firm file data copy
                byte[] firmdata = new byte[CamData.FirmData.Length];
                // All later slicing reads from this copy. CamData.FirmData itself is only
                // overwritten at the end, after the digest matches.
                CamData.FirmData.CopyTo(firmdata, 0);

                // BitConverter.ToString writes bytes as dash-separated hex, for example 00 01 01
                // 00 becomes "00-01-01-00". Removing the dashes gives "00010100", which can be
                // compared with the marker strings.
                string datatype = BitConverter.ToString(firmdata, 0, lengthSize).Replace("-", String.Empty);
                int firstLengthByte = 4;
                // A marker equal to datatype1 keeps the 4-byte length. A marker equal to datatype2
                // selects the 8-byte length. Any other marker rejects the file.
                if (datatype1 != datatype)
                {
                    if (datatype2 != datatype)
                    {
                        // data type error
                        return ErrorDefine.FIMRWA_INVALID_FILE_NG;
                    }
                    else
                    {
                        // data type is 64b
                        firstLengthByte = 8;
                    }
                }

                byte[] firstLengthByteData = new byte[firstLengthByte];

                // get container length
                if (firmdata.Length < (lengthSize + firstLengthByte))
                {
                    return ErrorDefine.FIMRWA_INVALID_FILE_NG;
                }
                // The length bytes start right after the 4-byte marker.
                Array.Copy(firmdata, lengthSize, firstLengthByteData, 0, firstLengthByte);

                // The length is read big-endian: byte 0 is the most significant, and each
                // powers-of-16 factor shifts a byte by a multiple of 8 bits.
                int setContainer1_1 = Convert.ToInt16(firstLengthByteData[0]);
                int setContainer1_2 = Convert.ToInt16(firstLengthByteData[1]);
                int setContainer1_3 = Convert.ToInt16(firstLengthByteData[2]);
                int setContainer1_4 = Convert.ToInt16(firstLengthByteData[3]);
                int setContainer1_5 = 0;
                int setContainer1_6 = 0;
                int setContainer1_7 = 0;
                int setLength = 0;
                if (firstLengthByte == 4)
                {
                    // Example: length bytes 00 00 01 2C give 0x2C + 0x01*256 = 300, so container 1
                    // is 300 bytes long.
                    setLength = setContainer1_4 + setContainer1_3 * (int)(Math.Pow(16, 2)) + setContainer1_2 * (int)(Math.Pow(16, 4)) + setContainer1_1 * (int)(Math.Pow(16, 6));
                }
                else
                {
                    setContainer1_5 = Convert.ToInt16(firstLengthByteData[4]);
                    setContainer1_6 = Convert.ToInt16(firstLengthByteData[5]);
                    setContainer1_7 = Convert.ToInt16(firstLengthByteData[6]);
                    // The 8-byte form applies the same big-endian weighting across all eight
                    // bytes, from 16^14 for byte 0 down to 1 for byte 7.
                    setLength = Convert.ToInt16(firstLengthByteData[7]) + setContainer1_7 * (int)(Math.Pow(16, 2)) + setContainer1_6 * (int)(Math.Pow(16, 4)) + setContainer1_5 * (int)(Math.Pow(16, 6)) + setContainer1_4 * (int)(Math.Pow(16, 8)) + setContainer1_3 * (int)(Math.Pow(16, 10)) + setContainer1_2 * (int)(Math.Pow(16, 12)) + setContainer1_1 * (int)(Math.Pow(16, 14));
                }

                byte[] setContainer1 = new byte[setLength];
                // Container 1 is kept as the expected digest and only compared with the hash of
                // container 4 at the end.
                Array.Copy(firmdata, lengthSize + firstLengthByte, setContainer1, 0, setLength);

                // Container 2 starts right after container 1's marker, length field and payload.
                int offset2 = lengthSize + firstLengthByte +  setLength;

                // Set2 structure check
                string datatype21 = "00010200";
                string datatype22 = "10010200";

                int lengthSize2 = 4;
                int secondLengthByte = 4;

                // Container 2 needs room for its 4-byte marker and at least a 4-byte length field.
                if (firmdata.Length < (offset2 + lengthSize2 + secondLengthByte))
                {
                    return ErrorDefine.FIMRWA_INVALID_FILE_NG;
                }

                // Container 2 uses the same marker scheme with its own pair of accepted values.
                // The second value again selects an 8-byte length.
                string datatype2Check = BitConverter.ToString(firmdata, offset2, lengthSize2).Replace("-", String.Empty);
                if (datatype21 != datatype2Check)
                {
                    if (datatype22 != datatype2Check)
                    {
                        return ErrorDefine.FIMRWA_INVALID_FILE_NG;
                    }
                    else
                    {
                        secondLengthByte = 8;
                    }
                }

                byte[] secondLengthByteData = new byte[secondLengthByte];

                // Only the first four length bytes are read into the shared variables here. In the
                // 8-byte case the remaining four are read below.
                Array.Copy(firmdata, offset2 + lengthSize2, secondLengthByteData, 0, secondLengthByte);

                setContainer1_1 = Convert.ToInt16(secondLengthByteData[0]);
                setContainer1_2 = Convert.ToInt16(secondLengthByteData[1]);
                setContainer1_3 = Convert.ToInt16(secondLengthByteData[2]);
                setContainer1_4 = Convert.ToInt16(secondLengthByteData[3]);

                if (secondLengthByte == 4)
                {
                    setLength = setContainer1_4 + setContainer1_3 * (int)(Math.Pow(16, 2)) + setContainer1_2 * (int)(Math.Pow(16, 4)) + setContainer1_1 * (int)(Math.Pow(16, 6));
                }
                else
                {
                    setContainer1_5 = Convert.ToInt16(secondLengthByteData[4]);
                    setContainer1_6 = Convert.ToInt16(secondLengthByteData[5]);
                    setContainer1_7 = Convert.ToInt16(secondLengthByteData[6]);
                    setLength = Convert.ToInt16(secondLengthByteData[7]) + setContainer1_7 * (int)(Math.Pow(16, 2)) + setContainer1_6 * (int)(Math.Pow(16, 4)) + setContainer1_5 * (int)(Math.Pow(16, 6)) + setContainer1_4 * (int)(Math.Pow(16, 8)) + setContainer1_3 * (int)(Math.Pow(16, 10)) + setContainer1_2 * (int)(Math.Pow(16, 12)) + setContainer1_1 * (int)(Math.Pow(16, 14));
                }

                byte[] setContainer2 = new byte[setLength];
                // Container 2's payload is text listing the hardware IDs and builds this file is
                // for.
                Array.Copy(firmdata, offset2 + lengthSize2 + secondLengthByte, setContainer2, 0, setLength);

                int lengthSize23 = lengthSize2 + secondLengthByte + setLength;

                // offset3 marks the start of container 3 and is used in its bounds check and
                // reads.
                int offset3 = offset2 + lengthSize23;

                string buildno = string.Empty;
                string[] splits;
                // Each byte becomes one char, so non-ASCII bytes map straight to the same code
                // point rather than being decoded as UTF-8.
                for (int i = 0; i < setContainer2.Length; i++)
                {
                    buildno = buildno + Convert.ToString(Convert.ToChar(setContainer2[i]));
                }

                // Entries are comma-separated. Each entry has colon-separated hex hardware IDs,
                // one space, then colon-separated dotted builds, for example "1A:1B 2.1.0:2.1.1".
                splits = buildno.Split(',');
                if (splits.Length < 1) return ErrorDefine.FIMRWA_INVALID_FILE_NG;

                int cnt;
                for (cnt = 0; cnt < splits.Length; cnt++)
                {
                    // A missing space or an extra space in any entry rejects the whole file, even
                    // if a later entry would match.
                    string[] splitLine = splits[cnt].Split(' ');
                    if (splitLine.Length != 2)
                    {
                        return ErrorDefine.FIMRWA_INVALID_FILE_NG;
                    }
                    string[] splitHW = splitLine[0].Split(':');
                    string[] splitBN = splitLine[1].Split(':');

                    int hw;
                    // IDs are parsed as hex. Text that is not hex makes Convert throw, which ends
                    // in FIMRWA_INVALID_FILE_NG. When the loop ends with hw equal to
                    // splitHW.Length, no ID matched and the entry is skipped.
                    for (hw = 0; hw < splitHW.Length; hw++)
                    {
                        if (CamData.HWID == Convert.ToInt32(splitHW[hw], 16))
                        {
                            break;
                        }
                    }

                    // model number match start
                    if (hw < splitHW.Length)
                    {
                        int bn;
                        for (bn = 0; bn < splitBN.Length; bn++)
                        {
                            // Every build listed for a matching hardware ID needs at least three
                            // dotted parts. Only the first three are compared.
                            string[] bnParts = splitBN[bn].Split('.');
                            if (bnParts.Length < 3)
                            {
                                return ErrorDefine.FIMRWA_INVALID_FILE_NG;
                            }

                            // The parts are compared as text, so "01" and "1" do not match.
                            // Example: HWID 0x1B, FirmVersion "2.1.1" and entry "1A:1B
                            // 2.1.0:2.1.1" match on the second build.
                            string[] fwparts = CamData.FirmVersion.Split('.');
                            if (bnParts[0] == fwparts[0] && bnParts[1] == fwparts[1] && bnParts[2] == fwparts[2])
                            {
                                break;
                            }
                        }
                        // A matching build exits the entry loop with cnt below splits.Length. That
                        // value is the only signal that a match was found.
                        if (bn < splitBN.Length)
                        {
                            break;
                        }
                    }
                }
                // No entry named both this camera's HWID and its current firmware version, so the
                // file is for another model or version.
                if (cnt >= splits.Length)
                {
                    return ErrorDefine.FIMRWA_NOTMATCH_MODEL;
                }

                // firmware version get
                string datatype3_1 = "00010300";
                string datatype3_2 = "10010300";
                int lengthSize3 = 4;
                int thirdLengthByte = 4;

                // Container 3 starts right after container 2 and holds the version text of the new
                // firmware.
                if (firmdata.Length < (offset3 + lengthSize3 + thirdLengthByte))
                {
                    return ErrorDefine.FIMRWA_INVALID_FILE_NG;
                }

                string datatype3 = BitConverter.ToString(firmdata, offset3, lengthSize3).Replace("-", String.Empty);
                if (datatype3_1 != datatype3)
                {
                    if (datatype3_2 != datatype3)
                    {
                        return ErrorDefine.FIMRWA_INVALID_FILE_NG;
                    }
                    else
                    {
                        thirdLengthByte = 8;
                    }
                }

                byte[] thirdLengthByteData = new byte[thirdLengthByte];
                // Container 3's length field follows the same 4/8-byte rule, chosen by its own
                // marker pair.
                Array.Copy(firmdata, offset3 + lengthSize3, thirdLengthByteData, 0, thirdLengthByte);

                setContainer1_1 = Convert.ToInt16(thirdLengthByteData[0]);
                setContainer1_2 = Convert.ToInt16(thirdLengthByteData[1]);
                setContainer1_3 = Convert.ToInt16(thirdLengthByteData[2]);
                setContainer1_4 = Convert.ToInt16(thirdLengthByteData[3]);

                if (thirdLengthByte == 4)
                {
                    setLength = setContainer1_4 + setContainer1_3 * (int)(Math.Pow(16, 2)) + setContainer1_2 * (int)(Math.Pow(16, 4)) + setContainer1_1 * (int)(Math.Pow(16, 6));
                }
                else
                {
                    setContainer1_5 = Convert.ToInt16(thirdLengthByteData[4]);
                    setContainer1_6 = Convert.ToInt16(thirdLengthByteData[5]);
                    setContainer1_7 = Convert.ToInt16(thirdLengthByteData[6]);
                    setLength = Convert.ToInt16(thirdLengthByteData[7]) + setContainer1_7 * (int)(Math.Pow(16, 2)) + setContainer1_6 * (int)(Math.Pow(16, 4)) + setContainer1_5 * (int)(Math.Pow(16, 6)) + setContainer1_4 * (int)(Math.Pow(16, 8)) + setContainer1_3 * (int)(Math.Pow(16, 10)) + setContainer1_2 * (int)(Math.Pow(16, 12)) + setContainer1_1 * (int)(Math.Pow(16, 14));
                }

                byte[] setContainer3 = new byte[setLength];
                Array.Copy(firmdata, offset3 + lengthSize3 + thirdLengthByte, setContainer3, 0, setLength);

                int lengthSize34 = lengthSize3 + thirdLengthByte + setLength;

                // offset4 is the sum of containers 1 to 3 and marks where container 4 begins.
                int offset4 = offset2 + lengthSize23 + lengthSize34;

                string verno = string.Empty;
                // The version text is decoded the same way as container 2, one char per byte.
                for (int i = 0; i < setContainer3.Length; i++)
                {
                    verno = verno + Convert.ToString(Convert.ToChar(setContainer3[i]));
                }

                // The version needs at least three dotted parts. Every part, including any beyond
                // three, is handed to the caller.
                string[] vsplits = verno.Split('.');
                if (vsplits.Length < 3)
                {
                    return ErrorDefine.FIMRWA_INVALID_FILE_NG;
                }

                for (int i = 0; i < vsplits.Length; i++)
                {
                    // buildList is filled before the downgrade and digest checks, so the caller
                    // gets the version even when a later check fails.
                    buildList.Add(vsplits[i]);
                }

                // downgrade error check start
                if (!IsAllowedDownGrade)
                {
                    // The downgrade check only runs when IsAllowedDownGrade is false.
                    string curBuildNo = string.Empty;
                    if (GetMobileBuidNoNotice != null)
                    {
                        // The build number of the running firmware comes from the
                        // GetMobileBuidNoNotice delegate, keyed by the camera's Uuid. Without a
                        // handler, curBuildNo stays empty and the file is rejected below.
                        curBuildNo = GetMobileBuidNoNotice(CamData.Uuid);
                    }
                    // Splitting an empty string gives one part, so a missing current build fails
                    // this check.
                    string[] curbuildParts = curBuildNo.Split('.');
                    if (curbuildParts.Length < 3)
                    {
                        return ErrorDefine.FIMRWA_INVALID_FILE_NG;
                    }

                    // Parts are compared numerically from left to right. Example: file 2.1.5
                    // against current 2.1.3 breaks at the third part with nRet unchanged. Current
                    // 2.2.0 hits a lower part and sets SAME_VERSION. An identical version sets
                    // SAME_VERSION on the last part.
                    for (int i = 0; i < vsplits.Length; i++)
                    {
                        if (Convert.ToInt32(vsplits[i]) > Convert.ToInt32(curbuildParts[i]))
                        {
                            break;
                        }
                        else if (Convert.ToInt32(vsplits[i]) == Convert.ToInt32(curbuildParts[i]))
                        {
                            if (i == vsplits.Length - 1)
                            {
                                nRet = ErrorDefine.FIMRWA_SAME_VERSION;

                            }
                        }
                        else
                        {
                            nRet = ErrorDefine.FIMRWA_SAME_VERSION;
                            break;
                        }
                    }
                }
                // Any nonzero nRet becomes FIMRWA_SAME_VERSION. Parsing continues, so a broken
                // container 4 can still replace this result with FIMRWA_INVALID_FILE_NG.
                if (nRet != 0)
                {
                    nRet = ErrorDefine.FIMRWA_SAME_VERSION;
                }

                // set4 structure check
                string datatype4_1 = "00010400";
                string datatype4_2 = "10010400";
                int lengthSize4 = 4;
                int fourthLengthByte = 4;

                // Container 4 is the firmware payload itself.
                if (firmdata.Length < (offset4 + lengthSize4 + fourthLengthByte))
                {
                    return ErrorDefine.FIMRWA_INVALID_FILE_NG;
                }

                string datatype4 = BitConverter.ToString(firmdata, offset4, lengthSize4).Replace("-", String.Empty);
                if (datatype4_1 != datatype4)
                {
                    if (datatype4_2 != datatype4)
                    {
                        return ErrorDefine.FIMRWA_INVALID_FILE_NG;
                    }
                    else
                    {
                        fourthLengthByte = 8;
                    }
                }

                byte[] fourthLengthByteData = new byte[fourthLengthByte];
                Array.Copy(firmdata, offset4 + lengthSize4, fourthLengthByteData, 0, fourthLengthByte);

                setContainer1_1 = Convert.ToInt16(fourthLengthByteData[0]);
                setContainer1_2 = Convert.ToInt16(fourthLengthByteData[1]);
                setContainer1_3 = Convert.ToInt16(fourthLengthByteData[2]);
                setContainer1_4 = Convert.ToInt16(fourthLengthByteData[3]);

                if (fourthLengthByte == 4)
                {
                    setLength = setContainer1_4 + setContainer1_3 * (int)(Math.Pow(16, 2)) + setContainer1_2 * (int)(Math.Pow(16, 4)) + setContainer1_1 * (int)(Math.Pow(16, 6));
                }
                else
                {
                    setContainer1_5 = Convert.ToInt16(fourthLengthByteData[4]);
                    setContainer1_6 = Convert.ToInt16(fourthLengthByteData[5]);
                    setContainer1_7 = Convert.ToInt16(fourthLengthByteData[6]);
                    setLength = Convert.ToInt16(fourthLengthByteData[7]) + setContainer1_7 * (int)(Math.Pow(16, 2)) + setContainer1_6 * (int)(Math.Pow(16, 4)) + setContainer1_5 * (int)(Math.Pow(16, 6)) + setContainer1_4 * (int)(Math.Pow(16, 8)) + setContainer1_3 * (int)(Math.Pow(16, 10)) + setContainer1_2 * (int)(Math.Pow(16, 12)) + setContainer1_1 * (int)(Math.Pow(16, 14));
                }

                byte[] setContainer4 = new byte[setLength];
                // The local catch maps an over-long payload length straight to
                // FIMRWA_INVALID_FILE_NG.
                try
                {
                    Array.Copy(firmdata, offset4 + lengthSize4 + fourthLengthByte, setContainer4, 0, setLength);
                }
                catch
                {
                    return ErrorDefine.FIMRWA_INVALID_FILE_NG;
                }

                // SHA-1 gives a 20-byte digest, so container 1 must be exactly 20 bytes to pass
                // the length check below.
                SHA1CryptoServiceProvider cryp = new SHA1CryptoServiceProvider();
                byte[] nHash = cryp.ComputeHash(setContainer4);

                if (nHash.Length != setContainer1.Length)
                {
                    return ErrorDefine.FIMRWA_INVALID_FILE_NG;
                }

                // The digest is compared byte by byte. The first mismatch rejects the file.
                for (int i = 0; i < nHash.Length; i++)
                {
                    if (nHash[i] != setContainer1[i])
                    {
                        return ErrorDefine.FIMRWA_INVALID_FILE_NG;
                    }
                }

                // From here on, CamData.FirmData holds only the payload. This happens even when
                // nRet is FIMRWA_SAME_VERSION.
                CamData.FirmData = setContainer4;
            }
            catch
            {
                // Parse errors such as out-of-range copies or non-hex IDs all become
                // FIMRWA_INVALID_FILE_NG.
                nRet = ErrorDefine.FIMRWA_INVALID_FILE_NG;
            }

            return nRet;
        }

        /// <summary>
        ///  Check the firmware version that becomes the object of update.
        /// </summary>
        /// <param name="versionList">store a version</param>
        /// <returns></returns>
        public virtual int CheckFirmVersion(List<string> versionList)
        {
            // Reads a "version build" text field from 16 bytes at offset 112 of CamData.FirmData.
            // It compares that with CamData.FirmVersion and CamData.BuildNo, then reports the
            // file's first three version parts and its build through versionList.
            int ret = 0;
            string str;
            string system_Version;
            string buildno;
            byte[] firmDataSystemVersion = new byte[16];

            // CamData.FirmData must be at least 128 bytes for this copy. Otherwise Array.Copy
            // throws, and nothing in this method catches it.
            Array.Copy(CamData.FirmData, 112, firmDataSystemVersion, 0, 16);
            str = Encoding.UTF8.GetString(firmDataSystemVersion);
            // A double NUL ends the text field. If the 16 bytes hold no double NUL, the field is
            // taken as malformed.
            int indexOfDoubleNull = str.IndexOf("\0\0");
            if (indexOfDoubleNull < 0)
            {
                return ErrorDefine.FIMRWA_INVALID_FILE_NG;
            }
            str = str.Substring(0, indexOfDoubleNull);
            if (str.Length >= 16)
            {
                return ErrorDefine.FIMRWA_INVALID_FILE_NG;
            }

            // The field must be exactly "version build" with one space, for example "2.1.0 120".
            string[] blv = str.Split(' ');
            if (blv.Length != 2)
            {
                return ErrorDefine.FIMRWA_INVALID_FILE_NG;
            }

            system_Version = blv[0];
            buildno = blv[1];

            string[] splist = system_Version.Split('.');
            string[] cursplit = CamData.FirmVersion.Split('.');

            // The file version and the camera version need the same number of dotted parts, so
            // each part can be compared by index.
            if (splist.Length != cursplit.Length)
            {
                return ErrorDefine.FIMRWA_INVALID_FILE_NG;
            }

            if (!IsNumericVersion(splist, buildno))
            {
                return ErrorDefine.FIMRWA_INVALID_FILE_NG;
            }

            int j;
            // Comparison goes from left to right. A higher part accepts at once, a lower part sets
            // SAME_VERSION, and equal parts move on to the next one.
            for (j = 0; j < splist.Length; j++)
            {
                if (Convert.ToInt32(splist[j]) > Convert.ToInt32(cursplit[j]))
                {
                    break;
                }
                else if (Convert.ToInt32(splist[j]) == Convert.ToInt32(cursplit[j]))
                {
                    continue;
                }
                else
                {
                    ret = ErrorDefine.FIMRWA_SAME_VERSION;
                    break;
                }
            }

            // When every part is equal, the build decides. Example: file 2.1.0 120 against camera
            // 2.1.0 build 118 passes, while build 120 or higher on the camera gives SAME_VERSION.
            if (j >= splist.Length)
            {
                if (Convert.ToInt32(buildno) <= Convert.ToInt32(CamData.BuildNo))
                {
                    ret = ErrorDefine.FIMRWA_SAME_VERSION;
                }
            }

            // Allowing downgrade clears any version rejection. The cancel check after it still
            // takes precedence.
            if (IsAllowedDownGrade)
            {
                ret = ErrorDefine.NO_ERROR;
            }

            if (IsStoped)
            {
                ret = ErrorDefine.FIMRWA_PROCESS_CANCEL;
            }

            try
            {
                // The list is filled even when ret is SAME_VERSION. If the version has fewer than
                // three parts, the parts already added stay in the list and the result becomes
                // FIMRWA_INVALID_FILE_NG.
                versionList.Add(splist[0]);
                versionList.Add(splist[1]);
                versionList.Add(splist[2]);
                versionList.Add(buildno);
            }
            catch
            {
                ret = ErrorDefine.FIMRWA_INVALID_FILE_NG;
            }
            return ret;
        }

        /// <summary>
        /// Whether every part of the firmware file's version and its build number are numbers.
        /// </summary>
        private static bool IsNumericVersion(string[] versionParts, string buildno)
        {
            // Every dotted part and the build number must parse as an int. An empty part, as in
            // "2..1", fails.
            int number;
            return Array.TrueForAll(versionParts, part => int.TryParse(part, out number)) && int.TryParse(buildno, out number);
        }

        /// <summary>
        /// The firmware version confirmation of which the font becomes object is added.
        /// </summary>
        /// <param name="versionList">store a version</param>
        /// <returns></returns>
        public virtual int CheckFirmVersionWithFont(List<string> versionList)
        {
            // Like CheckFirmVersion, but reads the field at offset 144. An optional third word
            // picks fwupType: a word containing "F" means firmware, any other word means a font
            // update checked against the camera's font version, and no third word means Old. Each
            // type uses its own comparison rules.
            int ret = ErrorDefine.NO_ERROR;
            string strBuff;
            byte[] firmDataSystemVersion = new byte[16];
            Array.Copy(CamData.FirmData, 144, firmDataSystemVersion, 0, 16);
            strBuff = Encoding.UTF8.GetString(firmDataSystemVersion);
            int indexOfDoubleNull = 0;
            try
            {
                // When there is no double NUL, IndexOf returns -1 and Substring throws. The catch
                // turns that into FIMRWA_INVALID_FILE_NG.
                indexOfDoubleNull = strBuff.IndexOf("\0\0");
                strBuff = strBuff.Substring(0, indexOfDoubleNull);
            }
            catch
            {
                return ErrorDefine.FIMRWA_INVALID_FILE_NG;
            }

            if (strBuff.Length >= 16)
            {
                return ErrorDefine.FIMRWA_INVALID_FILE_NG;
            }
            string[] blvf = strBuff.Split(' ');
            // At least version and build are required. A third word is only used when there are
            // exactly three words.
            if (blvf.Length < 2)
            {
                return ErrorDefine.FIMRWA_INVALID_FILE_NG;
            }
            string system_Version = blvf[0];
            string buildno = blvf[1];
            string font_version = string.Empty;
            string font_buildno = string.Empty;
            if (blvf.Length == 3)
            {
                // The test is case-sensitive: only an uppercase F selects the firmware path.
                if (blvf[2].Contains("F"))
                {
                    fwupType = FirmUpType.Firm;
                }
                else
                {
                    fwupType = FirmUpType.Font;
                    // sequence number create
                    byte[] aryRand = new byte[4];
                    // A random sequence number is put in the query string of the version request.
                    new RNGCryptoServiceProvider().GetBytes(aryRand);
                    int seqNumber = BitConverter.ToInt32(aryRand, 0);
                    Connect();

                    // get version of the camera
                    string url = "cgi-bin/fautils?getversion&seq=" + seqNumber.ToString();
                    // A failed request is reported as FIMRWA_SAME_VERSION, not as a communication
                    // error.
                    ret = SendURL(url, null);

                    if (ret != ErrorDefine.NO_ERROR)
                    {
                        Disconnect();
                        return ErrorDefine.FIMRWA_SAME_VERSION;
                    }
                    else
                    {
                        string readAllStr = HttpProt.ReadAllString();
                        Disconnect();

                        // Each value runs from just after its key to the next '\n'. If there is no
                        // newline, the rest of the response is taken.
                        int indexOfver = readAllStr.IndexOf("FONTS_VERSION=");
                        if (indexOfver >= 0)
                        {
                            indexOfver += "FONTS_VERSION=".Length;
                            font_version = readAllStr.Substring(indexOfver);
                            string[] strbuf2 = font_version.Split('\n');
                            if (strbuf2.Length > 1)
                            {
                                font_version = strbuf2[0];
                            }
                        }

                        int indexOfbld = readAllStr.IndexOf("FONTS_BUILD=");
                        if (indexOfbld >= 0)
                        {
                            indexOfbld += "FONTS_BUILD=".Length;
                            font_buildno = readAllStr.Substring(indexOfbld);
                            string[] strbuf2 = font_buildno.Split('\n');
                            if (strbuf2.Length > 1)
                            {
                                font_buildno = strbuf2[0];
                            }
                        }
                        // If either key is missing, the font comparison is dropped and the Old
                        // rules are used instead.
                        if (indexOfver < 0 || indexOfbld < 0)
                        {   // The camera version acquisitions of the HTTP communication fail.
                            fwupType = FirmUpType.Old;  // maybe old camera
                        }
                    }
                }
            }
            else
            {
                fwupType = FirmUpType.Old;
            }

            string[] splist = system_Version.Split('.');
            string[] cursplit = CamData.FirmVersion.Split('.');

            // When the part counts differ, only a camera in FactoryDefault status is accepted. The
            // list is then filled as far as the parts allow, and no version comparison is made.
            if (splist.Length != cursplit.Length)
            {
                if (CameraStatus != CameraStatusType.FactoryDefault)
                {
                    return ErrorDefine.FIMRWA_INVALID_FILE_NG;
                }

                try
                {
                    versionList.Add(splist[0]);
                    versionList.Add(splist[1]);
                    versionList.Add(splist[2]);
                    versionList.Add(buildno);
                }
                catch
                {
                    // do nothing
                }
                return ErrorDefine.NO_ERROR;
            }

            if (!IsNumericVersion(splist, buildno))
            {
                return ErrorDefine.FIMRWA_INVALID_FILE_NG;
            }

            int j = 0;

            // Firmware rules match CheckFirmVersion: the file must be newer, or the same version
            // with a higher build.
            if (fwupType == FirmUpType.Firm)
            {
                for (j = 0; j < splist.Length; j++)
                {
                    if (Convert.ToInt32(splist[j]) > Convert.ToInt32(cursplit[j]))
                    {
                        break;
                    }
                    else if (Convert.ToInt32(splist[j]) == Convert.ToInt32(cursplit[j]))
                    {
                        continue;
                    }
                    else
                    {
                        ret = ErrorDefine.FIMRWA_SAME_VERSION;
                        break;
                    }
                }
                if (j >= splist.Length && Convert.ToInt32(buildno) <= Convert.ToInt32(CamData.BuildNo))
                {
                    ret = ErrorDefine.FIMRWA_SAME_VERSION;
                }
            }
            else if (fwupType == FirmUpType.Font)
            {
                // The font version reported by the camera needs as many parts as the camera
                // firmware version, because both are indexed with the file version's parts.
                string[] fotlist = font_version.Split('.');
                if (fotlist.Length != cursplit.Length)
                {
                    return ErrorDefine.FIMRWA_INVALID_FILE_NG;
                }
                // The file must be newer than the camera's font, or the same font version with a
                // higher build than FONTS_BUILD.
                while (j < splist.Length)
                {
                    if (Convert.ToInt32(splist[j]) > Convert.ToInt32(fotlist[j]))
                    {
                        break;
                    }
                    else if (Convert.ToInt32(splist[j]) == Convert.ToInt32(fotlist[j]))
                    {
                        j++;
                        continue;
                    }
                    else
                    {
                        ret = ErrorDefine.FIMRWA_SAME_VERSION;
                        break;
                    }
                }
                if (j >= splist.Length && Convert.ToInt32(buildno) <= Convert.ToInt32(font_buildno))
                {
                    ret = ErrorDefine.FIMRWA_SAME_VERSION;
                }

                // A font file that passes must also not be newer than the camera firmware.
                // Example: font file 1.3.0 on firmware 1.2.0 finds 3 > 2 and gives SAME_VERSION,
                // while 1.2.0 or lower is accepted.
                if (ret == ErrorDefine.NO_ERROR)
                {
                    for (int i = 0; i < splist.Length; i++)
                    {
                        if (Convert.ToInt32(splist[i]) < Convert.ToInt32(cursplit[i]))
                        {
                            break;
                        }
                        else if (Convert.ToInt32(splist[i]) == Convert.ToInt32(cursplit[i]))
                        {
                            continue;
                        }
                        else
                        {
                            ret = ErrorDefine.FIMRWA_SAME_VERSION;
                            break;
                        }
                    }
                }
            }
            else
            {
                // Old rules match the firmware rules, except that the build test below is strict.
                while (j < splist.Length)
                {
                    if (Convert.ToInt32(splist[j]) > Convert.ToInt32(cursplit[j]))
                    {
                        break;
                    }
                    else if (Convert.ToInt32(splist[j]) == Convert.ToInt32(cursplit[j]))
                    {
                        j++;
                        continue;
                    }
                    else
                    {
                        ret = ErrorDefine.FIMRWA_SAME_VERSION;
                        break;
                    }
                }
                // With equal versions, only a lower file build is rejected. Example: file 2.1.0
                // build 50 on a camera at build 50 passes here but would fail the firmware rules.
                if (j >= splist.Length && Convert.ToInt32(buildno) < Convert.ToInt32(CamData.BuildNo))
                {
                    ret = ErrorDefine.FIMRWA_SAME_VERSION;
                }
            }

            // Downgrade permission and then cancellation override the result, in the same order as
            // CheckFirmVersion.
            if (IsAllowedDownGrade)
            {
                ret = ErrorDefine.NO_ERROR;
            }

            if (IsStoped)
            {
                ret = ErrorDefine.FIMRWA_PROCESS_CANCEL;
            }

            try
            {
                versionList.Add(splist[0]);
                versionList.Add(splist[1]);
                versionList.Add(splist[2]);
                versionList.Add(buildno);
            }
            catch
            {
                ret = ErrorDefine.FIMRWA_INVALID_FILE_NG;
            }

            return ret;
        }

        /// <summary>
        /// Whether update is possible could definition
        /// </summary>
        /// <param name="verData">data for confirmation</param>
        /// <returns></returns>
        protected virtual int JudgeWhetherPossibleToUpdate(VersionData verData)
        {
            // The base class accepts every version pair. Overrides decide from the file and camera
            // data collected by CheckVersionData.
            return ErrorDefine.NO_ERROR;
        }

        /// <summary>
        /// Version check
        /// </summary>
        /// <param name="versionList">Version List</param>
        /// <returns></returns>
        public int CheckVersionData(List<string> versionList)
        {
            // Collects file data and then camera data into one VersionData. Camera data is only
            // fetched when the file data was read without error.
            int ret = ErrorDefine.NO_ERROR;
            VersionData ver = new VersionData();
            ret = GetFileData(ref ver);
            if (ret == ErrorDefine.NO_ERROR)
            {
                ret = GetCameraData(ref ver);
            }

            // Without downgrade permission, the update decision is left to
            // JudgeWhetherPossibleToUpdate, but only when both reads succeeded.
            if (!IsAllowedDownGrade)
            {
                if (ret == ErrorDefine.NO_ERROR)
                {
                    ret = JudgeWhetherPossibleToUpdate(ver);
                }
            }
            else if (ver.fileVersion != null)
            {
                // With downgrade permission, any earlier error is dropped as long as a file
                // version was read.
                ret = ErrorDefine.NO_ERROR;
            }

            // Cancellation wins over every other result and leaves versionList untouched.
            if (IsStoped)
            {
                ret = ErrorDefine.FIMRWA_PROCESS_CANCEL;
            }
            else if (ret == ErrorDefine.NO_ERROR)
            {
                // On success the list gets the first three dotted parts of the file version and
                // then the file build number.
                string[] versions = ver.fileVersion.Split('.');
                versionList.Add(versions[0]);
                versionList.Add(versions[1]);
                versionList.Add(versions[2]);
                versionList.Add(ver.fileBuildNum);
            }
            return ret;
        }

        /// <summary>
        /// firmware file for updating sends
        /// </summary>
        /// <returns></returns>
        public virtual int TransferFirmData()
        {
            // The cancel flag is checked before connecting, so a stopped process opens no
            // connection.
            if (IsStoped)
            {
                return ErrorDefine.FIMRWA_PROCESS_CANCEL;
            }

            int ret = ErrorDefine.NO_ERROR;

            Connect();
            RequestSettings req = new RequestSettings();
            if (req == null) return ErrorDefine.FIMRWA_INTERNAL_ERROR;
            req.Method = RequestSettings.MethodType.POST;
            req.ContentData = CamData.FirmData;
            // AppData.fwupConnectionTimeout is in seconds. It is converted to milliseconds, so 30
            // becomes 30000.
            req.ConnectTimeout = AppData.fwupConnectionTimeout * 1000;

            // CamData.FirmData is posted as the request body. After AnalyzeMobileFile it holds the
            // verified payload rather than the whole file.
            ret = SendURL("/-wvdata-/FileData?path=/tmp/netcam_fw.0000", req);

            if (ret == ErrorDefine.NO_ERROR)
            {
                // A successful send with an empty response body still counts as a failure.
                string strRet = HttpProt.ReadAllString();
                if (string.IsNullOrEmpty(strRet))
                {
                    ret = ErrorDefine.FIMRWA_INTERNAL_ERROR;
                }
            }

            // Disconnect runs on every path after Connect, whatever SendURL returned.
            Disconnect();

            return ret;
        }

        /// <summary>
        /// firmware file for updating sends　- for old version camera
        /// </summary>
        /// <returns></returns>
        public virtual int TransferFirmDataOldVer()
        {
            return ErrorDefine.NO_ERROR;
        }

        /// <summary>
        /// About load of the MOBILE file
        /// </summary>
        /// <returns></returns>
        protected virtual int LoadMobileFileData()
        {
            // The result starts as FIMRWA_OTHER_ERROR and only changes once the file has been
            // opened.
            int ret = ErrorDefine.FIMRWA_OTHER_ERROR;
            // FirmSavePath is set here, before the file is opened, so it is assigned even when
            // loading fails.
            CamData.FirmSavePath = "/mnt_flash/ftp/local/mobile.squashfs";

            FileStream fs = null;
            try
            {
                // File data acquisition where Mobile file is read
                fs = new FileStream(CamData.MobilePath, FileMode.Open, FileAccess.Read);
                // The accepted size runs from 128 bytes up to 20 * 1024 * 1024 = 20,971,520 bytes,
                // both ends included.
                if (fs.Length > 20 * 1024 * 1024 || fs.Length < 128)
                {
                    ret = ErrorDefine.FIMRWA_INVALID_FILE_NG;
                }
                else
                {
                    CamData.FirmData = new byte[fs.Length];
                    // The whole file is read in one Read call into a buffer sized from the file
                    // length.
                    fs.Read(CamData.FirmData, 0, CamData.FirmData.Length);
                    ret = ErrorDefine.NO_ERROR;
                }
                fs.Close();
                fs.Dispose();
            }
            catch
            {
                if (fs != null)
                {
                    fs.Close();
                }
                ret = ErrorDefine.FIMRWA_OTHER_ERROR;
            }
            // Pending window messages are processed after the read, whether it succeeded or not.
            Application.DoEvents();

            return ret;
        }

        /// <summary>
        /// camera server check
        /// </summary>
        /// <returns></returns>
        public virtual int CheckCameraServer()
        {
            return ErrorDefine.NO_ERROR;
        }

        /// <summary>
        /// camera server check - for old version camera
        /// </summary>
        /// <returns></returns>
        public virtual int CheckCameraServerOldVer()
        {
            return ErrorDefine.NO_ERROR;
        }

        /// <summary>
        /// camera server check - for old version camera
        /// </summary>
        /// <returns></returns>
        protected virtual int CheckCameraServerRS()
        {
            return ErrorDefine.NO_ERROR;
        }

        /// <summary>
        /// Download the file - with WvData
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        public virtual int DownloadFiles(FileStream fs)
        {
            // Downloads go through the WvData transfer.
            return WvDataDownloadFiles(fs);
        }

        /// <summary>
        ///  Camera reboot
        /// </summary>
        /// <param name="isNoSleep">Whether sleep does not:Default he is false.</param>
        /// <returns></returns>
        public virtual int Reboot(bool isNoSleep = false)
        {
            // With isNoSleep, authentication is checked first. An auth failure also marks the
            // camera status as AuthError, and both failure kinds are stored in ErrorCode.
            int ret = ErrorDefine.NO_ERROR;
            if (isNoSleep)
            {
                // ChkAuth results other than the two handled below let the reboot go ahead.
                ret = ChkAuth();
                if (ret == ErrorDefine.FIMRWA_AUTHENC_NG)
                {
                    CameraStatus = CameraStatusType.AuthError;
                    ErrorCode = ret;
                    return ret;
                }
                else if (ret == ErrorDefine.FIMRWA_INTERNAL_ERROR)
                {
                    ErrorCode = ret;
                    return ret;
                }
            }

            // A temporary address, when one is set, replaces the camera's valid IP address as the
            // reboot target.
            string ipaddr = CamData.GetValidIPAddress(false, false);
            if (!string.IsNullOrEmpty(TempIPaddr))
            {
                ipaddr = TempIPaddr;
            }

            ret = SendReboot(0, ipaddr, CamData.PortNum, CamData.User, CamData.Password, CamData.IsUseSSL);
            //If waiting it doesn't do, DNS will not be within the wait time same domain name.
            if (!isNoSleep)
            {
                // The 10-second wait only happens when the reboot request failed and isNoSleep is
                // false.
                if (ret != ErrorDefine.NO_ERROR)
                {
                    System.Threading.Thread.Sleep(10 * 1000);
                }
            }

            // The send result is stored in ErrorCode and also returned.
            ErrorCode = ret;
            return ret;
        }

        /// <summary>
        /// Get the model and version of the camera
        /// </summary>
        /// <returns></returns>
        protected virtual string GetModelVersion()
        {
            // The "Model : " and "Ver. " markers in this line are the ones ReadModelAndVerSion
            // searches for, so the two methods must keep the same format.
            string sLine = string.Format("Model : {0} Ver. {1}", CamData.ModelName, CamData.FirmVersion);

            return sLine;
        }

        /// <summary>
        /// The header of the backup file is written.
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        public virtual int WriteBackupHeader(FileStream fs)
        {
            // The base class writes no header.
            return ErrorDefine.NO_ERROR;
        }

        /// <summary>
        /// The header of the backup file is written. – for old version camera
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        public virtual int WriteBackupHeaderOldVer(FileStream fs)
        {
            return ErrorDefine.NO_ERROR;
        }

        /// <summary>
        /// The header of the backup file is checked.
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="nFileSize"></param>
        /// <returns></returns>
        protected virtual int CheckBackupHeader(FileStream fs, long nFileSize)
        {
            //size check
            if (nFileSize <= 1536)
            {
                // A backup of 1536 bytes or less is too small to be valid.
                return ErrorDefine.FIMRWA_BKUP_INVALID;
            }

            //Model name and version confirmation
            string[] strModelVer = ReadModelAndVerSion(fs);
            // A backup whose header has no model-and-version line, or names another model, is
            // rejected as the wrong file.
            if (strModelVer == null)
            {
                return ErrorDefine.FIMRWA_BKUP_FILE_INVALID;
            }
            if (CamData.ModelName != strModelVer[0])
            {
                return ErrorDefine.FIMRWA_BKUP_FILE_INVALID;
            }
            // A negative result from Utils.CompareVersion of the camera firmware version against
            // the backup's version rejects the backup for its version.
            if (Utilities.Utils.CompareVersion(CamData.FirmVersion, strModelVer[1]) < 0)
            {
                return ErrorDefine.FIMWRA_BKUP_VER_INVALID;
            }

            return ErrorDefine.NO_ERROR;
        }

        /// <summary>
        /// The header of the backup file is checked. – for old version camera
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="nFileSize"></param>
        /// <returns></returns>
        public virtual int CheckBackupHeaderOldVer(FileStream fs, long nFileSize)
        {
            return ErrorDefine.NO_ERROR;
        }

        /// <summary>
        /// The header of the backup file is checked.
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="nFileSize"></param>
        /// <returns></returns>
        public virtual int CheckBackupHeaderNewVer(FileStream fs, long nFileSize)
        {
            return ErrorDefine.NO_ERROR;
        }

        /// <summary>
        /// The file version is checked.
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        public virtual int CheckFileVersion(FileStream fs)
        {
            return ErrorDefine.NO_ERROR;
        }

        /// <summary>
        /// The file version is checked. – for old version camera
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        public virtual int CheckFileVersionOldVer(FileStream fs)
        {
            return ErrorDefine.NO_ERROR;
        }
        /// <summary>
        /// A model and the version are acquired from the backup file.
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        protected virtual string[] ReadModelAndVerSion(FileStream fs)
        {
            // Returns { model, version } taken from the first line that has both markers, or null
            // when no line does or reading fails.
            string[] ret = null;
            try
            {
                ArrayList array = new ArrayList();
                StreamReader sr = new StreamReader(fs, Encoding.Default);
                string readLine;
                string model = "";
                string version = "";
                int posMod = -1;
                int postVer = -1;
                // Lines are read until one line holds both markers. If none does, readLine ends as
                // null.
                while ((readLine = sr.ReadLine()) != null)
                {
                    posMod = readLine.IndexOf("Model : ");
                    postVer = readLine.IndexOf("Ver. ");
                    if (posMod >= 0 && postVer >= 0)
                        break;
                }

                // posMod moves past the model marker. The model text is only taken when "Ver. "
                // comes after it.
                posMod += "Model : ".Length;
                if (readLine != null && postVer > posMod)
                {
                    // Example: "Model : ABC Ver. 1.2.3" gives the model "ABC" from between the
                    // markers and the version "1.2.3" from the rest, both trimmed.
                    model = readLine.Substring(posMod, postVer - posMod);
                    array.Add(model.Trim());

                    postVer += "Ver. ".Length;
                    version = readLine.Substring(postVer);
                    array.Add(version.Trim());

                    ret = (string[])array.ToArray(typeof(string));
                }

                // The StreamReader reads ahead in blocks, so the stream is rewound for later
                // readers. This is skipped when an exception is thrown.
                fs.Seek(0, SeekOrigin.Begin);
            }

            catch
            {
                // do nothing
            }

            return ret;
        }

        /// <summary>
        /// The file list in the camera is acquired.
        /// </summary>
        /// <param name="strInBuff">character string buffer</param>
        /// <param name="outList">file name list</param>
        /// <param name="mode">file or directory</param>
        /// <returns>outList's count</returns>
        protected virtual int GetFileList(string strInBuff, out string[] outList, bool mode)
        {
            // outList stays null when nothing matches. The return value is the number of names
            // collected.
            outList = null;
            System.Collections.ArrayList alist = new System.Collections.ArrayList(); ;

            string lineSeparater = "\r\n";

            int pos = 0;
            int end = 0;
            // Empty or null input returns ErrorDefine.NO_ERROR with outList null.
            if (string.IsNullOrEmpty(strInBuff))
            {
                return ErrorDefine.NO_ERROR;
            }

            // Adding a final CRLF makes the loop below also see the last line.
            if (!strInBuff.EndsWith(lineSeparater))
            {
                strInBuff += lineSeparater;
            }
            pos = strInBuff.IndexOf(lineSeparater);

            do
            {
                // Each item is the text between the end of the previous CRLF and the next one.
                string item = strInBuff.Substring(end, pos - end);
                if (mode)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        // A line whose first char is 'd' counts as a directory. mode true collects
                        // every other line, and false collects only these.
                        if (item.Substring(0, 1) != "d")
                        {
                            // The name is everything after the last space, so a name that itself
                            // holds a space is cut to its last word.
                            int idx = item.LastIndexOf(' ');
                            string fileName = item.Substring(idx);
                            alist.Add(fileName.Trim());
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        if (item.Substring(0, 1) == "d")
                        {
                            int idx = item.LastIndexOf(' ');
                            string dirName = item.Substring(idx);
                            alist.Add(dirName.Trim());
                        }
                    }
                }

                // The next search starts two chars after the CRLF match, just past "\r\n".
                end = pos + 1;
                end = end + 1;

                pos = strInBuff.IndexOf(lineSeparater, end);

            }
            while (pos >= 0);

            if (alist.Count > 0)
            {
                // Example: "drwx x dir1\r\n-rw x a.txt" gives ["a.txt"] with mode true and
                // ["dir1"] with mode false.
                outList = (string[])alist.ToArray(typeof(string));
            }

            return alist.Count;
        }

        /// <summary>
        /// The content of the backup file is checked.
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="nFileSize"></param>
        /// <returns></returns>
        public virtual int CheckBackupFile(FileStream fs, long nFileSize)
        {
            return ErrorDefine.NO_ERROR;
        }

        /// <summary>
        /// The content of the backup file is checked. – for old version camera
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="nFileSize"></param>
        /// <returns></returns>
        public virtual int CheckBackupFileOldVer(FileStream fs, long nFileSize)
        {
            return ErrorDefine.NO_ERROR;
        }

        /// <summary>
        /// the VB administration file is checked
        /// </summary>
        /// <returns></returns>
        protected virtual int CheckVbadminFileFormat(FileStream fs)
        {
            return ErrorDefine.NO_ERROR;
        }

        /// <summary>
        /// Delete the 2nd font setting file
        /// </summary>
        /// <returns></returns>
        protected virtual bool IsNeedRemoveFont()
        {
            return false;
        }

        /// <summary>
        /// file upload
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        public virtual int Upload(FileStream fs)
        {
            return UploadByWvData(fs);
        }

        /// <summary>
        /// Whether file name is password file
        /// </summary>
        /// <param name="filename">filename</param>
        /// <returns>bool</returns>
        protected virtual bool IsPasswdFile(string filename)
        {
            // The path must match exactly. Case or a trailing slash makes it not match.
            if (filename == "/mnt_flash/etc/passwd")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// File data is changed of the password described in the VB administration file.
        /// </summary>
        /// <param name="fs">Backup file</param>
        /// <param name="idx">BKRS file</param>
        /// <param name="fileData">file data</param>
        /// <returns></returns>
        protected virtual int OverwritePasswdInVbadminFile(FileStream fs, int idx, ref byte[] fileData)
        {
            //Password rewrite : start
            int ret = ErrorDefine.NO_ERROR;
            // Rebuilds the start of the stored file so that the aa01= and aa02= lines carry the
            // current CamData.Password, and returns the result as UTF-16 bytes in fileData.
            try
            {
                // The password is encoded as UTF-8, then as Base64, then as UTF-16LE.
                string encodedPass = System.Convert.ToBase64String(Encoding.GetEncoding("UTF-8").GetBytes(CamData.Password));
                byte[] bText = Encoding.Unicode.GetBytes(encodedPass);
                int len = bText.GetLength(0);
                string strPassword = "";
                string strPasswordPlus = "";
                // Each even index is the low byte of a UTF-16 char, which for Base64 text is its
                // ASCII code. Example: "a" becomes Base64 "YQ==", which gives 089081061061.
                for (int i = 0; i < len; i++)
                {
                    if (i % 2 == 0)
                    {
                        strPasswordPlus += string.Format("{0:000}", bText[i]);
                    }
                }
                // Both lines carry the same encoded value, each ending in '\n'.
                strPassword = "aa01=" + strPasswordPlus + "\n";
                strPassword += "aa02=" + strPasswordPlus + "\n";
                // BkConf[idx] gives the entry's offset and size inside the backup file.
                fs.Seek(BkConf[idx].nPos, SeekOrigin.Begin);
                int size = BkConf[idx].nSize;

                BinaryReader br = new BinaryReader(fs);
                // ReadString expects a length-prefixed string at nPos. The stored string must be
                // at least nSize chars long.
                string strBuff = br.ReadString();

                if (strBuff.Length < size)
                {
                    return ErrorDefine.FIMRWA_UPLOAD_NG;
                }

                // Everything up to and including the aa02= line is replaced, so any lines before
                // aa01= are dropped too. Without an aa02= key, the negative start index makes
                // IndexOf throw, which gives FIMRWA_UPLOAD_NG.
                int setPoint = strBuff.IndexOf("aa02=");
                int newline = strBuff.IndexOf("\n", setPoint);
                newline++;
                string rewriteFil = strPassword + strBuff.Substring(newline);
                fileData = Encoding.Unicode.GetBytes(rewriteFil);

            }
            catch
            {
                ret = ErrorDefine.FIMRWA_UPLOAD_NG;
            }
            //Password rewrite : End

            return ret;
        }

        /// <summary>
        /// Posts fileData to the given camera path with overwrite enabled. Disconnect runs in the
        /// finally block, even when SendURL throws.
        /// </summary>
        protected virtual int PutFile(string pFilePath, byte[] fileData)
        {
            if (fileData == null)
            {
                return ErrorDefine.FIMRWA_INTERNAL_ERROR;
            }

            int ret = ErrorDefine.NO_ERROR;
            try
            {
                Connect();

                RequestSettings req = new RequestSettings();
                if (req == null) return ErrorDefine.FIMRWA_INTERNAL_ERROR;
                req.Method = RequestSettings.MethodType.POST;
                req.ContentData = fileData;

                // pFilePath goes into the query string as given, with no escaping.
                string url = "/-wvdata-/FileData?path=";
                url += pFilePath;
                url += "&overwrite=yes";

                ret = SendURL(url, req);
            }
            catch
            {
                ret = ErrorDefine.FIMRWA_INTERNAL_ERROR;
            }
            finally
            {
                Disconnect();
            }

            return ret;
        }

        /// <summary>
        /// Put file using FTP
        /// </summary>
        /// <param name="pFilePath"></param>
        /// <param name="fileData"></param>
        /// <returns></returns>
        protected virtual int PutFileByFTP(string pFilePath, byte[] fileData)
        {
            if (fileData == null)
            {
                return ErrorDefine.FIMRWA_INTERNAL_ERROR;
            }

            int ret = ErrorDefine.NO_ERROR;
            IntPtr pFileData = IntPtr.Zero;
            try
            {
                ret = FtpConnect(CamData.GetValidIPAddress(false, false), CamData.User, CamData.Password);
                if (ret != ErrorDefine.NO_ERROR)
                {
                    return ret;
                }

                // The bytes are copied into unmanaged memory for FtpPut. An empty array makes
                // fileData[0] throw, which ends in FIMRWA_INTERNAL_ERROR.
                pFileData = Marshal.AllocHGlobal(fileData.Length * Marshal.SizeOf(fileData[0]));
                Marshal.Copy(fileData, 0, pFileData, fileData.Length);

                ret = FtpPut(pFilePath, pFileData, fileData.Length);
                if (ret != 0)
                {
                    FtpClose();
                    return ret;
                }

                FtpClose();
            }
            catch
            {
                ret = ErrorDefine.FIMRWA_INTERNAL_ERROR;
                FtpClose();

            }
            finally
            {
                // The unmanaged buffer is freed on every path once it has been allocated,
                // including the early return after a failed FtpPut.
                if (pFileData != IntPtr.Zero)
                    Marshal.FreeHGlobal(pFileData);
            }

            return ret;
        }

        /// <summary>
        /// Get file using FTP
        /// </summary>
        /// <param name="pFilePath"></param>
        /// <param name="fileData"></param>
        /// <returns></returns>
        protected virtual int GetFileByFTP(string pFilePath, byte[] fileData)
        {
            if (fileData == null)
            {
                return ErrorDefine.FIMRWA_INTERNAL_ERROR;
            }

            int ret = ErrorDefine.NO_ERROR;

            try
            {
                ret = FtpConnect(CamData.GetValidIPAddress(false, false), CamData.User, CamData.Password);
                if (ret != ErrorDefine.NO_ERROR)
                {
                    return ret;
                }
                // The caller sizes the buffer. FtpGet gets its capacity in size and writes the
                // received length back into it.
                long size = fileData.Length;
                ret = FtpGet(pFilePath, ref fileData[0], ref size);

                FtpClose();
                if (ret != ErrorDefine.NO_ERROR)
                {
                    return ret;
                }

                // On success the return value is the byte count, not NO_ERROR, so callers must
                // tell error codes from byte counts.
                ret = (int)size;
            }
            catch
            {
                ret = ErrorDefine.FIMRWA_INTERNAL_ERROR;
                FtpClose();
            }

            return ret;
        }

        /// <summary>
        /// authority is changed for the racoon.psk file
        /// </summary>
        /// <returns></returns>
        public virtual int ChangePermission()
        {
            // Nothing is sent unless full restore is allowed.
            if (!IsAllowedAllRestore) return ErrorDefine.NO_ERROR;

            int ret = ErrorDefine.NO_ERROR;

            try
            {
                Connect();

                RequestSettings req = new RequestSettings();
                if (req == null) return ErrorDefine.FIMRWA_INTERNAL_ERROR;

                // The access value 600 is passed to the camera as given.
                string url = "/-wvdata-/FileAttrib?path=/mnt_flash/etc/racoon.psk&access=600";
                ret = SendURL(url, req);

                // A missing file is not an error, since there is then nothing whose permission
                // needs changing.
                if (ret == ErrorDefine.FIMRWA_NONEXISTENT_OBJECT)
                {
                    ret = ErrorDefine.NO_ERROR;
                }
            }
            catch
            {
                ret = ErrorDefine.FIMRWA_INTERNAL_ERROR;
            }
            finally
            {
                // Disconnect runs in the finally block, even after an exception.
                Disconnect();
            }
            return ret;
        }

        /// <summary>
        /// authority is changed for the racoon.psk file
        /// - for old version camera
        /// </summary>
        /// <returns></returns>
        public virtual int ChangePermissionOldVer()
        {
            return ErrorDefine.NO_ERROR;
        }

        public virtual int ChangeAddonFilePermission(string fileName)
        {
            return ErrorDefine.NO_ERROR;
        }

        /// <summary>
        /// Powering on recording setting file is changed.
        /// </summary>
        /// <param name="pFilePath">file path to binary</param>
        /// <param name="fs">backup file</param>
        /// <param name="idx">202 camera BKRS index</param>
        /// <param name="outputData">the file data which outputs</param>
        /// <param name="outputSize">the file size</param>
        /// <returns></returns>
        protected virtual int OverwriteProfileInOnvifFile(string pFilePath, FileStream fs, int idx, ref byte[] outputData, ref int outputSize)
        {
            // Fills an empty onv_media_profile-1 entry with GetOnvifProfValue. It returns null
            // outputData with the original size when there is nothing to fill, and new ASCII bytes
            // with their size when there is.
            int ret = ErrorDefine.NO_ERROR;

            try
            {
                int newline = 0;
                int posProfStart = 0;

                // Reading starts at the entry's offset in the backup file, and the text is cut to
                // BkConf[idx].nSize chars.
                fs.Seek(BkConf[idx].nPos, SeekOrigin.Begin);

                byte[] outByte = null;

                BinaryReader br = new BinaryReader(fs);
                string strBuff = new StreamReader(fs).ReadToEnd().Substring(0, BkConf[idx].nSize);

                // Only an entry whose value is empty, the key followed straight by "=\n", is
                // rewritten.
                posProfStart = strBuff.IndexOf("onv_media_profile-1=\n");
                if (posProfStart == -1) 
                {
                    // A null outputData with the original size tells the caller to keep the stored
                    // data unchanged.
                    outputData = outByte;
                    outputSize = BkConf[idx].nSize;
                    return ErrorDefine.NO_ERROR;
                } 

                string rewriteFil = "";

                string onvifProf = GetOnvifProfValue();
                // The original "\n" after '=' is replaced by the new value, so the size grows by
                // its length minus one. With the base value "\n", the size stays the same. The
                // formula assumes onv_media_profile-2 starts right after the empty profile-1 line.
                outputSize = BkConf[idx].nSize + onvifProf.Length - 1;

                rewriteFil = strBuff.Substring(0, posProfStart);
                rewriteFil += "onv_media_profile-1";
                rewriteFil += "=";
                rewriteFil += onvifProf;

                // The text is spliced back together from onv_media_profile-2 onward. Without that
                // key, the entry cannot be rebuilt.
                newline = strBuff.IndexOf("onv_media_profile-2");
                if (newline == -1)
                {
                    outputSize = BkConf[idx].nSize;
                    return ErrorDefine.FIMRWA_UPLOAD_NG;
                }

                // The kept tail runs from onv_media_profile-2 to the end of the entry's nSize
                // chars.
                int size = BkConf[idx].nSize - newline;
                rewriteFil += strBuff.Substring(newline, size);
                outputData = Encoding.ASCII.GetBytes(rewriteFil);

            }
            catch
            {
                ret = ErrorDefine.FIMRWA_UPLOAD_NG;
            }

            return ret;
        }

        protected virtual string GetOnvifProfValue()
        {
            // Returning a lone newline leaves profile-1 empty. Any other value must end with '\n'
            // so that onv_media_profile-2 stays on its own line.
            return "\n";
        }

        /// <summary>
        /// Check whether it is an exempt file.
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        protected virtual bool IsOptionalExcludeFile(string filepath)
        {
            // Only the excludeList entries from EXCLUDE_FILE_COUNT_NOT_FULL up to
            // EXCLUDE_FILE_COUNT are checked.
            bool isExclude = false;

            for (int i = EXCLUDE_FILE_COUNT_NOT_FULL; i < EXCLUDE_FILE_COUNT; i++)
            {
                // Entries of type CONFIG_TYPE_REQUIRED must match the path exactly, ordinal and
                // case-sensitive.
                if (excludeList[i].BKRStype == Maintenance.Tools.BackupFileInfo.BKRSfileType.CONFIG_TYPE_REQUIRED)
                {
                    if (string.Compare(filepath, excludeList[i].BKRSpath) == 0)
                    {
                        isExclude = true;
                        break;
                    }
                }
                else
                {
                    // Other entries match as a path prefix. Example: the entry "/mnt_flash/x/"
                    // excludes "/mnt_flash/x/a.conf".
                    if (filepath.IndexOf(excludeList[i].BKRSpath) == 0)
                    {
                        isExclude = true;
                        break;
                    }
                }
            }

            return isExclude;
        }
    }
}
