namespace Selnevel.CameraMgrProc.Maintenance.Tools
{
    /// <summary>
    /// バックアップデータ情報格納クラス
    /// </summary>
    public class BackupDataInfo
    {
		#region フィールド

        /// <summary>
        /// バックアップデータのサイズ
        /// </summary>
        public int nSize;

        /// <summary>
        /// バックアップデータの位置
        /// </summary>
        public int nPos;
		#endregion
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BackupDataInfo()
        {
            nSize = -1;
            nPos = 0;
        }
    }

    /// <summary>
    /// バックアップファイル情報格納クラス
    /// </summary>
    public class BackupFileInfo
    {
        /// <summary>
        /// バックアップリストア対象のパス
        /// </summary>
        public string BKRSpath;

        /// <summary>
        /// バックアップリストア対象の種別
        /// </summary>
        public BKRSfileType BKRStype;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BackupFileInfo()
        {
        }

        /// <summary>
        /// バックアップリストア対象の種別
        /// </summary>
        public enum BKRSfileType
        {
            CONFIG_TYPE_REQUIRED = 0,
            CONFIG_TYPE_PASSWD = 1,
            CONFIG_TYPE_OPTION = 2,
            CONFIG_TYPE_NORESTORE = 3
        }
    }
}
