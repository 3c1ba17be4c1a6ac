/*
 * Restores a backup file to a camera, queries and unmounts its memory card, waits for the camera's
 * image service, closes client sessions, reads port, address and credential values out of raw
 * settings bytes, judges firmware and font version compatibility, uploads firmware, and starts an
 * abnormality-detection stream. Restore runs a fixed sequence: local file checks, camera
 * preparation, upload, post-restore changes and a final authentication check. It stops at the
 * first nonzero code it stores in ErrorCode. Camera requests follow the pattern Connect, SendURL,
 * read HttpProt, Disconnect, and several map an empty reply or an exception to 301. Shared fields
 * such as ErrorCode, TempIPaddr, the Detail* values and cameraStopWatch are written here and read
 * by callers. StartAbnomalityDetection wires the stream callbacks at the end, and those callbacks
 * then run as results arrive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.CameraMgrProc.Camera.Data;
using Selnevel.CameraMgrProc.Camera.Network;
using Selnevel.CameraMgrProc.Data;
using Selnevel.CameraMgrProc.Utilities;

namespace Selnevel.CameraMgrProc.Camera.Base
{
    public partial class CameraBase
    {
        #region メイン処理

        /// <summary>
        /// ファイルからカメラへ、バックアップされたデータをリストアする。
        /// </summary>
        public bool Restore()
        {
            // Callers read the outcome from ErrorCode; each failing step leaves its own code
            // there, and rebootErrorCode carries that code across a reboot.
            bool ret = false;
            int rebootErrorCode = 0;
            // A failed footer check returns before anything else runs, so TempIPaddr is not
            // cleared on this path, unlike every later exit.
            if (!ChkFooterString())
            {
                ErrorCode = 205;
                return ret;
            }

            // Progress is reported only when a background worker is attached. The percentages rise
            // in order from 1 to 97 across the steps: 1, 3, 7, 10, 13, 18, 23, 28, 33, 38, 46, 56,
            // 67, 80, 88, 97.
            if (BgWorker != null)
            {
                BgWorker.ReportProgress(1, this);
            }

            #region 認証エラー判定

            // Authentication is checked before the backup file is opened; code 302 also marks the
            // camera AuthError so the displayed status matches the failure.
            ErrorCode = ChkAuth();
            if (ErrorCode != 0)
            {
                if (ErrorCode == 302)
                {
                    CameraStatus = CameraStatusType.AuthError;
                }
                this.TempIPaddr = "";
                return ret;
            }

            if (BgWorker != null)
            {
                BgWorker.ReportProgress(3, this);
            }

            #endregion


            #region リストアファイルチェック

            FileStream fs = null;
            try
            {
                // Opens the file read-only while letting others read it; any exception while
                // opening is reported as 405 with no further detail.
                fs = new FileStream(this.CamData.RestorePath, FileMode.Open, FileSystemRights.Read, FileShare.Read, 8, FileOptions.None);	
            }
            catch
            {
                ErrorCode = 405;
                this.TempIPaddr = "";
                return false;
            }

            if (BgWorker != null)
            {
                BgWorker.ReportProgress(7, this);
            }


            // The four file checks run in a fixed order on the same stream, and every exit from
            // here on closes fs. No step that reboots the camera has run yet, so a rejected file
            // ends without a reboot.
            ErrorCode = CheckBackupHeader( fs, fs.Length );
            if (ErrorCode != 0) 
            {
                fs.Close();
                this.TempIPaddr = "";
                return ret;
            }

            if (BgWorker != null)
            {
                BgWorker.ReportProgress(10, this);
            }

            ErrorCode = CheckFileVersion(fs);
            if (ErrorCode != 0)
            {
                fs.Close();
                this.TempIPaddr = "";
                return ret;
            }

            if (BgWorker != null)
            {
                BgWorker.ReportProgress(13, this);
            }

            ErrorCode = CheckBackupFile(fs, fs.Length);
            if (ErrorCode != 0) 
            {
                fs.Close();
                this.TempIPaddr = "";
                return ret;
            }

            if (BgWorker != null)
            {
                BgWorker.ReportProgress(18, this);
            }

            ErrorCode = CheckVbadminFileFormat(fs);
            if (ErrorCode != 0)
            {
                fs.Close();
                this.TempIPaddr = "";
                return ret;
            }

            #endregion


            #region リストア準備

            if (BgWorker != null)
            {
                BgWorker.ReportProgress(23, this);
            }

            // Waits for the camera's image service to answer, up to about 20 seconds plus a
            // 15-second margin, before it is stopped. A failure here still ends without a reboot.
            ErrorCode = ConfirmCameraProcessStarted();

            if (ErrorCode != 0)
            {
                fs.Close();
                this.TempIPaddr = "";
                return ret;
            }

            if (BgWorker != null)
            {
                BgWorker.ReportProgress(28, this);
            }

            // Every failure from this step on calls Reboot(false). ErrorCode is copied before the
            // reboot and written back after it, so the caller sees the failing step's code rather
            // than anything Reboot leaves there.
            ErrorCode = StopImageService();

            if (ErrorCode != 0)
            {
                rebootErrorCode = ErrorCode;
                Reboot(false);
                ErrorCode = rebootErrorCode;
                fs.Close();
                this.TempIPaddr = "";
                return ret;
            }

            if (BgWorker != null)
            {
                BgWorker.ReportProgress(33, this);
            }

            #endregion


            #region カメラサーバ常駐チェック

            // Checks that the camera server is resident before the ONVIF instance ID is read;
            // failure takes the same reboot path.
            ErrorCode = CheckCameraServerRS();
            if (ErrorCode != 0)
            {
                rebootErrorCode = ErrorCode;
                Reboot(false);
                ErrorCode = rebootErrorCode;
                fs.Close();
                this.TempIPaddr = "";
                return ret;
            }


            if (BgWorker != null)
            {
                BgWorker.ReportProgress(38, this);
            }

            #endregion


            #region ONVIF情報取得

            // onvInstanceID starts from 0 for each restore before GetOnvifInstanceID runs.
            onvInstanceID = 0;
            ErrorCode = GetOnvifInstanceID();
            if (ErrorCode != 0)
            {
                rebootErrorCode =  ErrorCode;
                Reboot(false);
                ErrorCode = rebootErrorCode;
                fs.Close();
                this.TempIPaddr = "";
                return ret;
            }

            #endregion


            #region ファイル転送

            if (BgWorker != null)
            {
                BgWorker.ReportProgress(46, this);
            }

            // The original-credential and new-port fields are cleared and Upload runs inside the
            // same transferLock section, so no other holder of that lock touches these fields
            // between the clearing and the upload.
            lock (transferLock)
            {
                strOrgPass = "";
                strOrgUser = "";
                strNewPort = "";
                strNewPortS = "";
                ErrorCode = Upload(fs);
            }

            if (ErrorCode != 0)
            {
                rebootErrorCode = ErrorCode;
                Reboot(false);
                ErrorCode = rebootErrorCode;
                fs.Close();
                this.TempIPaddr = "";
                return ret;
            }

            #endregion


            #region RS完了待ち

            // The ONVIF and permission changes run only after WaitUntilRestorationIsComplete
            // returns 0; an error or timeout here still takes the reboot path.
            ErrorCode = WaitUntilRestorationIsComplete();
            if (ErrorCode != 0)
            {
                rebootErrorCode = ErrorCode;
                Reboot(false);
                ErrorCode = rebootErrorCode;
                fs.Close();
                this.TempIPaddr = "";
                return ret;
            }

            if (BgWorker != null)
            {
                BgWorker.ReportProgress(56, this);
            }

            #endregion

            #region RS後処理
            // From here on, 301 and 302 are reported as 321, and every other code passes through
            // unchanged. For example, 302 becomes 321 while 405 stays 405.
            Func<int, int> modErrCode = delegate(int code)
                {
                    return (code == 301 || code == 302) ? 321 : code;
                };

            #region ONVIF情報変更

            ErrorCode = ChgOnvifInstanceID();
            if (ErrorCode != 0)
            {
                rebootErrorCode = modErrCode(ErrorCode);
                Reboot(false);
                ErrorCode = rebootErrorCode;
                fs.Close();
                this.TempIPaddr = "";
                return ret;
            }

            #endregion

            #region アクセス情報変更

            if (BgWorker != null)
            {
                BgWorker.ReportProgress(67, this);
            }

            ErrorCode = ChangePermission();
            if (ErrorCode != 0)
            {
                rebootErrorCode = modErrCode(ErrorCode);
                Reboot(false);
                ErrorCode = rebootErrorCode;
                fs.Close();
                this.TempIPaddr = "";
                return ret;
            }

            if (BgWorker != null)
            {
                BgWorker.ReportProgress(80, this);
            }

            #endregion
            #endregion

            #region 待ち
            // A failure of the post-restore wait does not reboot. It clears the new-port fields,
            // maps the code through modErrCode and ends.
            ErrorCode = WaitAfterRS();
            if (ErrorCode != 0)
            {
                ErrorCode = modErrCode(ErrorCode);
                strNewPort = "";
                strNewPortS = "";
                fs.Close();
                this.TempIPaddr = "";
                return ret;
            }
            #endregion
            // The new-port fields are cleared here too, once the wait has passed.
            strNewPort = "";
            strNewPortS = "";

            // The final authentication check runs under connectLock. A failure here is not
            // reported as an error: ErrorCode is reset to 0, and only a 302 marks the status
            // AuthError, because every restore step before it has already passed.
            lock (connectLock)
            {
                ErrorCode = ChkAuth();
            }
            if (ErrorCode != 0)
            {
                if (ErrorCode == 302)
                {
                    CameraStatus = CameraStatusType.AuthError;
                }
                this.TempIPaddr = "";
                fs.Close();
                ErrorCode = 0;
                return ret;
            }

            #region フリーアドレス変更

            if (BgWorker != null)
            {
                BgWorker.ReportProgress(88, this);
            }

            #endregion

            fs.Close();
            this.TempIPaddr = "";
            // Holds the 97% report for one second before returning when a worker is attached.
            if (BgWorker != null)
            {
                this.BgWorker.ReportProgress(97, this);
                Thread.Sleep(1000);
            }
            return ret;
        }


        ///<summary>
        ///カメラへ、カメラカード（SDカード）の情報を問い合わせる。
        ///</summary>
        public int InformationMemCard()
        {
            // Every Detail* field is reset first, so a failed query leaves zeros and an empty
            // DetailSave rather than values from a previous card. ChkAuth's result is not checked;
            // only the cardctrl request's code decides the outcome.
            int errorcode = 0;
            DetailErrorCode = 0;
            DetailCapacity = 0;
            DetailUse = 0;
            DetailSave = string.Empty;

            try
            {
                ChkAuth();
                Connect();
                errorcode = SendURL("/cgi-bin/cardctrl?i=1", null);

                string data = string.Empty;
                if (0 != errorcode)
                {                     
                    DetailErrorCode = errorcode;
                    if (errorcode == 302)
                    {
                        CameraStatus = CameraStatusType.AuthError;
                    }   
                }
                else
                {

                    // An empty reply counts as 301, and DetailErrorCode stays 0 on this path.
                    data = HttpProt.ReadAllString();
                    if (string.IsNullOrEmpty(data))
                    {
                        errorcode = 301;
                    }
                    else
                    {
                        //sdst
                        int nindex = ("sdst ").Length;
                        // The status digit is taken at offset 5, right after a leading "sdst ", so
                        // the reply must start with that key. With status digit 2, DetailErrorCode
                        // becomes 1002.
                        string s = data.Substring(nindex, 1);

                        DetailErrorCode = 1000 + int.Parse(s);

                        //sdac
                        nindex = data.IndexOf("sdac ") + ("sdac ").Length;
                        // sdac is read as a single digit and is used only below, to decide whether
                        // DetailSave shows the directory text or a run of '1' characters.
                        s = data.Substring(nindex, 1);

                        int sdac = int.Parse(s);

                        //sdcc
                        nindex = data.IndexOf("sdcc ") + ("sdcc ").Length;
                        // Capacity and use are each read as exactly 10 characters after their keys
                        // and parsed as int. A shorter reply, a non-digit or a value beyond int
                        // range throws, and the catch turns that into 301.
                        s = data.Substring(nindex, 10);

                        DetailCapacity = int.Parse(s);
                        
                        //sduc
                        nindex = data.IndexOf("sduc ") + ("sduc ").Length;
                        s = data.Substring(nindex, 10);

                        DetailUse = int.Parse(s);

                        // 20130813 不具合修正
                        // カメラに保存先が無い(空白)場合、
                        // 文字の切り取り処理にてException例外となってしまい、
                        // 例外処理に飛ばされてしまう。

                        //sddr
                        nindex = data.IndexOf("sddr ") + ("sddr ").Length;

                        // 改行文字をさがしてダイレクトの文字数を調べる
                        int nDirectorysize = data.IndexOf("\n", nindex);
                        // The directory length runs from the value start to the next newline. For
                        // example, a value starting at 40 with the newline at 52 gives 12
                        // characters. A missing newline makes IndexOf return -1, which gives a
                        // negative length and so 301; an empty value gives 0 and also 301.
                        nDirectorysize -= nindex;

                        // 文字サイズがマイナスであれば受信データに異常あり
                        if(nDirectorysize <= 0)
                        {
                            errorcode = 301;
                        }
                        else 
                        {
                            // When sdac is 1, the directory text is replaced by the same number of
                            // '1' characters. For example, a 12-character path becomes
                            // "111111111111".
                            if (1 != sdac)
                            {
                                DetailSave = data.Substring(nindex, nDirectorysize);
                            }
                            else
                            {
                                DetailSave = string.Empty;
                                for (int i = 0; i < nDirectorysize; i++)
                                {
                                    DetailSave += 1.ToString();
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any parse or network exception ends as 301, and DetailErrorCode is set to match.
                errorcode = 301;
                DetailErrorCode = errorcode;
            }

            // HttpConnectionとの紐づけを切る。（関係修正を行った際、ここに記述して紐づけを切った。）
            Disconnect();

            return errorcode;
        }


        ///<summary>
        ///カメラへ、カメラカード（SDカード）のアンマウントを問い合わせる。
        ///</summary>
        public int UnMountMemCard(int mode)
        {
            int errorcode = 0;
            // DetailErrorCode starts at -1 here, unlike InformationMemCard, so an empty reply
            // leaves -1 as the detail code alongside the 301 result.
            DetailErrorCode = -1;
            DetailCapacity = 0;
            DetailUse = 0;
            DetailSave = string.Empty;

            try
            {
                ChkAuth();
                Connect();

                string param = string.Empty;
                // The mode is passed unvalidated as the m query value.
                param = "?m=" + mode.ToString();

                errorcode = SendURL("/cgi-bin/cardctrl" + param, null);
                string data = string.Empty;
                if (errorcode != 0)
                {
                    DetailErrorCode = errorcode;
                    if (errorcode == 302)
                    {
                        CameraStatus = CameraStatusType.AuthError;
                    }   
                }
                else
                {

                    data = HttpProt.ReadAllString();
                    if (string.IsNullOrEmpty(data))
                    {
                        errorcode = 301;
                    }
                    else
                    {
                        // The detail code is the three characters after the reply's first
                        // character. A reply beginning "x123" gives 123. A reply shorter than four
                        // characters, or non-digits there, throws and becomes 301.
                        string s = data.Substring(1, 3);
                        DetailErrorCode = int.Parse(s);
                    }
                }
            }
            catch
            {
                errorcode = 301;
                DetailErrorCode = errorcode;
            }

            // HttpConnectionとの紐づけを切る。（関係修正を行った際、ここに記述して紐づけを切った。）
            Disconnect();

            return errorcode;
        }


        /// <summary>
        /// カメラプロセスが起動するのを待つ
        /// </summary>
        /// <returns>
        /// 正常終了の場合は、0を返す。
        /// タイムアウトの場合は、最後の画像取得要求で返ったエラーコードを返す。
        /// </returns>
        protected int ConfirmCameraProcessStarted()
        {
            // 戻り値
            int errorCode = 0;

            // 起動チェック
            cameraStopWatch.Reset();
            // cameraStopWatch is a shared field that DefaultSetRestore also resets, so the two
            // waits cannot overlap on one instance without disturbing each other.
            cameraStopWatch.Start();
            double currentTime = cameraStopWatch.ElapsedMilliseconds;

            // タイムアウト時間を５分→20秒に変更
            do
            {
                double now = cameraStopWatch.ElapsedMilliseconds;
                double elapseTime;

                // elapseTime is the gap since the start. If a reading were ever lower than the
                // start, the gap is counted as wrapping at UInt32.MaxValue.
                if (currentTime <= now )
                {
                    elapseTime = now - currentTime;
                }
                else
                {
                    elapseTime = System.UInt32.MaxValue - currentTime;
                    elapseTime += now;
                }
                // The limit is checked before each probe. The first probe runs after one second;
                // after 20 seconds without success, the last probe's error code is returned with
                // no extra wait.
                if (elapseTime > 20000)
                {
                    return errorCode;
                }
                Thread.Sleep(1000);
            } while (IsStartImageService(ref errorCode) == false);

            // サーバ常駐化までのマージンをとるため、15秒Waitを挿入
            Thread.Sleep(15000);

            // Success returns 0 only after an extra 15-second wait, so a successful call takes at
            // least 16 seconds.
            return errorCode;
        }
 
        public bool IsStartImageService(ref int errorCode)
        {
            bool ret = false;

            Connect();

            // Requests a small JPEG. Both 0 and 302 (the code that elsewhere marks an
            // authentication error) count as running, and 302 is rewritten to 0 for the caller.
            errorCode = SendURL("/-wvhttp-01-/image.cgi?v=jpg:160x120", null);

            Disconnect();
            if (errorCode == 0 || errorCode == 302)
            {
                errorCode = 0;
                ret = true;
            }

            return ret; 
        }
        protected virtual bool IsStoppedImageService(ref int errorCode)
        {
            bool ret = false;

            Connect();

            errorCode = SendURL("/-wvhttp-01-/image.cgi?v=jpg:160x120", null);

            Disconnect();
            // Only 304 counts as stopped. Any other nonzero code is left in errorCode for the
            // caller to treat as a failure, as CheckCameraCondition does.
            if (errorCode == 304)
            {
                ret = true;
            }

            return ret; 
        }

        /// <summary>
        /// For a camera not in FactoryDefault state, this closes every client session, returns 3 on
        /// a stop request and returns 310 when the image service is already stopped. After those
        /// checks it stops the image service and removes uploaded images.
        /// </summary>
        protected int CheckCameraCondition()
        {
            int retCode = 0;
            // カメラ(mechap)が起動していて、カメラサーバが稼動していないかをチェックする。
            if (this.CameraStatus != CameraStatusType.FactoryDefault)
            {
                retCode = AllSessionClose();
                if( retCode != 0)
                {
                    return retCode;
                }

                if (this.IsStoped)
                {
                    return 3;
                }

                if( this.IsStoppedImageService( ref retCode ) )
                {
                    return 310;
                }
                else if( retCode != 0 )
                {
                    return retCode;
                }
            }

            retCode = StopImageService();
            if (retCode != 0)
            {
                return retCode;
            }

            retCode = RemoveUploadedImages();
            if (retCode != 0)
            {
                // If removing uploaded images fails, a reboot is sent to TempIPaddr when that is
                // set, otherwise to the camera's current valid address. The removal's code is
                // still returned.
                string ipaddress = this.CamData.GetValidIPAddress(false,false);
                if (!string.IsNullOrEmpty(this.TempIPaddr))
                {
                    ipaddress = this.TempIPaddr;
                }
                SendReboot( 0, ipaddress, this.CamData.PortNum, this.CamData.User, this.CamData.Password, this.CamData.IsUseSSL);

                return retCode;
            }
            return retCode;
        }

        /// <summary>
        /// カメラの処理中のすべてのセッションを切断する
        /// </summary>
        /// <returns></returns>
        protected int AllSessionClose()
        {
            // Session IDs are collected on their own connection first, and then a single
            // connection sends close.cgi for each ID. Results of the individual close requests are
            // ignored. A stop request is checked before each close and returns 3 after
            // disconnecting.
            int errorCode = 0;
            if (this.IsStoped)
            {
                return 3;
            }

            // 2011-04-19 修正 Stream.cgiへのclose.cgiが無視されるので、一度access.cgiを取得してそのセッションIDに
            List<string> connectionIdList = new List<string>();
            errorCode = this.GetCameraClientList(connectionIdList);
            if (errorCode != 0)
            {
                return errorCode;
            }
            Connect();
            for (int index = 0; index < connectionIdList.Count; index++)
            {
                if (IsStoped)
                {
                    Disconnect();
                    return 3;
                }
                SendURL("/-wvhttp-01-/close.cgi?s=" + connectionIdList[index], null);
            }
            Disconnect();
            return errorCode;
        }

        /// <summary>
        /// Appends to the caller's list rather than replacing it; on any error nothing is added.
        /// </summary>
        protected int GetCameraClientList(List<string> connectionIdList)
        {
            int errorCode = 0;
            string data = string.Empty;
            this.Connect();
            errorCode = this.SendURL("/-wvhttp-01-/access.cgi", null);
            if (0 == errorCode)
            {
                data = this.HttpProt.ReadAllString();
                if (string.IsNullOrEmpty(data))
                {
                    errorCode = 301;
                }
            }
            this.Disconnect();
            if (0 == errorCode)
            {
                char[] charArySpr = { '\r', '\n' };
                // Splitting on both \r and \n leaves empty entries between CRLF pairs, which hold
                // no "s==" and are skipped. The marker must not be at position 0: "x s==42" yields
                // "42", while a line starting with "s==" is skipped.
                string[] lines = data.Split(charArySpr);
                for (int index = 0; index < lines.Length; index++)
                {
                    int sessionIDIndex = lines[index].IndexOf("s==");
                    if (sessionIDIndex > 0)
                    {
                        string sessionIDValue = lines[index].Substring(sessionIDIndex + "s==".Length);
                        connectionIdList.Add(sessionIDValue);
                    }
                }
            }
            return errorCode;
        }

        /// <summary>
        /// カメラからアップロードした画像を削除する。
        /// </summary>
        /// <returns></returns>
        protected virtual int RemoveUploadedImages()
        {
            if (this.IsStoped)
            {
                return 3;
            }
            this.Connect();
            // Deletes the camera's /tmp/video path through the wvdata interface; a pending stop
            // request returns 3 before any connection opens.
            int errorCode = this.SendURL("/-wvdata-/FileDelete?path=/tmp/video", null);
            this.Disconnect();
            return errorCode;
        }
        #endregion

        #region バージョン関連

        /// <summary>
        /// ファイルのバージョンを1行読み取って返す。
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        protected string GetFileVersion(FileStream fs)
        {
            string ret = null;

            try
            {
                // Encoding.Default follows the machine's ANSI code page. The reader is not
                // disposed, because disposing it would close fs, which callers keep using after
                // the rewind below.
                StreamReader sr = new StreamReader(fs, Encoding.Default); //現在ポジションがファイルの先頭から始まります
                string line;
                int index = -1;
                while ((line = sr.ReadLine()) != null)
                {
                    // Lines are scanned until one contains the marker, and the version is the rest
                    // of that line, trimmed. For example, "ConfigurationBackupFile Version : 2.1 "
                    // gives "2.1". If no line has the marker, line ends as null and null is
                    // returned.
                    index = line.IndexOf("ConfigurationBackupFile Version : ");
                    if (index >= 0)
                    {
                        index += "ConfigurationBackupFile Version : ".Length;
                        break;
                    }
                }

                if (line != null)
                {
                    ret = line.Substring(index).Trim();
                }
            }
            catch
            {
            }

            // The stream is rewound whether or not the version was found, because the reader's
            // buffering moves the position past the line read; later checks then start again at
            // offset 0.
            fs.Seek(0, SeekOrigin.Begin);

            return ret;
        }

        /// <summary>
        /// Vbadminファイルから、変更前のHTTP・HTTPS両方のポート番号情報を取り出す。
        /// pDataはInOnlyなポインタ
        /// </summary>
        /// <returns>ポート番号取得できた場合は0。失敗した場合は-1</returns>
        public int GetPortNoInVbadminFile(Byte[] pData, ref string orgPort, ref string orgPortS)
        {
            // Keys are matched byte by byte: ia00= fills orgPort and ia05= fills orgPortS, each
            // value running to the next newline. The scan stops once both keys have been seen, and
            // until then a repeated key moves its index to the later match.
            int ret = -1;
            if (pData == null)
            {
                return ret;
            }
            try
            {
                string strIPv4 = "ia00=";
                string strPortS = "ia05=";
                Byte[] aryChrReturn = System.Text.Encoding.ASCII.GetBytes("\n");
                Byte[] aryIPv4 = System.Text.Encoding.ASCII.GetBytes(strIPv4);
                Byte[] aryPortS = System.Text.Encoding.ASCII.GetBytes(strPortS);
                int indIPv4 = -1;
                int indPortS = -1;
                for (int i = 0; i < pData.Length - 5; i++)
                {
                    if (pData[i] == aryIPv4[0] && pData[i + 1] == aryIPv4[1] && pData[i + 2] == aryIPv4[2]
                        && pData[i + 3] == aryIPv4[3] && pData[i + 4] == aryIPv4[4])
                    {
                        indIPv4 = i;
                    }
                    if (pData[i] == aryPortS[0] && pData[i + 1] == aryPortS[1] && pData[i + 2] == aryPortS[2]
                        && pData[i + 3] == aryPortS[3] && pData[i + 4] == aryPortS[4])
                    {
                        indPortS = i;
                    }
                    if (indIPv4 != -1 && indPortS != -1)
                    {
                        break;
                    }
                }

                int indEndForIPv4 = -1;
                for (int i = indIPv4; i < pData.Length - 5; i++)
                {
                    if (pData[i] == aryChrReturn[0])
                    {
                        indEndForIPv4 = i;
                        break;
                    }
                }

                Byte[] aryIPv4Data = null;
                // Example: "ia00=80\n" at offset 0 has its newline at 7, so length = 7 - 0 - 5 = 2
                // and orgPort is "80". If ia00= is absent, the index stays -1, the next read
                // throws, and the catch returns -1 with orgPort unchanged.
                int length = indEndForIPv4 - indIPv4 - strIPv4.Length;
                aryIPv4Data = new Byte[length];
                Array.Copy(pData, indIPv4 + strIPv4.Length, aryIPv4Data, 0, length);
                orgPort = System.Text.Encoding.UTF8.GetString(aryIPv4Data);

                int indEndForPortS = -1;
                // ia05= is optional. When it is absent, orgPortS keeps whatever the caller passed
                // in and the method still returns 0.
                if (indPortS >= 0)
                {
                    for (int i = indPortS; i < pData.Length - 5; i++)
                    {
                        if (pData[i] == aryChrReturn[0])
                        {
                            indEndForPortS = i;
                            break;
                        }
                    }
                    Byte[] aryPortSData = null;
                    int length2 = indEndForPortS - indPortS - strPortS.Length;
                    aryPortSData = new Byte[length2];
                    Array.Copy(pData, indPortS + strPortS.Length, aryPortSData, 0, length2);
                    orgPortS = System.Text.Encoding.UTF8.GetString(aryPortSData);
                }
            }
            catch
            {
                return ret;
            }
            return 0;
        }


        /// <summary>
        /// ネットワーク設定ファイルから、変更前のIPv4アドレスを取り出す。
        /// pDataはInOnlyなポインタ
        /// </summary>
        /// <returns>IPアドレスが取得できた場合は0。失敗した場合は-1</returns>
        public int GetIPv4InNetFile(Byte[] pData, ref string orgIP)
        {
            int ret = -1;
            if (pData == null)
            {
                return ret;
            }
            try
            {
                // Only IPADDR= is searched, and the first match ends the scan. For example,
                // "IPADDR=abc\n" at offset 0 has its newline at 10, so length = 10 - 0 - 7 = 3 and
                // orgIP is "abc". A missing key or newline makes the copy throw, and the method
                // returns -1.
                string strIPv4 = "IPADDR=";
                Byte[] aryChrReturn = System.Text.Encoding.ASCII.GetBytes("\n");
                Byte[] aryIPv4 = System.Text.Encoding.ASCII.GetBytes(strIPv4);
                int indIPv4 = -1;
                for (int i = 0; i < pData.Length - strIPv4.Length; i++)
                {
                    if (pData[i] == aryIPv4[0] && pData[i + 1] == aryIPv4[1] && pData[i + 2] == aryIPv4[2]
                        && pData[i + 3] == aryIPv4[3] && pData[i + 4] == aryIPv4[4]
                        && pData[i + 5] == aryIPv4[5] && pData[i + 6] == aryIPv4[6])
                    {
                        indIPv4 = i;
                    }
                    if (indIPv4 != -1)
                    {
                        break;
                    }
                }
                int indEndForIPv4 = -1;
                for (int i = indIPv4; i < pData.Length - strIPv4.Length; i++)
                {
                    if (pData[i] == aryChrReturn[0])
                    {
                        indEndForIPv4 = i;
                        break;
                    }
                }
                Byte[] aryIPv4Data = null;
                int length = indEndForIPv4 - indIPv4 - strIPv4.Length;
                aryIPv4Data = new Byte[length];
                Array.Copy(pData, indIPv4 + strIPv4.Length, aryIPv4Data, 0, length);
                orgIP = System.Text.Encoding.UTF8.GetString(aryIPv4Data);
            }
            catch
            {
                return ret;
            }
            return 0;
        }

        /// <summary>
        /// Vbadminファイルから、変更前のパスワード情報を取り出す。
        /// pDataはInOnlyなポインタ
        /// </summary>
        /// <returns>パスワードが取得できた場合は0。失敗した場合は-1</returns>
        public int GetAuthInVbadminFile(Byte[] pData, ref string orgPass, ref string orgUser)
        {
            int ret = -1;
            if (pData == null)
            {
                return ret;
            }
            try
            {
                // aa01= holds the password and aa00= the user name. The password key is required,
                // and a missing user key sets orgUser to "root".
                string strPass = "aa01=";
                string strUser = "aa00=";
                Byte[] aryChrReturn = System.Text.Encoding.ASCII.GetBytes("\n");
                Byte[] aryPass = System.Text.Encoding.ASCII.GetBytes(strPass);
                Byte[] aryUser = System.Text.Encoding.ASCII.GetBytes(strUser);
                int indPass = -1;
                int indUser = -1;
                for (int i = 0; i < pData.Length - 5; i++)
                {
                    if (pData[i] == aryPass[0] && pData[i + 1] == aryPass[1] && pData[i + 2] == aryPass[2]
                        && pData[i + 3] == aryPass[3] && pData[i + 4] == aryPass[4])
                    {
                        indPass = i;
                    }
                    if (pData[i] == aryUser[0] && pData[i + 1] == aryUser[1] && pData[i + 2] == aryUser[2]
                        && pData[i + 3] == aryUser[3] && pData[i + 4] == aryUser[4])
                    {
                        indUser = i;
                    }
                    if (indPass != -1 && indUser != -1)
                    {
                        break;
                    }
                }
                int indEndForPass = -1;
                for (int i = indPass; i < pData.Length - 5; i++)
                {
                    if (pData[i] == aryChrReturn[0])
                    {
                        indEndForPass = i;
                        break;
                    }
                }
                Byte[] aryPassData = null;
                int length = indEndForPass - indPass - strPass.Length;
                aryPassData = new Byte[length];
                Array.Copy(pData, indPass + strPass.Length, aryPassData, 0, length);
                orgPass = System.Text.Encoding.UTF8.GetString(aryPassData);

                int indEndForUser = -1;
                if (indUser >= 0)
                {
                    for (int i = indUser; i < pData.Length - 5; i++)
                    {
                        if (pData[i] == aryChrReturn[0])
                        {
                            indEndForUser = i;
                            break;
                        }
                    }
                    Byte[] aryUserData = null;
                    int length2 = indEndForUser - indUser - strUser.Length;
                    aryUserData = new Byte[length2];
                    Array.Copy(pData, indUser + strUser.Length, aryUserData, 0, length2);
                    orgUser = System.Text.Encoding.UTF8.GetString(aryUserData);
                }
                else
                {
                    orgUser = "root";
                }
            }
            catch
            {
                return ret;
            }
            return 0;
        }

        /// <summary>
        /// Vbadminファイルの cs07-0= ～ cs07-4= の値を 0 で上書きする。
        /// </summary>
        public int OverwriteIPsecInVbadminFile(Byte[] pData)
        {
            int ret = 0;
            try
            {
                // The bytes spell "cs07-0=". Byte 5 is then replaced by each digit 0 to 4, so the
                // loop searches cs07-0= through cs07-4=.
                Byte[] aryIPv4 = new Byte[7];
                aryIPv4[0] = 0x63; //c
                aryIPv4[1] = 0x73; //s
                aryIPv4[2] = 0x30; //0
                aryIPv4[3] = 0x37; //7
                aryIPv4[4] = 0x2D; //-
                aryIPv4[5] = 0x30; //0
                aryIPv4[6] = 0x3D; //=

                for (int cnt = 0; cnt < 5; cnt++)
                {
                    // cnt.ToString()[0] is the character '0' to '4', and converting it gives the
                    // matching ASCII byte.
                    char c = cnt.ToString()[0];
                    aryIPv4[5] = Convert.ToByte(c);

                    // pData is changed in place, and only the single byte right after '=' becomes
                    // '0'. A missing key sets 205 but the loop continues, so keys that are found
                    // are still overwritten. A key ending at the array's last byte makes the write
                    // throw, which is also reported as 205.
                    int indexPosToWriteVersionField = Utils.PatternAt(pData, aryIPv4);
                    if (indexPosToWriteVersionField < 0)
                    {
                        ret = 205;
                    }
                    else
                    {
                        pData[indexPosToWriteVersionField + aryIPv4.Length] = 0x30;
                    }
                }
            }
            catch
            {
                ret = 205;
            }
            return ret;
        }

        #endregion

        #region デフォルト化

        /// <summary>
        /// After resetting the camera to defaults, this waits a fixed 60 seconds and then probes
        /// the image service every 15 seconds. It stops when the service answers or when 300
        /// seconds have passed since the stopwatch started, a span that includes the fixed wait.
        /// </summary>
        protected int DefaultSetRestore()
        {
            int retCode = 0;

            retCode = this.RestoreCameraToDefaultSetting();

            if (retCode != 0)
            {
                return retCode;
            }

            cameraStopWatch.Reset();
            cameraStopWatch.Start();
            double currentTime = cameraStopWatch.ElapsedMilliseconds;

            // Two 30-second sleeps, with progress reports at 70 and 75, come before any probe, so
            // the method takes at least a minute even if the camera recovers sooner.
            Thread.Sleep(30000);
            if (this.BgWorker != null)
            {
                this.BgWorker.ReportProgress(70, this);
            }
            Thread.Sleep(30000);
            if (this.BgWorker != null)
            {
                this.BgWorker.ReportProgress(75, this);
            }
            int i = 0;
            double now, elapseTime;
            while(true)
            {
                now = cameraStopWatch.ElapsedMilliseconds;
                if (currentTime <= now)
                {
                    elapseTime = now - currentTime;
                }
                else
                {
                    elapseTime = System.UInt32.MaxValue - currentTime;
                    elapseTime += now;
                }
                if (elapseTime > 300000)
                {
                    // Timeout is reported as 309 regardless of the last probe's code.
                    retCode = 309;
                    break;
                }
                // On success retCode is 0, because IsStartImageService rewrites 302 to 0.
                if (this.IsStartImageService(ref retCode))
                {
                    break;
                }
                Thread.Sleep(15000);
                i++;
                if (this.BgWorker != null)
                {
                    // Progress rises by 3 per probe from 75 and is capped at 90. The first retry
                    // reports 78, the fifth reaches 90, and later retries stay there.
                    int prg = (i * 3 + 75) < 90 ? (i * 3 + 75) : 90;
                    this.BgWorker.ReportProgress(prg, this);
                }
            }
            if (this.BgWorker != null)
            {
                this.BgWorker.ReportProgress(97, this);
                Thread.Sleep(1000);
            }

            return retCode;
        }



        /// <summary>
        /// The version field is 16 bytes at offset 144 of CamData.FirmData, decoded as UTF-8 and
        /// cut at the first pair of NUL characters. Without such a pair, Substring gets -1 and
        /// throws, which becomes 202.
        /// </summary>
        protected virtual int GetFileData(ref VersionData verData)
        {
            int ret = 0;
            Byte[] ary = new Byte[16];
            try
            {
                System.Array.Copy(this.CamData.FirmData, 144, ary, 0, 16);
                string str = System.Text.Encoding.UTF8.GetString(ary);
                int iEnd = str.IndexOf("\0\0");
                str = str.Substring(0, iEnd);
                if (str.Length < 16)
                {
                    // The space-separated parts decide the type. "a b" gives Old, "a b F" gives
                    // Firm, and "a b X" gives Font, since a third part without 'F' means Font. Any
                    // other count returns 202.
                    string[] ver = str.Split(' ');
                    if ((2 == ver.Length) || (ver.Length == 3))
                    {
                        verData.fileVersion = ver[0];
                        verData.fileBuildNum = ver[1];
                        if (ver.Length == 2)
                        {
                            verData.fileType = FirmUpType.Old;
                        }
                        else
                        {
                            if(ver[2].Contains("F"))
                            {
                                verData.fileType = FirmUpType.Firm;
                            }
                            else
                            {
                                verData.fileType = FirmUpType.Font;
                            }
                        }
                        // fwupType changes only on a successful parse; on 202 it keeps its earlier
                        // value.
                        this.fwupType = verData.fileType;
                    }
                    else
                    {
                        ret = 202;
                    }
                }
                else
                {
                    ret = 202;
                }
            }
            catch
            {
                ret = 202;
            }

            return ret;
        }

        /// <summary>
        /// Firmware version and build come from CamData with no request, and only the font version
        /// is asked of the camera. A failed request returns 204.
        /// </summary>
        private int GetCameraData(ref VersionData verData)
        {
            int ret = 0;

            verData.cameraFirmVersion = this.CamData.FirmVersion;
            verData.cameraFirmBuildNum = this.CamData.BuildNo;

            //バージョン情報要求のシーケンス番号の取得
            Byte[] aryRand = new Byte[4];
            // A random 32-bit sequence number, which may be negative, is added to the request.
            new RNGCryptoServiceProvider().GetBytes(aryRand);
            int seqNumber = BitConverter.ToInt32(aryRand, 0);

            //フィールド情報取得
            this.Connect();
            string urlPath = "cgi-bin/fautils?getversion&seq=" + seqNumber.ToString();
            int errCode;
            errCode = this.SendURL(urlPath, null);
            if (errCode != 0)
            {
                this.Disconnect();                
                return 204;
            }
            else
            {
                string resdata = this.HttpProt.ReadAllString();
                this.Disconnect();

                const string FONTS_VERSION = "FONTS_VERSION=";
                //レスポンスデータからバージョンデータ探す
                int iIndex = resdata.IndexOf(FONTS_VERSION);
                // The position of FONTS_VERSION= decides the result. Found after the start, the
                // value runs to the first newline. Not found, the camera is treated as having font
                // version "1.0.0". Found at position 0, the method returns 204.
                if (iIndex > 0)
                {
                    iIndex += FONTS_VERSION.Length;
                    verData.cameraFontVersion = resdata.Substring(iIndex);
                    char[] charArySpr = { '\n' };
                    string[] lines = verData.cameraFontVersion.Split(charArySpr);
                    if (lines.Length > 1)
                    {
                        verData.cameraFontVersion = lines[0];
                    }
                }
                else if (iIndex < 0)
                {
                    verData.cameraFontVersion = "1.0.0";
                }
                else
                {
                    return 204;
                }
            }
            return ret;
        }

        /// <summary>
        /// 文字列のバージョンを比較する。
        /// </summary>
        /// <param name="version1"></param>
        /// <param name="version2"></param>
        private CompareResult CompareVersion(string version1, string version2)
        {
            // Compares dot-separated parts numerically from the left and stops at the first
            // difference: "1.10" against "1.9" gives ResultLarge1, since 10 > 9. Parts beyond the
            // shorter version are ignored, so "1.2" and "1.2.5" compare equal. A part that is not
            // an integer makes Convert.ToInt32 throw to the caller.
            CompareResult result = CompareResult.ResultEqual;

            //ファイルより、カメラが最新？
            char[] charArySpr = { '.' };
            string[] array1 = version1.Split(charArySpr);
            string[] array2 = version2.Split(charArySpr);
            for (int i = 0; i < array1.Length && i < array2.Length; i++)
            {
                if (Convert.ToInt32(array1[i]) > Convert.ToInt32(array2[i]))
                {
                    result = CompareResult.ResultLarge1;
                    break;
                }
                else if (Convert.ToInt32(array1[i]) == Convert.ToInt32(array2[i]))
                {
                    result = CompareResult.ResultEqual;
                }
                else
                {
                    result = CompareResult.ResultLarge2;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns 204 to refuse the update and 0 to allow it, based on the camera and file values
        /// gathered by GetCameraData and GetFileData.
        /// </summary>
        protected int JudgeWhetherPossibleToUpdate2015(VersionData verData)
        {
            int ret = 0;

            CompareResult errCode = CompareResult.ResultEqual;
            // For Old files, a newer camera version refuses and an older one allows. On equal
            // versions the build decides: only a camera build greater than the file's refuses, so
            // an equal build is allowed.
            if (verData.fileType == FirmUpType.Old)
            {
                if ((errCode = CompareVersion(verData.cameraFirmVersion, verData.fileVersion)) == CompareResult.ResultLarge1)
                {
                    ret = 204;
                }
                else if (errCode == CompareResult.ResultLarge2)
                {
                    ret = 0;
                }
                else if ((errCode = CompareVersion(verData.cameraFirmBuildNum, verData.fileBuildNum)) == CompareResult.ResultLarge1)
                {
                    ret = 204;
                }
                else
                {
                    ret = 0;
                }
            }
            else if (verData.fileType == FirmUpType.Font)
            {
                // A camera font version equal to "1.0.0", including the value GetCameraData
                // assigns when the camera gives none, always allows. Because CompareVersion
                // ignores extra parts, "1" or "1.0" also count as equal here. Otherwise only a
                // camera font newer than the file refuses.
                if (CompareVersion("1.0.0", verData.cameraFontVersion) == CompareResult.ResultEqual)
                {
                    ret = 0;
                }
                else if ((errCode = CompareVersion(verData.cameraFontVersion, verData.fileVersion)) == CompareResult.ResultLarge1)
                {
                    ret = 204;
                }
                else
                {
                    ret = 0;
                }
            }
            else
            {
                // For Firm files, the version decides first. On equal versions the file's build
                // must be greater, so an equal build refuses, unlike the Old branch.
                if ((errCode = CompareVersion(verData.cameraFirmVersion, verData.fileVersion)) == CompareResult.ResultLarge1)
                {
                    ret = 204;
                }
                else if (errCode == CompareResult.ResultLarge2)
                {
                    ret = 0;
                }
                else if ((errCode = CompareVersion(verData.cameraFirmBuildNum, verData.fileBuildNum)) == CompareResult.ResultLarge2)
                {
                    ret = 0;
                }
                else
                {
                    ret = 204;
                }
            }
            return ret;
        }


        protected int JudgeWhetherPossibleToUpdate2016(VersionData verData)
        {
            int ret = 0;

            // Old-format files are refused outright under this rule.
            if (verData.fileType == FirmUpType.Old)
            {
                ret = 204;
            }
            else if (verData.fileType == FirmUpType.Font)
            {
                if (CompareVersion(verData.cameraFontVersion, verData.fileVersion) == CompareResult.ResultLarge1)
                {
                    ret = 204;
                }
                else
                {
                    ret = 0;
                }
            }
            else
            {
                // Firm checks match the 2015 rule: the version decides first, and on a tie only a
                // newer file build allows.
                if (CompareVersion(verData.cameraFirmVersion, verData.fileVersion) == CompareResult.ResultLarge2)
                {
                    ret = 0;
                }
                else if (CompareVersion(verData.cameraFirmVersion, verData.fileVersion) == CompareResult.ResultLarge1)
                {
                    ret = 204;
                }
                else if (CompareVersion(verData.cameraFirmBuildNum, verData.fileBuildNum) == CompareResult.ResultLarge2)
                {
                    ret = 0;
                }
                else
                {
                    ret = 204;
                }
            }
            return ret;
        }

        public int TransferFirmDataMultipart()
        {
            // A pending stop returns 3 before any connection opens.
            if (this.IsStoped)
            {
                return 3;
            }

            int ret = 0;
            this.Connect();
            RequestSettings settings = new RequestSettings();
            if (null == settings)
            {
                return 301;
            }
            settings.Method =
                RequestSettings.MethodType.POST;
            // The whole firmware image is posted as one octet-stream body with an X-VBtool header.
            // The connect timeout is AppData.fwupConnectionTimeout in seconds, converted to
            // milliseconds.
            settings.ContentData = this.CamData.FirmData;
            settings.ContentType = "application/octet-stream";
            settings.ConnectTimeout =
                AppData.fwupConnectionTimeout * 1000;
            settings.Headers = new WebHeaderCollection();
            settings.Headers.Set("X-VBtool", "VBfwtool");

            // force=yes is added when downgrades are allowed. init=yes is added only when the
            // camera supports WVDATA initialization and a firmware reset was requested.
            string urlPath = this.UploadingFirmURL + "&fwupdate=yes";
            if (IsAllowedDownGrade) { urlPath += "&force=yes"; }
            if (SupportsInitializeByWVDATA && CamData.IsFirmReset) { urlPath += "&init=yes"; }
            ret = this.SendURL(urlPath, settings);
            
            string strTmp = string.Empty;
            if (0 == ret)
            {
                strTmp = this.HttpProt.ReadAllString();
                if (string.IsNullOrEmpty(strTmp))
                {
                    ret = 301;
                }
                else
                {
                    // A reply containing NG is mapped by its status: Status=1 gives 206, Status=2
                    // gives 202 and Status=3 gives 204. Any other non-empty reply, including NG
                    // with another status, leaves 0.
                    if (strTmp.Contains("NG") && strTmp.Contains("Status=1"))
                    {
                        ret = 206;
                    }
                    else if (strTmp.Contains("NG") && strTmp.Contains("Status=2"))
                    {
                        ret = 202;
                    }
                    else if (strTmp.Contains("NG") && strTmp.Contains("Status=3"))
                    {
                        ret = 204;
                    }
                }
            }
            this.Disconnect();
            return ret;
        }
        #endregion

        protected void StartAbnomalityDetection()
        {
            // Any existing connection is force-closed before a new WVHttpManagerForCameraMgr
            // replaces WVHttpMan.
            Disconnect(true);

            ConnectionData cameraConnectionData = new ConnectionData();
            // The host is the camera address alone when PortNum is 0, and address:port otherwise.
            cameraConnectionData.HostName = CamData.GetValidIPAddress(false,false)
                + (CamData.PortNum == 0 ? String.Empty : ":" + CamData.PortNum.ToString());
            cameraConnectionData.ConnectType = CamData.IsUseSSL
                ? ConnectionData.ConnectionType.SSL
                : ConnectionData.ConnectionType.Nomal;
            cameraConnectionData.UserName = CamData.User;
            cameraConnectionData.Password = CamData.Password;
            cameraConnectionData.ProxyUserName = "";
            cameraConnectionData.ProxyPassword = "";
            WVHttpMan = new WVHttpManagerForCameraMgr(cameraConnectionData);
            // Callbacks are wired before StartGetCameraInformation, so results and errors from the
            // first request reach them.
            WVHttpMan.OpenCameraServerCompleted
                = openCameraServerCompleted;
            WVHttpMan.ControlSessionExcept
                = openCameraServerExcept;
            WVHttpMan.GetCameraInformationStreamCompleted
                = cameraInformationCompleted;
            WVHttpMan.GetCameraInformationStreamExcept
                = wvHttpExcept;
            var controlSessionParameter = new ControlSessionParameter();
            controlSessionParameter.VidType = new Selnevel.Common.NetWork.WVHttp.VideoType();
            controlSessionParameter.OpnType = ControlSessionParameter.OpenType.None;
            // The stream starts with 15; openCameraServerCompleted later starts it again with 30.
            WVHttpMan.StartGetCameraInformation(null, CameraInformationForCameraMgr.CameraInformationType.Stream, 15);
        }

        /// <summary>
        /// Every non-null entry in the latest information array is added to AbnormalDetectList,
        /// marks the camera OnlineError and calls AbnModifyCameraToList. isDirectOperation is never
        /// set true here, so that call runs once per entry. A null array or any exception ends
        /// silently.
        /// </summary>
        private void cameraInformationCompleted(CameraInformationForCameraMgr cameraInfo)
        {
            try
            {
                CameraInformationForCameraMgr.CameraOperator[] ops;
                object[] info = cameraInfo.GetLastCameraInformationArray(cameraInfoParameters, cameraInfoParametersType, out ops);
                if (info == null) return;
                bool isDirectOperation = false;
                foreach (var i in info)
                {
                    if (i != null)
                    {
                        AbnormalDetectList.Add(i.ToString());
                        if (isDirectOperation == false)
                        {
                            if (this.CameraStatus != CameraStatusType.OnlineError)
                            {
                                this.CameraStatus = CameraStatusType.OnlineError;
                            }
                            // カメラアドレス側処理
                            AbnModifyCameraToList();
                        }                                                
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Force-disconnect is requested only for a WebException with ReceiveFailure status; other
        /// exceptions disconnect with false.
        /// </summary>
        private void wvHttpExcept(Exception exception)
        {
            if (this.WVHttpMan != null)
            {
                // 切断失敗の場合もありのため、強制切断を行う。
                this.Disconnect(exception is WebException && 
                    (((WebException)exception).Status == WebExceptionStatus.ReceiveFailure));
            }
        }

        /// <summary>
        /// Restarts the information stream only while a manager exists.
        /// </summary>
        private void openCameraServerCompleted()
        {
            if (this.WVHttpMan != null)
            {
                this.WVHttpMan.StartGetCameraInformation(null, CameraInformationForCameraMgr.CameraInformationType.Stream, 30);
            }
        }

        /// <summary>
        /// Disconnects only when no session ID was obtained, so a failure after a session has
        /// opened leaves the connection in place.
        /// </summary>
        private void openCameraServerExcept(Exception exception)
        {
            if (this.WVHttpMan != null && string.IsNullOrEmpty(this.WVHttpMan.SessionID))
            {
                // 切断失敗の場合もありのため、強制切断を行う。
                this.Disconnect(true);
            }
        }
    }
}
