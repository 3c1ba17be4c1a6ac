/*
 * Decides whether a path may be used for saving: it refuses paths that start with "." or with a
 * single backslash, and paths whose folder is missing. It also refuses any path inside Program
 * Files, Windows or the common application data folder. IsValidFolder fetches each protected
 * folder through Utils.SHGetFolderPath into one reused StringBuilder. It then compares the start
 * of the path, ignoring case, against that folder plus a backslash, and also checks the 64-bit
 * Program Files and the older Documents and Settings form of ProgramData. The class also exposes
 * user32 window functions and constants.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace Selnevel.CameraMgrProc.Utilities.FileDlg
{
    public class FileDlg
    {
        public const Int32 MAX_PATH = 260;

        public const Int32 WM_CLOSE = 0x0010;

        public delegate Int32 EnumerateWindowsCallback(IntPtr hWnd, Int32 lParam);

        [DllImport("user32", CharSet = CharSet.Auto)]
        public static extern Int32
        EnumWindows(EnumerateWindowsCallback lpEnumFunc, Int32 lParam);

        [DllImport("user32", CharSet = CharSet.Auto)]
        public static extern Int32
        IsWindowVisible(IntPtr hWnd);

        [DllImport("user32", CharSet = CharSet.Auto)]
        public static extern IntPtr
        GetAncestor(IntPtr hwnd, Int32 flags);

        [DllImport("user32", CharSet = CharSet.Auto)]
        public static extern IntPtr
        GetParent(IntPtr hwnd);

        [DllImport("user32", CharSet = CharSet.Auto)]
        public static extern Boolean
        PostMessage(IntPtr hwnd, Int32 msg, IntPtr wparam, IntPtr lparam);

        // Path.取得するフォルダ番号
        private const Int32 CSIDL_COMMON_APPDATA = 0x0023;// 共通のアプリケーションデータフォルダパス
        private const Int32 CSIDL_PROGRAM_FILES = 0x0026;// Program Files フォルダパス
        private const Int32 CSIDL_WINDOWS = 0x0024;// Windows フォルダパス

        private const string STR_X86 = " (x86)";
        /// <summary>
        /// Must equal the length of STR_X86 (" (x86)" is six characters), because it is used to cut
        /// that suffix off the folder path.
        /// </summary>
        private const Int32 X86_LEN = 6;

        private const string STR_PROGRAM_DATA = "ProgramData";
        /// <summary>
        /// Must equal the length of STR_PROGRAM_DATA, eleven characters, since it selects the tail
        /// of the common application data path to compare.
        /// </summary>
        private const Int32 PROGRAM_DATA_LEN = 11;

        private const string STR_APP_DATA = @"Documents and Settings\All Users\Application Data";

        // ドライブレター(コロンとバックスラッシュを含めて3文字)の長さ
        private const Int32 DRIVE_LEN = 3;

        private const Int32 S_OK = 0;



        /// <summary>
        /// 指定されたファイル名が保護対象のフォルダ(Program Files、Windows、共通のアプリケーションデータ)配下か、
        /// 存在しないフォルダの場合には、falseを返します。
        /// </summary>
        /// <param name="saveFileName">ファイル名</param>
        /// <returns>保存できないフォルダの場合はfalse、それ以外はtrue</returns>
        public static bool IsValidFolder(string saveFileName)
        {
            // 超保険
            if (saveFileName.StartsWith("."))
            {
                // A path such as ".\a.xml" or "..\a.xml" is refused before any folder lookup.
                return false;
            }

            // 超保険(先頭が\で始まる不正なファイル名の場合、Program Filesフォルダを誤認しないようにする)
            if (saveFileName.StartsWith(@"\") && !saveFileName.StartsWith(@"\\"))
            {
                // A single leading backslash such as "\Program Files\a.xml" is refused, while a
                // UNC path starting with two backslashes goes on to the checks below.
                return false;
            }

            // Any exception thrown while resolving or testing the directory makes the path
            // unusable.
            try
            {
                if (!String.IsNullOrEmpty(saveFileName) && !System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(saveFileName)))
                {
                    // 存在しないパスを指定していたら、false
                    return false;
                }
            }
            catch
            {
                return false;
            }

            // 制限するフォルダの配列:Program Filesフォルダ、Windows、共通のアプリケーションデータフォルダ
            int[] arrProtectFolder = new int[] { CSIDL_PROGRAM_FILES, CSIDL_WINDOWS, CSIDL_COMMON_APPDATA, 0 };

            // Windowsのシステムフォルダにアクセス
            StringBuilder sbProtectFolder = new StringBuilder(MAX_PATH);

            // The trailing 0 in the array ends the loop, so the three protected folders are
            // checked in order.
            for (int iArry = 0; arrProtectFolder[iArry] != 0; iArry++)
            {
                // パスを取得
                int result = Utils.SHGetFolderPath(IntPtr.Zero, arrProtectFolder[iArry], IntPtr.Zero, Utils.SHGFP_TYPE_CURRENT, sbProtectFolder);

                // The buffer is refilled on each call, so a folder that cannot be looked up is
                // skipped and blocks nothing.
                if (result != S_OK)
                {
                    // 取得できなかったら次に
                    continue;
                }

                // 指定ファイルパス名と保護対象のフォルダ名と比較し"c:\hoge.xml" "c:"の一致を確認し
                // 完全一致で一致しない場合を除外しました。
                if (string.Compare(saveFileName, 0, sbProtectFolder.ToString() + @"\", 0, sbProtectFolder.Length + 1, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // 一致していた場合
                    return false;
                }

                // 64bitの場合も対応する
                if (arrProtectFolder[iArry] == CSIDL_PROGRAM_FILES && sbProtectFolder.Length >= X86_LEN
                    && (string.Compare(sbProtectFolder.ToString().Substring(sbProtectFolder.Length - X86_LEN, X86_LEN), STR_X86)) == 0)
                {
                    // For example "C:\Program Files (x86)" becomes "C:\Program Files", so the
                    // 64-bit program folder is refused as well.
                    string strPath = sbProtectFolder.ToString().Substring(0, sbProtectFolder.Length - X86_LEN);

                    // Comparing the folder plus a backslash over length+1 characters matches
                    // "C:\Program Files\a.xml" but not "C:\Program FilesX\a.xml".
                    if (string.Compare(saveFileName, 0, strPath + @"\", 0, strPath.Length + 1, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return false;
                    }
                }

                // 共通のアプリケーションデータフォルダの場合は、旧形式のパス(Application Data)での一致も判定する
                if (arrProtectFolder[iArry] == CSIDL_COMMON_APPDATA)
                {
                    string path = sbProtectFolder.ToString();

                    // 最後がProgramDataの場合
                    if (string.Compare(sbProtectFolder.ToString().Substring(sbProtectFolder.Length - PROGRAM_DATA_LEN, PROGRAM_DATA_LEN), STR_PROGRAM_DATA) == 0)
                    {
                        // ドライブレター(コロンとバックスラッシュを含めて3文字)を取得
                        path = path.Substring(0, DRIVE_LEN) + STR_APP_DATA;
                        // For example "C:\ProgramData" keeps "C:\" and yields "C:\Documents and
                        // Settings\All Users\Application Data", which is matched the same prefix
                        // way.
                        if (string.Compare(saveFileName, 0, path + @"\", 0, path.Length +1, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            return false;
                        }
                    }
                }
            }

            // Reached when the folder exists and no protected prefix matched.
            return true;
        }

    }
}
