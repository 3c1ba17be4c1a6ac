using System;
using Selnevel.CameraMgrProc.Utilities;

namespace Selnevel.CameraMgrProc.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// 文字列先頭一致を行う
        /// ※例）「StartsWithByCi("STRING", "str")」とすると、比較先文字列が先頭一致し、大文字小文字は無視される
        /// </summary>
        /// <param name="s">比較元文字列</param>
        /// <param name="str">比較先文字列</param>
        /// <returns>true = 一致、false = 不一致</returns>
        public static bool StartsWithByCi(this string s, string str)
        {
            return s.StartsWith(str, true, Utils.CiForStartsWith);
        }
    }
}
