/*
 * A COM interface, bound by its GUID, whose one method returns a raw pointer for a requested
 * service and interface GUID.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;

namespace Selnevel.Common.NetWork
{
  [ComImport,
 SuppressUnmanagedCodeSecurity,
 InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
 Guid("6d5140c1-7436-11ce-8034-00aa006009fa")]
  internal interface IServiceProvider
  {
    [SuppressUnmanagedCodeSecurity]
    IntPtr QueryService(ref Guid guidService, ref Guid riid);
  }
}
