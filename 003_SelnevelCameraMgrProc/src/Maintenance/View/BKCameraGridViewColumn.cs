namespace Selnevel.CameraMgrProc.Maintenance.View
{
    /// <summary>
    /// BKCameraGridViewColumn クラス (ソート矢印の表示は RSCameraGridViewColumn と同じ)
    /// </summary>
    public class BKCameraGridViewColumn : RSCameraGridViewColumn
    {
    }
}
