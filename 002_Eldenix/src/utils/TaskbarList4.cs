/*
 * Gives managed access to the Windows taskbar-button COM interface and the progress states it
 * accepts. A caller gets an instance through COM, calls HrInit first, then sets the progress state
 * and value for a window handle. The calls operate on the window's button, so they need a valid
 * window handle.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;

namespace Eldenix.utils
{
    /// <summary>
    /// COM calls these methods by slot position, with the IUnknown slots first, so their order and
    /// signatures here must not change.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("c43dc798-95d1-4bea-9030-bb99e2983a1a")]
    internal interface ITaskbarList4
    {
        /// <summary>
        /// By the Windows API rules, HrInit must succeed before any other method on the object is
        /// used.
        /// </summary>
        [PreserveSig]
        void HrInit();

        [PreserveSig]
        void AddTab(IntPtr hwnd);

        [PreserveSig]
        void DeleteTab(IntPtr hwnd);

        [PreserveSig]
        void ActivateTab(IntPtr hwnd);

        [PreserveSig]
        void SetActiveAlt(IntPtr hwnd);

        /// <summary>
        /// The bool is marshalled as a 4-byte Win32 BOOL.
        /// </summary>
        [PreserveSig]
        void MarkFullscreenWindow(IntPtr hwnd, [MarshalAs(UnmanagedType.Bool)] Boolean fFullscreen);

        /// <summary>
        /// The bar fills by ullCompleted out of ullTotal; for example, 30 of 120 fills a quarter of
        /// the bar.
        /// </summary>
        [PreserveSig]
        void SetProgressValue(IntPtr hwnd, UInt64 ullCompleted, UInt64 ullTotal);

        /// <summary>
        /// Takes one of the TaskbarProgressBarState values; each is a separate bit, and NoProgress
        /// is zero.
        /// </summary>
        [PreserveSig]
        void SetProgressState(IntPtr hwnd, TaskbarProgressBarState tbpFlags);
    }

    /// <summary>
    /// Based on the enumeration 
    /// http://msdn.microsoft.com/en-us/library/windows/desktop/dd391697(v=vs.85).aspx
    /// </summary>
    public enum TaskbarProgressBarState
    {
        /// <summary>
        /// No progress is displayed.
        /// </summary>
        NoProgress = 0,
        /// <summary>
        /// The progress is indeterminate (marquee).
        /// </summary>
        Indeterminate = 0x1,
        /// <summary>
        /// Normal progress is displayed.
        /// </summary>
        Normal = 0x2,
        /// <summary>
        /// An error occurred (red).
        /// </summary>
        Error = 0x4,
        /// <summary>
        /// The operation is paused (yellow).
        /// </summary>
        Paused = 0x8
    }

    [ComImport]
    [Guid("56FDF344-FD6D-11d0-958A-006097C9A090")]
    [ClassInterface(ClassInterfaceType.None)]
    internal class CTaskbarList { }
}
