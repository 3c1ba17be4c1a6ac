namespace Selnevel.RecordedVideoUtility.Data
{
    /// <summary>
    /// SD側動画情報
    /// </summary>
    public class SDMoiveData : BaseMovieData
    {
        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SDMoiveData()
            : base()
        {
        }

        /// <summary>
        /// ミニコンストラクタ
        /// </summary>
        /// <param name="data">BaseMovieData</param>
        public SDMoiveData(SDMoiveData data)
            : base(data)
        {
        }
        #endregion
    }
}
