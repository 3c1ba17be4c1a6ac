/*
 * Shows message boxes in several ways and can later close all of them at once. Show and
 * ShowByWin32API each push an entry onto messageBoxDetails, take the lock, install a thread-local
 * CBT hook and show a modal box; when the box window activates, CBTProc stores its handle in the
 * newest entry, removes the hook and releases the lock. After the box returns, its entry is
 * removed. HideAll closes the modeless and exception windows and sends every recorded box a button
 * command. Caption is shared by every kind of box an instance shows.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Threading;

namespace Selnevel.Common.Tools
{
    public class MessageBoxEx
    {
        // CBT hook procedure
        private delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        // Button identifiers
        private enum ButtonID
        {
            /// <summary>
            /// These values are the Win32 command IDs for the OK, Cancel and No buttons, sent as
            /// WM_COMMAND by HideAll.
            /// </summary>
            IDOK = 1, IDCANCEL = 2, IDNO = 7 //Only required IDs are specified
        }

        /// <summary>
        /// One entry per box on screen; WindowHandle stays zero until CBTProc catches the box's
        /// activation.
        /// </summary>
        private class MessageBoxDetail
        {
            public IntPtr WindowHandle { get; set; }
            public MessageBoxButton displayedMessageBoxButtonType { get; set; }

            public MessageBoxDetail()
            {
                this.WindowHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Taken before the hook is installed and released in CBTProc, so the array cannot change
        /// between pushing an entry and recording its window handle. Monitor is reentrant, so the
        /// same thread can enter again after the box returns.
        /// </summary>
        private readonly object syncObject = new object();
        private IntPtr hookHandle = IntPtr.Zero;

        private const int WH_CBT = 5;
        private const int HCBT_ACTIVATE = 5;
        /// <summary>
        /// Starts empty and grows or shrinks by one per box; the last element is always the newest
        /// box, which CBTProc fills.
        /// </summary>
        private MessageBoxDetail[] messageBoxDetails = new MessageBoxDetail[] { };
        /// <summary>
        /// Kept in a field so the delegate stays alive while the native hook holds a pointer to it;
        /// a collected delegate would leave the hook calling freed code.
        /// </summary>
        private HookProc CBTHookProcedure;
        private ModelessMessageBox modelessMessageBox;
        private ExceptionMessageBox exceptionMessageBox;

        public MessageBoxEx()
        {
            this.Caption = String.Empty;
            this.CBTHookProcedure = new HookProc(this.CBTProc);
        }

        public string Caption { get; set; }

        public MessageBoxResult Show(string messageBoxText, MessageBoxButton messageBoxButton, MessageBoxImage messageBoxIcon)
        {
            // Returns None without showing anything when there is no WPF application or main
            // window, because the box is owned by the main window.
            if (Application.Current == null || Application.Current.MainWindow == null)
            {
                return MessageBoxResult.None;
            }

            // Normally exited in CBTProc when the box activates, or straight away below if the
            // hook cannot be installed.
            Monitor.Enter(this.syncObject);

            //Setups the array of data structures containing message box details.
            int length = messageBoxDetails.Length;
            // For example, with two boxes already open, length is 2, the array grows to 3, and
            // index 2 holds the new box.
            Array.Resize(ref messageBoxDetails, messageBoxDetails.Length + 1);
            messageBoxDetails[length] = new MessageBoxDetail();
            messageBoxDetails[length].displayedMessageBoxButtonType = messageBoxButton;

            //Setups up a hook callback procedure necessary to capture the message box window.
            if ((this.hookHandle = NativeMethods.SetWindowsHookEx(WH_CBT, this.CBTHookProcedure, IntPtr.Zero, NativeMethods.GetCurrentThreadId())) ==
                 IntPtr.Zero)
            {
                // Without a hook the box is still shown, but its handle is never recorded, so
                // HideAll cannot close it.
                Monitor.Exit(this.syncObject);
            }

            //Displays the message box.
            MessageBoxResult msgBoxDisplayResult
                = MessageBox.Show(Application.Current.MainWindow, messageBoxText, this.Caption, messageBoxButton, messageBoxIcon);

            //Cleans up some stuff after displaying the message box.
            Monitor.Enter(this.syncObject);
            // Removes this box's entry by shifting any later entries down one. With three entries
            // and this box at index 1, element 2 moves to 1 and the array shrinks to two.
            Array.Copy(messageBoxDetails, length + 1, messageBoxDetails, length, messageBoxDetails.Length - (length + 1));
            Array.Resize(ref messageBoxDetails, messageBoxDetails.Length - 1);
            Monitor.Exit(this.syncObject);

            return msgBoxDisplayResult;
        }

        //ModelessMessageBox表示
        public void ShowModeless(string messageBoxText, MessageBoxButton messageBoxButton, MessageBoxImage messageBoxIcon)
        {
            // Passing false keeps the message on one line without a width cap.
            this.ShowModeless(messageBoxText, messageBoxButton, messageBoxIcon, false);
        }
        public void ShowModeless(string messageBoxText, MessageBoxButton messageBoxButton, MessageBoxImage messageBoxIcon, bool isTextWrap)
        {
            // Closes any modeless box already open, so an instance keeps at most one at a time.
            this.HideModeless();
            this.modelessMessageBox = new ModelessMessageBox();
            // ModelessMessageBox.Show uses Window.Show, so this call returns immediately and gives
            // no button result.
            this.modelessMessageBox.Show(messageBoxText, this.Caption, messageBoxButton, messageBoxIcon, isTextWrap);
        }
        public void HideModeless()
        {
            if (this.modelessMessageBox != null)
            {
                this.modelessMessageBox.Close();
            }
        }

        public MessageBoxResult ShowTopMost(string messageBoxText, MessageBoxButton messageBoxButton, MessageBoxImage messageBoxIcon)
        {
            // A zero handle leaves the box without an owner window; the extra flag is the Win32
            // topmost style, keeping the box above other windows.
            return this.ShowByWin32API(new IntPtr(0), messageBoxText, messageBoxButton, messageBoxIcon, 0x00040000u);
        }

        public MessageBoxResult ShowOnCurrentApplication(string messageBoxText, MessageBoxButton messageBoxButton, MessageBoxImage messageBoxIcon)
        {
            if (Application.Current != null && Application.Current.MainWindow != null)
            {
                // The main window's native handle becomes the owner, and no extra style bits are
                // added.
                return this.ShowByWin32API(new WindowInteropHelper(Application.Current.MainWindow).Handle, messageBoxText, messageBoxButton, messageBoxIcon, 0x00000000u);
            }
            else
            {
                // Without a main window, this falls back to an ownerless topmost box.
                return this.ShowTopMost(messageBoxText, messageBoxButton, messageBoxIcon);
            }
        }

        /// <summary>
        /// messageBoxType carries the caller's extra style bits; the button and icon flags are ORed
        /// onto it, and the entry and hook handling match Show.
        /// </summary>
        public MessageBoxResult ShowByWin32API(IntPtr hWnd, string messageBoxText, MessageBoxButton messageBoxButton, MessageBoxImage messageBoxIcon, uint messageBoxType)
        {
            Monitor.Enter(this.syncObject);

            //Setups the array of data structures containing message box details.
            int length = messageBoxDetails.Length;
            Array.Resize(ref messageBoxDetails, messageBoxDetails.Length + 1);
            messageBoxDetails[length] = new MessageBoxDetail();
            messageBoxDetails[length].displayedMessageBoxButtonType = messageBoxButton;

            //Setups up a hook callback procedure necessary to capture the message box window.
            if ((this.hookHandle = NativeMethods.SetWindowsHookEx(WH_CBT, this.CBTHookProcedure, IntPtr.Zero, NativeMethods.GetCurrentThreadId())) ==
                 IntPtr.Zero)
            {
                Monitor.Exit(this.syncObject);
            }

            // OK adds nothing because its Win32 flag is zero. For example, YesNo with Question
            // from ShowTopMost gives 0x40000 | 0x4 | 0x20 = 0x40024.
            switch (messageBoxButton)
            {
                case MessageBoxButton.OKCancel:
                    messageBoxType |= 0x00000001;
                    break;
                case MessageBoxButton.YesNoCancel:
                    messageBoxType |= 0x00000003;
                    break;
                case MessageBoxButton.YesNo:
                    messageBoxType |= 0x00000004;
                    break;
            }
            // The enum aliases Hand, Stop, Exclamation and Asterisk share values with these cases
            // and are mapped the same way; None adds no icon.
            switch (messageBoxIcon)
            {
                case MessageBoxImage.Error:
                    messageBoxType |= 0x00000010;
                    break;
                case MessageBoxImage.Question:
                    messageBoxType |= 0x00000020;
                    break;
                case MessageBoxImage.Warning:
                    messageBoxType |= 0x00000030;
                    break;
                case MessageBoxImage.Information:
                    messageBoxType |= 0x00000040;
                    break;
            }

            //Displays the message box.
            int msgBoxDisplayResult
                = NativeMethods.MessageBox(hWnd, messageBoxText, this.Caption, messageBoxType);

            //Cleans up some stuff after displaying the message box.
            Monitor.Enter(this.syncObject);
            // Same entry removal as in Show, done under the lock.
            Array.Copy(messageBoxDetails, length + 1, messageBoxDetails, length, messageBoxDetails.Length - (length + 1));
            Array.Resize(ref messageBoxDetails, messageBoxDetails.Length - 1);
            Monitor.Exit(this.syncObject);

            // Win32 returns 1 for OK, 2 for Cancel, 6 for Yes and 7 for No; any other value, such
            // as 0 when the call fails, becomes None.
            switch (msgBoxDisplayResult)
            {
                case 1:
                    return MessageBoxResult.OK;
                case 2:
                    return MessageBoxResult.Cancel;
                case 6:
                    return MessageBoxResult.Yes;
                case 7:
                    return MessageBoxResult.No;
            }

            return MessageBoxResult.None;
        }

        //ExceptionMessageBox表示
        public void ShowExcept(string messageBoxText, MessageBoxImage messageBoxIcon, string errorInfo)
        {
            // Replaces any open exception box; ExceptionMessageBox.Show blocks in ShowDialog, so
            // this call returns only after that dialog closes.
            this.HideExcept();
            this.exceptionMessageBox = new ExceptionMessageBox();
            this.exceptionMessageBox.Show(messageBoxText, this.Caption, messageBoxIcon, errorInfo);
        }
        public void HideExcept()
        {
            if (this.exceptionMessageBox != null)
            {
                exceptionMessageBox.Close();
            }
        }

        public void HideAll()
        {
            this.HideModeless();
            this.HideExcept();

            // Works newest first and skips entries whose window handle was never captured.
            for (int pos = this.messageBoxDetails.Length - 1; pos >= 0; pos--)
            {
                if (this.messageBoxDetails[pos].WindowHandle != IntPtr.Zero)
                {
                    ButtonID buttonID;
                    // A Yes/No box has no Cancel button, so No is sent to it; every other button
                    // set receives Cancel.
                    if (this.messageBoxDetails[pos].displayedMessageBoxButtonType == MessageBoxButton.YesNo)
                    {
                        buttonID = ButtonID.IDNO;
                    }
                    else
                    {
                        buttonID = ButtonID.IDCANCEL;
                    }

                    //Closes all of the message boxes directly from outside by using the WM_COMMAND and specifying the button identifier
                    NativeMethods.SendMessage(this.messageBoxDetails[pos].WindowHandle, 0x0111, new IntPtr((int)buttonID), IntPtr.Zero);
                }
            }
        }

        /// <summary>
        /// Runs on this thread for each CBT event while the hook is set; the first activation is
        /// taken to be the new box and is recorded in the last entry.
        /// </summary>
        private IntPtr CBTProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            //This is where we acquire the window handle of the activated message box.
            if (nCode == HCBT_ACTIVATE)
            {
                if (this.messageBoxDetails[this.messageBoxDetails.Length - 1] != null)
                {
                    this.messageBoxDetails[this.messageBoxDetails.Length - 1].WindowHandle = wParam;
                }

                NativeMethods.UnhookWindowsHookEx(this.hookHandle);
                this.hookHandle = IntPtr.Zero; //only to make sure that we unhooked it
                // Releases the lock taken before the box appeared, which lets other calls change
                // the array while this box is open.
                Monitor.Exit(this.syncObject);
            }
            else
            {
                // Other CBT events are passed to the next hook, but its result is discarded;
                // returning zero lets the operation proceed.
                NativeMethods.CallNextHookEx(this.hookHandle, nCode, wParam, lParam);
            }

            return IntPtr.Zero;
        }

        private class NativeMethods
        {
            #region http://pinvoke.net/default.aspx/user32/SetWindowsHookEx.html
            // Sets a windows hook, in this case, a CBT hook
            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            public static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hInstance, int threadId);
            #endregion

            #region http://pinvoke.net/default.aspx/user32.callnexthookex
            // Calls the next CBT hook
            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);
            #endregion

            #region http://pinvoke.net/default.aspx/user32/UnhookWindowsHookEx.html
            // Unhooks the windows hook.
            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            public static extern int UnhookWindowsHookEx(IntPtr hhk);
            #endregion

            #region http://pinvoke.net/default.aspx/kernel32/GetCurrentThreadId.html
            // Get the current thread ID, the thread for the current running message box.
            [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
            public static extern int GetCurrentThreadId();
            #endregion

            #region http://pinvoke.net/default.aspx/user32/SendMessage.html
            // Sends a message to a window or windows.
            [DllImport("user32", CharSet = CharSet.Auto)]
            public static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);
            #endregion

            #region http://pinvoke.net/default.aspx/user32/MessageBox.html
            // Displays a message box.
            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            public static extern int MessageBox(IntPtr hWnd, String text, String caption, uint type);
            #endregion
        }
    }
}
