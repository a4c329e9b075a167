// Stand-in for the maker's WinAPI library: the two Win32 calls the project makes (Windows only).
using System;
using System.Runtime.InteropServices;

namespace WinAPI
{
    public static class User32
    {
        [DllImport("user32.dll")]
        public static extern IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        [DllImport("user32.dll")]
        public static extern IntPtr CallWindowProc(IntPtr lpPrevWndFunc, IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }
}
