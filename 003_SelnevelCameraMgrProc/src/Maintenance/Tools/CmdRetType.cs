/*
 * Command result codes: zero means success, and any other value names the failure kind.
 */
namespace Selnevel.CameraMgrProc.Maintenance.Tools
{
    /// <summary>
    /// コマンドの実行結果(失敗理由)
    /// </summary>
    public enum CmdRetType : int
    {
        retOK = 0,
        NetErr = 1,
        AuthErr = 2,
        SentErr = 3,
        FileErr = 4,
    }
}
