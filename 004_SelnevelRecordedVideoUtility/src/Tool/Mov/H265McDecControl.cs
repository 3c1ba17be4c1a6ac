/*
 * Declares the Cdecl entry points of a native H.265 decoding library, plus the delegate type
 * through which that library hands decoded images back to managed code.
 */
using System.Runtime.InteropServices;

namespace Selnevel.RecordedVideoUtility.Tool.Mov
{
    public class H265McDecControl
    {
        internal class NativeMethods
        {
            [DllImport("H265McDecodeController.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern void FreeDecLib();

            [DllImport("H265McDecodeController.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern void PutData(byte[] buf, int size);

            /// <summary>
            /// Decoding is requested for a frame range given as a starting frame index and a frame
            /// count, and the native result comes back as a bool.
            /// </summary>
            [DllImport("H265McDecodeController.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool StartDecode(int startFrameIndex, int decodeFrameLength);

            [DllImport("H265McDecodeController.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool StartDecodeAndPlay(int startFrameIndex, int decodeFrameLength);

            [DllImport("H265McDecodeController.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern void StopDecode();

            /// <summary>
            /// The delegate is marshalled as a raw function pointer, so callers must keep the
            /// delegate instance referenced for as long as native code may call it, or the garbage
            /// collector can reclaim it.
            /// </summary>
            [DllImport("H265McDecodeController.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern void SetDecodedImageCallback([MarshalAs(UnmanagedType.FunctionPtr)] H265DecodedImageCallback callback);
        }

        public delegate void H265DecodedImageCallback(
            DecodedImageInfo imageInfo);
    }
}
