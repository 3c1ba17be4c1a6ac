/*
 * Exception and debug hooks that do no work: each method ignores its arguments and returns false.
 * Callers that branch on the result therefore always take the false path, and callers that discard
 * it are unaffected.
 */
using System;
using System.Reflection;
using Selnevel.CameraMgrProc.Camera.Base;

namespace Selnevel.CameraMgrProc.Utilities.ExceptionHandling
{
    public static class ExceptionHandling
    {
        /// <summary>
        /// Common processing when exception.
        /// </summary>
        /// <param name="e">Thrown exception.</param>
        /// <returns>Whether restart or exit.</returns>
        public static bool OnException(Exception e)
        {
            // Returns false for every exception; the message box helpers call it from their catch
            // blocks and discard the result.
            return false;
        }

        /// <summary>
        /// Common processing when exception (If called from camera instance.)
        /// </summary>
        /// <param name="e">Thrown exception.</param>
        /// <param name="camera">Camera Instance.</param>
        /// <returns>Whether restart or exit.</returns>
        public static bool OnExceptionCamera(Exception e, CameraBase camera)
        {
            // Returns false without reading either the exception or the camera.
            return false;
        }

        #region Temp 

        // for debug.
        public static bool DebugFunc(MethodBase method)
        {
            return false;
        }

        // for debug.
        public static bool DebugFunc(MethodBase method ,string str)
        {
            return false; 
        }

        #endregion
    }
}
