/*
 * Common helpers of the camera manager: resource strings, cultures, default folders, password
 * encryption for exported camera lists and setting files, the padded password sent to the camera,
 * character/Base64 encoding, version comparison, the WS-Discovery UUID built from a MAC address,
 * the PC's network addresses and the command-line switches. SHGetFolderPath and
 * SetThreadExecutionState are Windows API (outside code) and only declared here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using Selnevel.CameraMgrProc.Utilities.Msg;

namespace Selnevel.CameraMgrProc.Utilities
{
    /// <summary>
    /// 共通ユーティリティ
    /// </summary>
    public static class Utils
    {
        #region 定義

        /// <summary>サポート機能（SupportFunc の実行機能）</summary>
        public enum SupportFunction
        {
            FWUP,   // ファームウェアアップデート
            BK,     // バックアップ
            RS,     // リストア
            MU,     // メモリーカード マウント/アンマウント
            MOB,    // モバイルアプリ アップロード
        }

        /// <summary>保守処理の結果（CameraBase.ErrorCode と比較）</summary>
        public enum returnValue
        {
            RV_NOERROR = 0, // 正常終了
            RV_CANCEL = 3,  // ユーザー操作による中断
        }

        /// <summary>SetThreadExecutionState のフラグ</summary>
        [Flags]
        public enum ExecutionState : uint
        {
            SystemRequired = 0x00000001,
        }

        /// <summary>PC のネットワークアドレス（IPv4）</summary>
        public class PCAddress
        {
            public string Address { get; set; }
            public string SubNetMask { get; set; }
            public string DefaultGateway { get; set; }
        }

        /// <summary>共通のアプリケーションデータフォルダ</summary>
        public const int CSIDL_COMMON_APPDATA = 0x0023;
        /// <summary>現在のフォルダパスを取得</summary>
        public const uint SHGFP_TYPE_CURRENT = 0;

        /// <summary>数値・日時の変換に使う en-US カルチャ</summary>
        public static readonly CultureInfo CultureInfoUS = CultureInfo.GetCultureInfo("en-US");
        /// <summary>StartsWithByCi の比較カルチャ</summary>
        public static readonly CultureInfo CiForStartsWith = CultureInfo.InvariantCulture;
        /// <summary>アドミン値（小数）の TryParse スタイル</summary>
        public const NumberStyles TryParseStyle = NumberStyles.Float;

        /// <summary>PC のネットワークアドレス一覧（GetPCAddress で設定）</summary>
        public static List<PCAddress> PCAddressList;

        /// <summary>起動オプション -down：ファームウェアのバージョンダウンを許可</summary>
        public static bool IsVerDown { get; set; }
        /// <summary>起動オプション -admin</summary>
        public static bool IsAdmin { get; set; }
        /// <summary>起動オプション -debug</summary>
        public static bool IsDev { get; set; }

        /// <summary>強調表示のブラシ</summary>
        public static Brush BBrush { get { return Brushes.Black; } }
        /// <summary>非表示のブラシ</summary>
        public static Brush NoBrush { get { return Brushes.Transparent; } }

        // エクスポートするパスワードの暗号鍵（アプリケーション固定）
        private const string CRYPT_KEY_SOURCE = "Selnevel CameraManagementTool password export";
        private static readonly byte[] CRYPT_SALT = Encoding.ASCII.GetBytes("CCMT-ELTEVEX");
        private const int CRYPT_ITERATIONS = 1000;

        #endregion

        #region Windows API

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, uint dwFlags, StringBuilder pszPath);

        [DllImport("kernel32.dll")]
        public static extern ExecutionState SetThreadExecutionState(ExecutionState esFlags);

        #endregion

        #region リソース・メッセージ

        /// <summary>
        /// アプリケーションリソースから文字列を取得する
        /// </summary>
        /// <param name="key">リソースキー</param>
        /// <returns>文字列（キーが無い、または文字列でない場合は空文字）</returns>
        public static string GetResourceString(string key)
        {
            try
            {
                if (!string.IsNullOrEmpty(key) && Application.Current != null)
                {
                    return Application.Current.TryFindResource(key) as string ?? string.Empty;
                }
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// ファームウェアアップデート実行を確認する
        /// </summary>
        /// <returns>true:実行する</returns>
        public static bool ConfirmFirmUpdateExecution()
        {
            return CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_FarmUpdateExecution) == MessageBoxResult.Yes;
        }

        #endregion

        #region フォルダ

        /// <summary>
        /// ダイアログの初期フォルダを取得する
        /// </summary>
        /// <param name="path">フォルダ（isFilePath=true ならファイル）のパス</param>
        /// <param name="isFilePath">path がファイルパスかどうか</param>
        /// <returns>path のフォルダが存在すればそのフォルダ、無ければマイドキュメント</returns>
        public static string GetDefaultDirPath(string path, bool isFilePath = false)
        {
            string dir = (isFilePath && !string.IsNullOrEmpty(path)) ? Path.GetDirectoryName(path) : path;
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
            {
                dir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }
            return dir;
        }

        #endregion

        #region 暗号化・文字変換

        /// <summary>
        /// パスワードを暗号化する（AES、鍵はアプリケーション固定）
        /// </summary>
        /// <param name="plainText">平文</param>
        /// <returns>IV＋暗号文の Base64 文字列（失敗時は空文字）</returns>
        public static string EncryptString(string plainText)
        {
            if (plainText == null)
            {
                return string.Empty;
            }
            try
            {
                using (Aes aes = CreateCryptAes())
                using (ICryptoTransform enc = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(plainText);
                    byte[] cipher = enc.TransformFinalBlock(plain, 0, plain.Length);
                    return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// EncryptString で暗号化したパスワードを復号する
        /// </summary>
        /// <param name="cipherData">Convert.FromBase64String した暗号データ</param>
        /// <returns>平文（失敗時は空文字）</returns>
        public static string DecryptString(byte[] cipherData)
        {
            try
            {
                using (Aes aes = CreateCryptAes())
                {
                    int ivLength = aes.BlockSize / 8;
                    aes.IV = cipherData.Take(ivLength).ToArray();
                    using (ICryptoTransform dec = aes.CreateDecryptor())
                    {
                        byte[] plain = dec.TransformFinalBlock(cipherData, ivLength, cipherData.Length - ivLength);
                        return Encoding.UTF8.GetString(plain);
                    }
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private static Aes CreateCryptAes()
        {
            Aes aes = Aes.Create();
            using (var keyBytes = new Rfc2898DeriveBytes(CRYPT_KEY_SOURCE, CRYPT_SALT, CRYPT_ITERATIONS))
            {
                aes.Key = keyBytes.GetBytes(32);
            }
            aes.GenerateIV();
            return aes;
        }

        /// <summary>
        /// パスワードを乱数で固定長にして暗号化する
        /// size バイトの領域にパスワード（UTF-8）、終端 0、残りを乱数で埋め、乱数の 1 バイトで XOR する。
        /// 結果は XOR 値と領域の 16 進文字列（2 + size * 2 文字）。
        /// </summary>
        /// <param name="password">パスワード</param>
        /// <param name="size">領域のバイト数</param>
        /// <returns>暗号化文字列（パスワードが領域に収まらない場合は空文字）</returns>
        public static string EncryptStringByRandomNum(string password, int size)
        {
            if (password == null || size <= 0)
            {
                return string.Empty;
            }
            byte[] pass = Encoding.UTF8.GetBytes(password);
            if (pass.Length > size)
            {
                return string.Empty;
            }
            byte[] buf = new byte[size];
            byte[] key = new byte[1];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(buf);
                rng.GetBytes(key);
            }
            Array.Copy(pass, buf, pass.Length);
            if (pass.Length < size)
            {
                buf[pass.Length] = 0;
            }
            StringBuilder result = new StringBuilder(key[0].ToString("X2"));
            foreach (byte b in buf)
            {
                result.Append(((byte)(b ^ key[0])).ToString("X2"));
            }
            return result.ToString();
        }

        /// <summary>
        /// name=value 形式に入れる値の文字をエスケープする（URL エンコード）
        /// </summary>
        public static string CharEncode(string value)
        {
            return Uri.EscapeDataString(value ?? string.Empty);
        }

        /// <summary>
        /// CharEncode した値を元に戻す
        /// </summary>
        public static string CharDecode(string value)
        {
            return Uri.UnescapeDataString(value ?? string.Empty);
        }

        /// <summary>
        /// 文字列（UTF-8）を Base64 にする
        /// </summary>
        public static string Base64Encode(string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value ?? string.Empty));
        }

        /// <summary>
        /// Base64 を文字列（UTF-8）に戻す
        /// </summary>
        public static string Base64Decode(string value)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(value ?? string.Empty));
        }

        /// <summary>
        /// CSV の項目をダブルクォーテーションで囲む（中の " は "" にする）
        /// </summary>
        public static string AddDoubleQuotation(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        #endregion

        #region 比較・解析

        /// <summary>
        /// バージョン文字列を数値の並びとして比較する（"1.10.0" &gt; "1.9.2"、足りない桁は 0）
        /// </summary>
        /// <returns>負:a が古い　0:同じ　正:a が新しい</returns>
        public static int CompareVersion(string a, string b)
        {
            long[] x = Regex.Matches(a ?? string.Empty, @"\d+").Cast<Match>().Select(m => long.Parse(m.Value, CultureInfoUS)).ToArray();
            long[] y = Regex.Matches(b ?? string.Empty, @"\d+").Cast<Match>().Select(m => long.Parse(m.Value, CultureInfoUS)).ToArray();
            for (int i = 0; i < Math.Max(x.Length, y.Length); i++)
            {
                int result = (i < x.Length ? x[i] : 0).CompareTo(i < y.Length ? y[i] : 0);
                if (result != 0)
                {
                    return result;
                }
            }
            return 0;
        }

        /// <summary>
        /// 16 進数字かどうか
        /// </summary>
        public static bool IsXDigit(char c)
        {
            return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
        }

        /// <summary>
        /// バイト列の中でパターンが最初に現れる位置を取得する
        /// </summary>
        /// <returns>位置（見つからない場合は -1）</returns>
        public static int PatternAt(byte[] data, byte[] pattern)
        {
            for (int i = 0; i + pattern.Length <= data.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// MAC アドレスからカメラの WS-Discovery UUID 文字列を作る
        /// 形式は "00000000-0000-1000-8000-" + MAC の 12 桁（isUpperCase=true は大文字、false は小文字）
        /// </summary>
        /// <param name="macAddress">MAC アドレス（区切り ':' '-' は任意）</param>
        /// <param name="uuid">UUID 文字列（MAC が不正な場合は空文字）</param>
        /// <param name="isUpperCase">MAC 部分を大文字にするかどうか</param>
        public static void GetUuidStr(string macAddress, ref string uuid, bool isUpperCase = true)
        {
            string mac = (macAddress ?? string.Empty).Replace(":", string.Empty).Replace("-", string.Empty);
            if (mac.Length != 12 || !mac.All(IsXDigit))
            {
                uuid = string.Empty;
                return;
            }
            uuid = "00000000-0000-1000-8000-" + (isUpperCase ? mac.ToUpperInvariant() : mac.ToLowerInvariant());
        }

        #endregion

        #region PC のネットワーク

        /// <summary>
        /// PC の IPv4 アドレス・サブネットマスク・デフォルトゲートウェイを PCAddressList に取得する
        /// </summary>
        public static void GetPCAddress()
        {
            List<PCAddress> list = new List<PCAddress>();
            try
            {
                foreach (NetworkInterface nic in GetActiveInterfaces())
                {
                    IPInterfaceProperties prop = nic.GetIPProperties();
                    string gateway = prop.GatewayAddresses.Select(g => g.Address)
                        .Where(g => g.AddressFamily == AddressFamily.InterNetwork)
                        .Select(g => g.ToString()).FirstOrDefault() ?? string.Empty;
                    foreach (UnicastIPAddressInformation uni in prop.UnicastAddresses)
                    {
                        if (uni.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            list.Add(new PCAddress { Address = uni.Address.ToString(), SubNetMask = Convert.ToString(uni.IPv4Mask), DefaultGateway = gateway });
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            PCAddressList = list;
        }

        /// <summary>
        /// PC が現在 AutoIP（169.254.0.0/16）のアドレスを持っているかどうか
        /// </summary>
        public static bool IsValidAutoIPCurrent()
        {
            return GetActiveUnicastAddresses().Any(a => a.AddressFamily == AddressFamily.InterNetwork && a.ToString().StartsWith("169.254."));
        }

        /// <summary>
        /// PC が現在 IPv6 アドレスを持っているかどうか
        /// </summary>
        public static bool IsValidIPv6Current()
        {
            return GetActiveUnicastAddresses().Any(a => a.AddressFamily == AddressFamily.InterNetworkV6);
        }

        private static IEnumerable<NetworkInterface> GetActiveInterfaces()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up
                && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }

        private static IEnumerable<System.Net.IPAddress> GetActiveUnicastAddresses()
        {
            try
            {
                return GetActiveInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses.Select(u => u.Address)).ToList();
            }
            catch (Exception)
            {
                return new List<System.Net.IPAddress>();
            }
        }

        #endregion
    }
}
