/*
 * Parses and formats doubles with the en-US number format, so "." is the decimal separator
 * whatever the machine's culture. ConvertString can also force exactly two decimals.
 */
using System;
using System.Globalization;

namespace Selnevel.Common.Tools
{
    public class DoubleForVBAdminTools
    {
        private const string CUILTURE_STRING = "en-US";   //国際化対応が目的であり、特にアメリカ英語を用いて変換を行うことを意図したものでないが、システム中においては小数点は「.」となるので英語版として設定している

        //文字列をdouble型に変換する
        public static double Parse(string s)
        {
            return double.Parse(s, new CultureInfo(CUILTURE_STRING).NumberFormat);
        }

        //形式に一致する文字列を変換する
        public static bool TryParse(string s, out double result)
        {
            return double.TryParse(s, NumberStyles.Float, new CultureInfo(CUILTURE_STRING).NumberFormat, out result);
        }

        //double型を文字列に変換。小数点の桁数は切り捨てる。
        public static string ConvertString(double d)
        {
            return ConvertString(d, false);
        }
        public static string ConvertString(double d, bool isUseFormat)
        {
            // Going through decimal gives plain digits with no exponent notation, and the comma
            // replace turns a culture's decimal comma into "."; NaN, infinity or values beyond
            // decimal's range throw OverflowException here.
            string str = new decimal(d).ToString().Replace(",", ".");
            if(isUseFormat)
            {
                // With formatting on, the fraction is forced to two digits by truncation, not
                // rounding: 1.5 gives "1.50", 2.345 gives "2.34", and 3 (no separator) gets ".00".
                string[] strArr = str.Split('.');
                if (strArr.Length == 2)
                {
                    switch (strArr[1].Length)
                    {
                        case 2:
                            break;
                        case 1:
                            str += "0";
                            break;
                        default:
                            str = strArr[0] + "." + strArr[1].Remove(2);
                            break;
                    }
                }
                else
                {
                    str += ".00";
                }
            }

            return str;
        }

    }
}
