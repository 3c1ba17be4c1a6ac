/*
 * Sends camera control commands over WVHTTP and reads back the camera's reported settings, either
 * on a BackgroundWorker or synchronously. Both paths build a "-wvhttp-01-/control.cgi?" query with
 * GetCommandString, then call the inherited Connect, read the reply and always call Disconnect.
 * The asynchronous path reads the reply line by line in ControlCameraWorker and fills a new
 * ControlCameraParameter or OperateDayNightCameraControlParameter. ControlCameraWorkerCompleted
 * then routes that object to ControlCameraCompleted or OperateDayNightCameraControlCompleted.
 * Cancellation goes to the inherited Cancelled callback and failures to Except. The inherited
 * backgroundWorker field is shared state, so only one asynchronous request per instance can run at
 * a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// WVHTTPプロトコルを使用してカメラを操作する機能を提供します。
    /// </summary>
    public class ControlCamera : HttpProtocol
    {
        /// <summary>
        /// カメラ制御が終了したときに呼び出されるメソッドのデリゲート。
        /// </summary>
        /// <param name="cameraParam">取得したカメラパラメータ。</param>
        public delegate void ControlCameraCompletedDelegate(ControlCameraParameter cameraParam);

        /// <summary>
        /// カメラの昼夜制御操作が終了したときに呼び出されるメソッドのデリゲート。
        /// </summary>
        /// <param name="operateDNCCParam">取得したカメラパラメータ。</param>
        public delegate void OperateDayNightCameraControlCompletedDelegate(OperateDayNightCameraControlParameter operateDNCCParam);

        /// <summary>
        /// カメラ制御が終了したときのイベントハンドラ。
        /// </summary>
        public ControlCameraCompletedDelegate ControlCameraCompleted;

        /// <summary>
        /// カメラの昼夜制御操作が終了したときのイベントハンドラ。
        /// </summary>
        public OperateDayNightCameraControlCompletedDelegate OperateDayNightCameraControlCompleted;



        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="connectionData">初期値。以降はStartControlCameraを呼び出すたびに接続に使われる情報に対して変更が反映されます。</param>
        public ControlCamera(ConnectionData connectionData)
            : base(connectionData)
        {

        }

        /// <summary>
        /// カメラ操作Workerスレッドを開始します。
        /// </summary>
        /// <param name="controlCameraParam">カメラ制御で扱う情報。</param>
        /// <returns>実行を開始できたか（既にスレッドが実行されていないか）。実際の結果はControlCameraCompletedで返されます。</returns>
        public bool StartControlCamera(ControlCameraParameter controlCameraParam)
        {
            // Passes a null setting. The worker replaces a null setting with a fresh
            // RequestSettings, so this overload runs with default per-request settings.
            return StartControlCamera(controlCameraParam, null);
        }

        /// <summary>
        /// カメラ操作Workerスレッドを開始します。
        /// </summary>
        /// <param name="controlCameraParam">カメラ制御で扱う情報。</param>
        /// <param name="requestSetting">リクエスト毎の設定。(WebSocket使用時のみ)</param>
        /// <returns>実行を開始できたか（既にスレッドが実行されていないか）</returns>
        public bool StartControlCamera(ControlCameraParameter controlCameraParam, RequestSettings requestSetting)
        {
            // backgroundWorker is not declared in this class. While the previous run is still busy
            // a second start is refused, so one instance never has two requests using the same
            // connection at once.
            if (backgroundWorker != null)
            {
                if (backgroundWorker.IsBusy)
                {
                    // A refused start raises no callback at all. The caller learns of it only from
                    // this false return value.
                    return false;
                }
            }

            // A null parameter is refused before any worker is created, so ControlCameraWorker can
            // assume p[0] is a usable object.
            if (controlCameraParam == null)
            {
                return false;
            }

            // A new worker is built on every start, and the handlers are attached to that new
            // instance only. The previous instance keeps its own handlers and is no longer
            // referenced through this field.
            backgroundWorker = new BackgroundWorker();
            // Without this flag, CancellationPending on the worker could never become true, and
            // the per-line check in ControlCameraWorker would never stop the read loop.
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(ControlCameraWorker);
            backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(ControlCameraWorkerCompleted);
            // The request parameter and setting travel as a two-element array. ControlCameraWorker
            // reads them back by position (index 0 then 1), so the order here must match.
            backgroundWorker.RunWorkerAsync(new object[]{controlCameraParam, requestSetting});

            // True only means the worker was started. The parsed camera state arrives later
            // through ControlCameraCompleted or OperateDayNightCameraControlCompleted, on the
            // context that BackgroundWorker uses for RunWorkerCompleted.
            return true;
        }


        /// <summary>
        /// Worker スレッドのエントリメソッド。
        /// </summary>
        /// <param name="sender">イベントの発生源。</param>
        /// <param name="args">イベントの状態を含む Status オブジェクト。</param>
        private void ControlCameraWorker(object sender, System.ComponentModel.DoWorkEventArgs args)
        {
            // The array built in StartControlCamera is unpacked here. The "as" casts turn a
            // missing setting into null rather than throwing.
            object[] p = args.Argument as object[];
            ControlCameraParameter param = p[0] as ControlCameraParameter;
            RequestSettings setting = p[1] as RequestSettings;

            // The sender is the worker that raised DoWork. Its CancellationPending flag is polled
            // below to stop early.
            BackgroundWorker w = (BackgroundWorker)sender;
            try
            {
                // The request parameter is used only to build the query string. The values read
                // back go into new objects, so the caller's parameter is not changed by the reply.
                if (Connect(GetCommandString(param), setting == null ? new RequestSettings() : setting))
                {
                    // Two separate accumulators exist because a reply may hold plain camera keys,
                    // "daynight." keys or both. Each one stays null until a line of its kind
                    // appears.
                    ControlCameraParameter controlCameraParam = null;
                    OperateDayNightCameraControlParameter operateDNCCParam = null;
                    string line = string.Empty;
                    // Keys and values in the reply are separated by either "==" or ":=". Both are
                    // tried in one Split call.
                    string[] separator = new string[] { "==", ":=", };
                    // Reading stops at the first empty line. Each non-empty line is treated as one
                    // key/value pair.
                    while ((line = ReadLine()) != string.Empty)
                    {
                        // Cancellation is checked once per line. Setting args.Cancel makes
                        // RunWorkerCompleted report Cancelled, and the break skips the rest of the
                        // reply.
                        if (w.CancellationPending)
                        {
                            args.Cancel = true;
                            break;
                        }

                        // Example: "c.1.pan==1200" splits into "c.1.pan" and "1200". With
                        // RemoveEmptyEntries, a line such as "c.1.pan==" with no value gives only
                        // one element.
                        string[] param2 = line.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                        // Only lines that split into exactly one key and one value are used. Lines
                        // with no separator, an empty side, or a value that itself contains "=="
                        // or ":=" are skipped silently.
                        if (param2.Length == 2)
                        {
                            // Keys that start with "daynight." fill the day/night accumulator.
                            // Every other two-part line goes to the general camera accumulator in
                            // the else branch.
                            if (param2[0].StartsWith("daynight."))
                            {
                                #region daynight
                                // The day/night object is created lazily, so it stays null when
                                // the reply has no "daynight." lines. The result selection after
                                // the loop relies on that.
                                if(operateDNCCParam == null)
                                {
                                    operateDNCCParam = new OperateDayNightCameraControlParameter();
                                }

                                // Example: "daynight.2.exp" splits into "daynight", "2" and "exp",
                                // so ParamNum becomes 2. The second segment must be an integer,
                                // because int.Parse throws otherwise and the whole read fails
                                // through the outer catch.
                                string[] p2s = param2[0].Split('.');
                                if (p2s.Length >= 2)
                                {
                                    operateDNCCParam.ParamNum = int.Parse(p2s[1]);

                                    // A key with exactly two segments, such as "daynight.2",
                                    // carries the command itself rather than a setting, so its
                                    // value is parsed as a CommandList name.
                                    if (p2s.Length == 2)
                                    {
                                        try
                                        {
                                            // Enum.Parse is called with ignoreCase set to true, so
                                            // the command name matches regardless of letter case.
                                            operateDNCCParam.Command = (OperateDayNightCameraControlParameter.CommandList)Enum.Parse(typeof(OperateDayNightCameraControlParameter.CommandList), param2[1], true);
                                        }
                                        catch
                                        {
                                            // An unrecognised command name does not fail the read.
                                            // The command silently falls back to save1.
                                            operateDNCCParam.Command = OperateDayNightCameraControlParameter.CommandList.save1;
                                        }
                                    }
                                }

                                // The setting is chosen by the exact suffix of the key. ".wb" does
                                // not match "x.wb.value" and ".dn" does not match "x.dn.mode", so
                                // the longer keys still reach their own branches further down.
                                if (param2[0].EndsWith(".exp"))
                                {
                                    try
                                    {
                                        // Example: "daynight.1.exp==AUTO" parses as
                                        // ExposureMode.auto because case is ignored. A value that
                                        // is not a member name or number falls back to auto.
                                        operateDNCCParam.Exposure = (ControlCameraParameter.ExposureMode)Enum.Parse(typeof(ControlCameraParameter.ExposureMode), param2[1], true);
                                    }
                                    catch
                                    {
                                        operateDNCCParam.Exposure = ControlCameraParameter.ExposureMode.auto;
                                    }
                                }
                                else if (param2[0].EndsWith(".autoss"))
                                {
                                    // With TryParse a non-numeric value leaves AutoSS unchanged
                                    // instead of aborting the read. The same pattern is used for
                                    // brightness, shutter, iris, gain and the other TryParse
                                    // branches below.
                                    int v;
                                    if (int.TryParse(param2[1], out v))
                                    {
                                        operateDNCCParam.AutoSS = v;
                                    }
                                }
                                else if (param2[0].EndsWith(".brightness"))
                                {
                                    int v;
                                    if (int.TryParse(param2[1], out v))
                                    {
                                        operateDNCCParam.Brightness = v;
                                    }
                                }
                                else if (param2[0].EndsWith(".photometry"))
                                {
                                    try
                                    {
                                        // An unknown photometry name falls back to average rather
                                        // than failing the whole reply.
                                        operateDNCCParam.Photometry = (ControlCameraParameter.PhotometryMode)Enum.Parse(typeof(ControlCameraParameter.PhotometryMode), param2[1], true);
                                    }
                                    catch
                                    {
                                        operateDNCCParam.Photometry = ControlCameraParameter.PhotometryMode.average;
                                    }
                                }
                                else if (param2[0].EndsWith(".shutter"))
                                {
                                    int v;
                                    if (int.TryParse(param2[1], out v))
                                    {
                                        operateDNCCParam.SS = v;
                                    }
                                }
                                else if (param2[0].EndsWith(".iris"))
                                {
                                    int v;
                                    if (int.TryParse(param2[1], out v))
                                    {
                                        operateDNCCParam.Iris = v;
                                    }
                                }
                                else if (param2[0].EndsWith(".gain"))
                                {
                                    int v;
                                    if (int.TryParse(param2[1], out v))
                                    {
                                        operateDNCCParam.Gain = v;
                                    }
                                }
                                else if (param2[0].EndsWith(".dn"))
                                {
                                    try
                                    {
                                        // Both on and off parse through the OnOff enum. Any other
                                        // value falls back to on for this day/night key.
                                        operateDNCCParam.DayNight = (ControlCameraParameter.OnOff)Enum.Parse(typeof(ControlCameraParameter.OnOff), param2[1], true);
                                    }
                                    catch
                                    {
                                        operateDNCCParam.DayNight = ControlCameraParameter.OnOff.on;
                                    }
                                }
                                else if (param2[0].EndsWith(".dn.mode"))
                                {
                                    try
                                    {
                                        // An unparsable change mode falls back to manual.
                                        operateDNCCParam.DayNightChange = (ControlCameraParameter.DayNightChangeMode)Enum.Parse(typeof(ControlCameraParameter.DayNightChangeMode), param2[1], true);
                                    }
                                    catch
                                    {
                                        operateDNCCParam.DayNightChange = ControlCameraParameter.DayNightChangeMode.manual;
                                    }
                                }
                                else if (param2[0].EndsWith(".wb"))
                                {
                                    try
                                    {
                                        operateDNCCParam.WhiteBlance = (ControlCameraParameter.WhiteBalanceMode)Enum.Parse(typeof(ControlCameraParameter.WhiteBalanceMode), param2[1], true);
                                    }
                                    catch
                                    {
                                        operateDNCCParam.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.auto;
                                    }
                                }
                                else if (param2[0].EndsWith(".wb.value"))
                                {
                                    // The white balance value is two gains joined by "-". Example:
                                    // "1200-800" gives an R gain of 1200 and a B gain of 800. Any
                                    // other number of parts leaves both gains unchanged.
                                    string[] tmp = param2[1].Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                                    if (tmp.Length == 2)
                                    {
                                        int v;
                                        // The two gains are parsed independently, so one valid
                                        // half is still stored even when the other half is not
                                        // numeric.
                                        if (int.TryParse(tmp[0], out v))
                                        {
                                            operateDNCCParam.WhiteBlanceRGain = v;
                                        }
                                        if (int.TryParse(tmp[1], out v))
                                        {
                                            operateDNCCParam.WhiteBlanceBGain = v;
                                        }
                                    }
                                }
                                else if (param2[0].EndsWith(".is"))
                                {
                                    try
                                    {
                                        operateDNCCParam.IS = (ControlCameraParameter.ISType)Enum.Parse(typeof(ControlCameraParameter.ISType), param2[1], true);
                                    }
                                    catch
                                    {
                                        operateDNCCParam.IS = ControlCameraParameter.ISType.off;
                                    }
                                }
                                else if (param2[0].EndsWith(".nr"))
                                {
                                    // Unlike the TryParse branches, int.Parse throws on a
                                    // non-numeric value. That aborts the loop, and the exception
                                    // reaches Except unless cancellation is pending. The ".ac" and
                                    // ".saturation" branches behave the same way.
                                    operateDNCCParam.NoiseReduction = int.Parse(param2[1]);
                                }
                                else if (param2[0].EndsWith(".ac"))
                                {
                                    operateDNCCParam.ApertureCompensation = int.Parse(param2[1]);
                                }
                                else if (param2[0].EndsWith(".saturation"))
                                {
                                    operateDNCCParam.Saturation = int.Parse(param2[1]);
                                }
                                else if (param2[0].EndsWith(".shade"))
                                {
                                    try
                                    {
                                        // An unknown shade correction mode falls back to off.
                                        operateDNCCParam.Shade = (ControlCameraParameter.ShadeCorrectionMode)Enum.Parse(typeof(ControlCameraParameter.ShadeCorrectionMode), param2[1], true);
                                    }
                                    catch
                                    {
                                        operateDNCCParam.Shade = ControlCameraParameter.ShadeCorrectionMode.off;
                                    }
                                }
                                else if (param2[0].EndsWith(".shade.param"))
                                {
                                    int v;
                                    if (int.TryParse(param2[1], out v))
                                    {
                                        operateDNCCParam.ShadeParam = v;
                                    }
                                }
                                else if (param2[0].EndsWith(".focus"))
                                {
                                    try
                                    {
                                        // An unknown focus mode falls back to auto.
                                        operateDNCCParam.Focus = (ControlCameraParameter.FocusMode)Enum.Parse(typeof(ControlCameraParameter.FocusMode), param2[1], true);
                                    }
                                    catch
                                    {
                                        operateDNCCParam.Focus = ControlCameraParameter.FocusMode.auto;
                                    }
                                }
                                else if (param2[0].EndsWith(".focus.value"))
                                {
                                    int v;
                                    if (int.TryParse(param2[1], out v))
                                    {
                                        operateDNCCParam.FocusValue = v;
                                    }
                                }
                                else if (param2[0].EndsWith(".zoom"))
                                {
                                    // Day/night zoom, pan and tilt are stored only when numeric.
                                    // Unlike the general branch below, no string fallback is kept
                                    // for them here.
                                    int v;
                                    if (int.TryParse(param2[1], out v))
                                    {
                                        operateDNCCParam.ResultZoom = v;
                                    }
                                }
                                else if (param2[0].EndsWith(".pan"))
                                {
                                    int v;
                                    if (int.TryParse(param2[1], out v))
                                    {
                                        operateDNCCParam.ResultPan = v;
                                    }
                                }
                                else if (param2[0].EndsWith(".tilt"))
                                {
                                    int v;
                                    if (int.TryParse(param2[1], out v))
                                    {
                                        operateDNCCParam.ResultTilt = v;
                                    }
                                }
                                #endregion daynight
                            }
                            else
                            {
                                // Any two-part line outside the day/night prefix creates the
                                // general object, even if its key matches none of the branches
                                // below. Once created, it takes priority as the worker's result.
                                if (controlCameraParam == null)
                                {
                                    controlCameraParam = new ControlCameraParameter();
                                }

                                // The bare key "c" (with no dot) carries the number of the camera
                                // switched to. The value must be an integer, because int.Parse
                                // throws otherwise.
                                if (param2[0].CompareTo("c") == 0)
                                {
                                    controlCameraParam.ChangeCameraNumber = int.Parse(param2[1]);
                                }
                                else if (param2[0].EndsWith(".exp"))
                                {
                                    // Example: "c.1.exp==manual" sets Exposure to manual. An
                                    // unknown name falls back to auto.
                                    try
                                    {
                                        controlCameraParam.Exposure = (ControlCameraParameter.ExposureMode)Enum.Parse(typeof(ControlCameraParameter.ExposureMode), param2[1], true);
                                    }
                                    catch
                                    {
                                        controlCameraParam.Exposure = ControlCameraParameter.ExposureMode.auto;
                                    }
                                }
                                else if (param2[0].EndsWith(".ae.autoss"))
                                {
                                    int v;
                                    if (int.TryParse(param2[1], out v))
                                    {
                                        controlCameraParam.AEAutoSS = v;
                                    }
                                }
                                else if (param2[0].EndsWith(".ae.shutter"))
                                {
                                    int v;
                                    if (int.TryParse(param2[1], out v))
                                    {
                                        controlCameraParam.AESS = v;
                                    }
                                }
                                else if (param2[0].EndsWith(".ae.brightness"))
                                {
                                    int v;
                                    if (int.TryParse(param2[1], out v))
                                    {
                                        controlCameraParam.AEBrightness = v;
                                    }
                                }
                                else if (param2[0].EndsWith(".ae.photometry"))
                                {
                                    try
                                    {
                                        // An unknown AE photometry name falls back to average.
                                        controlCameraParam.AEPhotometry = (ControlCameraParameter.PhotometryMode)Enum.Parse(typeof(ControlCameraParameter.PhotometryMode), param2[1], true);
                                    }
                                    catch
                                    {
                                        controlCameraParam.AEPhotometry = ControlCameraParameter.PhotometryMode.average;
                                    }
                                }
                                else if (param2[0].EndsWith(".me.shutter"))
                                {
                                    int v;
                                    if (int.TryParse(param2[1], out v))
                                    {
                                        controlCameraParam.MESS = v;
                                    }
                                }
                                else if (param2[0].EndsWith(".me.iris"))
                                {
                                    int v;
                                    if (int.TryParse(param2[1], out v))
                                    {
                                        controlCameraParam.MEIris = v;
                                    }
                                }
                                else if (param2[0].EndsWith(".me.gain"))
                                {
                                    int v;
                                    if (int.TryParse(param2[1], out v))
                                    {
                                        controlCameraParam.MEGain = v;
                                    }
                                }
                                else if (param2[0].EndsWith(".wb"))
                                {
                                    try
                                    {
                                        // An unknown white balance mode falls back to auto. The
                                        // ".wb.value" pair is handled separately below.
                                        controlCameraParam.WhiteBlance = (ControlCameraParameter.WhiteBalanceMode)Enum.Parse(typeof(ControlCameraParameter.WhiteBalanceMode), param2[1], true);
                                    }
                                    catch
                                    {
                                        controlCameraParam.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.auto;
                                    }
                                }
                                else if (param2[0].EndsWith(".wb.value"))
                                {
                                    // Same "R-B" format as the day/night branch. Example:
                                    // "c.1.wb.value==500-700" sets the R gain to 500 and the B
                                    // gain to 700.
                                    string[] tmp = param2[1].Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                                    if (tmp.Length == 2)
                                    {
                                        int v;
                                        if (int.TryParse(tmp[0], out v))
                                        {
                                            controlCameraParam.WhiteBlanceRGain = v;
                                        }
                                        if (int.TryParse(tmp[1], out v))
                                        {
                                            controlCameraParam.WhiteBlanceBGain = v;
                                        }
                                    }
                                }
                                else if (param2[0].EndsWith(".shade"))
                                {
                                    try
                                    {
                                        // An unknown shade correction mode falls back to off.
                                        controlCameraParam.Shade = (ControlCameraParameter.ShadeCorrectionMode)Enum.Parse(typeof(ControlCameraParameter.ShadeCorrectionMode), param2[1], true);
                                    }
                                    catch
                                    {
                                        controlCameraParam.Shade = ControlCameraParameter.ShadeCorrectionMode.off;
                                    }
                                }
                                else if (param2[0].EndsWith(".shade.param"))
                                {
                                    int v;
                                    if (int.TryParse(param2[1], out v))
                                    {
                                        controlCameraParam.ShadeParam = v;
                                    }
                                }
                                else if (param2[0].EndsWith(".defog"))
                                {
                                    try
                                    {
                                        // An unknown defog mode falls back to off. The strength
                                        // arrives separately under ".defog.param".
                                        controlCameraParam.Defog = (ControlCameraParameter.DefogMode)Enum.Parse(typeof(ControlCameraParameter.DefogMode), param2[1], true);
                                    }
                                    catch
                                    {
                                        controlCameraParam.Defog = ControlCameraParameter.DefogMode.off;
                                    }
                                }
                                else if (param2[0].EndsWith(".defog.param"))
                                {
                                    int v;
                                    if (int.TryParse(param2[1], out v))
                                    {
                                        controlCameraParam.DefogParam = v;
                                    }
                                }
                                else if (param2[0].EndsWith(".focus"))
                                {
                                    try
                                    {
                                        // An unknown focus mode falls back to auto. A numeric
                                        // focus position arrives under ".focus.value".
                                        controlCameraParam.Focus = (ControlCameraParameter.FocusMode)Enum.Parse(typeof(ControlCameraParameter.FocusMode), param2[1], true);
                                    }
                                    catch
                                    {
                                        controlCameraParam.Focus = ControlCameraParameter.FocusMode.auto;
                                    }
                                }
                                else if (param2[0].EndsWith(".focus.value"))
                                {
                                    int v;
                                    if (int.TryParse(param2[1], out v))
                                    {
                                        controlCameraParam.FocusValue = v;
                                    }
                                }
                                else if (param2[0].EndsWith(".pan"))
                                {
                                    int v;
                                    if (int.TryParse(param2[1], out v))
                                    {
                                        controlCameraParam.ResultPan = v;
                                    }
                                    else
                                    {
                                        controlCameraParam.ResultPanString = param2[1];
                                    }
                                }
                                else if (param2[0].EndsWith(".pan.speed"))
                                {
                                    // TryParse sets v to 0 when it fails, so a non-numeric pan
                                    // speed is stored as 0 rather than left unchanged. The same
                                    // holds for the other speed branches that initialise v to 0.
                                    int v = 0;
                                    int.TryParse(param2[1], out v);
                                    controlCameraParam.PanSpeed = v;
                                }
                                else if (param2[0].EndsWith(".pan.speed.pos"))
                                {
                                    int v = 0;
                                    int.TryParse(param2[1], out v);
                                    controlCameraParam.PanSpeedPosition = v;
                                }
                                else if (param2[0].EndsWith(".pan.speed.ratio.pos"))
                                {
                                    int v = 0;
                                    int.TryParse(param2[1], out v);
                                    controlCameraParam.PanSpeedPositionProportionalToAngle = v;
                                }
                                else if (param2[0].EndsWith(".pan.speed.dir"))
                                {
                                    int v = 0;
                                    int.TryParse(param2[1], out v);
                                    controlCameraParam.PanSpeedDirection = v;
                                }
                                else if (param2[0].EndsWith(".pan.speed.ratio.dir"))
                                {
                                    int v = 0;
                                    int.TryParse(param2[1], out v);
                                    controlCameraParam.PanSpeedDirectionProportionalToAngle = v;
                                }
                                else if (param2[0].EndsWith(".tilt"))
                                {
                                    int v;
                                    if (int.TryParse(param2[1], out v))
                                    {
                                        controlCameraParam.ResultTilt = v;
                                    }
                                    else
                                    {
                                        controlCameraParam.ResultTiltString = param2[1];
                                    }
                                }
                                else if (param2[0].EndsWith(".tilt.speed"))
                                {
                                    // The tilt and zoom speed branches use int.Parse, so a
                                    // non-numeric value throws and ends the read, unlike the pan
                                    // speed branches.
                                    int v = int.Parse(param2[1]);
                                    controlCameraParam.TiltSpeed = v;
                                }
                                else if (param2[0].EndsWith(".tilt.speed.pos"))
                                {
                                    int v = int.Parse(param2[1]);
                                    controlCameraParam.TiltSpeedPosition = v;
                                }
                                else if (param2[0].EndsWith(".tilt.speed.ratio.pos"))
                                {
                                    int v = int.Parse(param2[1]);
                                    controlCameraParam.TiltSpeedPositionProportionalToAngle = v;
                                }
                                else if (param2[0].EndsWith(".tilt.speed.dir"))
                                {
                                    int v = int.Parse(param2[1]);
                                    controlCameraParam.TiltSpeedDirection = v;
                                }
                                else if (param2[0].EndsWith(".tilt.speed.ratio.dir"))
                                {
                                    // Only this tilt speed key uses TryParse. A non-numeric value
                                    // becomes 0 instead of throwing.
                                    int v = 0;
                                    int.TryParse(param2[1], out v);
                                    controlCameraParam.TiltSpeedDirectionProportionalToAngle = v;
                                }
                                else if (param2[0].EndsWith(".zoom"))
                                {
                                    // Zoom follows the same split as pan: integers go to
                                    // ResultZoom and any other text goes to ResultZoomString.
                                    int v;
                                    if (int.TryParse(param2[1], out v))
                                    {
                                        controlCameraParam.ResultZoom = v;
                                    }
                                    else
                                    {
                                        controlCameraParam.ResultZoomString = param2[1];
                                    }
                                }
                                else if (param2[0].EndsWith(".zoom.speed"))
                                {
                                    int v = int.Parse(param2[1]);
                                    controlCameraParam.ZoomSpeed = v;
                                }
                                else if (param2[0].EndsWith(".zoom.speed.pos"))
                                {
                                    int v = int.Parse(param2[1]);
                                    controlCameraParam.ZoomSpeedPosition = v;
                                }
                                else if (param2[0].EndsWith(".zoom.speed.dir"))
                                {
                                    int v = int.Parse(param2[1]);
                                    controlCameraParam.ZoomSpeedDirection = v;
                                }
                                else if (param2[0].EndsWith(".dn"))
                                {
                                    // An unknown day/night value falls back to on.
                                    try
                                    {
                                        controlCameraParam.DayNight = (ControlCameraParameter.OnOff)Enum.Parse(typeof(ControlCameraParameter.OnOff), param2[1], true);
                                    }
                                    catch
                                    {
                                        controlCameraParam.DayNight = ControlCameraParameter.OnOff.on;
                                    }
                                }
                                else if (param2[0].EndsWith(".dn.mode"))
                                {
                                    try
                                    {
                                        // An unknown day/night change mode falls back to manual.
                                        controlCameraParam.DayNightChange = (ControlCameraParameter.DayNightChangeMode)Enum.Parse(typeof(ControlCameraParameter.DayNightChangeMode), param2[1], true);
                                    }
                                    catch
                                    {
                                        controlCameraParam.DayNightChange = ControlCameraParameter.DayNightChangeMode.manual;
                                    }
                                }
                                else if (param2[0].EndsWith(".dn.irlight"))
                                {
                                    try
                                    {
                                        // For the infrared light flag the fallback is off, unlike
                                        // ".dn", which falls back to on.
                                        controlCameraParam.DayNightIRLight = (ControlCameraParameter.OnOff)Enum.Parse(typeof(ControlCameraParameter.OnOff), param2[1], true);
                                    }
                                    catch
                                    {
                                        controlCameraParam.DayNightIRLight = ControlCameraParameter.OnOff.off;
                                    }
                                }
                                else if (param2[0].EndsWith(".irlight.param"))
                                {
                                    // IRLightParam uses int.Parse, so a non-numeric value throws
                                    // and ends the read.
                                    controlCameraParam.IRLightParam = int.Parse(param2[1]);
                                }
                                else if (param2[0].EndsWith(".is"))
                                {
                                    try
                                    {
                                        // An unknown image stabiliser type falls back to off.
                                        controlCameraParam.IS = (ControlCameraParameter.ISType)Enum.Parse(typeof(ControlCameraParameter.ISType), param2[1], true);
                                    }
                                    catch
                                    {
                                        controlCameraParam.IS = ControlCameraParameter.ISType.off;
                                    }
                                }
                                else if (param2[0].EndsWith(".nr"))
                                {
                                    // Noise reduction, aperture compensation and saturation use
                                    // int.Parse, so a non-numeric value throws and ends the read.
                                    controlCameraParam.NoiseReduction = int.Parse(param2[1]);
                                }
                                else if (param2[0].EndsWith(".ac"))
                                {
                                    controlCameraParam.ApertureCompensation = int.Parse(param2[1]);
                                }
                                else if (param2[0].EndsWith(".saturation"))
                                {
                                    controlCameraParam.Saturation = int.Parse(param2[1]);
                                }
                                else if (param2[0].EndsWith(".view.restriction"))
                                {
                                    try
                                    {
                                        // An unknown view restriction value falls back to on.
                                        controlCameraParam.ViewRestriction = (ControlCameraParameter.OnOff)Enum.Parse(typeof(ControlCameraParameter.OnOff), param2[1], true);
                                    }
                                    catch
                                    {
                                        controlCameraParam.ViewRestriction = ControlCameraParameter.OnOff.on;
                                    }
                                }
                                else if (param2[0].StartsWith("o."))
                                {
                                    // Everything after "o." must be an integer, because int.Parse
                                    // throws otherwise. When several "o." lines arrive, the last
                                    // one wins for both number and state.
                                    controlCameraParam.OutputDeviceNumber = int.Parse(param2[0].Remove(0, "o.".Length));
                                    try
                                    {
                                        controlCameraParam.OutputDeviceControl = (ControlCameraParameter.OnOff)Enum.Parse(typeof(ControlCameraParameter.OnOff), param2[1], true);
                                    }
                                    catch
                                    {
                                        controlCameraParam.OutputDeviceControl = ControlCameraParameter.OnOff.on;
                                    }
                                }
                                else if (param2[0].CompareTo("p") == 0)
                                {
                                    controlCameraParam.Preset = int.Parse(param2[1]);
                                }

                                // This runs for every general line after the branch above, whether
                                // or not a branch matched. Once a non-zero camera number has been
                                // taken from the key, later lines leave it alone.
                                if (controlCameraParam.CameraNumber == 0)
                                {
                                    string[] tmpArray = param2[0].Split('.');
                                    // Example: "c.3.zoom==4000" splits into "c", "3" and "zoom",
                                    // so CameraNumber becomes 3. The bare key "c" has only one
                                    // segment and is skipped here. The second segment must be an
                                    // integer, because int.Parse throws otherwise.
                                    if (tmpArray.Length >= 2 && tmpArray[0].CompareTo("c") == 0)
                                    {
                                        controlCameraParam.CameraNumber = int.Parse(tmpArray[1]);
                                    }
                                }
                            }
                        }
                    }

                    // When the reply held both kinds of lines, only the general object is returned
                    // and the day/night values are dropped. When no usable line was read, Result
                    // stays null and neither completion callback fires.
                    if (controlCameraParam != null)
                    {
                        args.Result = controlCameraParam;
                    }
                    else if (operateDNCCParam != null)
                    {
                        args.Result = operateDNCCParam;
                    }
                }
            }
            catch
            {
                // An exception raised after cancellation was requested is reported as a
                // cancellation. Any other exception is rethrown, so BackgroundWorker hands it to
                // ControlCameraWorkerCompleted as args.Error.
                if (w.CancellationPending)
                {
                    args.Cancel = true;
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                // The connection is released on every path out of the worker, including success,
                // cancellation and a rethrown exception.
                Disconnect();
            }
        }

        /// <summary>
        /// Worker スレッドの終了時のエントリメソッド。
        /// </summary>
        /// <param name="sender">イベントの発生源。</param>
        /// <param name="args">イベントの状態を含む Status オブジェクト。</param>
        private void ControlCameraWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            // Cancelled is checked first because reading args.Result on cancelled event args
            // throws. A cancelled run therefore never reaches the result callbacks.
            if (args.Cancelled)
            {
                if (Cancelled != null)
                {
                    Cancelled();
                }
            }
            else if (args.Error != null)
            {
                if (Except != null)
                {
                    Except(args.Error);
                }
            }
            else
            {
                // A null Result or any other type matches neither test, so no completion callback
                // fires.
                if (args.Result is ControlCameraParameter)
                {
                    // The day/night type is tested inside the general check and before the general
                    // callback, so a day/night result goes only to
                    // OperateDayNightCameraControlCompleted.
                    if (args.Result is OperateDayNightCameraControlParameter)
                    {
                        if (OperateDayNightCameraControlCompleted != null)
                        {
                            // The completion fields are plain public delegates rather than events.
                            // Assigning one with "=" replaces any handler set earlier.
                            OperateDayNightCameraControlCompleted((OperateDayNightCameraControlParameter)args.Result);
                        }
                    }
                    else
                    {
                        if (ControlCameraCompleted != null)
                        {
                            ControlCameraCompleted((ControlCameraParameter)args.Result);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 同期でのカメラ操作する命令を実行します。
        /// </summary>
        /// <param name="controlCameraParam">カメラ制御で扱う情報。</param>
        /// <returns>カメラ操作命令を実行できたか</returns>
        public bool DoControlCameraSync(ControlCameraParameter controlCameraParam)
        {
            // Passes a null setting, which the overload below replaces with a fresh
            // RequestSettings.
            return DoControlCameraSync(controlCameraParam, null);
        }

        /// <summary>
        /// 同期でのカメラ操作する命令を実行します。
        /// </summary>
        /// <param name="controlCameraParam">カメラ制御で扱う情報。</param>
        /// <param name="requestSetting">リクエスト毎の設定。(WebSocket使用時のみ)</param>
        /// <returns>カメラ操作命令を実行できたか</returns>
        public bool DoControlCameraSync(ControlCameraParameter controlCameraParam, RequestSettings requestSetting)
        {
            // A null parameter returns false before any connection is made.
            if (controlCameraParam == null)
            {
                return false;
            }

            try
            {
                // The same query string as the asynchronous path is sent, but on the calling
                // thread. No cancellation check or BackgroundWorker is involved.
                if (Connect(GetCommandString(controlCameraParam), requestSetting == null ? new RequestSettings() : requestSetting))
                {
                    // The whole reply is read before Disconnect runs. Its contents are not parsed,
                    // so this path returns no camera state.
                    byte[] line = ReadAll();
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                // Every exception from Connect or ReadAll becomes false. The finally block still
                // calls Disconnect before the method returns.
                return false;
            }
            finally
            {
                Disconnect();
            }
            
            // True means only that the connection succeeded and the reply was read without an
            // exception.
            return true;
        }

        /// <summary>
        /// カメラ操作命令文字列を作成します。
        /// </summary>
        /// <param name="param">カメラ制御で扱う情報。</param>
        /// <returns>カメラ操作命令文字列</returns>
        private string GetCommandString(object param)
        {
            // Every command starts with this fixed WVHTTP control path. Parameters are appended
            // after the "?" with no separator in front of the first one.
            string commandString = "-wvhttp-01-/control.cgi?";
            // Shared with GetCommandStringToAdd by ref. It flips to false after the first
            // parameter, so every later parameter is prefixed with "&".
            bool isFirstParam = true;

            // Any other object type, including null, skips both branches and yields the bare path
            // with no parameters.
            if (param is ControlCameraParameter)
            {
                // The day/night type is tested first so it takes its own branch. That branch sends
                // only the session and a single "daynight.N=command" pair.
                if (param is OperateDayNightCameraControlParameter)
                {
                    OperateDayNightCameraControlParameter operateDNCCParam = (OperateDayNightCameraControlParameter)param;
                    // The session ID is written without a separator because it is always the first
                    // parameter. Clearing isFirstParam makes the next parameter start with "&".
                    if (!string.IsNullOrEmpty(operateDNCCParam.SessionID))
                    {
                        commandString += "s=" + operateDNCCParam.SessionID;
                        isFirstParam = false;
                    }

                    if (operateDNCCParam != null)
                    {
                        // Example: ParamNum 1 with Command save1 gives "daynight.1=save1". With a
                        // session ID present it becomes "s=<id>&daynight.1=save1".
                        commandString += GetCommandStringToAdd("daynight." + operateDNCCParam.ParamNum.ToString() + "=" + operateDNCCParam.Command.ToString(), ref isFirstParam);
                    }
                }
                else
                {
                    ControlCameraParameter controlCameraParam = (ControlCameraParameter)param;
                    // Same session handling as the day/night branch: the ID goes directly after
                    // "?" and the next parameter gets a leading "&".
                    if (!string.IsNullOrEmpty(controlCameraParam.SessionID))
                    {
                        commandString += "s=" + controlCameraParam.SessionID;
                        isFirstParam = false;
                    }

                    // The camera switch is sent only for numbers above zero, so 0 means no switch.
                    if (controlCameraParam.ChangeCameraNumber > 0)
                    {
                        commandString += GetCommandStringToAdd("c=" + controlCameraParam.ChangeCameraNumber.ToString(), ref isFirstParam);
                    }
                    // Priority 0 counts as a value and is sent. Only negative numbers are left
                    // out.
                    if (controlCameraParam.Priority >= 0)
                    {
                        commandString += GetCommandStringToAdd("s.priority=" + controlCameraParam.Priority.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.Exposure != ControlCameraParameter.ExposureMode.none)
                    {
                        commandString += GetCommandStringToAdd("exp=" + controlCameraParam.Exposure.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.AEAutoSS >= 0)
                    {
                        commandString += GetCommandStringToAdd("ae.autoss=" + controlCameraParam.AEAutoSS.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.AESS >= 0)
                    {
                        commandString += GetCommandStringToAdd("ae.shutter=" + controlCameraParam.AESS.ToString(), ref isFirstParam);
                    }
                    // AEBrightness uses int.MinValue as its skip value, so negative brightness
                    // values can still be sent.
                    if (controlCameraParam.AEBrightness != int.MinValue)
                    {
                        commandString += GetCommandStringToAdd("ae.brightness=" + controlCameraParam.AEBrightness.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.AEPhotometry != ControlCameraParameter.PhotometryMode.none)
                    {
                        commandString += GetCommandStringToAdd("ae.photometry=" + controlCameraParam.AEPhotometry.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.MESS >= 0)
                    {
                        commandString += GetCommandStringToAdd("me.shutter=" + controlCameraParam.MESS.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.MEIris >= 0)
                    {
                        commandString += GetCommandStringToAdd("me.iris=" + controlCameraParam.MEIris.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.MEGain >= 0)
                    {
                        commandString += GetCommandStringToAdd("me.gain=" + controlCameraParam.MEGain.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.WhiteBlance != ControlCameraParameter.WhiteBalanceMode.none)
                    {
                        commandString += GetCommandStringToAdd("wb=" + controlCameraParam.WhiteBlance.ToString(), ref isFirstParam);
                    }
                    // White balance gains are sent only as a pair. Example: R 1200 and B 800 give
                    // "wb.value=1200-800". If either gain is negative, neither is sent.
                    if (controlCameraParam.WhiteBlanceRGain >= 0 && controlCameraParam.WhiteBlanceBGain >= 0)
                    {
                        commandString += GetCommandStringToAdd("wb.value=" + string.Format("{0}-{1}", controlCameraParam.WhiteBlanceRGain, controlCameraParam.WhiteBlanceBGain), ref isFirstParam);
                    }
                    if (controlCameraParam.Shade != ControlCameraParameter.ShadeCorrectionMode.none)
                    {
                        commandString += GetCommandStringToAdd("shade=" + controlCameraParam.Shade.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.ShadeParam >= 0)
                    {
                        commandString += GetCommandStringToAdd("shade.param=" + controlCameraParam.ShadeParam.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.Defog != ControlCameraParameter.DefogMode.none)
                    {
                        commandString += GetCommandStringToAdd("defog=" + controlCameraParam.Defog.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.DefogParam >= 0)
                    {
                        commandString += GetCommandStringToAdd("defog.param=" + controlCameraParam.DefogParam.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.Focus != ControlCameraParameter.FocusMode.none)
                    {
                        commandString += GetCommandStringToAdd("focus=" + controlCameraParam.Focus.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.FocusValue >= 0)
                    {
                        commandString += GetCommandStringToAdd("focus.value=" + controlCameraParam.FocusValue.ToString(), ref isFirstParam);
                    }
                    // Pan, tilt and zoom are strings inserted verbatim, with no escaping, so they
                    // must already be in the form the camera accepts.
                    if (!string.IsNullOrEmpty(controlCameraParam.Pan))
                    {
                        // A positive WNumber prefixes the key. Example: WNumber 2 and Pan "1000"
                        // give "w.2.pan=1000", and WNumber 0 gives "pan=1000". Only pan, tilt and
                        // zoom get this prefix.
                        commandString += GetCommandStringToAdd((controlCameraParam.WNumber > 0 ? "w." + controlCameraParam.WNumber.ToString() + "." : string.Empty) + "pan=" + controlCameraParam.Pan, ref isFirstParam);
                    }
                    // "> -1" is equivalent to ">= 0" for integers, so a speed of 0 is sent. The
                    // same holds for the other speed fields below.
                    if (controlCameraParam.PanSpeed > -1)
                    {
                        commandString += GetCommandStringToAdd("pan.speed=" + controlCameraParam.PanSpeed.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.PanSpeedPosition > -1)
                    {
                        commandString += GetCommandStringToAdd("pan.speed.pos=" + controlCameraParam.PanSpeedPosition.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.PanSpeedPositionProportionalToAngle > -1)
                    {
                        commandString += GetCommandStringToAdd("pan.speed.ratio.pos=" + controlCameraParam.PanSpeedPositionProportionalToAngle.ToString(), ref isFirstParam);
                    }
                    // The speed mode is sent by its enum name. Example: a mode member named x
                    // gives "pan.speed.mode.pos=x".
                    if (controlCameraParam.PanSpeedModePosition != ControlCameraParameter.PanTiltSpeedMode.none)
                    {
                        commandString += GetCommandStringToAdd("pan.speed.mode.pos=" + controlCameraParam.PanSpeedModePosition.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.PanSpeedDirection > -1)
                    {
                        commandString += GetCommandStringToAdd("pan.speed.dir=" + controlCameraParam.PanSpeedDirection.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.PanSpeedDirectionProportionalToAngle > -1)
                    {
                        commandString += GetCommandStringToAdd("pan.speed.ratio.dir=" + controlCameraParam.PanSpeedDirectionProportionalToAngle.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.PanSpeedModeDirection != ControlCameraParameter.PanTiltSpeedMode.none)
                    {
                        commandString += GetCommandStringToAdd("pan.speed.mode.dir=" + controlCameraParam.PanSpeedModeDirection.ToString(), ref isFirstParam);
                    }
                    if (!string.IsNullOrEmpty(controlCameraParam.Tilt))
                    {
                        commandString += GetCommandStringToAdd((controlCameraParam.WNumber > 0 ? "w." + controlCameraParam.WNumber.ToString() + "." : string.Empty) + "tilt=" + controlCameraParam.Tilt, ref isFirstParam);
                    }
                    if (controlCameraParam.TiltSpeed > -1)
                    {
                        commandString += GetCommandStringToAdd("tilt.speed=" + controlCameraParam.TiltSpeed.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.TiltSpeedPosition > -1)
                    {
                        commandString += GetCommandStringToAdd("tilt.speed.pos=" + controlCameraParam.TiltSpeedPosition.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.TiltSpeedPositionProportionalToAngle > -1)
                    {
                        commandString += GetCommandStringToAdd("tilt.speed.ratio.pos=" + controlCameraParam.TiltSpeedPositionProportionalToAngle.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.TiltSpeedModePosition != ControlCameraParameter.PanTiltSpeedMode.none)
                    {
                        commandString += GetCommandStringToAdd("tilt.speed.mode.pos=" + controlCameraParam.TiltSpeedModePosition.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.TiltSpeedDirection > -1)
                    {
                        commandString += GetCommandStringToAdd("tilt.speed.dir=" + controlCameraParam.TiltSpeedDirection.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.TiltSpeedDirectionProportionalToAngle > -1)
                    {
                        commandString += GetCommandStringToAdd("tilt.speed.ratio.dir=" + controlCameraParam.TiltSpeedDirectionProportionalToAngle.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.TiltSpeedModeDirection != ControlCameraParameter.PanTiltSpeedMode.none)
                    {
                        commandString += GetCommandStringToAdd("tilt.speed.mode.dir=" + controlCameraParam.TiltSpeedModeDirection.ToString(), ref isFirstParam);
                    }
                    // Example, with every other field at its skip value: no session, Pan "1000"
                    // and Zoom "500" give "-wvhttp-01-/control.cgi?pan=1000&zoom=500".
                    if (!string.IsNullOrEmpty(controlCameraParam.Zoom))
                    {
                        commandString += GetCommandStringToAdd((controlCameraParam.WNumber > 0 ? "w." + controlCameraParam.WNumber.ToString() + "." : string.Empty) + "zoom=" + controlCameraParam.Zoom, ref isFirstParam);
                    }
                    if (controlCameraParam.ZoomSpeed > -1)
                    {
                        commandString += GetCommandStringToAdd("zoom.speed=" + controlCameraParam.ZoomSpeed.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.ZoomSpeedPosition > -1)
                    {
                        commandString += GetCommandStringToAdd("zoom.speed.pos=" + controlCameraParam.ZoomSpeedPosition.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.ZoomSpeedDirection > -1)
                    {
                        commandString += GetCommandStringToAdd("zoom.speed.dir=" + controlCameraParam.ZoomSpeedDirection.ToString(), ref isFirstParam);
                    }
                    // Enum values are sent by their member names through ToString. The reply
                    // parser above reads them back with a case-insensitive Enum.Parse.
                    if (controlCameraParam.DayNight != ControlCameraParameter.OnOff.none)
                    {
                        commandString += GetCommandStringToAdd("dn=" + controlCameraParam.DayNight.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.DayNightChange != ControlCameraParameter.DayNightChangeMode.none)
                    {
                        commandString += GetCommandStringToAdd("dn.mode=" + controlCameraParam.DayNightChange.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.DayNightIRLight != ControlCameraParameter.OnOff.none)
                    {
                        commandString += GetCommandStringToAdd("dn.irlight=" + controlCameraParam.DayNightIRLight.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.IRLightParam > -1)
                    {
                        commandString += GetCommandStringToAdd("irlight.param=" + controlCameraParam.IRLightParam.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.IS != ControlCameraParameter.ISType.none)
                    {
                        commandString += GetCommandStringToAdd("is=" + controlCameraParam.IS.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.NoiseReduction > -1)
                    {
                        commandString += GetCommandStringToAdd("nr=" + controlCameraParam.NoiseReduction.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.ApertureCompensation > -1)
                    {
                        commandString += GetCommandStringToAdd("ac=" + controlCameraParam.ApertureCompensation.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.Saturation > -1)
                    {
                        commandString += GetCommandStringToAdd("saturation=" + controlCameraParam.Saturation.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.ViewRestriction != ControlCameraParameter.OnOff.none)
                    {
                        commandString += GetCommandStringToAdd("view.restriction=" + controlCameraParam.ViewRestriction.ToString(), ref isFirstParam);
                    }
                    // An output device command needs both a state other than none and a device
                    // number above zero. Example: device 2 with off gives "o.2=off".
                    if (controlCameraParam.OutputDeviceControl != ControlCameraParameter.OnOff.none && controlCameraParam.OutputDeviceNumber > 0)
                    {
                        commandString += GetCommandStringToAdd(string.Format("o.{0}={1}", controlCameraParam.OutputDeviceNumber, controlCameraParam.OutputDeviceControl.ToString()), ref isFirstParam);
                    }
                    // r.meta and r.restart are sent only for values above zero, so 0 leaves them
                    // out, unlike the fields that use -1 as their skip value.
                    if (controlCameraParam.RMeta > 0)
                    {
                        commandString += GetCommandStringToAdd("r.meta=" + controlCameraParam.RMeta.ToString(), ref isFirstParam);
                    }
                    if (controlCameraParam.RRestart > 0)
                    {
                        commandString += GetCommandStringToAdd("r.restart=" + controlCameraParam.RRestart.ToString(), ref isFirstParam);
                    }
                    // The preset number comes last in the query. Preset 0 is sent, and only
                    // negative values are left out.
                    if (controlCameraParam.Preset > -1)
                    {
                        commandString += GetCommandStringToAdd("p=" + controlCameraParam.Preset.ToString(), ref isFirstParam);
                    }
                }
            }

            // The string is returned as built, with no trailing separator. Connect receives it
            // unchanged.
            return commandString;
        }

        /// <summary>
        /// カメラ操作命令文字列にパラメータを追加します。
        /// </summary>
        /// <param name="parameter">結合するパラメータ</param>
        /// <param name="isFirstParam">追加するのが最初のパラメータか。</param>
        /// <returns>追加するパラメータ文字列</returns>
        private string GetCommandStringToAdd(string parameter, ref bool isFirstParam)
        {
            // Example: the first call with isFirstParam true returns "pan=1000" and sets the flag
            // to false. The next call then returns "&zoom=500".
            string addString = string.Empty;
            if (!isFirstParam)
            {
                addString += "&";
            }
            // The flag is cleared on every call, not just the first, so from the first parameter
            // on, every caller sees false.
            isFirstParam = false;
            return addString += parameter;
        }
   }
}
