using System;

namespace Selnevel.Common.Tools
{
    // 実行中の CLR の情報
    public static class CLRInfo
    {
        // CLR のメジャーバージョン (.NET Framework 4.x では 4)
        public static int GetRuntimeMajorVersion()
        {
            return Environment.Version.Major;
        }
    }
}
