/*
 * Turns a numeric hardware ID and a firmware version string into a configured camera object, and
 * answers two related lookups about camera models. CreateCameraInstance casts the ID to the
 * private FactoryModelName enumeration and picks a CameraBase series subclass, a CamType code and
 * a CameraUsedTools mask. It then records the ID and firmware in the object's CamData and builds
 * its AdminDataDictionary. DistributeProtocol maps the same enumeration, plus the firmware string
 * for one series, to the boolean its doc comment calls the general-command type.
 * GetHwidFromModelName works the other way, matching a model-name prefix and returning a hex ID
 * string. The class keeps no state, so the methods can be called in any order.
 */
namespace Selnevel.CameraMgrProc.Camera
{
    using System;

    using CameraBase = Selnevel.CameraMgrProc.Camera.Base.CameraBase;
    using AdminDataDictionary = Selnevel.CameraMgrProc.Camera.Data.AdminDataDictionary;

    /// <summary>
    /// 対象カメラ追加クラス
    /// </summary>
    public class CameraFactory
    {

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CameraFactory()
        {
        }

        /// <summary>
        /// ハードウェアID毎にクラスインスタンス生成 
        /// </summary>
        /// <param name="hwid">ハードウェアID 0x01等</param>
        /// <param name="firmVer">ファームウェアバージョン 1.0.0等</param>
        /// <returns></returns>
        public CameraBase CreateCameraInstance(int hwid, string firmVer)
        {
            // ハードウェアIDをカメラモデル名に変更
            FactoryModelName modelName = (FactoryModelName)hwid;
            // Stays null when the ID matches no case label, for example 61 or 65, which fall in
            // gaps of FactoryModelName; the method then returns null without touching CamData.
            CameraBase camera = null;

            // Each group of stacked labels picks one series subclass, a CamType code and a tool
            // mask, and labels stacked without a break share those settings. Example: hwid 37
            // casts to HWID_25, lands in the HWID_25/HWID_29 group, and yields an HWID_25_Series
            // with CamType 3 and Basic|ForPTZ|Preset|Record. There is no default branch, so any
            // unlisted value leaves camera null.
            switch (modelName)
            {
                // VBM-40(00D)
                case FactoryModelName.VBM40:
                    // VBM40 (13, which is 0x0D) is the only ID served by HWID_0D_Series with the
                    // pan-tilt tools; the other HWID_0D_Series models below get fixed-orientation
                    // settings instead.
                    camera = new HWID_0D_Series();
                    // CamType is a small integer code whose meaning per value is given only by the
                    // trailing comments: 1 is noted as fixed 180-degree rotation, 0 and 6 as fixed
                    // 270, 2 as fixed 90, and 3 as 0 degrees mirrored left-right as the initial
                    // value.
                    camera.CamType = 1;    //180度回転固定
                    // CameraUsedTools members are combined with bitwise OR into a single value, so
                    // the set of enabled tools for a model is exactly the members listed in this
                    // expression.
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic | CameraBase.CameraUsedTools.ForPTZ
                            | CameraBase.CameraUsedTools.Preset;
                    break;
                // VBM-400(011)
                case FactoryModelName.VBM400:
                    // VBM400 (17, 0x11) gets the same CamType and tool mask as VBM40; only the
                    // series subclass differs, HWID_11_Series instead of HWID_0D_Series.
                    camera = new HWID_11_Series();
                    camera.CamType = 1;    //180度回転固定
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic | CameraBase.CameraUsedTools.ForPTZ
                            | CameraBase.CameraUsedTools.Preset;
                    break;
                // --- 旧プロトコル非対応 start ---
                // VBM-600VE(00E)
                case FactoryModelName.VBM600VE:
                // VBM-600D(00F)
                case FactoryModelName.VBM600D:
                // VBM-700(010)
                case FactoryModelName.VBM700:
                    // VBM600VE, VBM600D and VBM700 share this branch: the same subclass as VBM40,
                    // but CamType 0 and a mask of Basic and Angle, with no ForPTZ or Preset. The
                    // surrounding marker comments label this block as not supporting the old
                    // protocol.
                    camera = new HWID_0D_Series();
                    camera.CamType = 0;    //270度回転固定
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic | CameraBase.CameraUsedTools.Angle;
                    break;
                // VBM-6000VE(012)
                case FactoryModelName.VBM6000VE:
                // VBM-6000D(013)
                case FactoryModelName.VBM6000D:
                // VBM-7000(014)
                case FactoryModelName.VBM7000:
                    // Counterpart of the previous group for IDs 18 to 20 (0x12 to 0x14), switched
                    // to HWID_11_Series; CamType and tools are identical.
                    camera = new HWID_11_Series();                    
                    camera.CamType = 0;    //270度回転固定
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic | CameraBase.CameraUsedTools.Angle;
                    break;
                // --- 旧プロトコル非対応 end ---
                // VB-H41(015)
                case FactoryModelName.VBH41:
                    // VBH41 (21, 0x15) adds Record to the pan-tilt set, the first branch in the
                    // switch to include that flag.
                    camera = new HWID_15_Series();
                    camera.CamType = 1;    //180度回転固定
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic | CameraBase.CameraUsedTools.ForPTZ
                        | CameraBase.CameraUsedTools.Preset | CameraBase.CameraUsedTools.Record;
                    break;
                // VBH410 (25, 0x19) has its own label but the same subclass, CamType and mask as
                // VBH41; changing one of these two branches does not change the other.
                case FactoryModelName.VBH410:
                    camera = new HWID_15_Series();
                    camera.CamType = 1;    //180度回転固定
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic | CameraBase.CameraUsedTools.ForPTZ
                        | CameraBase.CameraUsedTools.Preset | CameraBase.CameraUsedTools.Record;
                    break;
                // --- 旧プロトコル非対応 start ---
                // VB-H610VE(016)
                case FactoryModelName.VBH610VE:
                    // VBH610VE has a branch of its own, yet its settings match the group below:
                    // PresetFix takes the place of Preset, ForPTZ is absent, and Record and Angle
                    // are added.
                    camera = new HWID_15_Series();
                    camera.CamType = 0;    //270度回転固定
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic | CameraBase.CameraUsedTools.PresetFix
                        | CameraBase.CameraUsedTools.Record | CameraBase.CameraUsedTools.Angle;
                    break;
                // VB-H610D(017)
                case FactoryModelName.VBH610D:
                // VB-H710(018)
                case FactoryModelName.VBH710:
                // VB-H6100VE(01A)
                case FactoryModelName.VBH6100VE:
                // VB-H6100D(01B)
                case FactoryModelName.VBH6100D:
                // VB-H7100(01C)
                case FactoryModelName.VBH7100:
                    // Five IDs, 23, 24, 26, 27 and 28, share the HWID_15_Series fixed-camera
                    // settings; 25 sits between them numerically but is VBH410, handled with the
                    // pan-tilt models above.
                    camera = new HWID_15_Series();
                    camera.CamType = 0;    //270度回転固定
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic | CameraBase.CameraUsedTools.PresetFix
                        | CameraBase.CameraUsedTools.Record | CameraBase.CameraUsedTools.Angle;
                    break;
                // --- 旧プロトコル非対応 end ---
                // VBS-30(01D)
                case FactoryModelName.VBS30:
                // VBS-300(021)
                case FactoryModelName.VBS300:
                    // VBS30 (29) and VBS300 (33) start mirrored (CamType 3) with the full pan-tilt
                    // and recording set, served by HWID_1D_Series.
                    camera = new HWID_1D_Series();
                    camera.CamType = 3;    //0度回転　左右反転(初期値)
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic | CameraBase.CameraUsedTools.ForPTZ
                        | CameraBase.CameraUsedTools.Preset | CameraBase.CameraUsedTools.Record;
                    break;
                // VBS-31(01E)
                case FactoryModelName.VBS31:
                // VBS-310(022)
                case FactoryModelName.VBS310:
                    // VBS31 and VBS310 differ from VBS30 and VBS300 only in CamType, 1 instead of
                    // 3.
                    camera = new HWID_1D_Series();
                    camera.CamType = 1;    //180度回転固定
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic | CameraBase.CameraUsedTools.ForPTZ
                        | CameraBase.CameraUsedTools.Preset | CameraBase.CameraUsedTools.Record;
                    break;
                // --- 旧プロトコル非対応 start ---
                // VBS-800(01F)
                case FactoryModelName.VBS800:
                // VBS-900(020)
                case FactoryModelName.VBS900:
                // HWID_3F
                case FactoryModelName.HWID_3F:
                // VBS-8000(023)
                case FactoryModelName.VBS8000:
                // VBS-9000(024)
                case FactoryModelName.VBS9000:
                case FactoryModelName.HWID_40:
                    // Six IDs share this branch, including HWID_3F (63) and HWID_40 (64), which
                    // carry no model name in the enum. The mask has Preset and Record but neither
                    // ForPTZ nor Angle.
                    camera = new HWID_1D_Series();
                    camera.CamType = 0;    //270度回転固定
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic
                            | CameraBase.CameraUsedTools.Preset | CameraBase.CameraUsedTools.Record;
                    break;
                // --- 旧プロトコル非対応 end ---
                // HWID_25
                case FactoryModelName.HWID_25:
                // HWID_29
                case FactoryModelName.HWID_29:
                    // HWID_25 (37) and HWID_29 (41) open the HWID_25_Series branches as mirrored
                    // pan-tilt cameras; HWID_35 and HWID_39 further down receive identical
                    // settings.
                    camera = new HWID_25_Series();
                    camera.CamType = 3;    //0度回転　左右反転(初期値)
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic | CameraBase.CameraUsedTools.ForPTZ
                        | CameraBase.CameraUsedTools.Preset | CameraBase.CameraUsedTools.Record;
                    break;
                // HWID_26
                case FactoryModelName.HWID_26:
                // HWID_27
                case FactoryModelName.HWID_27:
                // HWID_2A
                case FactoryModelName.HWID_2A:
                // HWID_2B
                case FactoryModelName.HWID_2B:
                    // Fixed variant with CamType 6, which the trailing comment also describes as
                    // 270 degrees, the same wording used for code 0 in the older series. Preset,
                    // Record and Angle are on and ForPTZ is off; HWID_36, 37, 3A and 3B below
                    // repeat these settings.
                    camera = new HWID_25_Series();
                    camera.CamType = 6;    //270度回転固定
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic
                            | CameraBase.CameraUsedTools.Preset | CameraBase.CameraUsedTools.Record | CameraBase.CameraUsedTools.Angle;
                    break;
                // HWID_28
                case FactoryModelName.HWID_28:
                // HWID_2C
                case FactoryModelName.HWID_2C:
                    // Same tool mask as the CamType 6 group above but with CamType 2; HWID_38 and
                    // HWID_3C below repeat it.
                    camera = new HWID_25_Series();
                    camera.CamType = 2;    //90度回転固定
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic
                            | CameraBase.CameraUsedTools.Preset | CameraBase.CameraUsedTools.Record | CameraBase.CameraUsedTools.Angle;
                    break;
                // HWID_2D
                case FactoryModelName.HWID_2D:
                // HWID_2E
                case FactoryModelName.HWID_2E:
                // HWID_2F
                case FactoryModelName.HWID_2F:
                // HWID_30
                case FactoryModelName.HWID_30:
                // HWID_4D
                case FactoryModelName.HWID_4D:
                // HWID_4E
                case FactoryModelName.HWID_4E:
                    // Six IDs served by HWID_2D_Series as mirrored pan-tilt cameras; unlike the
                    // HWID_25_Series pan-tilt branch, Preset is absent from the mask.
                    camera = new HWID_2D_Series();
                    camera.CamType = 3;    //0度回転　左右反転(初期値)
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic | CameraBase.CameraUsedTools.ForPTZ | CameraBase.CameraUsedTools.Record;
                    break;
                // HWID_31
                case FactoryModelName.HWID_31:
                // HWID_32
                case FactoryModelName.HWID_32:
                // HWID_33
                case FactoryModelName.HWID_33:
                // HWID_34
                case FactoryModelName.HWID_34:
                // HWID_47
                case FactoryModelName.HWID_47:
                // HWID_48
                case FactoryModelName.HWID_48:
                // HWID_49
                case FactoryModelName.HWID_49:
                // HWID_4A
                case FactoryModelName.HWID_4A:
                    // Eight IDs, 0x31 to 0x34 and 0x47 to 0x4A, get CamType 2 with Basic, Record
                    // and Angle; unlike the HWID_25_Series CamType 2 branch there is no Preset.
                    camera = new HWID_2D_Series();
                    camera.CamType = 2;    //90度回転全固定
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic | CameraBase.CameraUsedTools.Record
                                        | CameraBase.CameraUsedTools.Angle;
                    break;
                // HWID_35
                case FactoryModelName.HWID_35:
                // HWID_39
                case FactoryModelName.HWID_39:
                    // Identical in every setting to the HWID_25/HWID_29 branch, under separate
                    // labels for 0x35 and 0x39.
                    camera = new HWID_25_Series();
                    camera.CamType = 3;    //0度回転　左右反転(初期値)
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic | CameraBase.CameraUsedTools.ForPTZ
                        | CameraBase.CameraUsedTools.Preset | CameraBase.CameraUsedTools.Record;
                    break;
                // HWID_36
                case FactoryModelName.HWID_36:
                // HWID_37
                case FactoryModelName.HWID_37:
                // HWID_3A
                case FactoryModelName.HWID_3A:
                // HWID_3B
                case FactoryModelName.HWID_3B:
                    // Repeats the HWID_26 group settings for four more IDs: 0x36, 0x37, 0x3A and
                    // 0x3B.
                    camera = new HWID_25_Series();
                    camera.CamType = 6;    //270度回転固定
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic
                            | CameraBase.CameraUsedTools.Preset | CameraBase.CameraUsedTools.Record | CameraBase.CameraUsedTools.Angle;
                    break;
                // HWID_38
                case FactoryModelName.HWID_38:
                // HWID_3C
                case FactoryModelName.HWID_3C:
                    // Repeats the HWID_28/HWID_2C settings for 0x38 and 0x3C.
                    camera = new HWID_25_Series();
                    camera.CamType = 2;    //90度回転固定
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic
                            | CameraBase.CameraUsedTools.Preset | CameraBase.CameraUsedTools.Record | CameraBase.CameraUsedTools.Angle;
                    break;
                // HWID_45
                case FactoryModelName.HWID_45:
                // HWID_46
                case FactoryModelName.HWID_46:
                // HWID_4B
                case FactoryModelName.HWID_4B:
                // HWID_4C
                case FactoryModelName.HWID_4C:
                    // Like the HWID_31 group but without Angle: the mask is only Basic and Record.
                    camera = new HWID_2D_Series();
                    camera.CamType = 2;    //90度回転全固定
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic
                                        | CameraBase.CameraUsedTools.Record;
                    break;
                // HWID_57
                case FactoryModelName.HWID_57:
                // HWID_58
                case FactoryModelName.HWID_58:
                    // First HWID_4F_Series branch and the first branch to add DownLogOnly; every
                    // branch after it in the switch includes that flag too.
                    camera = new HWID_4F_Series();
                    camera.CamType = 3;    //0度回転　左右反転(初期値)
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic | CameraBase.CameraUsedTools.ForPTZ
                        | CameraBase.CameraUsedTools.Preset | CameraBase.CameraUsedTools.Record | CameraBase.CameraUsedTools.DownLogOnly;
                    break;
                // HWID_4F
                case FactoryModelName.HWID_4F:
                // HWID_50
                case FactoryModelName.HWID_50:
                // HWID_51
                case FactoryModelName.HWID_51:
                // HWID_52
                case FactoryModelName.HWID_52:
                // HWID_59
                case FactoryModelName.HWID_59:
                // HWID_5A
                case FactoryModelName.HWID_5A:
                // HWID_5B
                case FactoryModelName.HWID_5B:
                // HWID_5C
                case FactoryModelName.HWID_5C:
                    // Eight IDs, 0x4F to 0x52 and 0x59 to 0x5C, share CamType 6 without ForPTZ or
                    // Angle; 0x53 to 0x56 sit between them numerically but get the next branch.
                    camera = new HWID_4F_Series();
                    camera.CamType = 6;    //270度回転固定
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic
                                        | CameraBase.CameraUsedTools.Preset | CameraBase.CameraUsedTools.Record | CameraBase.CameraUsedTools.DownLogOnly;
                    break;
                // HWID_53
                case FactoryModelName.HWID_53:
                // HWID_54
                case FactoryModelName.HWID_54:
                // HWID_55
                case FactoryModelName.HWID_55:
                // HWID_56
                case FactoryModelName.HWID_56:
                    // Same as the previous group plus ViewRestrictFix; this flag appears only here
                    // and in the HWID_61/HWID_62 branch.
                    camera = new HWID_4F_Series();
                    camera.CamType = 6;    //270度回転固定
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic
                                        | CameraBase.CameraUsedTools.Preset | CameraBase.CameraUsedTools.Record
                                        | CameraBase.CameraUsedTools.DownLogOnly
                                        | CameraBase.CameraUsedTools.ViewRestrictFix;
                    break;
                // HWID_5D
                case FactoryModelName.HWID_5D:
                // HWID_5E
                case FactoryModelName.HWID_5E:
                    // HWID_5D_Series pan-tilt branch; here CamType 6 comes with ForPTZ, while
                    // every other CamType 6 branch leaves ForPTZ out.
                    camera = new HWID_5D_Series();
                    camera.CamType = 6;    //270度回転固定
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic | CameraBase.CameraUsedTools.ForPTZ
                        | CameraBase.CameraUsedTools.Preset | CameraBase.CameraUsedTools.Record | CameraBase.CameraUsedTools.DownLogOnly;
                    break;
                // HWID_5F
                case FactoryModelName.HWID_5F:
                // HWID_60
                case FactoryModelName.HWID_60:
                    // CamType 3 without ForPTZ; every other CamType 3 branch in the switch
                    // includes ForPTZ.
                    camera = new HWID_5D_Series();
                    camera.CamType = 3;    //0度回転　左右反転(初期値)
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic
                                        | CameraBase.CameraUsedTools.Preset | CameraBase.CameraUsedTools.Record | CameraBase.CameraUsedTools.DownLogOnly;
                    break;
                // HWID_61
                case FactoryModelName.HWID_61:
                // HWID_62
                case FactoryModelName.HWID_62:
                    // CamType 2 with ViewRestrictFix, the second and last branch to set that flag.
                    camera = new HWID_5D_Series();
                    camera.CamType = 2;    //90度回転固定
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic
                                        | CameraBase.CameraUsedTools.Preset | CameraBase.CameraUsedTools.Record
                                        | CameraBase.CameraUsedTools.DownLogOnly
                                        | CameraBase.CameraUsedTools.ViewRestrictFix;
                    break;
                // HWID_63
                case FactoryModelName.HWID_63:
                // HWID_64
                case FactoryModelName.HWID_64:
                    // HWID_63_Series fixed variant with CamType 2, carrying neither Angle nor
                    // ViewRestrictFix.
                    camera = new HWID_63_Series();
                    camera.CamType = 2;    //90度回転固定
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic
                                        | CameraBase.CameraUsedTools.Preset | CameraBase.CameraUsedTools.Record
                                        | CameraBase.CameraUsedTools.DownLogOnly;
                    break;
                // HWID_65
                case FactoryModelName.HWID_65:
                // HWID_66
                case FactoryModelName.HWID_66:
                // HWID_67
                case FactoryModelName.HWID_67:
                // HWID_68
                case FactoryModelName.HWID_68:
                // HWID_69
                case FactoryModelName.HWID_69:
                // HWID_6A
                case FactoryModelName.HWID_6A:
                    // Six IDs, 0x65 to 0x6A, get the mirrored pan-tilt set with DownLogOnly.
                    camera = new HWID_63_Series();
                    camera.CamType = 3;    //0度回転　左右反転(初期値)
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic | CameraBase.CameraUsedTools.ForPTZ
                        | CameraBase.CameraUsedTools.Preset | CameraBase.CameraUsedTools.Record | CameraBase.CameraUsedTools.DownLogOnly;
                    break;
                // HWID_6B
                case FactoryModelName.HWID_6B:
                // HWID_6C
                case FactoryModelName.HWID_6C:
                // HWID_6D
                case FactoryModelName.HWID_6D:
                // HWID_6E
                case FactoryModelName.HWID_6E:
                    // Fixed CamType 6 variant that, unlike the other HWID_63_Series branches,
                    // includes Angle.
                    camera = new HWID_63_Series();
                    camera.CamType = 6;    //270度回転固定
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic
                                        | CameraBase.CameraUsedTools.Preset | CameraBase.CameraUsedTools.Record | CameraBase.CameraUsedTools.Angle
                                        | CameraBase.CameraUsedTools.DownLogOnly;
                    break;
                // --- 旧プロトコル非対応 start ---
                // HWID_6F
                case FactoryModelName.HWID_6F:
                // HWID_70
                case FactoryModelName.HWID_70:
                    // HWID_6F and HWID_70 are the only IDs given DisableDetailSetting. Neither has
                    // a label in DistributeProtocol, so that method returns its initial false for
                    // them.
                    camera = new HWID_6F_Series();
                    camera.CamType = 2;    //90度回転固定
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic
                                        | CameraBase.CameraUsedTools.Preset | CameraBase.CameraUsedTools.Record | CameraBase.CameraUsedTools.DownLogOnly
                                        | CameraBase.CameraUsedTools.DisableDetailSetting;
                    break;
                // --- 旧プロトコル非対応 end ---
                // HWID_75
                case FactoryModelName.HWID_75:
                // HWID_76
                case FactoryModelName.HWID_76:
                // HWID_7F
                case FactoryModelName.HWID_7F:
                // HWID_80
                case FactoryModelName.HWID_80:
                    // HWID_75_Series mirrored pan-tilt branch for 0x75, 0x76, 0x7F and 0x80; the
                    // IDs are not contiguous, since 0x77 to 0x7E are handled in other branches.
                    camera = new HWID_75_Series();
                    camera.CamType = 3;    //0度回転　左右反転(初期値)
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic | CameraBase.CameraUsedTools.ForPTZ
                        | CameraBase.CameraUsedTools.Preset | CameraBase.CameraUsedTools.Record | CameraBase.CameraUsedTools.DownLogOnly;
                    break;
                // HWID_77
                case FactoryModelName.HWID_77:
                // HWID_78
                case FactoryModelName.HWID_78:
                // HWID_81
                case FactoryModelName.HWID_81:
                // HWID_82
                case FactoryModelName.HWID_82:
                    // Fixed CamType 2 variant of HWID_75_Series for 0x77, 0x78, 0x81 and 0x82.
                    camera = new HWID_75_Series();
                    camera.CamType = 2;    //90度回転固定
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic
                                        | CameraBase.CameraUsedTools.Preset | CameraBase.CameraUsedTools.Record | CameraBase.CameraUsedTools.DownLogOnly;
                    break;
                // HWID_79
                case FactoryModelName.HWID_79:
                // HWID_83
                case FactoryModelName.HWID_83:
                    // HWID_79_Series takes three branches that differ in CamType: 3 here, 1 for
                    // 0x7A and 0x84, and 0 for the eight fixed IDs.
                    camera = new HWID_79_Series();
                    camera.CamType = 3;    //0度回転　左右反転(初期値)
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic | CameraBase.CameraUsedTools.ForPTZ
                        | CameraBase.CameraUsedTools.Preset | CameraBase.CameraUsedTools.Record| CameraBase.CameraUsedTools.DownLogOnly;
                    break;
                // HWID_7A
                case FactoryModelName.HWID_7A:
                // HWID_84
                case FactoryModelName.HWID_84:
                    // Same mask as the previous branch; only CamType changes, to 1.
                    camera = new HWID_79_Series();
                    camera.CamType = 1;    //180度回転固定
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic | CameraBase.CameraUsedTools.ForPTZ
                        | CameraBase.CameraUsedTools.Preset | CameraBase.CameraUsedTools.Record | CameraBase.CameraUsedTools.DownLogOnly;
                    break;
                // HWID_7B
                case FactoryModelName.HWID_7B:
                // HWID_7C
                case FactoryModelName.HWID_7C:
                // HWID_7D
                case FactoryModelName.HWID_7D:
                // HWID_7E
                case FactoryModelName.HWID_7E:
                // HWID_85
                case FactoryModelName.HWID_85:
                // HWID_86
                case FactoryModelName.HWID_86:
                // HWID_87
                case FactoryModelName.HWID_87:
                // HWID_88
                case FactoryModelName.HWID_88:
                    // Eight IDs, 0x7B to 0x7E and 0x85 to 0x88, share CamType 0 with Preset,
                    // Record and DownLogOnly but no ForPTZ.
                    camera = new HWID_79_Series();
                    camera.CamType = 0;    //270度回転固定
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic
                                        | CameraBase.CameraUsedTools.Preset | CameraBase.CameraUsedTools.Record | CameraBase.CameraUsedTools.DownLogOnly;
                    break;
                // HWID_101
                case FactoryModelName.HWID_101:
                // HWID_102
                case FactoryModelName.HWID_102:
                // HWID_103
                case FactoryModelName.HWID_103:
                // HWID_104
                case FactoryModelName.HWID_104:
                    // HWID_101 to HWID_104 (257 to 260) are the first IDs above 255 in the switch;
                    // they use HWID_101_Series with a fixed CamType 6 mask.
                    camera = new HWID_101_Series();
                    camera.CamType = 6;    //270度回転固定
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic
                                        | CameraBase.CameraUsedTools.Preset | CameraBase.CameraUsedTools.Record | CameraBase.CameraUsedTools.DownLogOnly;
                    break;
                // HWID_107
                case FactoryModelName.HWID_107:
                // HWID_108
                case FactoryModelName.HWID_108:
                    // HWID_107 and HWID_108 get the same CamType and mask as the HWID_101 group
                    // under their own series class; DistributeProtocol has no label for them, so
                    // it returns false through its initial value.
                    camera = new HWID_107_Series();
                    camera.CamType = 6;    //270度回転固定
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic
                                        | CameraBase.CameraUsedTools.Preset | CameraBase.CameraUsedTools.Record | CameraBase.CameraUsedTools.DownLogOnly;
                    break;
                // VB-S805D(201)
                case FactoryModelName.HWID_201:
                // VB-S905D(202)
                case FactoryModelName.HWID_202:
                    // HWID_201 and HWID_202 (513 and 514) use HWID_201_Series with CamType 0 and
                    // Angle.
                    camera = new HWID_201_Series();
                    camera.CamType = 0;    //270度回転固定
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic
                                        | CameraBase.CameraUsedTools.Preset | CameraBase.CameraUsedTools.Record | CameraBase.CameraUsedTools.Angle
                                        | CameraBase.CameraUsedTools.DownLogOnly;
                    break;
                // VB-S805DII(205)
                case FactoryModelName.HWID_205:
                // VB-S805DII B1(206)
                case FactoryModelName.HWID_206:
                // VB-S905DII(207)
                case FactoryModelName.HWID_207:
                // VB-S905DII B1(208)
                case FactoryModelName.HWID_208:
                    // Four IDs, 517 to 520, share HWID_201_Series but as mirrored pan-tilt
                    // cameras; this is the last branch, and any value not listed above leaves
                    // camera null.
                    camera = new HWID_201_Series();
                    camera.CamType = 3;    //0度回転　左右反転(初期値)
                    camera.CamUsedTools = CameraBase.CameraUsedTools.Basic | CameraBase.CameraUsedTools.ForPTZ
                        | CameraBase.CameraUsedTools.Preset | CameraBase.CameraUsedTools.Record | CameraBase.CameraUsedTools.DownLogOnly;
                    break;
            }

            // Only a matched case reaches this block, so an unknown ID returns null with nothing
            // recorded.
            if (camera != null)
            {
                // ハードウェアID/ファームウェアを登録
                camera.CamData.HWID = hwid;
                // The int passed in, not the enum value, is stored; the two are numerically equal.
                // firmVer is passed through without any check here. The AdminDataDictionary built
                // next receives the camera itself, after its subclass, CamType, tools, ID and
                // firmware are all set.
                camera.CamData.FirmVersion = firmVer;

                // カメラ管理者情報を作成
                camera.CamAdminData = new AdminDataDictionary(AdminDataDictionary.AdminDataInitCode.DeteilSetting, camera);
            }

            // Returns the configured camera, or null for an ID outside the switch.
            return camera;
        }

        /// <summary>
        /// カメラの種別からプロトコルの対応分けを行う。
        /// </summary>
        /// <param name="hwid">機種</param>
        /// <param name="ver">ファームウェアバージョン</param>
        /// <returns>true:汎用コマンドタイプ/ false:それ以外</returns>
        public static bool DistributeProtocol(int hwid, string ver)
        {
            // Casting an int to an enum does not throw in C#, so any hwid gets through; values
            // with no matching member simply miss every case.
            FactoryModelName modelName = (FactoryModelName)hwid;

            // Starts false, so any ID without a label, such as HWID_6F, HWID_107 or an unknown
            // value, reports false.
            bool ret = false;

            // Three outcomes: the VBM and VBH models return true, the VBS models depend on the
            // firmware string, and the remaining listed IDs return false. Example:
            // DistributeProtocol(0x15, any version) is true, and DistributeProtocol(0x25, any
            // version) is false.
            switch (modelName)
            {

                // VBM-40(00D)
                case FactoryModelName.VBM40:
                // VBM-600VE(00E)
                case FactoryModelName.VBM600VE:
                // VBM-600D(00F)
                case FactoryModelName.VBM600D:
                // VBM-700(010)
                case FactoryModelName.VBM700:
                // VBM-400(011)
                case FactoryModelName.VBM400:
                // VBM-6000VE(012)
                case FactoryModelName.VBM6000VE:
                // VBM-6000D(013)
                case FactoryModelName.VBM6000D:
                // VBM-7000(014)
                case FactoryModelName.VBM7000:
                // VB-H41(015)
                case FactoryModelName.VBH41:
                // VB-H610VE(016)
                case FactoryModelName.VBH610VE:
                // VB-H610D(017)
                case FactoryModelName.VBH610D:
                // VB-H710(018)
                case FactoryModelName.VBH710:
                // VB-H410(019)
                case FactoryModelName.VBH410:
                // VB-H6100VE(01A)
                case FactoryModelName.VBH6100VE:
                // VB-H6100D(01B)
                case FactoryModelName.VBH6100D:
                // VB-H7100(01C)
                case FactoryModelName.VBH7100:
                    // 汎用コマンドを使うカメラ
                    ret = true;
                    // The firmware string is ignored for these sixteen models.
                    break;

                // VBS-30(01D)
                case FactoryModelName.VBS30:
                // VBS-31(01E)
                case FactoryModelName.VBS31:
                // VBS-800(01F)
                case FactoryModelName.VBS800:
                // VBS-900(020)
                case FactoryModelName.VBS900:
                // VBS-300(021)
                case FactoryModelName.VBS300:
                // VBS-310(022)
                case FactoryModelName.VBS310:
                // VBS-8000(023)
                case FactoryModelName.VBS8000:
                // VBS-9000(024)
                case FactoryModelName.VBS9000:
                    // String equality in C# is exact and ordinal, so only the literal "1.0.0"
                    // gives true. A null ver compares false without throwing, and values such as
                    // "1.0" or "1.0.1" also give false. Example: (29, "1.0.0") returns true, (29,
                    // "2.0.0") returns false.
                    if ( ver == "1.0.0" )
                    {
                        ret = true;
                    }
                    else
                    {
                        // Restates the initial false for VBS firmware other than "1.0.0".
                        ret = false;
                    }
                    break;
                // HWID_3F
                case FactoryModelName.HWID_3F:
                    // HWID_3F shares the VBS800 branch in CreateCameraInstance but, unlike those
                    // models, returns false for every firmware version.
                    ret = false;
                    break;
                // HWID_25
                case FactoryModelName.HWID_25:
                // HWID_26
                case FactoryModelName.HWID_26:
                // HWID_27
                case FactoryModelName.HWID_27:
                // HWID_28
                case FactoryModelName.HWID_28:
                // HWID_29
                case FactoryModelName.HWID_29:
                // HWID_2A
                case FactoryModelName.HWID_2A:
                // HWID_2B
                case FactoryModelName.HWID_2B:
                // HWID_2C
                case FactoryModelName.HWID_2C:
                // HWID_2D
                case FactoryModelName.HWID_2D:
                // HWID_2E
                case FactoryModelName.HWID_2E:
                // HWID_2F
                case FactoryModelName.HWID_2F:
                // HWID_30
                case FactoryModelName.HWID_30:
                // HWID_31
                case FactoryModelName.HWID_31:
                // HWID_32
                case FactoryModelName.HWID_32:
                // HWID_33
                case FactoryModelName.HWID_33:
                // HWID_34
                case FactoryModelName.HWID_34:
                // HWID_35
                case FactoryModelName.HWID_35:
                // HWID_36
                case FactoryModelName.HWID_36:
                // HWID_37
                case FactoryModelName.HWID_37:
                // HWID_38
                case FactoryModelName.HWID_38:
                // HWID_39
                case FactoryModelName.HWID_39:
                // HWID_3A
                case FactoryModelName.HWID_3A:
                // HWID_3B
                case FactoryModelName.HWID_3B:
                // HWID_3C
                case FactoryModelName.HWID_3C:
                // HWID_40
                case FactoryModelName.HWID_40:
                // HWID_45
                case FactoryModelName.HWID_45:
                // HWID_46
                case FactoryModelName.HWID_46:
                // HWID_47
                case FactoryModelName.HWID_47:
                // HWID_48
                case FactoryModelName.HWID_48:
                // HWID_49
                case FactoryModelName.HWID_49:
                // HWID_4A
                case FactoryModelName.HWID_4A:
                // HWID_4B
                case FactoryModelName.HWID_4B:
                // HWID_4C
                case FactoryModelName.HWID_4C:
                // HWID_4D
                case FactoryModelName.HWID_4D:
                // HWID_4E
                case FactoryModelName.HWID_4E:
                // HWID_4F
                case FactoryModelName.HWID_4F:
                // HWID_50
                case FactoryModelName.HWID_50:
                // HWID_51
                case FactoryModelName.HWID_51:
                // HWID_52
                case FactoryModelName.HWID_52:
                // HWID_53
                case FactoryModelName.HWID_53:
                // HWID_54
                case FactoryModelName.HWID_54:
                // HWID_55
                case FactoryModelName.HWID_55:
                // HWID_56
                case FactoryModelName.HWID_56:
                // HWID_57
                case FactoryModelName.HWID_57:
                // HWID_58
                case FactoryModelName.HWID_58:
                // HWID_59
                case FactoryModelName.HWID_59:
                // HWID_5A
                case FactoryModelName.HWID_5A:
                // HWID_5B
                case FactoryModelName.HWID_5B:
                // HWID_5C
                case FactoryModelName.HWID_5C:
                // HWID_5D
                case FactoryModelName.HWID_5D:
                // HWID_5E
                case FactoryModelName.HWID_5E:
                // HWID_5F
                case FactoryModelName.HWID_5F:
                // HWID_60
                case FactoryModelName.HWID_60:
                // HWID_61
                case FactoryModelName.HWID_61:
                // HWID_62
                case FactoryModelName.HWID_62:
                // HWID_63
                case FactoryModelName.HWID_63:
                // HWID_64
                case FactoryModelName.HWID_64:
                // HWID_65
                case FactoryModelName.HWID_65:
                // HWID_66
                case FactoryModelName.HWID_66:
                // HWID_67
                case FactoryModelName.HWID_67:
                // HWID_68
                case FactoryModelName.HWID_68:
                // HWID_69
                case FactoryModelName.HWID_69:
                // HWID_6A
                case FactoryModelName.HWID_6A:
                // HWID_6B
                case FactoryModelName.HWID_6B:
                // HWID_6C
                case FactoryModelName.HWID_6C:
                // HWID_6D
                case FactoryModelName.HWID_6D:
                // HWID_6E
                case FactoryModelName.HWID_6E:
                // HWID_75
                case FactoryModelName.HWID_75:
                // HWID_76
                case FactoryModelName.HWID_76:
                // HWID_77
                case FactoryModelName.HWID_77:
                // HWID_78
                case FactoryModelName.HWID_78:
                // HWID_79
                case FactoryModelName.HWID_79:
                // HWID_7A
                case FactoryModelName.HWID_7A:
                // HWID_7B
                case FactoryModelName.HWID_7B:
                // HWID_7C
                case FactoryModelName.HWID_7C:
                // HWID_7D
                case FactoryModelName.HWID_7D:
                // HWID_7E
                case FactoryModelName.HWID_7E:
                // HWID_7F
                case FactoryModelName.HWID_7F:
                // HWID_80
                case FactoryModelName.HWID_80:
                // HWID_81
                case FactoryModelName.HWID_81:
                // HWID_82
                case FactoryModelName.HWID_82:
                // HWID_83
                case FactoryModelName.HWID_83:
                // HWID_84
                case FactoryModelName.HWID_84:
                // HWID_85
                case FactoryModelName.HWID_85:
                // HWID_86
                case FactoryModelName.HWID_86:
                // HWID_87
                case FactoryModelName.HWID_87:
                // HWID_88
                case FactoryModelName.HWID_88:
                // HWID_101
                case FactoryModelName.HWID_101:
                // HWID_102
                case FactoryModelName.HWID_102:
                // HWID_103
                case FactoryModelName.HWID_103:
                // HWID_104
                case FactoryModelName.HWID_104:
                // VB-S805D(201)
                case FactoryModelName.HWID_201:
                // VB-S905D(202)
                case FactoryModelName.HWID_202:
                // VB-S805DII(205)
                case FactoryModelName.HWID_205:
                // VB-S805DII B1(206)
                case FactoryModelName.HWID_206:
                // VB-S905DII(207)
                case FactoryModelName.HWID_207:
                // VB-S905DII B1(208)
                case FactoryModelName.HWID_208:
                    // 現行プロトコル採用カメラ
                    ret = false;
                    // Every label in this list gives the same result as the initial value, so
                    // removing a label from it would not change what the method returns.
                    break;
            }
            // ver is read only in the VBS branch, so for every other ID the result depends on hwid
            // alone.
            return ret;
        }

        /// <summary>
        /// カメラ名称からHWIDを求める
        /// </summary>
        /// <param name="modelName">校正対象カメラ名称</param>
        /// <returns>機種ID(HWID)</returns>
        public static string GetHwidFromModelName(string modelName)
        {
            // --  VB-M400シリーズ(互換機種)
            if (modelName.IndexOf("VB-M400") == 0)
            {
                // IndexOf(...) == 0 is a prefix test: the name must start with the pattern. Order
                // matters because longer names can begin with shorter patterns; "VB-M400" is
                // tested before "VB-M40", otherwise "VB-M400" would return "0D". IndexOf with a
                // string argument compares culture-sensitively, and a null modelName throws
                // NullReferenceException.
                return "11";
            }// -- VB-M6000VEシリーズ(互換機種)
            else if (modelName.IndexOf("VB-M6000VE") == 0)
            {
                // Results are two-digit hex strings without a 0x prefix, with letters in upper
                // case; "12" corresponds to the enum value 18 (VBM6000VE).
                return "12";
            }// -- VB-M6000Dシリーズ(互換機種)
            else if (modelName.IndexOf("VB-M6000D") == 0)
            {
                return "13";
            }// -- VB-M7000シリーズ(互換機種)
            else if (modelName.IndexOf("VB-M7000") == 0)
            {
                // Tested ahead of "VB-M700" for the same prefix reason: "VB-M7000" begins with
                // "VB-M700".
                return "14";
            }// -- VB-M40シリーズ
            else if (modelName.IndexOf("VB-M40") == 0)
            {
                // Reached only when the name did not start with "VB-M400"; for example "VB-M40X"
                // returns "0D", while "VB-M400X" has already returned "11".
                return "0D";
            }// -- VB-M600VEシリーズ
            else if (modelName.IndexOf("VB-M600VE") == 0)
            {
                return "0E";
            }// -- VB-M600Dシリーズ
            else if (modelName.IndexOf("VB-M600D") == 0)
            {
                return "0F";
            }// -- VB-M700シリーズ
            else if (modelName.IndexOf("VB-M700") == 0)
            {
                // Reached only after "VB-M7000" failed, so a name starting with "VB-M700" but not
                // "VB-M7000" gives "10".
                return "10";
            }// -- VB-H410シリーズ
            else if (modelName.IndexOf("VB-H410") == 0)
            {
                // Tested before "VB-H41", which is a prefix of "VB-H410"; "19" matches VBH410 = 25
                // in the enum.
                return "19";
            }// -- VB-H6100VEシリーズ
            else if (modelName.IndexOf("VB-H6100VE") == 0)
            {
                return "1A";
            }// -- VB-H6100Dシリーズ
            else if (modelName.IndexOf("VB-H6100D") == 0)
            {
                return "1B";
            }// -- VB-H7100シリーズ
            else if (modelName.IndexOf("VB-H7100") == 0)
            {
                // Has to stay ahead of "VB-H710", since "VB-H7100" starts with "VB-H710".
                return "1C";
            }// -- VB-H41シリーズ
            else if (modelName.IndexOf("VB-H41") == 0)
            {
                // Any name starting with "VB-H41" but not "VB-H410" lands here; for example
                // "VB-H41X" gives "15".
                return "15";
            }// -- VB-H610VEシリーズ
            else if (modelName.IndexOf("VB-H610VE") == 0)
            {
                return "16";
            }// -- VB-H610Dシリーズ
            else if (modelName.IndexOf("VB-H610D") == 0)
            {
                return "17";
            }// -- VB-H710シリーズ
            else if (modelName.IndexOf("VB-H710") == 0)
            {
                // Last pattern; only VB-M and VB-H names are recognised, so a name starting with
                // "VB-S" or any other model name falls through to the empty result.
                return "18";
            }// 見つからない
            else
            {
                // Returns an empty string, not null or an exception, when no prefix matches; an
                // empty modelName ends up here too, since IndexOf on it finds none of the
                // patterns.
                return "";
            }
        }

        /// <summary>
        /// カメラモデル名称
        /// </summary>
        private enum FactoryModelName
        {
            /// <summary>
            /// Each value is the hardware ID in decimal, and the hex digits in a member name or in
            /// the model comments of the switches give the same number, e.g. HWID_2A = 42 = 0x2A
            /// and VBM40 = 13 = 0x0D. The enum is private, so callers pass plain ints.
            /// </summary>
            VBM40 = 13,
            VBM600VE = 14,
            VBM600D = 15,
            VBM700 = 16,
            VBM400 = 17,
            VBM6000VE = 18,
            VBM6000D = 19,
            VBM7000 = 20,
            VBH41 = 21,
            VBH610VE = 22,
            VBH610D = 23,
            VBH710 = 24,
            VBH410 = 25,
            VBH6100VE = 26,
            VBH6100D = 27,
            VBH7100 = 28,
            /// <summary>
            /// The VBS models continue the sequence from 29 (0x1D) to 36 (0x24).
            /// </summary>
            VBS30 = 29,
            VBS31 = 30,
            VBS800 = 31,
            VBS900 = 32,
            VBS300 = 33,
            VBS310 = 34,
            VBS8000 = 35,
            VBS9000 = 36,
            /// <summary>
            /// From 37 onward members are named by their hex ID, e.g. HWID_25 = 37 = 0x25.
            /// </summary>
            HWID_25 = 37,
            HWID_26 = 38,
            HWID_27 = 39,
            HWID_28 = 40,
            HWID_29 = 41,
            HWID_2A = 42,
            HWID_2B = 43,
            HWID_2C = 44,
            HWID_2D = 45,
            HWID_2E = 46,
            HWID_2F = 47,
            HWID_30 = 48,
            HWID_31 = 49,
            HWID_32 = 50,
            HWID_33 = 51,
            HWID_34 = 52,
            HWID_35 = 53,
            HWID_36 = 54,
            HWID_37 = 55,
            HWID_38 = 56,
            HWID_39 = 57,
            HWID_3A = 58,
            HWID_3B = 59,
            HWID_3C = 60,
            /// <summary>
            /// The sequence skips 61 and 62, so those IDs cast to unnamed values and yield null
            /// from CreateCameraInstance and false from DistributeProtocol.
            /// </summary>
            HWID_3F = 63,
            HWID_40 = 64,
            /// <summary>
            /// Skips 65 to 68 (0x41 to 0x44), with the same result for those IDs.
            /// </summary>
            HWID_45 = 69,
            HWID_46 = 70,
            HWID_47 = 71,
            HWID_48 = 72,
            HWID_49 = 73,
            HWID_4A = 74,
            HWID_4B = 75,
            HWID_4C = 76,
            HWID_4D = 77,
            HWID_4E = 78,
            HWID_4F = 79,
            HWID_50 = 80,
            HWID_51 = 81,
            HWID_52 = 82,
            HWID_53 = 83,
            HWID_54 = 84,
            HWID_55 = 85,
            HWID_56 = 86,
            HWID_57 = 87,
            HWID_58 = 88,
            HWID_59 = 89,
            HWID_5A = 90,
            HWID_5B = 91,
            HWID_5C = 92,
            HWID_5D = 93,
            HWID_5E = 94,
            HWID_5F = 95,
            HWID_60 = 96,
            HWID_61 = 97,
            HWID_62 = 98,
            HWID_63 = 99,
            HWID_64 = 100,
            HWID_65 = 101,
            HWID_66 = 102,
            HWID_67 = 103,
            HWID_68 = 104,
            HWID_69 = 105,
            HWID_6A = 106,
            HWID_6B = 107,
            HWID_6C = 108,
            HWID_6D = 109,
            HWID_6E = 110,
            HWID_6F = 111,
            HWID_70 = 112,
            /// <summary>
            /// Skips 113 to 116 (0x71 to 0x74).
            /// </summary>
            HWID_75 = 117,
            HWID_76 = 118,
            HWID_77 = 119,
            HWID_78 = 120,
            HWID_79 = 121,
            HWID_7A = 122,
            HWID_7B = 123,
            HWID_7C = 124,
            HWID_7D = 125,
            HWID_7E = 126,
            HWID_7F = 127,
            HWID_80 = 128,
            HWID_81 = 129,
            HWID_82 = 130,
            HWID_83 = 131,
            HWID_84 = 132,
            HWID_85 = 133,
            HWID_86 = 134,
            HWID_87 = 135,
            HWID_88 = 136,
            /// <summary>
            /// Jumps to 257 (0x101); IDs from 137 to 256 have no member.
            /// </summary>
            HWID_101 = 257,
            HWID_102 = 258,
            HWID_103 = 259,
            HWID_104 = 260,
            /// <summary>
            /// 261 and 262 (0x105, 0x106) are skipped.
            /// </summary>
            HWID_107 = 263,
            HWID_108 = 264,
            /// <summary>
            /// Members at 513 (0x201) and above; 515 and 516 are skipped.
            /// </summary>
            HWID_201 = 513,
            HWID_202 = 514,
            HWID_205 = 517,
            HWID_206 = 518,
            HWID_207 = 519,
            /// <summary>
            /// 520 is the highest member; any larger hwid misses every case in both switches.
            /// </summary>
            HWID_208 = 520,
        }
    }
}
