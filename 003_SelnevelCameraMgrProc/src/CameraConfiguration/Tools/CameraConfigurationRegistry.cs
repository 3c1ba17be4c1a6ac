namespace Selnevel.CameraMgrProc.CameraConfiguration.Tools
{
    using Microsoft.Win32;
    using System;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Utilities;
    using Utilities.ExceptionHandling;

    /// <summary>
    /// Defines the camera configuration information that is saved in the registry.
    /// </summary>
    public class CameraConfigurationRegistry
    {
        /// <summary>Registry name that is saved to the registry in the configuration source selection</summary>
        public const string REGISTRY_KEY_SETTING_FROM_FILE = "SettingFromFile";
        /// <summary>number of registry items that is saved in the configuration source selection.</summary>
        public const int REGISTRY_SETTING_FROM_FILE_COUNT = 2;

        /// <summary>File name of saved configuration information</summary>
        public string FileName { get; set; }
        /// <summary>IP address ping response presence/absence</summary>
        public bool IsPing { get; set; }

        /// <summary>
        /// Initializes the object.
        /// </summary>
        public CameraConfigurationRegistry()
        {
            InitializeRegistry();
        }

        /// <summary>
        /// Initializes the camera configuration information that is saved in the registry.
        /// </summary>
        private void InitializeRegistry()
        {
            try
            {
                this.FileName = string.Empty;
                this.IsPing = true;
            }
            catch (Exception e)
            {
                ExceptionHandling.OnException(e);
            }
        }

        /// <summary>
        /// Load the camera configuration information that is saved in the registry.
        /// </summary>
        public void LoadFromRegistry()
        {
            try
            {
                string registryVal = RegistryControl.ReadRegistryValue(REGISTRY_KEY_SETTING_FROM_FILE) as string;

                // If registry formatting is correct, load
                if ((registryVal != null) && (new Regex(",").Matches(registryVal).Count >= (REGISTRY_SETTING_FROM_FILE_COUNT - 1)))
                {
                    // Item 0: File name of saved configuration information 
                    // Item 1: IP address ping response presence/absence
                    string[] geted = new string[REGISTRY_SETTING_FROM_FILE_COUNT];
                    int separator = registryVal.LastIndexOf(',');
                    geted[0] = registryVal.Substring(0, separator);
                    geted[1] = registryVal.Substring(separator + 1);

                    this.FileName = geted[0];
                    this.IsPing = Convert.ToBoolean(geted[1]);
                }
            }
            catch (Exception e)
            {
                ExceptionHandling.OnException(e);
            }
        }

        /// <summary>
        /// Save the camera configuration information to the registry.
        /// If the registry does not exist, it will be created.
        /// </summary>
        public void SaveToRegistry()
        {
            try
            {
                // Item 0: File name of saved configuration information 
                // Item 1: IP address ping response presence/absence
                string[] willSet = new string[REGISTRY_SETTING_FROM_FILE_COUNT];
                willSet[0] = this.FileName;
                willSet[1] = this.IsPing.ToString();

                RegistryControl.WriteRegistryValue(REGISTRY_KEY_SETTING_FROM_FILE, string.Join(",", willSet), RegistryValueKind.String);
            }
            catch (Exception e)
            {
                ExceptionHandling.OnException(e);
            }
        }
    }
}
