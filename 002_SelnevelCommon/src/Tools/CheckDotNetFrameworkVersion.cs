/*
 * Reports whether .NET Framework 3.5 SP1 or later is available. A running CLR of version 4 or
 * later counts as yes. Otherwise the v3.5 setup key under HKLM must have Install equal to 1 and SP
 * of at least 1. A missing key or any exception gives false.
 */
using System;
using Microsoft.Win32;

namespace Selnevel.Common.Tools
{
    // .NET Framework のインストール状況の確認
    public static class CheckDotNetFrameworkVersion
    {
        private const string NDP_V35_KEY = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5";

        // .NET Framework 3.5 SP1 以降がインストールされているか (CLR 4 以降で動作中ならそれ以降の版がある)
        public static bool IsInstalled3_5SP1Later()
        {
            if (CLRInfo.GetRuntimeMajorVersion() >= 4)
            {
                return true;
            }
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(NDP_V35_KEY))
                {
                    if (key == null)
                    {
                        return false;
                    }
                    // Absent values default to 0, which fails both tests.
                    return Convert.ToInt32(key.GetValue("Install", 0)) == 1 && Convert.ToInt32(key.GetValue("SP", 0)) >= 1;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
