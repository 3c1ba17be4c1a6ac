/*
 * Moves camera settings and firmware-related state between this program and a network camera over
 * HTTP, and waits for the camera to come back after a reboot. Backups are read either file by file
 * through the /-wvdata-/ endpoints or as one blob from a CGI, and they are written back the same
 * two ways. Most requests open a connection with Connect, issue SendURL, read the reply through
 * HttpProt and then call Disconnect. UploadByWvData fills strOrgPass, strOrgUser, strNewPort and
 * strNewPortS from the backup's vbadmin.conf, and StartupConfirmation and RestorePassUser later
 * apply them. The reboot waits share cameraStopWatch, report progress through BgWorker and block
 * the calling thread for minutes.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using Microsoft.Win32;

using Selnevel.CameraMgrProc.Camera.Data;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.Common.NetWork;
using Selnevel.Common.Tools;
using Selnevel.Common;
using System.Windows.Forms;
using System.Security.Cryptography;
using Selnevel.CameraMgrProc.Maintenance.Tools;	// 2018.09.28 Add

namespace Selnevel.CameraMgrProc.Camera.Base
{
    /**
	 * カメラクラス
	 */
    public partial class CameraBase
    {
        #region public
        #region CGIを使用した設定ファイル取得

        /**
		 * バックアップファイル群のダウンロード
         * 現行Version(series4以降)でのバックアップファイルの作成
		 * @param	fs バックアップファイル作成用ストリーム
		 * @return	ステータス
		 */
        public int WvDataDownloadFiles(FileStream fs)
        {
            // Writes one record per entry of BKRSfileList into fs: a 4-byte length, a 4-byte
            // one-based file number, then the file bytes. For example, a 120-byte first file gives
            // the length 120, the number 1 and then 120 bytes, so the record is 128 bytes long. If
            // a request is rejected, the method stops and returns that status, and fs keeps the
            // records written before it. An exception returns CM_SEND_ERROR.
            int nstatus = Message.StaCode.OK;
            byte[] data = null;
            RequestSettings request = new RequestSettings();

            try
            {
                //バックアップファイルの一覧に対応して
                for (int i = 0; i < BKRSfileList.Count(); i++)
                {
                    // Each file is fetched over its own connection, and the Disconnect at the end
                    // of the loop body closes it.
                    Connect();
                    // An empty path in the list keeps -1 and is written as a header with no data,
                    // while a null reply is written as length 0. The two cases stay
                    // distinguishable in the output.
                    int nLength = -1;
                    byte[] btmp;
                    if (!string.IsNullOrEmpty(BKRSfileList[i]))
                    {
                        string eventAction = "/-wvdata-/FileData?path=" + BKRSfileList[i];
                        nstatus = SendURL(eventAction, request);
                        // An early return here leaves fs holding only the records of the files
                        // before this one.
                        if (nstatus != Message.StaCode.OK)
                        {
                            Disconnect();
                            return nstatus;
                        }
                        data = null;
                        data = HttpProt.ReadAll();
                        if (data != null)
                        {
                            nLength = data.Length;
                        }
                        else
                        {
                            nLength = 0;
                        }

                    }

                    // BitConverter.GetBytes(int) yields exactly four bytes in the machine's byte
                    // order, so each header field is four bytes wide.
                    btmp = BitConverter.GetBytes(nLength);//データサイズを取得
                    for (int n = 0; n < btmp.Length; n++)//書き込み
                        fs.WriteByte(btmp[n]);

                    // The file number is i + 1, so the first list entry is number 1, not 0.
                    btmp = BitConverter.GetBytes(i + 1);//ファイル番号
                    for (int n = 0; n < btmp.Length; n++)//書き込み
                        fs.WriteByte(btmp[n]);

                    // Data is written only for a positive length, so a -1 or 0 header is never
                    // followed by bytes left over from the previous file.
                    if (nLength > 0)
                    {
                        for (int nN = 0; nN < nLength; nN++)
                        {
                            fs.WriteByte(data[nN]);
                        }
                    }
                    Disconnect();
                }
            }
            catch
            {
                //通信エラー
                Disconnect();
                // Any exception in the loop, including a write failure on fs, is reported as
                // CM_SEND_ERROR after closing the connection.
                return Message.StaCode.CM_SEND_ERROR;
            }

            return nstatus;

        }

        /**
         * バックアップファイルのダウンロード（cgi：バックアップ取得）
         * 現行Version(series3以前)でのバックアップファイルの作成
         * @param	fs バックアップファイル作成用ストリーム
         * @param	passLengh パスワード長
         * @return	ステータス
         */
        public int BkupCGIDownloadFiles(FileStream fs,int passLengh = 32)
        {
            // Asks params_backup.cgi for the whole backup in a single request and copies the reply
            // bytes into fs unchanged, with no length or number headers. passLengh is passed on to
            // Utils.EncryptStringByRandomNum when a backup password is set. A rejected request
            // returns SendURL's status, and an exception returns CM_BKRS_ERROR.
            int nstatus = Message.StaCode.OK;
            byte[] data = null;
            RequestSettings request = new RequestSettings();

            try
            {
                Connect();

                byte[] bRandom = new byte[4];
                RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();

                rng.GetBytes(bRandom);
                // The four cryptographic random bytes are read as a signed int, so the seq
                // parameter can be negative; for example, it can appear as seq=-1542.
                int nRandomNum = System.BitConverter.ToInt32(bRandom, 0);

                int nLength = -1;

                //config_backup取得
                string eventAction = "cgi-bin/params_backup.cgi?dst=client&result=header&seq=" + nRandomNum.ToString();
                // The pass parameter is added only when a backup password is set and its encrypted
                // form is non-empty; otherwise the request carries no password.
                if (!string.IsNullOrEmpty(BKRSEncryptPassword))
                {
                    string tempPass = Utils.EncryptStringByRandomNum(BKRSEncryptPassword, passLengh);
                    if (!string.IsNullOrEmpty(tempPass))
                    {
                        eventAction += "&pass=" + tempPass;
                    }
                }
                nstatus = SendURL(eventAction, request);
                if (nstatus != Message.StaCode.OK)
                {
                    Disconnect();
                    return nstatus;
                }

                // A null reply counts as length 0, so the status stays OK and fs gets nothing.
                data = HttpProt.ReadAll();
                if (data != null)
                {
                    nLength = data.Length;
                }
                else
                {
                    nLength = 0;
                }

                if (nLength > 0)
                {
                    for (int nN = 0; nN < nLength; nN++)
                    {
                        fs.WriteByte(data[nN]);
                    }
                }
                Disconnect();
            }
            catch
            {
                //通信エラー
                Disconnect();
                // Failures here map to CM_BKRS_ERROR, unlike the per-file download above, which
                // uses CM_SEND_ERROR.
                return Message.StaCode.CM_BKRS_ERROR;
            }

            return nstatus;
        }

        #endregion



        #region ファームウェアアップデート・アップロードアクセス

        /// <summary>
        /// ファームアップ共通処理
        /// </summary>
        /// <returns>ステータス</returns>
        private int UpdateFirm()
        {
            // Reboots the camera for a firmware update and blocks until its image service answers
            // again or FirmUpTimeOutMinute runs out. It first sleeps a fixed 60 seconds in two
            // 30-second steps, with a progress report after each. It then polls
            // IsStartImageService every 15 seconds. The returned status is the one
            // IsStartImageService wrote through ref, or CM_FIRMUP_CAMERA_TIMEOUT_ERROR.
            int nstatus;

            // A stopped camera object is refused before any reboot request is sent.
            if (IsStoped)
            {
                return Message.StaCode.CM_ACCESS_ERROR;
            }

            // Cancellation is switched off before the reboot starts.
            IsAcceptCancel = false;


            // If the reboot request fails, the method returns at once, without any waiting or
            // progress reports.
            if ((nstatus = RequestSendReboot()) != Message.StaCode.OK)
            {
                return nstatus;
            }

            // The stopwatch restarts here, so the elapsed time checked in the loop includes the
            // fixed 60 seconds of sleep below.
            cameraStopWatch.Reset();
            cameraStopWatch.Start();
            double nFuncStartMSec = cameraStopWatch.ElapsedMilliseconds;


            Debug.WriteLine("this._BgWorker.ReportProgress@UpdateFirm wait:30000");
            // リブート完了してるはずなので、だいぶ待つ

            int nStartProgres = 30;
            int nNetoworkRecoveryProgress = 40;
            int nProgressProcRatio = 7;
            int nFinishingProgress = 90;
            int nCloseProgress = 97;
            // A firmware reset uses a narrower progress range. Retries then start at 35 and climb
            // 3 per try up to 60, and the final report is 65, instead of 40, 7 per try, 90 and 97.
            if (CamData.IsFirmReset)
            {
                nNetoworkRecoveryProgress = 35;
                nProgressProcRatio = 3;
                nFinishingProgress = 60;
                nCloseProgress = 65;
            }

            // Both 30-second sleeps run unconditionally, so even a camera that is already back
            // costs at least 60 seconds.
            System.Threading.Thread.Sleep(30000);
            if (BgWorker != null) { this.BgWorker.ReportProgress(nStartProgres, this); }//プログレスバー表示変更

            Debug.WriteLine("this._BgWorker.ReportProgress@UpdateFirm wait:1second");
            System.Threading.Thread.Sleep(30000);
            if (BgWorker != null) { this.BgWorker.ReportProgress(nNetoworkRecoveryProgress, this); }		//プログレスバー表示変更

         
            int retryCount = 0;
            double nCurrentMSec;
            double nElapsedMSec;

			//再起動が始まるまでつつく！
            while (true)
            {
			    nCurrentMSec = cameraStopWatch.ElapsedMilliseconds;	// cal 

				if (nFuncStartMSec <= nCurrentMSec)
					nElapsedMSec = nCurrentMSec - nFuncStartMSec;
				else
					nElapsedMSec = System.UInt32.MaxValue - nFuncStartMSec + nCurrentMSec;

			    // The limit is FirmUpTimeOutMinute converted to milliseconds; for example, 10
			    // minutes gives 600000 ms. It is measured from the stopwatch start, including the
			    // initial 60 seconds.
			    if (FirmUpTimeOutMinute * 60 * 1000 < nElapsedMSec)
			    {
				    nstatus = Message.StaCode.CM_FIRMUP_CAMERA_TIMEOUT_ERROR;
				    break;
			    }

                    // サービス起動状態を確認
                if (IsStartImageService(ref nstatus))
                {
                    // サービスが起動したので、ファームアップ完了
                    break;
                }

                Debug.WriteLine("――― retryLogin:" + retryCount);

                // 再通信を試みる前に15秒まつ
                System.Threading.Thread.Sleep(15000);
                // Each failed poll costs 15 seconds plus the time IsStartImageService takes, so
                // the number of retries before the timeout depends on how fast the camera refuses.
                retryCount++;

                if (BgWorker != null)
                {
                    // The progress value grows linearly and is capped. With the normal values,
                    // retry 1 reports 47 and retry 7 reports 89, while retry 8 would be 96 and is
                    // capped to 90.
                    int nCurProgress = (retryCount * nProgressProcRatio) + nNetoworkRecoveryProgress;
                    if (nCurProgress >= nFinishingProgress ) nCurProgress = nFinishingProgress;
                    BgWorker.ReportProgress(nCurProgress, this);
                }	//プログレスバー表示変更
           
			}

            // Close処理を表示
            if(BgWorker != null)
            {
                // The close step always reports nCloseProgress and pauses one second, even after a
                // timeout.
                this.BgWorker.ReportProgress( nCloseProgress , this);		//プログレスバー表示変更
                System.Threading.Thread.Sleep( 1000 );
            }

            // On success this is the status IsStartImageService set through ref, not necessarily
            // StaCode.OK.
            return nstatus;
        }

		/// <summary>
		/// ファームアップ共通処理（エラーリブート）
		/// </summary>
		/// <returns>ステータス</returns>
        private int FirmUpErrorReboot()
        {
            // Does the same as UpdateFirm, but triggers the restart through ErrorRebootCamera
            // instead of RequestSendReboot. It uses the same waits, progress milestones, polling
            // and timeout.
            int nstatus;

            if ( IsStoped )
            {
                return Message.StaCode.CM_ACCESS_ERROR;
            }

            IsAcceptCancel = false;

            // ErrorRebootCamera sends reboot code 6; a failure returns before any wait.
            if ((nstatus = ErrorRebootCamera()) != Message.StaCode.OK)
            {
                return nstatus;
            }

            this.cameraStopWatch.Reset();
            this.cameraStopWatch.Start();
            double nFuncStartMSec = this.cameraStopWatch.ElapsedMilliseconds;


            Debug.WriteLine( "this._BgWorker.ReportProgress@FirmUpErrorReboot wait:30000" );
            // リブート完了してるはずなので、だいぶ待つ
            int nStartProgres = 30;
            int nNetoworkRecoveryProgress = 40;
            int nProgressProcRatio = 7;
            int nFinishingProgress = 90;
            int nCloseProgress = 97;
            // The same narrower progress range as in UpdateFirm applies when a firmware reset is
            // flagged.
            if (CamData.IsFirmReset)
            {
                nNetoworkRecoveryProgress = 35;
                nProgressProcRatio = 3;
                nFinishingProgress = 60;
                nCloseProgress = 65;
            }

            System.Threading.Thread.Sleep( 30000 );
            if ( this.BgWorker != null ) { this.BgWorker.ReportProgress( nStartProgres, this ); }		//プログレスバー表示変更

            Debug.WriteLine( "this._BgWorker.ReportProgress@FirmUpErrorReboot wait:1second" );
            System.Threading.Thread.Sleep( 30000 );
            if ( this.BgWorker != null ) { this.BgWorker.ReportProgress( nNetoworkRecoveryProgress, this ); }		//プログレスバー表示変更

         
            int retryCount = 0;
            double nCurrentMSec;
            double nElapsedMSec;

		    //再起動が始まるまでつつく！
            while (true)
            {
			    nCurrentMSec = this.cameraStopWatch.ElapsedMilliseconds;	// cal 
                if ( nFuncStartMSec <= nCurrentMSec )
					nElapsedMSec = nCurrentMSec - nFuncStartMSec;
				else
					nElapsedMSec = System.UInt32.MaxValue - nFuncStartMSec + nCurrentMSec;
			    // This timeout uses the same FirmUpTimeOutMinute limit as UpdateFirm, measured
			    // from the stopwatch start.
			    if ( this.FirmUpTimeOutMinute*60*1000 < nElapsedMSec )
			    {
				    nstatus = Message.StaCode.CM_FIRMUP_CAMERA_TIMEOUT_ERROR;
				    break;
			    }

                // サービス起動状態を確認
                if ( IsStartImageService( ref nstatus ) )
                {
                    // サービスが起動したので、ファームアップ完了
                    break;
                }

                Debug.WriteLine("――― retryLogin:" + retryCount);

                // 再通信を試みる前に15秒まつ
                System.Threading.Thread.Sleep(15000);
                retryCount++;
                if (this.BgWorker != null)
                {
                    // The capped progress formula is identical to UpdateFirm's, so both flows show
                    // the same bar for the same retry count.
                    int nCurProgress = (retryCount * nProgressProcRatio) + nNetoworkRecoveryProgress;
                    if (nCurProgress >= nFinishingProgress) nCurProgress = nFinishingProgress;
                    BgWorker.ReportProgress( nCurProgress , this);

                }	//プログレスバー表示変更

			}

            // Close処理を表示
            if ( this.BgWorker != null )
            {
                this.BgWorker.ReportProgress( nCloseProgress , this );		//プログレスバー表示変更
                System.Threading.Thread.Sleep( 1000 );
            }

            return nstatus;
        }
        


        /// <summary>
        /// イメージサービスを停止し、起動状態を切り替える
        /// </summary>
        /// <returns>ステータス</returns>
        public int ChangeRunlevel()
        {
            #region 起動状態をRunlever1にする
            // Stops the image service through StopImageService and records the outcome in
            // CameraStatus on failure. On success, onvInstanceID advances by 2.
            int nstatus = Message.StaCode.OK;

            nstatus = StopImageService();
            if (nstatus != Message.StaCode.OK)
            {
                // A password error marks the camera AuthError; every other failure marks it
                // Offline. The failure status is returned unchanged.
                if (nstatus == Message.StaCode.CM_CALIBRATE_PWD_ERROR)
                {
                    this.CameraStatus = CameraStatusType.AuthError;
                }
                else
                {
                    this.CameraStatus = CameraStatusType.Offline;
                }
                return nstatus;
            }
            #endregion
                // Only a successful stop advances onvInstanceID. ChgOnvifInstanceIDByWvData later
                // writes onvInstanceID + 1 into onvif.conf, so after one call here that file gets
                // the old ID plus 3.
                onvInstanceID += 2;
            return nstatus;
        }
        #endregion



        /// <summary>
        /// リブートを行わず、宛先カメラのイメージサーバが起動するまでポーリングする
        /// </summary>
        /// <returns>処理結果コード</returns>
        public int StartupConfirmation()
        {
            // Waits for the camera's image service without rebooting it itself. It optionally runs
            // the stored reboot delegate, applies the new ports and original login, sleeps, then
            // polls every 15 seconds for up to 300 seconds in total. A timeout returns
            // CM_BKRS_ERROR; otherwise it returns the status IsStartImageService wrote.
            int nstatus = Message.StaCode.OK;
            // スタンドアロン用コールバック
            if (StartRebootDel != null)
            {
                // A non-OK result from the reboot delegate stops the method before any port change
                // or waiting.
                if ((nstatus = StartRebootDel.Invoke()) != Message.StaCode.OK)
                {
                    return nstatus;
                }
            }
            try
            {
                // strNewPort and strNewPortS come from the restored vbadmin.conf in
                // UploadByWvData. They are applied to CamData so polling uses the ports the camera
                // will have after restart.
                if (!string.IsNullOrEmpty(strNewPort))
                {
                    this.CamData.HttpPortNum = int.Parse(strNewPort);
                }
                if (!string.IsNullOrEmpty(strNewPortS))
                {
                    this.CamData.HttpsPortNum = int.Parse(strNewPortS);
                }
                // The login is restored only when the password file was restored and a delegate is
                // set. The surrounding empty catch also means a port string that int.Parse rejects
                // skips this step.
                if (this.IsRestorePasswordFile && RestorePassUserDel != null)
                    RestorePassUserDel.Invoke();
            }
            catch{}

            this.cameraStopWatch.Reset();
            this.cameraStopWatch.Start();
            double nFuncStartMSec = this.cameraStopWatch.ElapsedMilliseconds;

            // 処理が終わるには最低でも60秒はかかるので、60秒 Sleep する
            if(GetSleepTimeDel != null)
            {
                // The delegate decides the first wait; without one it is a fixed 60000 ms.
                System.Threading.Thread.Sleep(GetSleepTimeDel.Invoke());    // Default: 60,000msec (1min)
            }
            else
            {
                System.Threading.Thread.Sleep(60000);
            }

            while (true)
            {
                double nCurrentMSec = this.cameraStopWatch.ElapsedMilliseconds;	// cal 
                double nElapsedMSec;

                if (nFuncStartMSec <= nCurrentMSec)
                    nElapsedMSec = nCurrentMSec - nFuncStartMSec;
                else
                    nElapsedMSec = System.UInt32.MaxValue - nFuncStartMSec + nCurrentMSec;

                // The 300-second budget includes the initial sleep. With the default 60 seconds,
                // about 240 seconds remain, which allows roughly 16 polls 15 seconds apart.
                if (nElapsedMSec > (300 * 1000))   // 通信再開待ちタイムアウト時間(300sec⇒5min)
                {
                    nstatus = Message.StaCode.CM_BKRS_ERROR;
                    break;
                }

                // サービス起動状態を確認
                if ( IsStartImageService( ref nstatus ) )
                {
                    // A running image service ends the wait; nstatus holds what
                    // IsStartImageService reported.
                    break;  // サービスが起動したので、リストア完了
                }

                // 再通信を試みる前に(15 sec)まつ
                System.Threading.Thread.Sleep( 15000 );
            }

            // After a timeout this is CM_BKRS_ERROR, whatever the last poll reported.
            return (nstatus);
        } // </func StartupConfirmation>


        /// <summary>
        /// スタートアップ確認処理 カメラによる再起動
        /// </summary>
        /// <returns>ステータス</returns>
        public int StartReboot()
        {
            // Asks Reboot with false and returns its status unchanged.
            return (this.Reboot( false ));
        } // </func StartReboot>

        /// <summary>
        /// スタートアップ確認処理 ユーザによるログイン情報の戻し
        /// </summary>
        public void RestorePassUser()
        {
            // ログイン情報の戻し
            if( !string.IsNullOrEmpty( strOrgPass ) )
            {
                // The stored value is decoded in two steps, CharDecode first and then
                // Base64Decode, before it replaces CamData.Password.
                string strOrgPass2 = Utils.Base64Decode( Utils.CharDecode( strOrgPass ) );
                this.CamData.Password = strOrgPass2;
                // Clearing the stored strings makes the restore one-shot; a second call changes
                // nothing until UploadByWvData fills them again.
                strOrgPass = "";
            }
            if (!string.IsNullOrEmpty(strOrgUser))
            {
            	this.CamData.User = strOrgUser;
            	strOrgUser = "";
            }
        } // </func RestorePassUser>

        /// <summary>
        /// リブートされるまで待つ時間
        /// </summary>
        /// <returns>
        /// 待ち時間
        /// [単位: msec]
        /// </returns>
        public int GetRebootWaitTime()
        {
			// A fixed 60000 ms, the longest the reboot wait may last.
			return 60000;
        }

        /// <summary>
        /// リブート中の通信待ち時間
        /// </summary>
        /// <returns>
        /// 待ち時間
        /// [単位: msec]
        /// Note: 最大GetRebootWaitTimeまで待つことができる
        /// </returns>
        public int GetRebootRetryInterval()
        {
            // A fixed 5000 ms between tries; 60000 / 5000 allows at most 12 tries within
            // GetRebootWaitTime.
            return 5000;
        }

        /// <summary>
        /// カメラ（数値パラメータ）を工場出荷状態に戻す
        /// </summary>
        /// <returns></returns>
        public int RestoreCameraToDefaultSetting()
        {
            // Resets the camera's numeric parameters through InitSendURL. On success, it also
            // resets the local record to the name from DefaultCameraName, an empty multi-name and
            // ports 80 and 443. Any exception returns CM_BKRS_ERROR.
            int nStatus = Message.StaCode.OK;

            try
            {
                Connect();

                RequestSettings reqSettingData = new RequestSettings();
                if (reqSettingData == null)
                {
                    return Message.StaCode.CM_BKRS_ERROR;
                }
                // CamData is touched only when the reset succeeded, so a failed reset keeps the
                // old name and ports.
                nStatus = this.InitSendURL(reqSettingData);
                if (nStatus == Message.StaCode.OK)
                {
                    // The local ports are set to 80 and 443 so later connections use the camera's
                    // default HTTP and HTTPS ports.
                    this.CamData.CameraName = this.DefaultCameraName;
                    this.CamData.CameraNameMulti = string.Empty;
                    this.CamData.HttpPortNum = 80;
                    this.CamData.HttpsPortNum = 443;
                }

            }
            catch
            {
                nStatus = Message.StaCode.CM_BKRS_ERROR;
                return nStatus;
            }
            finally
            {
                // The finally block closes the connection on every path, including the early
                // return and the catch.
                Disconnect();
            }

            return nStatus;
        }

        /// <summary>
        /// cgiを使用したカメラの初期化
        /// </summary>
        /// <param name="reqSettingsData"></param>
        /// <returns></returns>
        public int InitCGISendURL(RequestSettings reqSettingsData)
        {
            // Sends params_init.cgi with level=3 over the current connection; it opens and closes
            // none itself. It then checks the reply's first word: success needs that word to end
            // in "000".
            int nStatus = Message.StaCode.OK;

            byte[] bRandom = new byte[4];
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            rng.GetBytes(bRandom);
            int nRandomNum = System.BitConverter.ToInt32(bRandom, 0);

            string eventAction = "cgi-bin/params_init.cgi?level=3&seq="+ nRandomNum.ToString();

            if((nStatus = this.SendURL(eventAction, reqSettingsData) ) == Message.StaCode.OK)
            {
                string rdata = this.HttpProt.ReadAllString();
                if (!string.IsNullOrEmpty(rdata))
                {
                    // Split(null, 2) cuts at the first whitespace. For example, "x000 done" passes
                    // and "x101 fail" becomes CM_BKRS_ERROR, while an empty or null reply leaves
                    // the status OK.
                    string[] tmpStrings = rdata.Split(null, 2);
                    if (!tmpStrings[0].EndsWith("000"))
                    {
                        nStatus = Message.StaCode.CM_BKRS_ERROR;
                    }
                }
            }

            return nStatus;
        }

        /// <summary>
        /// カメラのフォントバージョン情報の取得
        /// </summary>
        /// <param name="VersionList"></param>
        /// <returns></returns>
        protected int GetCameraVersionCGI(List<String> VersionList)
        {
            // Fetches fautils getversion and appends to VersionList each dot-separated part of
            // FONTS_VERSION, followed by FONTS_BUILD. Communication exceptions become
            // CM_SEND_ERROR, and a rejected request becomes CM_BKRS_ERROR.
            int nStatus = Message.StaCode.OK;

            try
            {

                byte[] bRandom = new byte[4];
                RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
                rng.GetBytes(bRandom);
                int nRandomNum = System.BitConverter.ToInt32(bRandom, 0);
                String sResponse = String.Empty;

                // connectLock covers the whole connect, send, read and disconnect sequence, so it
                // cannot overlap other code that takes the same lock.
                lock (this.connectLock)
                {
                    this.Connect();
                    String sRequest = "cgi-bin/fautils?getversion&seq=" + nRandomNum.ToString();

                    nStatus = this.SendURL(sRequest, null);
                    if (nStatus != Message.StaCode.OK)
                    {
                        this.Disconnect();
                        return Message.StaCode.CM_BKRS_ERROR;
                    }

                    sResponse = this.HttpProt.ReadAllString();
                    this.Disconnect();
                }

                string sFontsVersion = "";
                string sFontsBuild = "";
                int nIndexFontVerBegin = 0;
                int nIndexFontBuildBegin = 0;

                // Each value runs from just after its key to the next '\n'. A trailing '\r' before
                // that newline stays in the value.
                nIndexFontVerBegin = sResponse.IndexOf("FONTS_VERSION=");
                if (nIndexFontVerBegin > 0)
                {
                    nIndexFontVerBegin += ("FONTS_VERSION=").Length;
                    sFontsVersion = sResponse.Substring(nIndexFontVerBegin);   // Version Get
                    String[] sArraySplit = sFontsVersion.Split('\n');
                    if (sArraySplit.Length > 1)
                    {
                        sFontsVersion = sArraySplit[0];
                    }
                }
                // Splitting on '.' turns "1.2.3" into three entries; if the key was not found, the
                // empty string splits into one empty entry.
                String[] stringversion = sFontsVersion.Split('.');

                nIndexFontBuildBegin = sResponse.IndexOf("FONTS_BUILD=");
                if (nIndexFontBuildBegin > 0)
                {
                    nIndexFontBuildBegin += ("FONTS_BUILD=").Length;
                    sFontsBuild = sResponse.Substring(nIndexFontBuildBegin);   // Build Get
                    String[] sArraySplit = sFontsBuild.Split('\n');
                    if (sArraySplit.Length > 1)
                    {
                        sFontsBuild = sArraySplit[0];
                    }
                }


                // For example, "FONTS_VERSION=1.2.3\nFONTS_BUILD=45\n" appends "1", "2", "3" and
                // "45". A reply with neither key appends "" and "".
                for (int i = 0; i < stringversion.Length; i++)
                {
                    VersionList.Add(stringversion[i]);
                }
                VersionList.Add(sFontsBuild);
            }
            catch
            {
                //通信エラー
                nStatus = Message.StaCode.CM_SEND_ERROR;
            }
            return nStatus;
        }
        /// <summary>
        /// Returns true for every firmware update type except a font update.
        /// </summary>
        protected Boolean IsUpdateBuildNo()
        {            
            if (fwupType != FirmUpType.Font)
            {
                return true;

            }
            return false;
        }


        /**
         * ファームウェアファイルの解析
         * @return	ステータス
         */
        public virtual int AnalyzeFirmFile()
        {
            // Checks that the firmware file is meant for this camera by reading a colon-separated
            // hex HWID list stored at byte 64 of the file. The method returns OK if the list
            // contains CamData.HWID, or if the camera's model name starts with the list text. An
            // unknown HWID (0) returns CM_BKRS_ERROR before the file is read, and any exception
            // returns CM_CAMCHK_FIRMFILE_ERROR_MB.
            int nStatus = Message.StaCode.OK;

            try
            {
                // An HWID of 0 means the camera's HWID was never obtained, so the firmware file is
                // not even opened.
                if (this.CamData.HWID == 0)
                {
                    //カメラにアクセス出来ない可能性がある
                    nStatus = Message.StaCode.CM_BKRS_ERROR;
                    return nStatus;
                }

                // LoadFirmFileData fills CamData.FirmData; its error status is passed through
                // unchanged.
                nStatus = this.LoadFirmFileData();
                if (nStatus != Message.StaCode.OK)
                {
                    return nStatus;
                }

                //ファイルに記録されているハードウェアＩＤの解析

                byte[] HWIDBuf = new byte[this.HwidListSize];

                // HwidListSize bytes are copied from offset 64. A file shorter than 64 +
                // HwidListSize throws here and ends in the catch as a firmware file error.
                Array.Copy(this.CamData.FirmData, 64, HWIDBuf, 0, this.HwidListSize);
                string sHWIDList = System.Text.Encoding.UTF8.GetString(HWIDBuf);

                // The list must end with two zero bytes inside the region. With the default 32
                // bytes, at most ten two-digit IDs (29 characters) fit with their terminator.
                int nTerminator = sHWIDList.IndexOf("\0\0");
                if (nTerminator < 0)
                {
                    return Message.StaCode.CM_CAMCHK_FIRMFILE_ERROR_MB;
                }
                sHWIDList = sHWIDList.Substring(0, nTerminator);

                // "xx:xx:..." 形式であることを確認
                bool bFormatError = false;
                // Positions 2, 5, 8 and so on must be ':' and all other positions hex digits. For
                // example, "1a:2b" passes and "1a-2b" sets bFormatError.
                for (int n = 0; n < sHWIDList.Length; n++)
                {
                    if (n % 3 == 2)
                    {
                        if (HWIDBuf[n] != ':')
                        {
                            bFormatError = true;
                            break;
                        }
                    }
                    else if (!Utils.IsXDigit((char)HWIDBuf[n]))
                    {
                        bFormatError = true;
                        break;
                    }
                }

                string[] hwidArray = sHWIDList.Split(':');
                bool bMatch = false;
                if (!bFormatError)
                {
                    for (int n = 0; n < hwidArray.Length; n++)
                    {
                        try
                        {
                            // Each entry is parsed as hexadecimal and compared with HWID. In
                            // "1a:2b", a camera HWID of 43 matches "2b"; entries that fail to
                            // parse are skipped.
                            if (Convert.ToInt32(hwidArray[n], 16) == this.CamData.HWID)
                            {
                                bMatch = true;
                                break;
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                // A badly formatted list never matches, so it also lands in CM_BKRS_VERSIONERROR
                // here.
                if (!bMatch)
                {
                    nStatus = Message.StaCode.CM_BKRS_VERSIONERROR;
                }

                // モデル名が一致する場合は許可
                if (nStatus == Message.StaCode.CM_BKRS_VERSIONERROR &&
                    !string.IsNullOrEmpty(this.CamData.ModelName) &&
                    sHWIDList.Length > 0 &&
                    this.CamData.ModelName.IndexOf(sHWIDList) == 0)
                {
                    // The fallback accepts a region holding a model name rather than IDs. For
                    // example, a list text "ABC-100" passes for the model name "ABC-100X", but an
                    // empty list never passes.
                    nStatus = Message.StaCode.OK;
                }

            }
            catch
            {
                nStatus = Message.StaCode.CM_CAMCHK_FIRMFILE_ERROR_MB;
            }

            return nStatus;

        }

        /**
		 * ファームウェア解析するファイルの検査
		 * @return				ステータス
		 */
        protected int LoadFirmFileData()
        {
            // Reads the local firmware file at CamData.FirmPath into CamData.FirmData when
            // isFileSizeRange accepts its length. It also sets the camera-side save path from
            // FirmFileName. A size outside the range returns CM_CAMCHK_FIRMFILE_ERROR_MB, and an
            // open or read exception returns CM_CREATE_ERROR.
            int nStatus = Message.StaCode.OK;

            // FirmSavePath is set before the file is opened, so it changes even when loading
            // fails.
            this.CamData.FirmSavePath = this.FirmFileName;
            FileStream fs = null;
            try
            {
                fs = new FileStream(CamData.FirmPath, FileMode.Open,
                    FileAccess.Read);
                // On a rejected size, FirmData keeps whatever it held before.
                if (!this.isFileSizeRange(fs.Length))
                {
                    nStatus = Message.StaCode.CM_CAMCHK_FIRMFILE_ERROR_MB;
                }
                else
                {
                    this.CamData.FirmData = new byte[fs.Length];
                    fs.Read(CamData.FirmData, 0, CamData.FirmData.Length);
                }
                fs.Close();
            }
            catch
            {
                if (fs != null) fs.Close();
                // Closing in the catch keeps the file from staying open after a failed read.
                nStatus = Message.StaCode.CM_CREATE_ERROR;
            }

            // ApplicationDoEvents runs on every path before the status is returned.
            ApplicationDoEvents();

            return nStatus;
        }

        /// <summary>
        /// 自身クラスに埋め込まれているバックアップファイルの Version を取得する
        /// </summary>
        /// <returns></returns>
        protected String GetBkFileVersion()
        {
            // Embeds BASE_BACKUPFILEVERSION in a fixed label, for example "ConfigurationBackupFile
            // Version : 3" for a value of 3.
            return (string.Format("ConfigurationBackupFile Version : {0}", this.BASE_BACKUPFILEVERSION));
        }


        /// <summary>
        /// スタートアップ確認用のデリゲートを設定し、スタートアップ確認を行う
        /// </summary>
        /// <param name="reboot">再起動処理</param>
        /// <param name="password">ログイン情報の戻し処理</param>
        /// <param name="sleep">ポーリング間隔時間取得処理</param>
        /// <returns>ステータス</returns>
        public int setDelegateAndStartConf(StartRebootDelegate reboot, RestorePassUseDelegate password, GetSleepTimeDelegate sleep)
        {
            // The three delegates stay stored on the instance after the call, so later direct
            // calls to StartupConfirmation use them too.
            StartRebootDel = reboot;
            RestorePassUserDel = password;
            GetSleepTimeDel = sleep;
            return this.StartupConfirmation();
        }



        /// <summary>
        /// バックアップファイルのアップロード（cgi：復元）
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="passLengh"></param>
        /// <returns></returns>
        public int UploadByCGI(FileStream fs, int passLengh = 32)
        {
            // Restores a backup by POSTing the stream's bytes as multipart form data to
            // params_restore.cgi. An optional encrypted "pass" field is included. The reply's
            // B-codes are translated into status values, and communication exceptions become
            // CM_SEND_ERROR.
            int nStatus = Message.StaCode.OK;
            String sResponse = null;
            RequestSettings request = new RequestSettings();

            if (request == null)
            {
                return Message.StaCode.CM_BKRS_ERROR;
            }

            try
            {
                //アップロードデータの作成

                BinaryReader binReader = new BinaryReader(fs);
                // ReadBytes reads from the stream's current position, so fs should be at its start
                // for the whole backup to be sent.
                byte[] sendDataBinary = binReader.ReadBytes((int)fs.Length);



                //--- パスワード暗号化ための乱数生成
                byte[] bRandom = new byte[4];
                RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
                rng.GetBytes(bRandom);
                int nRandomNum = System.BitConverter.ToInt32(bRandom, 0);

                Connect();

                request.Method = RequestSettings.MethodType.POST;

                // The boundary is the current Environment.TickCount as text, and the same string
                // is used in the Content-Type and in every part separator below.
                string sBoundary = System.Environment.TickCount.ToString();
                request.ContentType = "multipart/form-data; boundary=" + sBoundary;

                //--------------------------
                byte[] content = new byte[sendDataBinary.Length];
                Array.Clear(content, 0, sendDataBinary.Length);
                Array.Copy(sendDataBinary, content, sendDataBinary.Length);

                // The form headers are encoded as Shift_JIS; the backup bytes themselves are
                // copied unencoded.
                Encoding enc = Encoding.GetEncoding("shift_jis");

                //ヘッダ部分
                string tmp_str = "";
                // The body begins with CRLF and the boundary, then a part named "restore" with
                // filename settings.dat; the backup content follows directly.
                tmp_str = "\r\n--" + sBoundary + "\r\n"
                                    + "Content-Disposition: form-data; name=\"restore\"; filename=\"settings.dat\"" + "\r\n"
                                    + "Content-Type: text/plain" + "\r\n\r\n";
                byte[] form_body_header = enc.GetBytes(tmp_str);

                //パスワード暗号化乱数値作成
                tmp_str = "";
                // Without a password, or when encryption yields nothing, pass_header is empty and
                // the body has only the restore part.
                if (!string.IsNullOrEmpty(this.BKRSEncryptPassword))
                {
                    string tempPass = Utils.EncryptStringByRandomNum(this.BKRSEncryptPassword, passLengh);
                    if (!string.IsNullOrEmpty(tempPass))
                    {
                        tmp_str = "\r\n--" + sBoundary + "\r\n"
                                        + "Content-Disposition: form-data; name=\"pass\"" + "\r\n\r\n"
                                        + tempPass;
                    }
                }

                byte[] pass_header = enc.GetBytes(tmp_str);

                //フッタ部分
                tmp_str = "";
                tmp_str = "\r\n--" + sBoundary + "--" + "\r\n";
                byte[] form_body_footer = enc.GetBytes(tmp_str);

                //------------------------------------
                byte[] all_data = new byte[
                                            form_body_header.Length +
                                            pass_header.Length +
                                            form_body_footer.Length +
                                            content.Length
                                            ];

                // The body order is the restore header, the backup bytes, the optional pass part,
                // then the closing "--boundary--" line; each offset is the sum of the lengths
                // before it.
                form_body_header.CopyTo(all_data, 0);
                content.CopyTo(all_data, form_body_header.Length);
                pass_header.CopyTo(all_data, form_body_header.Length + content.Length);
                form_body_footer.CopyTo(all_data, form_body_header.Length + content.Length + pass_header.Length);

                request.ContentData = all_data;//内容データ

                string sRequest = "cgi-bin/params_restore.cgi?result=body&seq=" + nRandomNum.ToString();

                nStatus = this.SendURL(sRequest, request);

                // The reply is read even when SendURL failed. Codes are tested in order, so a
                // reply containing both B111 and B000 yields CM_BKRS_HWIDERROR. With B000, nStatus
                // keeps SendURL's result.
                sResponse = HttpProt.ReadAllString();
                if (sResponse != null)
                {
                    if (sResponse.Contains("B111") || sResponse.Contains("B114"))
                    {
                        //異なる機種のバックアップファイルです
                        nStatus = Message.StaCode.CM_BKRS_HWIDERROR;
                    }
                    else if (sResponse.Contains("B115"))
                    {
                        //異なるファームウェアのバックアップファイルです
                        nStatus = Message.StaCode.CM_BKRS_VERSIONERROR;
                    }
                    else if (sResponse.Contains("B120"))
                    {
                        //パスワード不一致(B120)
                        nStatus = Message.StaCode.CM_RESTOREDLG_PASSERROR_MB;
                    }
                    else if (sResponse.Contains("B112"))
                    {
                        //復元に失敗しました B112
                        nStatus = Message.StaCode.CM_BKRS_ERROR;
                    }
                    else if (sResponse.Contains("B113"))
                    {
                        //復元に失敗しました B113
                        nStatus = Message.StaCode.CM_BKRS_ERROR;
                    }
                    else if (sResponse.Contains("B000"))
                    {
                        // 異常なし
                        ;
                    }
                    else
                    {
                        //復元に失敗しました
                        nStatus = Message.StaCode.CM_BKRS_ERROR;
                    }
                }
                else
                {
                    //復元に失敗しました
                    nStatus = Message.StaCode.CM_BKRS_ERROR;
                }
                Disconnect();
            }
            catch
            {
                //通信エラー
                Disconnect();
                nStatus = Message.StaCode.CM_SEND_ERROR;
            }

            return nStatus;
        }


        /// <summary>
        /// wvdataを使用したバックアップファイルのアップロード
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        public int UploadByWvData(FileStream fs)
        {
            // Writes a backup back to the camera file by file through /-wvdata-/ requests and
            // PutFile, using BkConf[i].nPos and nSize to locate each file's bytes in fs. BkConf[i]
            // belongs to BKRSfileList[i]. Before writing, it may delete optional files and fonts,
            // extract the original login and the new ports from vbadmin.conf, and ask for write
            // access. Files with a negative size are deleted on the camera. An exception returns
            // CM_BKRS_HWIDERROR.
            int nStatus = Message.StaCode.OK;

            int nMax = this.BKRSfileList.GetLength(0);
            try
            {
                this.Connect();
                // In a full restore, every path in optionalList is deleted first; the replies are
                // not checked.
                if (this.IsAllowedAllRestore)
                {
                    if (optionalList != null)
                    {
                        for (int i = 0; i < optionalList.Count; i++)
                        {
                            string eventAction = "/-wvdata-/FileDelete?path=" + optionalList[i];
                            RequestSettings reqSettingData = new RequestSettings();
                            this.SendURL(eventAction, reqSettingData);
                        }
                    }
                }

                // Font removal lists /mnt_flash/fonts/ and deletes each entry. An empty listing
                // sets CM_BKRS_ERROR, which a later step can replace or which the per-file check
                // can return.
                if (this.IsNeedRemoveFont())
                {
                    RequestSettings reqSettingDataMm = new RequestSettings();
                    string allFontFile = "/mnt_flash/fonts/";

                    // フォルダ以下のファイル一覧を取得
                    string fileList = "/-wvdata-/FileList?path=" + allFontFile;

                    nStatus = this.SendURL(fileList, reqSettingDataMm);
                    String sResonse = String.Empty;

                    if (nStatus == Message.StaCode.OK)
                    {
                        sResonse = this.HttpProt.ReadAllString();
                        if (String.IsNullOrEmpty(sResonse))
                        {
                            nStatus = Message.StaCode.CM_BKRS_ERROR;
                        }
                    }
                    if (nStatus == Message.StaCode.OK)
                    {
                        // 取得できれば一つ一つ削除する
                        char[] del = new char[] { '\r', '\n' };
                        string[] fileListArray = sResonse.Split(del);
                        for (int s = 0; s < fileListArray.Length; s++)
                        {
                            // The file name is whatever follows the last space on the line; for
                            // example, "a b c.ttf" yields "c.ttf". Lines without a space after
                            // their first character are skipped.
                            int nw = fileListArray[s].LastIndexOf(" ");
                            if (nw > 0)
                            {
                                string font = fileListArray[s].Substring(nw + " ".Length);
                                string removeFontfile = "/-wvdata-/FileDelete?path=" + allFontFile + font;
                                this.SendURL(removeFontfile, reqSettingDataMm);
                            }
                        }
                    }
                    else if (nStatus == Message.StaCode.HTTP_304)
                    {
                        // A 304 reply to the listing is treated as success with nothing to delete.
                        nStatus = Message.StaCode.OK;
                    }
                }

                for (int i = 0; i < this.BKRSfileList.Length; i++)
                {
                    // When passwords are restored, the original user and password are taken from
                    // the backup's vbadmin.conf into strOrgPass and strOrgUser for
                    // RestorePassUser. A failure ends the upload before any file is written.
                    if (string.Compare(this.BKRSfileList[i], "/mnt_flash/set/vbadmin.conf") == 0 && this.IsRestorePasswordFile)
                    {
                        byte[] bArray = null;

                        BinaryReader binReader = new BinaryReader(fs);
                        // 検証
                        fs.Seek(this.BkConf[i].nPos, SeekOrigin.Begin);
                        bArray = binReader.ReadBytes(this.BkConf[i].nSize);
                        nStatus = this.GetAuthInVbadminFile(bArray, ref strOrgPass, ref strOrgUser);
                        if (nStatus == Message.StaCode.OK)
                        {
                            break;
                        }
                        else
                        {
                            Disconnect();
                            return nStatus;
                        }
                    }
                }
                
                    // The backup's vbadmin.conf is always searched for ports, whether or not
                    // passwords are restored. strNewPort and strNewPortS feed StartupConfirmation.
                    for (int i = 0; i < this.BKRSfileList.Length; i++)
                    {
                        if (string.Compare(this.BKRSfileList[i], "/mnt_flash/set/vbadmin.conf") == 0)
                        {
                            byte[] bArray = null;

                            BinaryReader binReader = new BinaryReader(fs);
                            // 検証
                            fs.Seek(this.BkConf[i].nPos, SeekOrigin.Begin);
                            bArray = binReader.ReadBytes(this.BkConf[i].nSize);
                            GetPortNoInVbadminFile(bArray, ref strNewPort, ref strNewPortS);
                        }
                    }
                    

                //FTPを利用しない場合CGIでrootを取得
                if (!IsFTP)
                {
                    // root権限取得のため　addonfs?rw のアクセスが必要となります
                    this.Connect();

                    // Without FTP, addonfs?rw is sent on its own connection before any file is
                    // written; a refusal returns its status at once.
                    RequestSettings reqSettingDataAdd = new RequestSettings();

                    nStatus = this.SendURL("cgi-bin/addonfs?rw", reqSettingDataAdd);
                    this.Disconnect();
                    if (nStatus != Message.StaCode.OK)
                    {
                        return nStatus;
                    }
                }

                for (int i = 0; i < nMax; i++)
                {
                    // A non-negative size means the backup holds this file; a negative size sends
                    // the file to the delete branch below.
                    if (this.BkConf[i].nSize >= 0)
                    {
                        // Password files are written only when IsRestorePasswordFile is set;
                        // otherwise they are skipped with no status change.
                        if (!this.IsPasswdFile(this.BKRSfileList[i]) || this.IsRestorePasswordFile)
                        {
                            if (this.BKRSfileList[i] == "/mnt_flash/set/vbadmin.conf")
                            {
                                byte[] bArray = null;
                                BinaryReader binReader = new BinaryReader(fs);
                                // 検証
                                fs.Seek(this.BkConf[i].nPos, SeekOrigin.Begin);

                                bArray = binReader.ReadBytes(this.BkConf[i].nSize);
                                // When not restoring everything, the IPsec part of vbadmin.conf is
                                // handled by OverwriteIPsecInVbadminFile before the password step
                                // below.
                                if (!this.IsAllowedAllRestore)
                                {
                                    // ADMINから復旧するならIPsec系ファイルは上書きしない
                                    nStatus = this.OverwriteIPsecInVbadminFile(bArray);
                                }
                                // Without password restore, OverwritePasswdInVbadminFile builds a
                                // new buffer, bArrayDst, and that buffer is written instead of the
                                // backup's own vbadmin.conf.
                                if( !this.IsRestorePasswordFile )
                                {
                                    byte[] bArrayDst = null;
                                    int nDstSize = this.BkConf[i].nSize;
                                    nStatus = this.OverwritePasswdInVbadminFile(bArray, ref bArrayDst, ref nDstSize);
                                    if (nStatus == Message.StaCode.OK)
                                    {
                                        nStatus = this.PutFile(this.BKRSfileList[i], bArrayDst);
                                    }
                                }
                                else
                                {
                                    nStatus = this.PutFile(this.BKRSfileList[i], bArray);
                                }
                            }
                            else if (this.BKRSfileList[i] == "/mnt_flash/set/onvif.conf")
                            {
                                byte[] bArray = null;
                                BinaryReader binReader = new BinaryReader(fs);
                                // 検証
                                fs.Seek(this.BkConf[i].nPos, SeekOrigin.Begin);
                                bArray = binReader.ReadBytes(this.BkConf[i].nSize);
                                // onvif.conf is written as stored, with no permission change or
                                // disconnect after it.
                                nStatus = this.PutFile(this.BKRSfileList[i], bArray);
                            }
                            else
                            {
                                fs.Seek(this.BkConf[i].nPos, SeekOrigin.Begin);
                                if (this.IsAllowedAllRestore)
                                {

                                    // In a full restore these two files are never written, and
                                    // continue also skips the status check at the end of the loop
                                    // body.
                                    if (this.BKRSfileList[i] == "/mnt_flash/etc/htdigest.user" ||
                                        this.BKRSfileList[i] == "/mnt_flash/etc/htpasswd.user" )
                                    {
                                        // htpasswd htdigestは書き込まない
                                        continue;
                                    }
                                    else
                                    {
                                        byte[] bArray = null;
                                        BinaryReader binReader = new BinaryReader(fs);
                                        bArray = binReader.ReadBytes(this.BkConf[i].nSize);
                                        nStatus = this.PutFile(this.BKRSfileList[i], bArray);
                                        if (nStatus == Message.StaCode.OK)
                                        {
                                            // The permission change runs only after a successful
                                            // write, and its status replaces the write's.
                                            nStatus = this.ChangeAddonFilePermission(this.BKRSfileList[i]);
                                        }
                                        this.Disconnect();
                                    }
                                    
                                }
                                else
                                {
                                    // When not restoring everything, files that
                                    // IsOptionalExcludeFile accepts are skipped and keep the
                                    // previous nStatus.
                                    if (!this.IsOptionalExcludeFile(this.BKRSfileList[i]))
                                    {
                                        //古いバックアップからの復元はこっちにくる...
                                        byte[] bArray = null;
                                        BinaryReader binReader = new BinaryReader(fs);
                                        bArray = binReader.ReadBytes(this.BkConf[i].nSize);
                                        nStatus = this.PutFile(this.BKRSfileList[i], bArray);
                                        if (nStatus == Message.StaCode.OK)
                                        {
                                            nStatus = this.ChangeAddonFilePermission(this.BKRSfileList[i]);
                                        }
                                        this.Disconnect();
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // A file absent from the backup is deleted on the camera if the list names
                        // it; the reply is not checked.
                        if (!string.IsNullOrEmpty(this.BKRSfileList[i]))
                        {
                            string eventAction = "/-wvdata-/FileDelete?path=";
                            eventAction += this.BKRSfileList[i];
                            this.SendURL(eventAction, null);
                        }
                    }

                    // The first non-OK status stops the loop. A 304 becomes CM_WRITE_ERROR and
                    // every other failure becomes CM_BKRS_ERROR.
                    if (nStatus != Message.StaCode.OK)
                    {
                        if (nStatus == Message.StaCode.HTTP_304)
                        {
                            Disconnect();
                            return Message.StaCode.CM_WRITE_ERROR;
                        }
                        Disconnect();
                        return Message.StaCode.CM_BKRS_ERROR;
                    }
                }

            }
            catch
            {
                // An exception is reported as CM_BKRS_HWIDERROR, and the Disconnect below still
                // runs.
                nStatus = Message.StaCode.CM_BKRS_HWIDERROR;
            }

            Disconnect();
            return nStatus;
        }




        #region カメラ操作

        /**
         * カメラリプート
         * @return	ステータス
         */
        public int RebootCamera()
        {
            // Sends reboot code 2 to the camera's address, or to TempIPaddr when one is set. If
            // that fails, code 0 is sent to the same target; its result is ignored and the first
            // failure is returned.
            int nstatus = Message.StaCode.OK;
            String IpAddr = CamData.GetValidIPAddress(false, false);
            if (!string.IsNullOrEmpty(this.TempIPaddr))
            {
                IpAddr = this.TempIPaddr;
            }
            nstatus = SendReboot(2, IpAddr, this.CamData.PortNum, this.CamData.User, this.CamData.Password,this.CamData.IsUseSSL );
            if( nstatus != Message.StaCode.OK )
            {
                // FaultModeで止まってる可能性がある場合はH/Wリセットを発行してみる          
                SendReboot(0, IpAddr, this.CamData.PortNum, this.CamData.User, this.CamData.Password, this.CamData.IsUseSSL);
                return nstatus;
            }
            return nstatus;
        }

        /// <summary>
        /// エラーリブートして上位互換フォルダ再構成させる
        /// </summary>
        /// <returns>ステータス</returns>
        public int ErrorRebootCamera()
        {
            // Uses the same address choice as RebootCamera, but with reboot code 6 and no fallback
            // request.
            String IpAddr = CamData.GetValidIPAddress(false, false);
            if (!string.IsNullOrEmpty(this.TempIPaddr))
            {
                IpAddr = this.TempIPaddr;
            }
            return SendReboot(6, IpAddr, this.CamData.PortNum, this.CamData.User, this.CamData.Password, this.CamData.IsUseSSL);

        }

        
        
        #endregion

        /// <summary>
        /// onvif.confファイルのonv_app_inst_idの値を更新(wvdataを使う方法)
        /// </summary>
        /// <returns></returns>
        public int ChgOnvifInstanceIDByWvData()
        {
            // Reads onvif.conf, finds the number after "onv_app_inst_id=", and writes the file
            // back with that number replaced by onvInstanceID + 1. The status starts as
            // CM_BKRS_ERROR; it becomes SendURL's result once the read is sent and PutFile's
            // result once a write happens.
            int nstatus = Message.StaCode.CM_BKRS_ERROR;
            int instance = 0;
            try
            {
                Connect();

                String sResonse = String.Empty;
                RequestSettings reqSettingData = new RequestSettings();
                string eventAction = "/-wvdata-/FileData?path=" + "/mnt_flash/set/onvif.conf";
                nstatus = this.SendURL(eventAction, reqSettingData);
                if (nstatus != Message.StaCode.OK)
                {
                    Disconnect();
                    return nstatus;
                }
                sResonse = this.HttpProt.ReadAllString();
                if (!string.IsNullOrEmpty(sResonse))
                {
                    // The value must be followed by '\n'. For example, "onv_app_inst_id=5\n" gives
                    // instance 5, while a missing key or a value at the very end leaves it 0.
                    int nIndex = sResonse.IndexOf("onv_app_inst_id=");
                    if (nIndex >= 0)
                    {
                        nIndex += "onv_app_inst_id=".Length;
                        int nIndexEndl = sResonse.IndexOf('\n', nIndex);
                        if (nIndexEndl > nIndex)
                        {
                            instance = Int32.Parse(sResonse.Substring(nIndex, (nIndexEndl - nIndex)));
                        }
                    }
                }
                // onvif.confのonv_app_inst_idを書き換える
                if (instance != 0)
                {
                    // With instance 5 and onvInstanceID 7, "onv_app_inst_id=5" becomes
                    // "onv_app_inst_id=8". An instance of 0 writes nothing and leaves the read's
                    // status.
                    string oldStr = "onv_app_inst_id=" + instance.ToString();
                    int newinst = onvInstanceID + 1;
                    string newStr = "onv_app_inst_id=" + newinst.ToString();
                    string repStr = sResonse.Replace(oldStr, newStr);
                    byte[] onvifConfBin = System.Text.Encoding.ASCII.GetBytes(repStr);
                    nstatus = this.PutFile("/mnt_flash/set/onvif.conf", onvifConfBin);
                }
            }
            catch
            {
                nstatus = Message.StaCode.CM_BKRS_ERROR;
            }
            Disconnect();

            return nstatus;
        }



        /// <summary>
        /// アプリケーションのバージョン情報の取得
        /// </summary>
        /// <returns></returns>
        protected int GetAppVersionFAUTILS(List<String> VersionList)
        {
            // Fetches fautils getappver and appends the mobile_id value to VersionList. The value
            // runs up to the next '\r'; for example, "mobile_id=12345\r\n" adds "12345". An empty
            // reply returns CM_BKRS_ERROR, and an exception returns CM_SEND_ERROR.
            int nStatus = Message.StaCode.OK;

            try
            {
                // ランダムな数を拾う！
                byte[] bRandom = new byte[4];
                RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
                rng.GetBytes(bRandom);
                int nRandomNum = System.BitConverter.ToInt32(bRandom, 0);

                // Connect is called before taking connectLock, so only the request, read and
                // disconnect run under the lock.
                Connect();
                string sAppVersion = string.Empty;

                lock (this.connectLock)
                {
                    string sRequest = "cgi-bin/fautils?getappver&seq=" + nRandomNum.ToString();
                    nStatus = this.SendURL(sRequest, null);
                    if (nStatus == Message.StaCode.OK)
                    {
                        sAppVersion = this.HttpProt.ReadAllString();
                        if (String.IsNullOrEmpty(sAppVersion))
                        {
                            Disconnect();
                            return Message.StaCode.CM_BKRS_ERROR;
                        }
                    }
                    Disconnect();
                }
                string newBuildNo = String.Empty;
               
                string strRet = sAppVersion;
                int nIndexMobileIDBegin = 0;

                // If the key is missing or the request failed, newBuildNo stays empty, and an
                // empty string is still added to the list.
                nIndexMobileIDBegin = strRet.IndexOf("mobile_id=");
                if (nIndexMobileIDBegin > 0)
                {
                    nIndexMobileIDBegin += ("mobile_id=").Length;
                    newBuildNo = strRet.Substring(nIndexMobileIDBegin);   // Version Get
                    String[] sArraySplit = newBuildNo.Split('\r');
                    if (sArraySplit.Length > 1)
                    {
                        newBuildNo = sArraySplit[0];
                    }
                }
                
                VersionList.Add(newBuildNo);
            }
            catch
            {
                //通信エラー
                nStatus = Message.StaCode.CM_SEND_ERROR;
            }
            return nStatus;
        }

                /// <summary>
        /// モバイル情報の取得
        /// </summary>
        /// <returns></returns>
        protected int GetMobileAppVersion(List<String> VersionList)
        {
            // Reads mobile/version and appends the reply with every CR and LF removed. For
            // example, "2.1\r\n" becomes "2.1".
            int nStatus = Message.StaCode.OK;

            try
            {
                Connect();
                String sResponse = String.Empty;

                lock (this.connectLock)
                {
                    string eventAction = "mobile/version";
                    nStatus = this.SendURL(eventAction, null);
                    if (nStatus == Message.StaCode.OK)
                    {

                        sResponse = this.HttpProt.ReadAllString();
                        if (String.IsNullOrEmpty(sResponse))
                        {
                            Disconnect();
                            nStatus = Message.StaCode.CM_BKRS_ERROR;
                            return nStatus;
                        }
                    }
                    Disconnect();

                }
                // On a failed request sResponse stays empty, so "" is appended while the failure
                // status is returned.
                sResponse = sResponse.Replace("\r", "");
                sResponse = sResponse.Replace("\n", "");                
                VersionList.Add(sResponse);
            }
            catch
            {
                //通信エラー
                nStatus = Message.StaCode.CM_SEND_ERROR;
            }
            return nStatus;
        }


        /// <summary>
        // 各種Java設定ツールにアクセスするためのURLを取得
        /// </summary>
        /// <param name="toolType">設定ツールタイプ</param>
        /// <returns>各種Java設定ツールにアクセスするためのURL文字列</returns>
        protected String GetJavascriptAdminToolsUriVega(SettingStatusType toolType)
        {
            // Builds the address of a browser admin page from the scheme chosen by IsUseSSL, the
            // host, the port and a page path. The path is followed by LANGUAGE_PARAM and the
            // two-letter UI language; for example, Mask with a Japanese UI gives base +
            // "/admin/mask" + LANGUAGE_PARAM + "ja".
            string hostName = CamData.GetValidIPAddress(false, true);//IPv6アドレスの場合[]で括ってない

            string base_uri = (CamData.IsUseSSL ? "https://" : "http://") + hostName + ":" + this.CamData.PortNum.ToString();

            string addtional_uri = LANGUAGE_PARAM + System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

            string setting_uri = String.Empty;
            switch (toolType)
            {

                case SettingStatusType.Mask:
                    setting_uri = "/admin/mask" + addtional_uri;
                    break;

                case SettingStatusType.ViewRestrict:
                    setting_uri = "/admin/viewrestriction" + addtional_uri;
                    break;
                // The Preset page here is /admin/camerapreset, while the other builder uses
                // /admin/preset.
                case SettingStatusType.Preset:
                    setting_uri = "/admin/camerapreset" + addtional_uri;
                    break;                
                case SettingStatusType.Intelligent:
                    setting_uri = "/admin/intelligent" + addtional_uri;
                    break;
                case SettingStatusType.Panorama:
                    setting_uri = "/admin/panorama" + addtional_uri;
                    break;
            }
            // Tool types without a case return the base address alone, with no language parameter.
            return base_uri + setting_uri;
        }

        /// <summary>
        /// Works like the builder above, but adds an Angle page and uses /admin/preset for presets;
        /// the remaining listed types return the bare base address.
        /// </summary>
        protected String GetJavascriptAdminToolsUriAfterNEmodel(SettingStatusType toolType)
        {
            string hostName = CamData.GetValidIPAddress(false, true);//IPv6アドレスの場合[]で括ってない

            string base_uri = (CamData.IsUseSSL ? "https://" : "http://") + hostName + ":" + this.CamData.PortNum.ToString();

            string addtional_uri = LANGUAGE_PARAM + System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

            string setting_uri = String.Empty;
            switch (toolType)
            {
                case SettingStatusType.Mask:
                    setting_uri = "/admin/mask" + addtional_uri;
                    break;

                case SettingStatusType.ViewRestrict:
                    setting_uri = "/admin/viewrestriction" + addtional_uri;
                    break;

                case SettingStatusType.Preset:
                    setting_uri = "/admin/preset" + addtional_uri;
                    break;

                case SettingStatusType.Intelligent:
                    setting_uri = "/admin/intelligent" + addtional_uri;
                    break;

                case SettingStatusType.Panorama:
                    setting_uri = "/admin/panorama" + addtional_uri;
                    break;

                case SettingStatusType.Angle:
                    setting_uri = "/admin/angle" + addtional_uri;
                    break;
                // These cases leave setting_uri empty, so the result is just scheme, host and
                // port.
                case SettingStatusType.SettingPage:
                    break;
                case SettingStatusType.BasicSetting:
                    break;
                case SettingStatusType.ExportCameraSettings:
                    break;
                case SettingStatusType.ImportCameraSettings:
                    break;
                case SettingStatusType.BackUp:
                    break;
                case SettingStatusType.ExecCommand:
                    break;
                case SettingStatusType.FileUpload:
                    break;
                case SettingStatusType.Log:
                    break;
                case SettingStatusType.Record:
                    break;
            }
            return base_uri + setting_uri;
        }

        #endregion

        #region 自Class(CameraBase)の派生クラスで随時オーバライドしても良いvirtualメソッド
        // Registy関係もvirtualにしちゃう
        protected virtual String GetRegistryConnectionDataPath()
        {
            // The base class returns an empty path; derived camera classes may override it.
            return String.Empty;
        }

        /// <summary>
        /// ハードウェアＩＤの一覧セクションのデータサイズの参照
        /// </summary>
        public virtual int HwidListSize
        {
            // AnalyzeFirmFile copies this many bytes after offset 64 of the firmware file as the
            // HWID list region.
            get { return 32; }
        }

        /// <summary>
        /// ファームウェア更新時のアップロード路の参照
        /// カメラがアップロード用FWファイルを置く絶対パスを
        /// スラッシュで区切った形式で示す。
        /// NM-F300/NB-F400/V-300/N-M100/N-F100などではカメラ本体の
        /// フラッシュメモリに該当する"/mnt_flash/netcam_fw.0000"、
        /// 上記以外のカメラでは、カメラ本体のRAMロード領域である
        /// "/tmp/netcam_fw.0000"。
        /// </summary>
        public virtual String FirmFileName
        {
            // LoadFirmFileData copies this value into CamData.FirmSavePath; derived classes
            // override it when the camera keeps the upload elsewhere.
            get { return "/tmp/netcam_fw.0000"; }
        }

        /// <summary>
        /// デフォルトカメラ名取得
        /// </summary>
        public virtual String DefaultCameraName
        {
            // RestoreCameraToDefaultSetting writes this name into CamData after a successful
            // reset.
            get { return "Camera"; }
        }
        /// <summary>
        /// Builds the XBAP tool address from the scheme, an address from GetValidIPAddress(true,
        /// false), the port, APPLICATION_PATH and the tool name. XBAP40_SUFFIX is used on CLR 4 or
        /// later and XBAP_SUFFIX before it, and the language parameter comes last.
        /// </summary>
        public virtual string GetAdminToolsUri(String toolName)
        {
            String SrcName = (this.CamData.IsUseSSL ? "https://" : "http://") + this.CamData.GetValidIPAddress(true, false) + ":" + this.CamData.PortNum.ToString() + APPLICATION_PATH;
            //RuntimeVersionをみる
            //4未満の場合はXBAP_SUFFIXを利用
            //4の場合はXBAP40_SUFFIXを利用
            String addtional_uri = toolName + (CLRInfo.GetRuntimeMajorVersion() >= 4 ? XBAP40_SUFFIX : XBAP_SUFFIX);
            String System_Lang = LANGUAGE_PARAM + System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
            return SrcName + addtional_uri + System_Lang;
        }

        /// <summary>
        /// 管理Viewerのアドレスを取得
        /// </summary>
        /// <returns></returns>
        public virtual String GetAdminViewerUri()
        {
            // Writes the language mode to the registry before building the address. The viewer
            // address gets no language parameter.
            WriteLangModeToRegistory();
            String SrcName = (this.CamData.IsUseSSL ? "https://" : "http://") + this.CamData.GetValidIPAddress(true, false) + ":" + this.CamData.PortNum.ToString() + APPLICATION_PATH;
            String addtional_uri = "adminviewer" + (CLRInfo.GetRuntimeMajorVersion() >= 4 ? XBAP40_SUFFIX : XBAP_SUFFIX);
            return SrcName + addtional_uri;


        }

        public virtual String GetAdminViewerUriOldVer()
        {
            // The base class returns an empty string; derived classes may supply an address.
            return String.Empty;
        }

        /// <summary>
        /// カメラのアブノーマルディテクト開始
        /// </summary>
        public virtual void AbnDetectStart()
        {}
        #endregion

    } // </class CameraBase>
} // </namespace Selnevel.CameraMgrProc.Camera.Base>
