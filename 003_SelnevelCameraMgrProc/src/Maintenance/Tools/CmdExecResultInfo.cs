/*
 * Holds the outcome of one command run: its result type, the command text and the response text.
 */
namespace Selnevel.CameraMgrProc.Maintenance.Tools
{
    public class CmdExecResultInfo
    {
        public CmdRetType ResultType;
        public string CmdData;
        public string ResponseData;

        //-----------------------------------------------------------------------
        //!	@brief		コンストラクタ
        //!	@note		
        //-----------------------------------------------------------------------
        public CmdExecResultInfo()
        {
            // A fresh instance reads as success, with an empty command and an empty response
            // rather than null.
            ResultType = CmdRetType.retOK;
            CmdData = string.Empty;
            ResponseData = string.Empty;
        }
    }
}
