/*
 * Reads, writes and deletes settings stored under one fixed registry subkey by forwarding to the
 * RegistryControlForVBAdminTools helpers with that subkey filled in. A separate reader opens any
 * subkey under HKEY_LOCAL_MACHINE directly, returns null on any failure, and always closes the key
 * it opened.
 */
using Selnevel.Common.Tools;
using Microsoft.Win32;

namespace Selnevel.CameraMgrProc.Utilities
{
    /// <summary>
    /// All members are static, so the class is used through its type name and never needs an
    /// instance.
    /// </summary>
    public class RegistryControl : RegistryControlForVBAdminTools
    {
        #region Const strings.

        /// <summary>Sub key name of Camera Manager.</summary>
        private const string REGISTRY_SUB_KEY_NAME = @"SOFTWARE\Selnevel\WebView\CCMT\2.0\Parameter";

        #endregion

        /// <summary>
        /// Each wrapper here fixes the subkey to REGISTRY_SUB_KEY_NAME, so callers pass only the
        /// value name; hive, view and error handling are left to RegistryControlForVBAdminTools.
        /// </summary>
        public static object ReadRegistryValue(string registryKeyName)
        {
            return RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_SUB_KEY_NAME, registryKeyName);
        }
      
        public static void WriteRegistryValue(string registryKeyName, object value, RegistryValueKind valueKind)
        {
            RegistryControlForVBAdminTools.WriteRegistryValue(REGISTRY_SUB_KEY_NAME, registryKeyName, value, valueKind);
        }
        

        public static void DeleteRegistryValue(string registryKeyName)
        {
            RegistryControlForVBAdminTools.DeleteRegistryValue(REGISTRY_SUB_KEY_NAME, registryKeyName);
        }

        /// <summary>
        /// VBAdminToolsの RegistryControlForVBAdminTools.ReadRegistryValue が、
        ///　x86/x64混在環境で正常に動作しないため、ここのメソッドのみ Ver3.0迄で使用しているものをそのまま流用。
        /// </summary>
        /// <param name="registrySubKeyName">subkey path</param>
        /// <param name="registryKeyName">value name</param>
        /// <returns>存在しない場合は null</returns>
        public static object ReadRegistryValueForAngle(string registrySubKeyName, string registryKeyName)
        {
            RegistryKey registryKey = null;
            object returnValue = null;

            try
            {
                // OpenSubKey with one argument opens the key read-only; a missing subkey returns
                // null, and the method then returns null without reading any value.
                registryKey = Registry.LocalMachine.OpenSubKey(registrySubKeyName);
                if (registryKey != null)
                {
                    // GetValue returns null when the value name does not exist, so null means
                    // either a missing key or a missing value.
                    returnValue = registryKey.GetValue(registryKeyName);
                }
            }
            catch
            {
                // Do nothing.
            }
            finally
            {
                // Closing in finally releases the key handle even when GetValue throws; the catch
                // above has already turned that exception into a null result.
                if (registryKey != null)
                {
                    registryKey.Close();
                }
            }

            return returnValue;
        }
    }
}
