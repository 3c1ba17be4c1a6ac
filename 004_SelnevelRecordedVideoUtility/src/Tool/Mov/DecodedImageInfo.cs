namespace Selnevel.RecordedVideoUtility.Tool.Mov {
    using System;

    /// <summary>
    /// DecodedImageInfo構造体です。
    /// </summary>
    public struct DecodedImageInfo {
        /// <summary>
        /// デコード画像バッファ
        /// </summary>
        public IntPtr imageBuffer;
        /// <summary>
        /// 画像バイトサイズ
        /// </summary>
        public int imageSize;
        /// <summary>
        /// 画像幅
        /// </summary>
        public int width;
        /// <summary>
        /// 画像高さ
        /// </summary>
        public int height;
        /// <summary>
        /// デコード時間[msec]
        /// </summary>
        public int decodeTime;
        /// <summary>
        /// デコードエラー
        /// </summary>
        public int isDecodeError;
    }
}
