/*
 * Fetches a camera's hardware identification data over an admin connection and reports it through
 * the GetHWIDCompleted delegate. StartGetHWID stores the target camera and its CameraData, creates
 * an AdminSetManagerForHWID, subscribes the result and error handlers and starts the request.
 * AdminGetCompleted checks the returned identifier against the stored UUID, accepts an IP-setting
 * reply when a model name is present, and matches returned items against ADMIN_HWID_PARAM to fill
 * HWID, MAC address, factory-default flag, firmware, build and serial number. Failures go through
 * AdminException. The manager sits in a static field, so each new request replaces the one shared
 * by all instances.
 */
using System;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.AdminSet;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Camera.Data;
using Selnevel.CameraMgrProc.Utilities;

namespace Selnevel.CameraMgrProc.Camera.Network
{
    /// <summary>
    /// ネットワーク機能
    /// </summary>
    public class HttpConnect
    {
        #region 変数

        /// <summary>接続データ</summary>
        private ConnectionData connectionData;

        /// <summary>HWID＋IP取得コールバックメソッド</summary>
        public GetHWIDCompletedDelegate GetHWIDCompleted;
        /// <summary>接続カメラ</summary>
        private CameraBase camera;
        /// <summary>カメラデータ</summary>
        private CameraData cameraData;
        /// <summary>AdminSetManager(取得用・RJI/CameraMgr共用)</summary>
        private static AdminSetManagerForHWID adminMan;

        #endregion　変数

        #region プロパティ

        /// <summary>物理アドレス(MACアドレス)</summary>
        public string MACaddr
        {
            // Empty until a reply supplies it; the value carries over between calls and is what
            // AdminException reports.
            get;
            set;
        }

        #endregion

        #region コンストラクタ
        /// <summary>
        /// Builds its own ConnectionData from connectData, which every later AdminSetManagerForHWID
        /// of this instance uses.
        /// </summary>
        public HttpConnect(ConnectionData connectData)
        {
            //接続情報
            connectionData = new ConnectionData(connectData);

            MACaddr = string.Empty;
        }
        #endregion コンストラクタ

        #region メソッド

        /// <summary>
        /// カメラからHWIDを取得する
        /// </summary>
        /// <param name="targetCamera">取得対象カメラ</param>
        /// <param name="targetCameraData">取得用CameraData</param>
        public void StartGetHWID(CameraBase targetCamera, CameraData targetCameraData)
        {
            // The camera and data are kept in fields because the result arrives later in
            // AdminGetCompleted or AdminException, which hand them back to the delegate;
            // GetHWIDCompleted should be assigned before this call.
            camera = targetCamera;
            cameraData = targetCameraData;

            StartGetHWIDByAdmin();
        }

        /// <summary>
        /// ARCP 90 ADMINパラメータを取得する
        /// </summary>
        private void StartGetHWIDByAdmin()
        {
            //AdminSetManagerの生成
            adminMan = new AdminSetManagerForHWID(connectionData);
            // Handlers are attached before GetHWID starts the request; Except and OpenExcept both
            // report through AdminException.
            adminMan.GetCompleted += new AdminSetManager.AdminGetSetCompletedDelegate(AdminGetCompleted);
            adminMan.Except += new AdminSetManager.AdminTransactionCompletedDelegate(AdminException);
            adminMan.OpenExcept += new AdminSetManager.AdminTransactionCompletedDelegate(AdminException);

            //カメラからを取得する
            adminMan.GetHWID();
        }

        /// <summary>
        /// ARCP 90 ADMINパラメータを取得した場合に呼ばれる処理
        /// </summary>
        /// <param name="code">処理エラーコード</param>
        /// <param name="items">取得したパラメータ項目の配列</param>
        /// <param name="values">取得したパラメータ値の配列</param>
        private void AdminGetCompleted(AdminSetManager.Code code, string[] items, string[] values)
        {
            // Stays false unless a returned factory-default item parses to 0.
            bool isFactoryDefault = false;
   
            // カメラ取得中でカメラデータのIPとMACアドレスから得たIPが異なる
            if ((cameraData != null) && (values.Length >= 2) && (values[1] != null))
            {
                string uuidUpper = "";
                // values[1] is turned into upper- and lower-case UUID text, and a stored Uuid must
                // equal one of them to pass; an empty stored Uuid always passes.
                Utils.GetUuidStr(values[1], ref uuidUpper, true);
                string uuidLower = "";
                Utils.GetUuidStr(values[1], ref uuidLower, false);

                if (cameraData.Uuid != uuidUpper && cameraData.Uuid != uuidLower && string.IsNullOrEmpty(cameraData.Uuid) == false)
                {
                    // During a search a mismatch sets IsFoundInvalidAddressCamera and reports
                    // ErrInvalidAddress, otherwise ErrNeedIPSetting; both return with the raw
                    // values[0] and values[1] without reading the rest of the reply.
                    if (CameraMgrProc.IsCameraSearching)
                    {
                        CameraMgrProc.IsFoundInvalidAddressCamera = true;
                        GetHWIDCompleted(camera, cameraData, values[0], values[1], isFactoryDefault, AdminSetManager.Code.ErrInvalidAddress);
                        return;
                    }
                    GetHWIDCompleted(camera, cameraData, values[0], values[1], isFactoryDefault, AdminSetManager.Code.ErrNeedIPSetting);
                    return;
                }

            }

            //IP設定やり直し時のみMACを記憶
            if (code != AdminSetManager.Code.RetNrml)
            {
                // On a non-normal code values[1] is kept as MACaddr, so later reports, including
                // errors, carry it.
                if ((values.Length >= 2) && (values[1] != null))
                    this.MACaddr = values[1];

                // An ErrNeedIPSetting reply with a model name in values[2] is treated as success:
                // a missing HWID in values[0] is derived from that model name and parsing goes on
                // as RetNrml; any other non-normal code ends in AdminException.
                if ((values.Length >= 3) && (values[2] != null) && code == AdminSetManager.Code.ErrNeedIPSetting)
                {
                    if (values[0] == null)
                    {
                        values[0] = CameraFactory.GetHwidFromModelName(values[2]);
                    }
                    code = AdminSetManager.Code.RetNrml;
                }
                else
                {
                    AdminException(code);
                    return;
                }
            }

            string hwid = string.Empty;
            string Firm = string.Empty;
            string buildNo = string.Empty;
            string serial = string.Empty;

            try
            {
                //HWID取得用パラメータ
                string[] sItem = AdminSetManagerForHWID.ADMIN_HWID_PARAM.Split(',');

                // items and values are parallel arrays, and each item name is compared with a
                // position in the comma-separated ADMIN_HWID_PARAM list: 0 HWID, 1 MAC, 3 factory
                // default, 4 firmware, 5 build, 6 serial.
                if (sItem.Length >= 2)
                {
                    for (int index = 0; index < items.Length; index++)
                    {
                        //取得値
                        if (items[index].Equals(sItem[0]))
                        {
                            hwid = values[index];
                        }

                        //MACアドレス
                        if (items[index].Equals(sItem[1]))
                        {
                            this.MACaddr = values[index];
                        }

                        //リセット済み判定カレント
                        int factoryDefault;
                        // A value that fails to parse leaves isFactoryDefault unchanged; 0 sets it
                        // true and 1 sets it false.
                        if (items[index].Equals(sItem[3]) && int.TryParse(values[index], out factoryDefault))
                        {
                            isFactoryDefault = (factoryDefault == 0);
                        }

                        //ファームバージョン
                        string FIRMVERSION_PREFIX = CameraBase.AdminSetManagerForCameraMgr.FIRMVERSION_PREFIX;
                        if (items[index].Equals(sItem[4]))
                        {
                            // The firmware prefix is removed and the rest trimmed, so the prefix
                            // followed by " 1.20" becomes "1.20".
                            Firm = values[index].Replace(FIRMVERSION_PREFIX, string.Empty);
                            Firm = Firm.Trim();
                        }

                        //ビルド番号
                        if (items[index].Equals(sItem[5]))
                        {
                            buildNo = values[index];
                        }

                        //シリアル番号
                        if (items[index].Equals(sItem[6]))
                        {
                            serial = values[index];
                        }
                    }

                    // Existing CameraData is updated in place; without one, a new CameraData is
                    // created only for a factory-default camera and kept in the field, so later
                    // calls see it too.
                    if (cameraData != null)
                    {
                        //ビルド番号
                        cameraData.BuildNo = buildNo;
                        //ファーム
                        cameraData.FirmVersion = Firm;
                        //シリアル番号
                        cameraData.SerialNumber = serial;
                    }else if (isFactoryDefault)
                    {
                        cameraData = new CameraData();
                        //ビルド番号
                        cameraData.BuildNo = buildNo;
                        //ファーム
                        cameraData.FirmVersion = Firm;
                        //シリアル番号
                        cameraData.SerialNumber = serial;
                    }
                }
                else
                {
                    // A parameter list with fewer than two names cannot be matched, so the reply
                    // counts as a value error.
                    code = AdminSetManager.Code.ErrGetVal;
                }
            }
            catch (Exception)
            {
                // An exception while reading the reply becomes ErrGetVal instead of propagating,
                // and the values found before it are still passed on.
                code = AdminSetManager.Code.ErrGetVal;
            }

            if (GetHWIDCompleted != null)
            {
                // With still no CameraData but a firmware version read, the delegate gets a new
                // CameraData holding only FirmVersion; that object is not stored in the field.
                if (cameraData == null && (string.IsNullOrEmpty(Firm) == false))
                {
                    GetHWIDCompleted(camera, new CameraData() { FirmVersion = Firm }, hwid, MACaddr, isFactoryDefault, code);
                }
                else

                {
                    GetHWIDCompleted(camera, cameraData, hwid, MACaddr, isFactoryDefault, code);
                }
            }
        }

        /// <summary>
        /// ARCP 90 ADMINパラメータの取得で例外が発生した場合に呼ばれる処理
        /// </summary>
        /// <param name="code">処理エラーコード</param>
        private void AdminException(AdminSetManager.Code code)
        {
            if (GetHWIDCompleted != null)
            {
                // Errors always report an empty HWID and false for factory default, with whatever
                // MACaddr holds at that moment, possibly from an earlier reply.
                GetHWIDCompleted(camera, cameraData, string.Empty, MACaddr, false, code);
            }
        }

        /// <summary>HWID＋IP取得コールバックデリゲート</summary>
        public delegate void GetHWIDCompletedDelegate(CameraBase targetCamera, CameraData targetCameraData, string hwid, string MACaddr, bool isFactoryDefault, AdminSetManager.Code code);

        #endregion メソッド
    }
}
