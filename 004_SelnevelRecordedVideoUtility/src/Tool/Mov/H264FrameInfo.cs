using System;
using System.Collections.Generic;

namespace Selnevel.RecordedVideoUtility.Tool.Mov
{
    /// <summary>
    /// フレーム管理クラス　
    /// </summary>
    public class H264FrameInfo
    {
        /// <summary>
        /// 識別ID
        /// </summary>
        public Guid UniqueID { get; private set; }
        /// <summary>
        /// フレーム数
        /// </summary>
        public int FrameCount { get; set; }
        /// <summary>
        /// 開始時刻
        /// </summary>
        public DateTime StartTime { get; set; }
        /// <summary>
        /// 終了時刻
        /// </summary>
        public DateTime EndTime { get; set; }
        /// <summary>
        /// 映像ファイル番号
        /// </summary>
        public int MovFileIndex { get; set; }

        /// <summary>
        /// 空き時間かどうかフラグ
        /// </summary>
        public bool IsFreeTime { get; set; }

        /// <summary>
        /// フレームごとの再生時間(単位はミリ秒）
        /// </summary>
        private List<double> frameDurationList = new List<double>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public H264FrameInfo()
        {
            UniqueID = Guid.NewGuid();
        }

        /// <summary>
        ///  リストにフレームごとの再生時間を加える
        /// </summary>
        /// <param name="duration">1フレームあたりの再生時間</param>
        public void AddDuration(double duration)
        {
            frameDurationList.Add(duration);
        }

        /// <summary>
        /// 再生情報を返す
        /// </summary>
        /// <returns></returns>
        public List<double> GetFrameDurationList()
        {
            return frameDurationList;
        }

        /// <summary>
        /// フレーム開始から指定フレームスタートまでの時間をミリ秒単位で返す
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public double GetOffsetTime(int index)
        {
            double ret = 0;
            if (index >= frameDurationList.Count)
            {
                return ret;
            }
            for (int i = 0; i < index; i++)
            {
                ret += frameDurationList[i];
            }
            return ret;
        }
    }
}
