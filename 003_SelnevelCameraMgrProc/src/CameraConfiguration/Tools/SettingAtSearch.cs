/*
 * Narrows a camera dictionary to cameras whose profile status is Operational, runs automatic IP
 * setting on them, then shows messages for whatever cameras remain. The filter and IP setting run
 * only when AppData.IsSettingAtSearch is true; otherwise every camera passed in reaches the
 * message step. The public adminDataDictionary field is never set here, so a caller must assign it
 * before that path runs. The edit-cancel flag lives on the one BasicSetting instance that
 * StartIPSetting uses.
 */
namespace Selnevel.CameraMgrProc.CameraConfiguration.Tools
{
    using Data;
    using Camera.Base;
    using Camera.Data;
    using System.Collections.Generic;
    using System.Linq;
    using System;
    using System.Timers;
    using Utilities.ExceptionHandling;
    using Utilities.Msg;

    internal class SettingAtSearch
    {

        private BasicSetting basicSetting;
        public AdminDataDictionary adminDataDictionary;

        public SettingAtSearch() 
        {
            this.basicSetting = new BasicSetting();
        }

        public void StartIPSetting(Dictionary<string, CameraBase> cameraDictionary)
        {
            try
            {
                if (cameraDictionary == null) { return; }

                if (AppData.IsSettingAtSearch )
                {
                    if (cameraDictionary != null)
                    {
                        // GetFDSCamera may swap the reference for a filtered copy or set it to
                        // null, and null skips both IP setting and the message display.
                        GetFDSCamera(ref cameraDictionary);
                    }

                    if (cameraDictionary != null)
                    {
                        this.basicSetting.StartAutoIPSetting(this.adminDataDictionary.DataDictionary, ref cameraDictionary, null);
                    }
                }

                if (cameraDictionary != null && cameraDictionary.Count >= 1)
                {
                    List<CameraBase> cameraList = cameraDictionary.Values.ToList<CameraBase>();
                    CameraMgrMessageBox.ShowCamMsgFromCameraList(cameraList);
                }

            }
            catch (Exception e)
            {
                ExceptionHandling.OnException(e);
            }
        }

        public void InitAtSearchIsEditCancel()
        {
            basicSetting.IsEditCancel = false;
        }

        public void CancelSetting()
        {
            // Sets the flag on the same BasicSetting instance that StartIPSetting passes the
            // cameras to.
            basicSetting.IsEditCancel = true;
        }

        public static void GetFDSCamera(ref Dictionary<string, CameraBase> cameraDictionary)
        {
            try
            {
                if (cameraDictionary == null) { return; }

                var cameraDictionaryCopy = new Dictionary<string, CameraBase>();

                List<string> keylist = cameraDictionary.Keys.ToList<string>();
                for (var i = 0; i < cameraDictionary.Keys.Count; i++)
                {
                    if (cameraDictionary[keylist[i]].CamData.ProfileQStatus == CameraData.ProfileQStatusType.Operational)
                    {
                        cameraDictionaryCopy.Add(keylist[i], cameraDictionary[keylist[i]]);
                    }
                }

                if (cameraDictionaryCopy != null && cameraDictionaryCopy.Count >= 1)
                {
                    // The caller's original dictionary object is emptied before the ref points at
                    // the copy, so other holders of that object see it cleared.
                    cameraDictionary.Clear();
                    // Example: with three cameras of which one is Operational, the caller's
                    // variable ends up pointing at a new one-entry dictionary.
                    cameraDictionary = new Dictionary<string, CameraBase>(cameraDictionaryCopy);
                }
                else
                {
                    // With no Operational camera, the caller's variable becomes null, but the
                    // original dictionary object is left unchanged.
                    cameraDictionary = null;
                }

            }
            catch (Exception e)
            {
                ExceptionHandling.OnException(e);
            }
        }
    }

}
