/*
 * Sets the inherited MutexName to the fixed camera management tool name in its constructor, so
 * this type differs from ExclusiveStartControl only in the name it supplies.
 */
using Selnevel.Common.Tools;

namespace Selnevel.CameraMgr.Tools
{
    /// <summary>
    /// カメラ管理ツールの重複起動制御（カメラ管理ツール用のミューテックス名）
    /// </summary>
    public class ExclusiveStartControlForCameraMgr : ExclusiveStartControl
    {
        /// <summary> カメラ管理ツールのミューテックス名 </summary>
        private const string MUTEX_NAME_FOR_CAMERAMGR = "CameraManagementTool";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ExclusiveStartControlForCameraMgr()
        {
            this.MutexName = MUTEX_NAME_FOR_CAMERAMGR;
        }
    }
}
