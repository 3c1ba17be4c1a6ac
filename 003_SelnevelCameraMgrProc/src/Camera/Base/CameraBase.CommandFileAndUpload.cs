/*
 * Runs a command-list file against one camera and uploads local folders to it, with HTTP or FTP
 * creating any missing camera directories on the way. Execute reads the list's text header and
 * command lines first, then reads the binary payloads for PUT commands in order from the same
 * stream. Each command records a CmdExecResultInfo in CmdExecResultList. FileUpload maps each
 * entry of UploadFromFiles onto a camera path and writes it with PutFile, and it always calls
 * Reboot(false) and Disconnect when it finishes. Smaller helpers set the displayed app result,
 * invoke the single ModifyCameraToList handler, drop WVHttpMan under httpManLock, derive a UUID
 * and pick a display language.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Selnevel.Common;
using Selnevel.Common.NetWork;
using Selnevel.Common.Tools;
using Selnevel.CameraMgrProc.Camera.Data;
using Selnevel.CameraMgrProc.Camera.Network;
using Selnevel.CameraMgrProc.Camera.TaskManagement;
using Selnevel.CameraMgrProc.Data;
using Selnevel.CameraMgrProc.Maintenance.Tools;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.Log;
using CameraStatusType = Selnevel.CameraMgrProc.Camera.Base.CameraBase.CameraStatusType;

namespace Selnevel.CameraMgrProc.Camera.Base
{
    public partial class CameraBase
    {
        #region カメラのファイル処理

        #region カメラコマンド実行

        /// <summary>
        /// Runs every command in the list file at filePath and returns the last error code, or
        /// SUCCESS. The file holds a "List Num : N" line, then N command lines of the form "HEADER,
        /// argument" or "HEADER, source, destination", then the binary section. A command stops the
        /// run on failure unless its header carries "_IGNORE" before the first comma, for example
        /// "DEL_IGNORE, x". Authentication failure always stops it at the next command. A summary
        /// message naming the failing file line is logged at the end.
        /// </summary>
        public int Execute(string filePath)
        {
            int ret = (int)ErrorType.SUCCESS;
            // Set only once a "reboot?4" command has been sent, so that a later failure of the run
            // can send a plain reboot (mode 0) at the end.
            bool isCameraReboot = false;
            // Headers are matched as prefixes with IndexOf == 0, so "PUTF" and "PUTH" fall into
            // the PUT branch and "GETF" into the GET branch, where they are told apart.
            const string idHeaderEXEC = "EXEC";
            // WV-S1131A以外のREBOOT
            const string idDataREBOOT = "reboot";
            // WV-S1131A Standby mode
            const string idDataREBOOT2 = "reboot?2";
            // WV-S1131A Camera Restart
            const string idDataREBOOT4 = "reboot?4";
            const string idHeaderPUT = "PUT";
            const string idHeaderPUTF = "PUTF";
            const string idHeaderPUTH = "PUTH";
            const string idHeaderGET = "GET";
            const string idHeaderGETF = "GETF";
            const string idHeaderDEL = "DEL";
            const string idHeaderRMDIR = "RMDIR";
            // コマンドが失敗しても次のコマンドへ進む
            const string idDataIGNORE = "_IGNORE";
            // 各コマンド直後のスリープ
            const string idHeaderSLEEP = "SLEEP";

            // cmdIndex is declared outside the loop because the final message uses it to report
            // which command stopped the run.
            var cmdIndex = 0;
            // Running byte length of the text part of the file, used to find where the binary
            // payloads start.
            var totalLine = 0;
            string resultMsg;
            // Kept outside the try so that the stream can be closed after the outer catch has
            // swallowed any exception.
            FileStream bf1 = null;
            try
            {
                // Opened with FileShare.None and an 8-byte buffer, so nothing else can open the
                // list file while it runs. The StreamReader and the BinaryReader below both read
                // this single stream.
                bf1 = new FileStream(
                    filePath,
                    FileMode.Open,
                    FileSystemRights.Read,
                    FileShare.None,
                    8,
                    FileOptions.None);
                // Text lines are read with the system ANSI code page, and the byte offset below is
                // measured in that same encoding so that the two agree.
                StreamReader fp = new StreamReader(bf1, Encoding.Default);
                // The BinaryReader reads the PUT payloads only after the stream has been seeked
                // past the text. The StreamReader is never used after that point, because its
                // read-ahead moves the stream position.
                BinaryReader gp = new BinaryReader(bf1);

                string lineBuf;
                var en = Encoding.Default;

                // リスト数
                lineBuf = fp.ReadLine();
                // If the first line lacks the "List Num : " prefix, the count stays 0 and no
                // commands run. The run then ends with SUCCESS and a count of 0.
                var nLineNum = 0;
                if (lineBuf.IndexOf("List Num : ") == 0)
                    nLineNum = int.Parse(lineBuf.Substring("List Num : ".Length));
                // Each line adds its encoded byte count plus 2 for a CRLF terminator. Example:
                // "List Num : 3" is 12 bytes, so the running total becomes 14.
                totalLine += en.GetByteCount(lineBuf);
                totalLine += 2;

                // コマンドリストの読み込み
                var xLine = new ArrayList();
                string[] strList = new string[0];
                // All N command lines are buffered before any command runs, because the
                // StreamReader's read-ahead would otherwise clash with the binary reads made by
                // PUT.
                for (var i = 0; i < nLineNum; i++)
                {
                    lineBuf = fp.ReadLine();
                    xLine.Add(lineBuf);
                    totalLine += en.GetByteCount(lineBuf);
                    totalLine += 2;
                }
                // With N = 0, strList stays an empty array and the command loop is skipped.
                if (xLine.Count > 0) strList = (string[])xLine.ToArray(typeof(string));

                // バイナリデータ開始位置
                var offset = totalLine;
                // Positions the shared stream at the first payload, right after the last CRLF
                // counted in totalLine.
                bf1.Seek(offset, SeekOrigin.Begin);

                // A break ends the whole run; a continue goes on to the next command. The ret
                // value left when the loop exits decides the final message.
                for (cmdIndex = 0; cmdIndex < strList.Count(); cmdIndex++)
                {
                    // Checks authentication before every command. Failing it marks the camera
                    // AuthError and stops, even for _IGNORE commands.
                    ret = ChkAuth();
                    if (ret == Camera.Network.WVHttpManagerForCameraMgr.WVHTTP_ERRNO_AUTHENTICATION)
                    { CameraStatus = CameraStatusType.AuthError; break; }

                    lineBuf = strList[cmdIndex];

                    // Without a comma, commaPos is -1, so _IGNORE can never apply. The marker must
                    // also sit after position 0.
                    int commaPos = lineBuf.IndexOf(',');
                    int ignorePos = lineBuf.IndexOf(idDataIGNORE);
                    bool isIgnoreError = false;
                    if (ignorePos > 0 && ignorePos < commaPos) isIgnoreError = true;

                    // For EXEC the argument is lowercased and matched as a substring, in this
                    // order: "reboot?2", then "reboot?4", then "reboot". Anything else is sent as
                    // a URL.
                    if (lineBuf.IndexOf(idHeaderEXEC) == 0)
                    {
                        try
                        {
                            int kp = lineBuf.IndexOf(',');
                            // The argument is taken from two characters after the comma up to, but
                            // not including, the last character of the line. Example: "EXEC, abcZ"
                            // has length 10 and kp = 4, so lp = 3 and Substring(6, 3) gives "abc".
                            int lp = lineBuf.Length - kp - 3;
                            if (kp > 0)
                            {
                                // Sends access.cgi as an authentication probe before the real
                                // request, on its own short connection.
                                Connect();
                                ret = SendURL("/-wvhttp-01-/access.cgi",
                                    null);
                                Disconnect();

                                if (ret == Camera.Network.WVHttpManagerForCameraMgr.WVHTTP_ERRNO_AUTHENTICATION)
                                {
                                    CameraStatus = CameraStatusType.AuthError;
                                    if (!isIgnoreError)
                                        break;
                                }

                                string jp = lineBuf.Substring(kp + 2, lp);
                                jp = jp.ToLower();

                                // "reboot?2" and "reboot?4" must be tested before "reboot",
                                // because "reboot" is a substring of both and would otherwise
                                // capture them.
                                if (jp.IndexOf(idDataREBOOT2) > -1)
                                {
                                    ret = SendReboot(2, CamData.GetValidIPAddress(false, false), CamData.PortNum, CamData.User, CamData.Password, CamData.IsUseSSL);
                                    // A result left at its default type stands for success. The
                                    // two listed codes become SentErr, and any other non-zero code
                                    // becomes NetErr. Every command branch below maps results the
                                    // same way.
                                    CmdExecResultInfo resultInfo = new CmdExecResultInfo();
                                    if (ret == (int)ErrorType.WVHTTP_ERRNO_CGI_UNAVAILABLE)//304
                                    {
                                        resultInfo.ResultType = CmdRetType.SentErr;
                                    }
                                    else if (ret == Camera.Network.WVHttpManagerForCameraMgr.WVHTTP_ERRNO_AUTHENTICATION)//302
                                    {
                                        resultInfo.ResultType = CmdRetType.SentErr;
                                    }
                                    else if (ret != (int)ErrorType.SUCCESS)
                                    {
                                        resultInfo.ResultType = CmdRetType.NetErr;
                                    }
                                    this.CmdExecResultList.Add(resultInfo);
                                    Application.DoEvents();    // Send Reboot Cmdを実行した際に全画面が応答なしにならないようにする

                                    // When a failure is ignored, the non-zero ret is carried into
                                    // the next command and overwritten there.
                                    if (ret != (int)ErrorType.SUCCESS && !isIgnoreError)
                                        break;

                                }
                                else if (jp.IndexOf(idDataREBOOT4) > -1)
                                {
                                    // Mode 4 is sent the same way as mode 2, but afterwards
                                    // isCameraReboot is set, which arms the fallback reboot at the
                                    // end of a failed run.
                                    ret = SendReboot(4, CamData.GetValidIPAddress(false, false), CamData.PortNum, CamData.User, CamData.Password, CamData.IsUseSSL);
                                    CmdExecResultInfo resultInfo = new CmdExecResultInfo();
                                    if (ret == (int)ErrorType.WVHTTP_ERRNO_CGI_UNAVAILABLE)//304
                                    {
                                        resultInfo.ResultType = CmdRetType.SentErr;
                                    }
                                    else if (ret == Camera.Network.WVHttpManagerForCameraMgr.WVHTTP_ERRNO_AUTHENTICATION)//302
                                    {
                                        resultInfo.ResultType = CmdRetType.SentErr;
                                    }
                                    else if (ret != (int)ErrorType.SUCCESS)
                                    {
                                        resultInfo.ResultType = CmdRetType.NetErr;
                                    }
                                    this.CmdExecResultList.Add(resultInfo);
                                    Application.DoEvents();    // Send Reboot Cmdを実行した際に全画面が応答なしにならないようにする

                                    if (ret != (int)ErrorType.SUCCESS && !isIgnoreError)
                                        break;

                                    isCameraReboot = true;
                                }
                                else if (jp.IndexOf(idDataREBOOT) > -1)
                                {
                                    // 再起動コマンド
                                    ret = SendReboot(0, CamData.GetValidIPAddress(false, false), CamData.PortNum, CamData.User, CamData.Password, CamData.IsUseSSL);

                                    // Plain "reboot" sends mode 0 and does not set isCameraReboot.
                                    CmdExecResultInfo resultInfo = new CmdExecResultInfo();
                                    if (ret == (int)ErrorType.WVHTTP_ERRNO_CGI_UNAVAILABLE)//304
                                    {
                                        resultInfo.ResultType = CmdRetType.SentErr;
                                    }
                                    else if (ret == Camera.Network.WVHttpManagerForCameraMgr.WVHTTP_ERRNO_AUTHENTICATION)//302
                                    {
                                        resultInfo.ResultType = CmdRetType.SentErr;
                                    }
                                    else if (ret != (int)ErrorType.SUCCESS)
                                    {
                                        resultInfo.ResultType = CmdRetType.NetErr;
                                    }
                                    this.CmdExecResultList.Add(resultInfo);
                                    Application.DoEvents();    // Send Reboot Cmdを実行した際に全画面が応答なしにならないようにする

                                    if (ret != (int)ErrorType.SUCCESS && !isIgnoreError)
                                        break;
                                }
                                else
                                {
                                    // Any EXEC argument that is not a reboot keyword is sent to
                                    // the camera as the request URL itself.
                                    Connect();
                                    var rqset = new RequestSettings();
                                    if (rqset == null) { ret = WVHttpManagerForCameraMgr.WVHTTP_ERRNO_HEAPSPACE; Disconnect(); if (isIgnoreError) continue; break; }

                                    ret = SendURL(jp,
                                        rqset);

                                    CmdExecResultInfo resultInfo = new CmdExecResultInfo();
                                    if (ret == (int)ErrorType.WVHTTP_ERRNO_CGI_UNAVAILABLE)//304
                                    {
                                        resultInfo.ResultType = CmdRetType.SentErr;
                                    }
                                    else if (ret == Camera.Network.WVHttpManagerForCameraMgr.WVHTTP_ERRNO_AUTHENTICATION)//302
                                    {
                                        resultInfo.ResultType = CmdRetType.SentErr;
                                    }
                                    else if (ret != (int)ErrorType.SUCCESS)
                                    {
                                        resultInfo.ResultType = CmdRetType.NetErr;
                                    }

                                    string respDatas = string.Empty;
                                    // The response body is stored on one line: each line break
                                    // becomes two spaces and the ends are trimmed.
                                    respDatas = HttpProt.ReadAllString().Replace("\r\n", "  ").Replace("\n", "  ");
                                    resultInfo.ResponseData = respDatas.Trim();
                                    this.CmdExecResultList.Add(resultInfo);

                                    Disconnect();
                                    if (ret != (int)ErrorType.SUCCESS && !isIgnoreError)
                                        break;
                                }
                            }
                            else
                            {
                                // A missing comma cannot be ignored: the run stops with
                                // NETWORK_ERROR.
                                ret = (int)ErrorType.NETWORK_ERROR;
                                break;
                            }
                        }
                        catch
                        {
                            // An exception leaves ret unchanged. It stops the run only for a
                            // command without _IGNORE.
                            Disconnect();
                            if (!isIgnoreError)
                            {
                                break;
                            }
                        }
                    }
                    else if (lineBuf.IndexOf(idHeaderPUT) == 0)
                    {
                        try
                        {
                            // The transport defaults to the class-level IsFTP. PUTF forces FTP and
                            // PUTH forces HTTP.
                            var bIsFTP = IsFTP;
                            if (lineBuf.IndexOf(idHeaderPUTF) == 0)
                                bIsFTP = true;
                            if (lineBuf.IndexOf(idHeaderPUTH) == 0)
                                bIsFTP = false;
                            Connect();
                            // lp and mp are the first and second commas. Both arguments drop the
                            // character just before their terminating comma or end of line.
                            // Example: "PUT, srcX, /dY" gives source "src" and destination "/d".
                            int lp = lineBuf.IndexOf(',');
                            var mp = lineBuf.IndexOf(',', lp + 1);
                            if (lp > 0 && mp > 0)
                            {
                                var np = mp - lp - 3;
                                var srcFile = lineBuf.Substring(lp + 2, np);
                                var op = lineBuf.Length - mp - 3;
                                var dstFile = lineBuf.Substring(mp + 2, op);

                                var rqset = new RequestSettings();
                                if (rqset == null) { ret = WVHttpManagerForCameraMgr.WVHTTP_ERRNO_HEAPSPACE; Disconnect(); if (isIgnoreError) continue; break; }

                                rqset.Method = RequestSettings.MethodType.POST;
                                // Each PUT consumes the next block of the binary section: a 4-byte
                                // Int32 length in the platform's byte order, then that many bytes.
                                // PUT lines and blocks must therefore appear in the same order;
                                // other commands consume no blocks.
                                var datasize = BitConverter.ToInt32(gp.ReadBytes(4), 0);
                                // A length of zero or less is reported as WVHTTP_ERRNO_FILEOPEN.
                                // An ignored PUT still consumed its 4 length bytes.
                                if (datasize <= 0) { ret = WVHttpManagerForCameraMgr.WVHTTP_ERRNO_FILEOPEN; Disconnect(); if (isIgnoreError) continue; break; }
                                rqset.ContentData = gp.ReadBytes(datasize);

                                // Only the local file name after the last backslash is kept; the
                                // camera path becomes destination + "/" + name.
                                var qp = srcFile.LastIndexOf("\\");
                                var fileName = srcFile.Substring(qp + 1);

                                var URL = "/-wvdata-/FileData?path=" + dstFile + "/" + fileName;

                                Thread.Sleep(0);
                                Application.DoEvents();
                                // Empty pieces from leading, trailing or doubled slashes are
                                // skipped during directory creation. Example: "/a/b" probes "/a"
                                // and then "/a/b".
                                var dstDirs = dstFile.Split('/');
                                // On the HTTP path, each directory prefix is probed with FileList.
                                // The WVHTTP_ERRNO_CGI_UNAVAILABLE code is taken to mean that the
                                // directory is missing.
                                if (bIsFTP == false)
                                {
                                    //create dir first.
                                    var rootDir = "";
                                    var list_rqset = new RequestSettings();
                                    if (list_rqset != null)
                                    {
                                        for (var j = 0; j < dstDirs.Count(); j++)
                                        {
                                            if (dstDirs[j] != "")
                                            {
                                                rootDir = rootDir + "/" + dstDirs[j];
                                                var list_URL = "/-wvdata-/FileList?path=" + rootDir;
                                                ret = SendURL(list_URL, list_rqset);
                                                if (ret == (int)ErrorType.WVHTTP_ERRNO_CGI_UNAVAILABLE)
                                                {
                                                    // This tests the class-level IsFTP rather than
                                                    // bIsFTP, so a PUTH command on an FTP-configured
                                                    // camera still creates missing directories over FTP.
                                                    if (IsFTP)
                                                    {
                                                        ret = FtpConnect(CamData.GetValidIPAddress(false, false), CamData.User, CamData.Password);
                                                        if (ret == (int)ErrorType.SUCCESS)
                                                        {
                                                            ret = FtpCreateDir(rootDir);
                                                            FtpClose();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        var Dir_URL = "/-wvdata-/FileAttrib?path=" + rootDir + "&create=yes";
                                                        ret = SendURL(Dir_URL, list_rqset);
                                                    }
                                                    // If creation succeeds, the next prefix is probed.
                                                    // If it fails, the directory loop stops without
                                                    // recording a result, and because ret is not
                                                    // SUCCESS, the upload below is skipped.
                                                    if (ret == (int)ErrorType.SUCCESS)
                                                        continue;
                                                    break;
                                                }
                                                // Any other probe failure is recorded with the
                                                // response text and ends directory creation.
                                                if (ret != (int)ErrorType.SUCCESS)
                                                {
                                                    CmdExecResultInfo resultInfo = new CmdExecResultInfo();
                                                    if (ret == (int)ErrorType.WVHTTP_ERRNO_CGI_UNAVAILABLE)//304
                                                    {
                                                        resultInfo.ResultType = CmdRetType.SentErr;
                                                    }
                                                    else if (ret == Camera.Network.WVHttpManagerForCameraMgr.WVHTTP_ERRNO_AUTHENTICATION)//302
                                                    {
                                                        resultInfo.ResultType = CmdRetType.SentErr;
                                                    }
                                                    else if (ret != (int)ErrorType.SUCCESS)
                                                    {
                                                        resultInfo.ResultType = CmdRetType.NetErr;
                                                    }

                                                    string respDatas = string.Empty;
                                                    respDatas = HttpProt.ReadAllString().Replace("\r\n", "  ").Replace("\n", "  ");
                                                    resultInfo.ResponseData = respDatas.Trim();
                                                    this.CmdExecResultList.Add(resultInfo);
                                                    break;
                                                }
                                            }
                                        }
                                        // The file is POSTed to FileData only after every prefix
                                        // exists or has been created.
                                        if (ret == (int)ErrorType.SUCCESS)
                                        {
                                            ret = SendURL(URL, rqset);

                                            CmdExecResultInfo resultInfo = new CmdExecResultInfo();
                                            if (ret == (int)ErrorType.WVHTTP_ERRNO_CGI_UNAVAILABLE)//304
                                            {
                                                resultInfo.ResultType = CmdRetType.SentErr;
                                            }
                                            else if (ret == Camera.Network.WVHttpManagerForCameraMgr.WVHTTP_ERRNO_AUTHENTICATION)//302
                                            {
                                                resultInfo.ResultType = CmdRetType.SentErr;
                                            }
                                            else if (ret != (int)ErrorType.SUCCESS)
                                            {
                                                resultInfo.ResultType = CmdRetType.NetErr;
                                            }

                                            string respDatas = string.Empty;
                                            respDatas = HttpProt.ReadAllString().Replace("\r\n", "  ").Replace("\n", "  ");
                                            resultInfo.ResponseData = respDatas.Trim();
                                            this.CmdExecResultList.Add(resultInfo);
                                        }
                                    }
                                }
                                else
                                {
                                    // The FTP path opens one FTP session for directory checks and
                                    // closes it before PutFileByFTP runs.
                                    var curDir = "";
                                    ret = FtpConnect(CamData.GetValidIPAddress(false, false), CamData.User, CamData.Password);
                                    if (ret == (int)ErrorType.SUCCESS)
                                    {
                                        for (var j = 0; j < dstDirs.Count(); j++)
                                        {
                                            if (dstDirs[j] != "")
                                            {
                                                curDir = curDir + "/" + dstDirs[j];
                                                ret = FtpIsDir(curDir);
                                                // FtpIsDir returning 1 is treated as "missing" and
                                                // triggers FtpCreateDir. Any other non-zero value
                                                // stops the walk.
                                                if (ret == 1)
                                                {
                                                    ret = FtpCreateDir(curDir);
                                                    if (ret == (int)ErrorType.SUCCESS)
                                                        continue;
                                                    break;
                                                }
                                                if (ret != (int)ErrorType.SUCCESS)                      // PC側にreadができないタイプを入れた時対処
                                                    break;
                                            }
                                        }
                                        FtpClose();
                                    }
                                    if (ret == (int)ErrorType.SUCCESS)
                                    {
                                        // The payload read from the binary section for this
                                        // command is uploaded to destination + "/" + name.
                                        ret = PutFileByFTP(
                                            dstFile + "/" + fileName,
                                            rqset.ContentData);
                                        CmdExecResultInfo resultInfo = new CmdExecResultInfo();
                                        if (ret == (int)ErrorType.WVHTTP_ERRNO_CGI_UNAVAILABLE)
                                        {
                                            resultInfo.ResultType = CmdRetType.SentErr;
                                        }
                                        else if (ret == WVHttpManagerForCameraMgr.WVHTTP_ERRNO_AUTHENTICATION)
                                        {
                                            resultInfo.ResultType = CmdRetType.SentErr;
                                        }
                                        else if (ret != (int)ErrorType.SUCCESS)
                                        {
                                            resultInfo.ResultType = CmdRetType.NetErr;
                                        }
                                        this.CmdExecResultList.Add(resultInfo);
                                    }
                                    else
                                    {
                                        // If the FTP connection or the directory preparation
                                        // failed, a NetErr result is recorded without attempting
                                        // the upload.
                                        CmdExecResultInfo resultInfo = new CmdExecResultInfo();
                                        resultInfo.ResultType = CmdRetType.NetErr;
                                        this.CmdExecResultList.Add(resultInfo);
                                    }
                                }
                                Disconnect();
                                if (ret != (int)ErrorType.SUCCESS && !isIgnoreError)
                                    break;
                            }
                            else
                            {
                                break;
                            }
                        }
                        catch
                        {
                            Disconnect();
                            if (!isIgnoreError)
                            {
                                // Only an exception from a non-ignored PUT sets NETWORK_ERROR; an
                                // ignored one keeps whatever ret the command had reached.
                                ret = (int)ErrorType.NETWORK_ERROR;
                                break;
                            }
                        }
                    }
                    else if (lineBuf.IndexOf(idHeaderGET) == 0)
                    {
                        try
                        {
                            // GETF forces FTP. There is no header that forces HTTP, so GET follows
                            // IsFTP.
                            var bIsFTP = IsFTP;
                            if (lineBuf.IndexOf(idHeaderGETF) == 0)
                                bIsFTP = true;
                            Connect();
                            var kp = lineBuf.IndexOf(',');
                            var lp = lineBuf.IndexOf(',', kp + 1);
                            if (kp > 0 && lp > 0)
                            {
                                // The source is the camera path, and the destination is a local
                                // folder. Both arguments are cut the same way as in PUT.
                                var mp = lp - kp - 3;
                                var srcFile = lineBuf.Substring(kp + 2, mp);

                                var np = lineBuf.Length - lp - 3;
                                var dstFile = lineBuf.Substring(lp + 2, np);

                                // The downloaded file is named after the last "/" segment of the
                                // camera path and saved under the destination folder with a
                                // backslash separator.
                                var op = srcFile.LastIndexOf("/");
                                var fileName = srcFile.Substring(op + 1);
                                dstFile = dstFile + "\\" + fileName;

                                var rqset = new RequestSettings();
                                if (rqset == null) { ret = WVHttpManagerForCameraMgr.WVHTTP_ERRNO_HEAPSPACE; Disconnect(); if (isIgnoreError) continue; break; }

                                var URL = "/-wvdata-/FileData?path=" + srcFile;

                                Thread.Sleep(0);
                                Application.DoEvents();
                                byte[] buf = null;
                                var xp = 0;
                                // Over HTTP, the whole response body becomes the file content. A
                                // read exception turns ret into WVHTTP_ERRNO_UNKNOWN.
                                if (bIsFTP == false)
                                {
                                    ret = SendURL(URL, rqset);
                                    try { buf = HttpProt.ReadAll(); }
                                    catch { ret = WVHttpManagerForCameraMgr.WVHTTP_ERRNO_UNKNOWN; }
                                    if (buf != null) xp = buf.Length;
                                }
                                else
                                {
                                    // Over FTP, the file is read into a fixed 1 MiB buffer.
                                    // GetFileByFTP returns the number of bytes read when the
                                    // result is non-negative, and an error code otherwise.
                                    buf = new byte[1024 * 1024 * 1];
                                    ret = GetFileByFTP(srcFile, buf);
                                    if (ret >= 0) { xp = ret; ret = (int)ErrorType.SUCCESS; }
                                }

                                CmdExecResultInfo resultInfo = new CmdExecResultInfo();
                                if (ret == (int)ErrorType.WVHTTP_ERRNO_CGI_UNAVAILABLE)//304
                                {
                                    resultInfo.ResultType = CmdRetType.SentErr;
                                }
                                else if (ret == Camera.Network.WVHttpManagerForCameraMgr.WVHTTP_ERRNO_AUTHENTICATION)//302
                                {
                                    resultInfo.ResultType = CmdRetType.SentErr;
                                }
                                else if (ret != (int)ErrorType.SUCCESS)
                                {
                                    resultInfo.ResultType = CmdRetType.NetErr;
                                }

                                string respDatas = string.Empty;
                                // The response text is read inside a try because an FTP download
                                // may leave no HTTP response to read.
                                try
                                {
                                    respDatas = HttpProt.ReadAllString().Replace("\r\n", "  ").Replace("\n", "  ");
                                    resultInfo.ResponseData = respDatas.Trim();
                                }
                                catch
                                {
                                }
                                this.CmdExecResultList.Add(resultInfo);
                                Disconnect();
                                // When an ignored download fails, the code still reaches the local
                                // file creation below, so an empty file is written whenever no
                                // bytes were read.
                                if (ret != (int)ErrorType.SUCCESS && !isIgnoreError)
                                    break;

                                // The local file is created with an access rule that grants the
                                // Everyone SID full control. FileMode.Create overwrites any
                                // existing file.
                                var systemAccessRule = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                                                                                FileSystemRights.FullControl,
                                                                                AccessControlType.Allow);
                                var security = new FileSecurity();
                                security.AddAccessRule(systemAccessRule);
                                var bf2 = new FileStream(
                                    dstFile,
                                    FileMode.Create,
                                    FileSystemRights.Write,
                                    FileShare.None,
                                    8,
                                    FileOptions.None,
                                    security);
                                if (bf2 == null) { ret = WVHttpManagerForCameraMgr.WVHTTP_ERRNO_FILEOPEN; if (isIgnoreError) continue; break; }
                                try
                                {
                                    // Bytes are written only when some were read, so a zero-length
                                    // download leaves an empty file.
                                    if (xp > 0)
                                    {
                                        var hp = new BinaryWriter(bf2);
                                        hp.Write(buf, 0, xp);
                                        hp.Flush();
                                    }
                                }
                                finally
                                {
                                    bf2.Close();
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                        catch
                        {
                            Disconnect();
                            if (!isIgnoreError)
                            {
                                ret = (int)ErrorType.NETWORK_ERROR;
                                break;
                            }
                        }
                    }
                    else if (lineBuf.IndexOf(idHeaderDEL) == 0)
                    {
                        try
                        {
                            int kp = lineBuf.IndexOf(',');
                            // Same argument cut as EXEC: the text after ", " without the last
                            // character of the line.
                            int lp = lineBuf.Length - kp - 3;
                            if (kp > 0)
                            {
                                string mp = lineBuf.Substring(kp + 2, lp);
                                // FileDelete removes the single camera path given as the argument.
                                var URL = "/-wvdata-/FileDelete?path=" + mp;

                                Connect();
                                var rqset = new RequestSettings();
                                if (rqset == null) { ret = WVHttpManagerForCameraMgr.WVHTTP_ERRNO_HEAPSPACE; Disconnect(); if (isIgnoreError) continue; break; }
                                ret = SendURL(URL, rqset);

                                CmdExecResultInfo resultInfo = new CmdExecResultInfo();
                                if (ret == (int)ErrorType.WVHTTP_ERRNO_CGI_UNAVAILABLE)//304
                                {
                                    resultInfo.ResultType = CmdRetType.SentErr;
                                }
                                else if (ret == Camera.Network.WVHttpManagerForCameraMgr.WVHTTP_ERRNO_AUTHENTICATION)//302
                                {
                                    resultInfo.ResultType = CmdRetType.SentErr;
                                }
                                else if (ret != (int)ErrorType.SUCCESS)
                                {
                                    resultInfo.ResultType = CmdRetType.NetErr;
                                }

                                string respDatas = string.Empty;
                                respDatas = HttpProt.ReadAllString().Replace("\r\n", "  ").Replace("\n", "  ");
                                resultInfo.ResponseData = respDatas.Trim();
                                this.CmdExecResultList.Add(resultInfo);
                                Disconnect();
                                if (ret != (int)ErrorType.SUCCESS && !isIgnoreError)
                                    break;
                                // Resets ret after an ignored failure, so that a failed DEL does
                                // not make the whole run report an error.
                                ret = (int)ErrorType.SUCCESS;
                            }
                            else
                            {
                                ret = (int)ErrorType.NETWORK_ERROR;
                                break;
                            }
                        }
                        catch
                        {
                            Disconnect();
                            if (!isIgnoreError)
                            {
                                ret = (int)ErrorType.NETWORK_ERROR;
                                break;
                            }
                        }
                    }
                    else if (lineBuf.IndexOf(idHeaderRMDIR) == 0)//RMDIR
                    {
                        try
                        {
                            int kp = lineBuf.IndexOf(',');
                            int lp = lineBuf.Length - kp - 3;
                            if (kp > 0)
                            {
                                string mp = lineBuf.Substring(kp + 2, lp);
                                // RMDIR follows the class-level IsFTP only. Over HTTP it asks
                                // FileDelete with recursive=yes.
                                if (IsFTP == false)
                                {
                                    var URL = "/-wvdata-/FileDelete?path=" + mp + "&recursive=yes";

                                    Connect();

                                    var rqset = new RequestSettings();
                                    if (rqset == null) { ret = WVHttpManagerForCameraMgr.WVHTTP_ERRNO_HEAPSPACE; Disconnect(); if (isIgnoreError) continue; break; }
                                    ret = SendURL(URL, rqset);

                                    CmdExecResultInfo resultInfo = new CmdExecResultInfo();
                                    if (ret == (int)ErrorType.WVHTTP_ERRNO_CGI_UNAVAILABLE)//304
                                    {
                                        resultInfo.ResultType = CmdRetType.SentErr;
                                    }
                                    else if (ret == Camera.Network.WVHttpManagerForCameraMgr.WVHTTP_ERRNO_AUTHENTICATION)//302
                                    {
                                        resultInfo.ResultType = CmdRetType.SentErr;
                                    }
                                    else if (ret != (int)ErrorType.SUCCESS)
                                    {
                                        resultInfo.ResultType = CmdRetType.NetErr;
                                    }

                                    string respDatas = string.Empty;
                                    respDatas = HttpProt.ReadAllString().Replace("\r\n", "  ").Replace("\n", "  ");
                                    resultInfo.ResponseData = respDatas.Trim();
                                    this.CmdExecResultList.Add(resultInfo);
                                    Disconnect();
                                }
                                else
                                {
                                    // If the FTP connection fails, no result is recorded. The run
                                    // stops, or for _IGNORE moves on to the next command.
                                    ret = FtpConnect(CamData.GetValidIPAddress(false, false), CamData.User, CamData.Password);
                                    if (ret != (int)ErrorType.SUCCESS)
                                    {
                                        if (!isIgnoreError)
                                        {
                                            break;
                                        }
                                        continue;
                                    }
                                    // The FTP session opened just above stays open for the
                                    // recursive removal and is closed right after the result is
                                    // recorded.
                                    ret = FTP_RemoveCameraDirectoy(mp);
                                    CmdExecResultInfo resultInfo = new CmdExecResultInfo();
                                    if (ret == (int)ErrorType.WVHTTP_ERRNO_CGI_UNAVAILABLE)//304
                                    {
                                        resultInfo.ResultType = CmdRetType.SentErr;
                                    }
                                    else if (ret == Camera.Network.WVHttpManagerForCameraMgr.WVHTTP_ERRNO_AUTHENTICATION)//302
                                    {
                                        resultInfo.ResultType = CmdRetType.SentErr;
                                    }
                                    else if (ret != (int)ErrorType.SUCCESS)
                                    {
                                        resultInfo.ResultType = CmdRetType.NetErr;
                                    }
                                    this.CmdExecResultList.Add(resultInfo);
                                    FtpClose();
                                }
                                if (ret != (int)ErrorType.SUCCESS && !isIgnoreError)
                                    break;
                                // As with DEL, an ignored RMDIR failure is cleared so that it does
                                // not count against the run.
                                ret = (int)ErrorType.SUCCESS;
                            }
                            else
                            {
                                ret = (int)ErrorType.NETWORK_ERROR;
                                break;
                            }
                        }
                        catch
                        {
                            Disconnect();
                            if (!isIgnoreError)
                            {
                                ret = (int)ErrorType.NETWORK_ERROR;
                                break;
                            }
                        }
                    }
                    else if (lineBuf.IndexOf(idHeaderSLEEP) == 0)
                    {
                        // A SLEEP without a comma ends the run and leaves ret unchanged.
                        int kp = lineBuf.IndexOf(',');
                        int lp = lineBuf.Length - kp - 3;
                        if (kp <= 0)
                        {
                            break;//パラメータがありません
                        }

                        // The argument, cut like EXEC, is parsed as milliseconds. A non-numeric
                        // value throws here, outside any per-command try, so the outer catch ends
                        // the run with NETWORK_ERROR.
                        System.Threading.Thread.Sleep(int.Parse(lineBuf.Substring(kp + 2, lp)));

                        // Adds a default, success-typed result so that SLEEP also appears in the
                        // result list.
                        CmdExecResultInfo resultInfo = new CmdExecResultInfo();
                        this.CmdExecResultList.Add(resultInfo);
                    }
                }
            }
            catch
            {
                // Catches failures outside the per-command handlers, such as a missing list file,
                // an unreadable count or a bad SLEEP value.
                ret = (int)ErrorType.NETWORK_ERROR;
            }
            resultMsg = "";
            if (ret != Convert.ToInt32(ErrorType.SUCCESS))
            {
                if (ret == Camera.Network.WVHttpManagerForCameraMgr.WVHTTP_ERRNO_AUTHENTICATION)
                    resultMsg = string.Format(Utils.GetResourceString("Warning_CameraAuthentication"), (cmdIndex + 2));
                else
                    resultMsg = string.Format(Utils.GetResourceString("Error_CmdExecFailed"), (cmdIndex + 2));

                // After a failed run that had sent "reboot?4", a plain mode-0 reboot is sent.
                if (isCameraReboot)
                    SendReboot(0, CamData.GetValidIPAddress(false, false), CamData.PortNum, CamData.User, CamData.Password, CamData.IsUseSSL);

                AppData.IsChildWindowExists = true;
                AppData.IsChildWindowExists = false;
            }
            else
                resultMsg = string.Format(Utils.GetResourceString("Information_CmdExec"), cmdIndex);
            // After a full run, cmdIndex equals the number of commands, which is the figure the
            // success message reports.
            Log.PutLog(Log.LogLevel.INFO, 0, idHeaderEXEC, "", resultMsg);

            if (bf1 != null) bf1.Close();
            return ret;
        }

        /// <summary>
        /// Wraps FtpRemoveDirALL and turns any exception into WVHTTP_ERRNO_UNKNOWN. Execute opens
        /// the FTP session before calling it and closes it afterwards.
        /// </summary>
        public int FTP_RemoveCameraDirectoy(string tgtPath)
        {
            int ret = 0;
            try
            {
                ret = FtpRemoveDirALL(tgtPath);
            }
            catch { ret = WVHttpManagerForCameraMgr.WVHTTP_ERRNO_UNKNOWN; }
            return ret;
        }
        #endregion

        /// <summary>
        /// Uploads every file in UploadFromFiles under toPath on the camera. Each local path is
        /// mapped by swapping its fromPath part for toPath. All returns, including the early -1
        /// checks inside the try, pass through the finally block, so Reboot(false) and Disconnect
        /// run on every path.
        /// </summary>
        public virtual int FileUpload(string toPath, string fromPath)
        {
            var ret = (int)ErrorType.SUCCESS;
            // The flag only decides whether the image service is stopped first; it does not
            // control the Reboot(false) call made in finally.
            var reboot = true;
            var rqset = new RequestSettings();
            try
            {
                // Empty arguments or an empty UploadFromFiles return -1 before any camera access,
                // but the finally block still runs.
                if (string.IsNullOrEmpty(toPath) || string.IsNullOrEmpty(fromPath)) return -1;
                if (UploadFromFiles == null || UploadFromFiles.Count() <= 0) return -1;

                // Authentication probe; on failure the camera is marked AuthError and the method
                // returns that code.
                Connect();
                ret = SendURL("/-wvhttp-01-/access.cgi",
                    null);
                Disconnect();

                if (ret == Camera.Network.WVHttpManagerForCameraMgr.WVHTTP_ERRNO_AUTHENTICATION)
                { CameraStatus = CameraStatusType.AuthError; return ret; }

                // Uploads under /var/log, /tmp/var/log or /mnt/card/ leave the image service
                // running. Every other target stops it first and aborts if that fails.
                if (toPath.IndexOf("/var/log") == 0)
                    reboot = false;
                if (toPath.IndexOf("/tmp/var/log") == 0)
                    reboot = false;
                if (toPath.IndexOf("/mnt/card/") == 0)
                    reboot = false;
                if (reboot)
                {
                    // カメラへのアクセスを停止する
                    ret = StopImageService();
                    if (ret != (int)ErrorType.SUCCESS)
                    { return ret; }
                }

                // Targets under /appfs or /addon first request write access through the matching
                // cgi-bin call. The upload is abandoned if that call fails.
                if (toPath.IndexOf("/appfs") == 0)
                {
                    Connect();
                    if (rqset == null)
                    { ret = WVHttpManagerForCameraMgr.WVHTTP_ERRNO_HEAPSPACE; return ret; }
                    ret = SendURL("cgi-bin/appfs?rw",
                        rqset);
                    Disconnect();
                    if (ret != (int)ErrorType.SUCCESS)
                    { return ret; }
                }

                if (toPath.IndexOf("/addon") == 0)
                {
                    Connect();
                    if (rqset == null)
                    { ret = WVHttpManagerForCameraMgr.WVHTTP_ERRNO_HEAPSPACE; return ret; }
                    ret = SendURL("cgi-bin/addonfs?rw",
                        rqset);
                    Disconnect();
                    if (ret != (int)ErrorType.SUCCESS)
                    { return ret; }
                }

                for (var i = 0; i < UploadFromFiles.Count(); i++)
                {
                    Connect();

                    var wkStr = toPath;
                    // Trailing slashes and spaces are trimmed from the target, so that joining it
                    // with the remaining local path yields a single separator.
                    wkStr = wkStr.TrimEnd(new char[] { '/', ' ' });
                    var absPath = UploadFromFiles[i].Replace(fromPath, wkStr); // カメラ側の送信先パスに変更する（fromPath以下が全て対象ではないが、作成しておく）
                    absPath = absPath.Replace("\\", "/");

                    // カレントディレクトリを分割して取得
                    var srcPath = absPath.Split('/');
                    if (srcPath != null)
                    {
                        // The last element is the file name, so only the leading directory pieces
                        // are probed.
                        var maxNum = srcPath.Count() - 1;

                        // ディレクトリを作成
                        var curDir = "";
                        // Each prefix is probed with FileList, and a missing one is created with
                        // CreateDir. Example: "/appfs/sub/a.bin" probes "/appfs" and then
                        // "/appfs/sub".
                        for (var j = 0; j < maxNum; j++)
                        {
                            if (srcPath[j] == "")
                                continue;
                            curDir += '/';
                            curDir += srcPath[j];

                            var URL = "/-wvdata-/FileList?path=" + curDir;
                            ret = SendURL(URL, rqset);

                            // カメラにカレントディレクトリがないか確認
                            if (ret == (int)ErrorType.WVHTTP_ERRNO_CGI_UNAVAILABLE)
                            {
                                // カレントディレクトリ作成
                                ret = CreateDir(curDir);
                            }

                            // Any probe or creation failure returns at once, and files later in
                            // the list are not uploaded.
                            if (ret != (int)ErrorType.SUCCESS)
                            {
                                Disconnect();
                                return ret;
                            }
                        }

                    }

                    // ファイルオープン
                    FileStream bf = null;
                    try
                    {
                        bf = new FileStream(
                            UploadFromFiles[i],
                            FileMode.Open,
                            FileSystemRights.Read,
                            FileShare.None,
                            8,
                            FileOptions.None);
                        // The whole file is loaded into memory. A short read returns
                        // FILE_READ_ERROR without uploading.
                        var buffer = new byte[bf.Length];
                        if (bf.Read(buffer, 0, (int)bf.Length) < (int)bf.Length)
                        { bf.Close(); Disconnect(); return (int)ErrorType.FILE_READ_ERROR; }

                        // PutFile receives the camera path and the file bytes. Its failure code is
                        // returned as it stands.
                        ret = PutFile(absPath, buffer);
                        bf.Close();
                        if (ret != (int)ErrorType.SUCCESS)
                        { Disconnect(); return ret; }
                    }
                    catch
                    {
                        // Any exception while opening, reading or putting the file is reported as
                        // WRITEBUFFER_ERROR.
                        if (bf != null) bf.Close();
                        Disconnect();
                        return (int)ErrorType.WRITEBUFFER_ERROR;
                    }
                }
            }
            catch
            {
                ret = (int)ErrorType.NETWORK_ERROR;
            }
            finally
            {
                // Runs after every return in the try, including validation failures and early
                // error returns.
                Reboot(false);
                Disconnect();
            }

            return ret;
        }


        /// <summary>
        /// Creates one camera directory through FileAttrib with create=yes. On failure it
        /// disconnects before returning the error, so callers must reconnect before sending
        /// anything else. Exceptions become WVHTTP_ERRNO_UNKNOWN.
        /// </summary>
        protected virtual int CreateDir(string tgtPath)
        {
            int ret;
            try
            {
	            var rqset = new RequestSettings();
	            var URL = "/-wvdata-/FileAttrib?path=" + tgtPath + "&create=yes";
	            ret = SendURL(URL, rqset);
	            if (ret != (int)ErrorType.SUCCESS)
	            {
	                Disconnect();
	                return ret;
	            }
            }
            catch
            {
                ret = WVHttpManagerForCameraMgr.WVHTTP_ERRNO_UNKNOWN;
            }
            return ret;
        }

        /// <summary>
        /// Creates one directory over a private FTP session, opened and closed here. If the
        /// connection fails, its code is returned and no close is attempted.
        /// </summary>
        protected int CreateDirByFTP(string tgtPath)
        {
            int ret;
            try
            {
                ret = FtpConnect(CamData.GetValidIPAddress(false, false), CamData.User, CamData.Password);
                if (ret != (int)ErrorType.SUCCESS)
                {
                    return ret;
                }
                ret = FtpCreateDir(tgtPath);
                FtpClose();
            }
            catch
            {
                ret = WVHttpManagerForCameraMgr.WVHTTP_ERRNO_UNKNOWN;
            }
            return ret;
        }
        #endregion

        #region メソッド

        /// <summary>
        /// カメラ操作アプリケーションの実行結果をセットする<br />
        /// Set execution result of camera operating application
        /// </summary>
        public void SetExecAppResult(string appName, bool isSuccess = true)
        {
            // A failed run prefixes the localized error status to appName. Any exception is
            // swallowed, which leaves ExecAppResult unchanged.
            try
            {
                var taskStatus = "";
                if (!isSuccess)
                {
                    taskStatus = Utils.GetResourceString("Other_ErrorStatus");
                }
                this.ExecAppResult = taskStatus + appName;
            }
            catch
            {
            }
        }
        #endregion

        /// <summary>
        /// Invokes the registered ModifyCameraToList handler with this camera if one is set.
        /// CallModifyCameraToList does the same.
        /// </summary>
        public void AbnModifyCameraToList()
        {
            if (this.ModifyCameraToList != null)
            {
                ModifyCameraToList(this);
            }
        }

        /// <summary>
        /// カメラとの接続を閉じる。<br />
        /// Disconnect.
        /// </summary>
        public virtual void Disconnect(bool isCloseCameraServer)
        {

        }

        /// <summary>
        /// カメラとの接続を閉じる。<br />
        /// Disconnect.
        /// </summary>
        protected void DisconnectforWVHttpMan(bool isCloseCameraServer)
        {
            // Runs under httpManLock, so it cannot overlap other code that locks on it while
            // WVHttpMan is being released. Exceptions are swallowed.
            try
            {
                lock (this.httpManLock)
                {
                    if (this.WVHttpMan != null)
                    {
                        // Only when requested is the information stream stopped and the camera
                        // server closed, before the manager reference is dropped.
                        if (isCloseCameraServer == true)
                        {
                            this.WVHttpMan.StopGetCameraInformationStream();
                            this.WVHttpMan.CloseCameraServer();
                        }

                        // The abnormal-detection list is cleared together with the manager. Once
                        // WVHttpMan is null, further calls do nothing.
                        this.AbnormalDetectList.Clear();

                        this.WVHttpMan = null;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Replaces any previous handler, so at most one handler is registered at a time.
        /// </summary>
        public void SetModifyCameraToList(Action<CameraBase> wk_handle)
        {
            ModifyCameraToList = null;
            ModifyCameraToList = wk_handle;
        }

        public void CallModifyCameraToList()
        {
            if (this.ModifyCameraToList != null)
            {
                ModifyCameraToList(this);
            }
        }

        /// <summary>
        /// Derives the UUID from the camera's MAC address. The overload below does the same from
        /// any supplied string.
        /// </summary>
        public virtual string GetUuid()
        {
            var uuid = "";
            Utils.GetUuidStr(CamData.MacAddress, ref uuid, false);
            return uuid;
        }

        public virtual string GetUuid(string wkBuf)
        {
            var uuid = "";
            Utils.GetUuidStr(wkBuf, ref uuid, false);
            return uuid;
        }

        #region 言語 - Camera

        /// <summary>
        /// 表示言語を取得する（Take/Set Multiple Camera Setting value）
        /// </summary>
        /// <returns></returns>
        public string GetLanguage()
        {
            try
            {
                // Starts from the thread's two-letter UI language code, for example "ja".
                var lang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                // Falls back to English when no MultiLanguage list is set. MultiLanguage is a
                // string, so Contains below is a substring test: a value such as "en,ja" accepts
                // "ja".
                if (string.IsNullOrEmpty(MultiLanguage))
                {
                    lang = ViewLanguage.EN;
                }
                else
                {
                    if (!MultiLanguage.Contains(lang))
                        lang = ViewLanguage.EN;
                }
                return lang;
            }
            catch
            {
                return ViewLanguage.EN;
            }

        }
        #endregion
    }
}
