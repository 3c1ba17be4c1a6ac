/*
 * Validates connection settings entered by the user; each check returns true when the value may be
 * saved. The name and password checks allow null or empty text and reject text over their length
 * limit. Apart from the camera name, they also reject any character outside printable ASCII, from
 * space to tilde. The port check accepts 80, 443 or a number from 1024 to 65535, and
 * GetConnectionType maps a stored integer to SSL or the normal type.
 */
using System;
using Selnevel.Common.NetWork;
using System.Text.RegularExpressions;

namespace Selnevel.RecordedVideoUtility.Tool
{

    /// <summary>
    /// 接続先情報チェッククラス
    /// </summary>
    public class CheckConnectionDataValue
    {
        /// <summary>
        /// 最大文字列（カメラ表示名）
        /// </summary>
        private const int MAX_CAMERA_NAME = 64;
        /// <summary>
        /// 最大文字列（ホスト名）
        /// </summary>
        private const int MAX_HOST_NAME = 255;
        /// <summary>
        /// 最大文字列（ユーザ名）
        /// </summary>
        private const int MAX_USER_NAME = 15;
        /// <summary>
        /// 最大文字列（パスワード）
        /// </summary>
        private const int MAX_PASSWORD = 15;

        /// <summary>
        /// 通常使用可能なポート番号
        /// </summary>
        public const int NORMAL_PORT_NO = 80;

        /// <summary>
        /// SSL通信に使用されるポート番号
        /// </summary>
        public const int NORMAL_SSL_PORT_NO = 443;

        /// <summary>
        /// 最小ポート番号
        /// </summary>
        private const int MIN_PORT_NO = 1024;
        /// <summary>
        /// 最大ポート番号
        /// </summary>
        private const int MAX_PORT_NO = 65535;

        /// <summary>
        /// カメラ表示名チェック
        /// </summary>
        /// <param name="cameraName">カメラ表示名</param>
        /// <returns>チェック結果(true=保存許可,false=保存拒否)</returns>
        public static bool IsCameraName(string cameraName)
        {
            // Only the length is checked, so any characters are allowed; 64 characters pass and 65
            // fail.
            bool result = true;
            if (!String.IsNullOrEmpty(cameraName))
            {
                // 空白の場合にはチェック対象外
                if (MAX_CAMERA_NAME < cameraName.Length)
                {
                    // 最大文字列超過した場合
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// ホスト名チェック
        /// </summary>
        /// <param name="hostName">ホスト名</param>
        /// <returns>チェック結果(true=保存許可,false=保存拒否)</returns>
        public static bool IsHostName(string hostName)
        {
            bool result = true;
            if (!String.IsNullOrEmpty(hostName))
            {
                // 空白の場合にはチェック対象外
                if (MAX_HOST_NAME < hostName.Length)
                {
                    // 最大文字列超過した場合
                    result = false;
                }
                else
                {
                    // The pattern [^ -~] finds any character outside the range from space to
                    // tilde. A name containing a Japanese character or a tab is rejected, while
                    // 255 plain ASCII characters pass.
                    result = !Regex.IsMatch(hostName, "[^ -~]", RegexOptions.Compiled);
                }
            }
            return result;
        }

        /// <summary>
        /// ユーザ名チェック
        /// </summary>
        /// <param name="userName">ユーザ名</param>
        /// <returns>チェック結果(true=保存許可,false=保存拒否)</returns>
        public static bool IsUserName(string userName)
        {
            bool result = true;
            // An empty user name passes this check; a non-empty one may have up to 15 printable
            // ASCII characters.
            if (!String.IsNullOrEmpty(userName))
            {
                // 空白の場合にはチェック対象外
                if (MAX_USER_NAME < userName.Length)
                {
                    // 最大文字列超過した場合
                    result = false;
                }
                else
                {
                    result = !Regex.IsMatch(userName, "[^ -~]", RegexOptions.Compiled);
                }
            }
            return result;
        }

        /// <summary>
        /// パスワードチェック
        /// </summary>
        /// <param name="password">パスワード</param>
        /// <returns>チェック結果(true=保存許可,false=保存拒否)</returns>
        public static bool IsPassword(string password)
        {
            bool result = true;
            if (!String.IsNullOrEmpty(password))
            {
                // 空白の場合にはチェック対象外
                if (MAX_PASSWORD < password.Length)
                {
                    // 最大文字列超過した場合
                    result = false;
                }
                else
                {
                    // Same rule as the user name: a 16-character password, or one with a
                    // full-width character, fails.
                    result = !Regex.IsMatch(password, "[^ -~]", RegexOptions.Compiled);
                }
            }
            return result;
        }

        /// <summary>
        /// ポート番号チェック
        /// </summary>
        /// <param name="portNo">ポート番号</param>
        /// <returns>チェック結果(true=保存許可,false=保存拒否)</returns>
        public static bool IsPortNo(string portNo)
        {
            bool result = true;
            // Null or empty text is allowed, as in the other checks.
            if (!String.IsNullOrEmpty(portNo))
            {
                int num = 0;
                try
                {
                    // int.Parse throws on text such as abc or on a number beyond the int range,
                    // and the catch turns either case into false.
                    num = int.Parse(portNo);
                    // 80 and 443 pass directly. Any other number must lie from 1024 to 65535, so
                    // 8080 passes while 1023, 0 and negative numbers fail.
                    if (NORMAL_PORT_NO != num && NORMAL_SSL_PORT_NO != num)
                    {
                        if(num < MIN_PORT_NO || MAX_PORT_NO < num)
                        {
                            result = false;
                        }
                    }
                }
                catch (Exception)
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// 接続タイプ取得
        /// </summary>
        /// <param name="type">型名</param>
        /// <returns>接続タイプ</returns>
        public static ConnectionData.ConnectionType GetConnectionType(int type)
        {
            // Any integer other than the SSL value, including unknown ones, yields the normal
            // type.
            if (type == (int)ConnectionData.ConnectionType.SSL)
            {
                return ConnectionData.ConnectionType.SSL;
            }
            return ConnectionData.ConnectionType.Nomal;
        }
    }
}
