// Stand-in for the SHDocVw COM type library ("Microsoft Internet Controls", ieframe.dll), which is
// outside code: only the IWebBrowser2 members that 002 calls, late-bound through IDispatch by their DISPIDs.
using System.Runtime.InteropServices;

namespace SHDocVw
{
    [ComImport, Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWebBrowser2
    {
        [DispId(201)] object Parent { get; }
        [DispId(211)] string LocationURL { get; }
        [DispId(403)] bool StatusBar { get; set; }
        [DispId(404)] string StatusText { get; set; }
        [DispId(405)] int ToolBar { get; set; }
        [DispId(406)] bool MenuBar { get; set; }
        [DispId(555)] bool AddressBar { get; set; }
    }
}
