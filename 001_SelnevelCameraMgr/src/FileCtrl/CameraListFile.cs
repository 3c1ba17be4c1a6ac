/*
 * Writes and reads the camera list as UTF-8 comma-separated text: a version line, a password-mode
 * line, one line per common user, then one line per camera. Write takes camera rows already
 * formatted by the caller and only encodes user passwords for the chosen mode. Read sorts each
 * line by its first field, pads camera rows, and decodes user passwords only after the whole file
 * is read. A missing or unparseable version is reported separately from a read failure.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using Selnevel.CameraMgrProc.Utilities;
using MessageCode = Selnevel.CameraMgrProc.Utilities.Msg.CameraMgrMessageBox.MessageCode;

namespace Selnevel.CameraMgr.FileCtrl
{
    /// <summary>
    /// カメラリストファイル（CSV）の書き込み・読み込み
    /// 1行目 "Version,2.5"、2行目 "Password,&lt;0:なし 1:平文 2:暗号化&gt;"、
    /// 続いて共通ユーザー "User,ユーザー名,パスワード"（優先順）、以降カメラ1台1行（CameraBase.GetCameraInfoForList の項目）
    /// </summary>
    public static class CameraListFile
    {
        /// <summary>書き込むファイルのバージョン</summary>
        public const string FILE_VERSION = "2.5";
        /// <summary>カメラ1台の項目数</summary>
        public const int CAMERA_INFO_COUNT = 28;

        private const string HEADER_VERSION = "Version";
        private const string HEADER_PASSWORD = "Password";
        private const string HEADER_USER = "User";

        /// <summary>
        /// カメラリストファイルを書き込む
        /// </summary>
        /// <param name="path">ファイルパス</param>
        /// <param name="cameraRows">カメラの項目（GetCameraListInfoForList の結果、パスワードは containsPassword の形式）</param>
        /// <param name="containsPassword">0:パスワードなし 1:平文 2:暗号化</param>
        /// <param name="users">共通ユーザー {ユーザー名, パスワード}（優先順、パスワードは平文）</param>
        public static void Write(string path, List<string[]> cameraRows, int containsPassword, List<List<string>> users)
        {
            List<string> lines = new List<string>();
            lines.Add(HEADER_VERSION + "," + FILE_VERSION);
            lines.Add(HEADER_PASSWORD + "," + containsPassword.ToString());
            foreach (List<string> user in users)
            {
                // Mode 1 writes the password as given, mode 2 passes it through
                // Utils.EncryptString, and any other mode, including 0, writes an empty field.
                string password = (containsPassword == 1) ? user[1] : (containsPassword == 2) ? Utils.EncryptString(user[1]) : string.Empty;
                lines.Add(HEADER_USER + "," + Utils.AddDoubleQuotation(user[0]) + "," + Utils.AddDoubleQuotation(password));
            }
            // Camera fields are joined without quoting, so they must arrive in final form from the
            // caller.
            lines.AddRange(cameraRows.Select(x => string.Join(",", x)));

            File.WriteAllLines(path, lines, Encoding.UTF8);
        }

        /// <summary>
        /// カメラリストファイルを読み込む
        /// </summary>
        /// <param name="path">ファイルパス</param>
        /// <param name="cameraRows">カメラの項目（CAMERA_INFO_COUNT 個に揃える）</param>
        /// <param name="containsPassword">0:パスワードなし 1:平文 2:暗号化</param>
        /// <param name="users">共通ユーザー {ユーザー名, パスワード}（パスワードは平文）</param>
        /// <param name="fileVersion">ファイルのバージョン</param>
        /// <returns>None:成功、Warning_CameraListFileForOldVersion:バージョンが無い・不正、Error_OpenCameraListFileFailed:読めない</returns>
        public static MessageCode Read(string path, out List<string[]> cameraRows, out int containsPassword, out List<List<string>> users, out string fileVersion)
        {
            cameraRows = new List<string[]>();
            containsPassword = 0;
            users = new List<List<string>>();
            fileVersion = null;
            List<string[]> userFields = new List<string[]>();

            try
            {
                using (TextFieldParser csvParser = new TextFieldParser(path, Encoding.UTF8))
                {
                    csvParser.TextFieldType = FieldType.Delimited;
                    csvParser.Delimiters = new string[] { "," };
                    // Quoted fields allow user names and passwords written with AddDoubleQuotation
                    // to contain commas.
                    csvParser.HasFieldsEnclosedInQuotes = true;
                    csvParser.TrimWhiteSpace = false;

                    while (!csvParser.EndOfData)
                    {
                        string[] fields = csvParser.ReadFields();
                        // A line counts as a header only when its first field matches and it has
                        // enough fields; a short "User,name" line falls through and becomes a
                        // camera row.
                        if (fields[0] == HEADER_VERSION && fields.Length > 1)
                        {
                            fileVersion = fields[1];
                        }
                        else if (fields[0] == HEADER_PASSWORD && fields.Length > 1)
                        {
                            // An unparseable mode leaves containsPassword at 0.
                            int.TryParse(fields[1], out containsPassword);
                        }
                        else if (fields[0] == HEADER_USER && fields.Length > 2)
                        {
                            userFields.Add(fields);
                        }
                        else
                        {
                            // Short rows are padded to CAMERA_INFO_COUNT and the added null
                            // entries become empty strings; for example a 5-field row becomes 28
                            // fields with 23 empty ones, while longer rows keep their length.
                            Array.Resize(ref fields, Math.Max(fields.Length, CAMERA_INFO_COUNT));
                            cameraRows.Add(fields.Select(x => x ?? string.Empty).ToArray());
                        }
                    }
                }

                // Passwords are decoded after the loop so that the Password line may appear before
                // or after the User lines.
                foreach (string[] fields in userFields)
                {
                    // In mode 2 the field must be Base64 text; a decoding failure throws and is
                    // reported as a read failure, like any other exception.
                    string password = (containsPassword == 2) ? Utils.DecryptString(Convert.FromBase64String(fields[2])) : fields[2];
                    users.Add(new List<string> { fields[1], password });
                }
            }
            catch (Exception)
            {
                // Values filled before the failure stay in the out parameters.
                return MessageCode.Error_OpenCameraListFileFailed;
            }

            double version;
            // A missing Version line leaves fileVersion null, which fails to parse. The number is
            // read with US culture, so "2.5" parses the same under any system locale. The rows and
            // users are already filled when the warning is returned.
            if (!double.TryParse(fileVersion, NumberStyles.Float, Utils.CultureInfoUS, out version))
            {
                return MessageCode.Warning_CameraListFileForOldVersion;
            }
            return MessageCode.None;
        }
    }
}
