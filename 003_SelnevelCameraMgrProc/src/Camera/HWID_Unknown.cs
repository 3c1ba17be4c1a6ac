/*
 * Fallback camera type that marks itself as an unknown hardware ID and does no cleanup.
 */
using Selnevel.CameraMgrProc.Camera.Base;

namespace Selnevel.CameraMgrProc.Camera
{
class HWID_Unknown : CameraBase
{
	public HWID_Unknown()
	{
		IsUnknownHWID = true;
	}

	public override void Cleanup()
	{ }
}
}
