/*
 * Reads, writes and deletes named values under HKEY_CURRENT_USER, by default in one fixed subkey;
 * each operation has an overload that takes any subkey path. Each call opens the key, performs one
 * operation and closes it. Reads swallow all errors and return null, while writes and deletes let
 * exceptions reach the caller.
 */
using System;
using Microsoft.Win32;

namespace Selnevel.Common.Tools
{
    public class RegistryControlForVBAdminTools
    {
        // レジストリパス
        const String REGISTRY_SUB_KEY_NAME = "SOFTWARE\\Selnevel\\WebView\\VBAdminWeb\\1.5";

        /// <summary>
        /// Uses the fixed default subkey.
        /// </summary>
        public static Object ReadRegistryValue(String registryKeyName)
        {
            return ReadRegistryValue(REGISTRY_SUB_KEY_NAME, registryKeyName);
        }
        public static Object ReadRegistryValue(String registrySubKeyName, String registryKeyName)
        {
            // Registryキー操作クラス
            RegistryKey regKey = null;
            // Stays null when the key is missing, the value is missing, or any exception occurs,
            // so null does not tell these cases apart.
            Object value = null;
            try
            {
                // 指定されたレジストリキーがHKEY_CURRENT_USER配下にあるかどうか
                regKey = Registry.CurrentUser.OpenSubKey(registrySubKeyName);
                if (regKey != null)
                {
                    // 指定された値の取得
                    value = regKey.GetValue(registryKeyName);
                }
            }
            catch
            {
            }
            finally
            {
                // Runs even after an exception, so the key handle is closed on every path.
                if (regKey != null)
                {
                    // キーの解放
                    regKey.Close();
                }
            }
            return value;
        }

        public static void WriteRegistryValue(String registryKeyName, Object value, RegistryValueKind valueKind)
        {
            WriteRegistryValue(REGISTRY_SUB_KEY_NAME, registryKeyName, value, valueKind);
        }
        /// <summary>
        /// CreateSubKey creates any missing keys along the path and opens the key writable; a value
        /// that cannot be stored as the given kind makes SetValue throw to the caller.
        /// </summary>
        public static void WriteRegistryValue(String registrySubKeyName, String registryKeyName, Object value, RegistryValueKind valueKind)
        {
            // Registryキー操作クラス
            RegistryKey regKey = null;
            // HKEY_CURRENT_USER配下のレジストリキーを作成（既存なら開く）
            regKey = Registry.CurrentUser.CreateSubKey(registrySubKeyName);
            if (regKey != null)
            {
                // 指定された値を設定
                regKey.SetValue(registryKeyName, value, valueKind);
                // キーの解放
                regKey.Close();
            }
        }

        public static void DeleteRegistryValue(String registryKeyName)
        {
            DeleteRegistryValue(REGISTRY_SUB_KEY_NAME, registryKeyName);
            return;
        }
        public static void DeleteRegistryValue(String registrySubKeyName, String registryKeyName)
        {
            // Registryキー操作クラス
            RegistryKey regKey = null;
            // 指定されたレジストリキーがHKEY_CURRENT_USER配下にあるかどうか
            regKey = Registry.CurrentUser.OpenSubKey(registrySubKeyName, true);
            if (regKey != null)
            {
                // 指定された値を削除
                regKey.DeleteValue(registryKeyName, false);
                // キーの解放
                regKey.Close();
            }
        }
    }
}
