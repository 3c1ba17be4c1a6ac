using Selnevel.CameraMgrProc.Maintenance.View;

namespace Selnevel.CameraMgrProc.CameraConfiguration.View
{
    /// <summary>
    /// CameraGridViewColumn クラス (ソート矢印の表示は MUCameraGridViewColumn と同じ)
    /// </summary>
    public class CameraGridViewColumn : MUCameraGridViewColumn
    {
    }
}
