namespace Selnevel.CameraMgr
{
    /// <summary>
    /// ログの出力領域（Log.PutLog の第2引数）
    /// </summary>
    public enum ApplicationLogArea
    {
        /// <summary> その他 </summary>
        OTHER = 0,
    }
}
