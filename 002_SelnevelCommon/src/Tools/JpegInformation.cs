/*
 * Pulls a timestamp and an image size from an application APP0 segment in JPEG data. The segment
 * is found by scanning for an FF E0 marker with two signature bytes at +4 and +5. The path
 * overload only loads the file and hands the bytes to the array overload. Both scans give up at
 * the first start-of-scan marker (FF DA), because segments come before the scan data.
 */
using System;
using System.IO;
using System.Windows;

namespace Selnevel.Common.Tools
{
	public class JpegInformation
	{
		/// <summary>
		/// Base for the stored seconds. Its kind is Unspecified, so the result carries no time
		/// zone.
		/// </summary>
		private static readonly DateTime dtStartPoint = new DateTime(1970, 1, 1, 0, 0, 0);

		/// <summary>
		/// Jpegデバッグ情報(Jpeg@CCMT.exe, Jpeg_ADMIN.exeで解析可能な型式)を作成日時を取得する
		/// </summary>
		/// <param name="jpegFilePath">Jpegファイルのパス</param>
		/// <param name="date">1969/12/31以前の値は解析不可とし、使用側で対応する</param>
		/// <param name="offset">撮影日時の時差(分単位)。欠落した場合0で返却される</param>
		/// <returns></returns>
		/// <remarks>デバッグ情報をそのまま取得するため、撮影日時ではない</remarks>
		public static bool GetImageTime(string jpegFilePath, out DateTime date, out short offset)
		{
			// Any I/O failure, including a missing file, returns false with date MinValue and
			// offset 0.
			date = DateTime.MinValue;
			offset = 0;
			try
			{
				using (FileStream fileStream = new FileStream(jpegFilePath, FileMode.Open, FileAccess.Read))
				{
					byte[] jpegBytes = new byte[fileStream.Length];
					fileStream.Read(jpegBytes, 0, jpegBytes.Length);
					return JpegInformation.GetImageTime(jpegBytes, out date, out offset);
				}
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// Jpegデバッグ情報(Jpeg@CCMT.exe, Jpeg_ADMIN.exeで解析可能な型式)を作成日時を取得する
		/// </summary>
		/// <param name="jpegImageData">Jpegデータ</param>
		/// <param name="date">1969/12/31以前の値は解析不可とし、使用側で対応する</param>
		/// <param name="offset">撮影日時の時差(分単位)。欠落した場合0で返却される</param>
		/// <returns></returns>
        /// <remarks>デバッグ情報をそのまま取得するため、撮影日時ではない</remarks>
        public static bool GetImageTime(byte[] jpegImageData, out DateTime date, out short offset)
		{
			date = DateTime.MinValue;
			offset = 0;
			// The bound i + 39 keeps every read below inside the array, so data shorter than 40
			// bytes returns false.
			for (int i = 0; i + 39 < jpegImageData.Length; i++)
			{
				if (jpegImageData[i] == 0xFF)
				{
					if (jpegImageData[i + 1] == 0xE0 && jpegImageData[i + 4] == 0x56 && jpegImageData[i + 5] == 0x42)
					{
						//ブロードキャスト用(アプリ作成)
						long fileTime = (jpegImageData[i + 16] << 24) + (jpegImageData[i + 17] << 16) + (jpegImageData[i + 18] << 8) + jpegImageData[i + 19];
						// The big-endian seconds at +16..+19 are added to the base as 10,000,000
						// ticks each. offset comes from +20..+21. The 16-bit value at +38..+39
						// adds 10,000 ticks (one millisecond) per unit, so 86,400 seconds and 250
						// give one day and 250 ms after the base.
						DateTime dtEpoch = new DateTime(JpegInformation.dtStartPoint.Ticks + fileTime * 10000000);
						offset = (short)((jpegImageData[i + 20] << 8) + jpegImageData[i + 21]);
						date = new DateTime(dtEpoch.Ticks + ((jpegImageData[i + 38] << 8) + jpegImageData[i + 39]) * 10000L);
						return true;
					}
					if (jpegImageData[i + 1] == 0xDA)
					{
						return false;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Jpegデバッグ情報(Jpeg@CCMT.exe, Jpeg_ADMIN.exeで解析可能な型式)から画像サイズを取得する
		/// </summary>
		/// <param name="jpegImageData">Jpegデータ</param>
		/// <param name="imageSize">取得した画像サイズ。取得できない場合はSize.Emptyで返却される</param>
		/// <returns></returns>
		public static bool GetImageSize(byte[] jpegImageData, out Size imageSize)
		{
			imageSize = Size.Empty;
			// The bound i + 37 keeps the width and height reads inside the array.
			for (int i = 0; i + 37 < jpegImageData.Length; i++)
			{
				if (jpegImageData[i] == 0xFF)
				{
					if (jpegImageData[i + 1] == 0xE0 && jpegImageData[i + 4] == 0x56 && jpegImageData[i + 5] == 0x42)
					{
						//ブロードキャスト用(アプリ作成)
						imageSize = new Size(((jpegImageData[i + 34] << 8) + jpegImageData[i + 35]), ((jpegImageData[i + 36] << 8) + jpegImageData[i + 37]));
						return true;
					}
					if (jpegImageData[i + 1] == 0xDA)
					{
						return false;
					}
				}
			}
			return false;
		}
	}
}
