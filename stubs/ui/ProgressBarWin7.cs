// Stand-in for ProgressBarWin7 (progress shown on the Windows 7 taskbar button). There is no
// Windows taskbar here, so these calls do nothing.
using System;

namespace ProgressBarWin7
{
    public enum ThumbnailProgressState { NoProgress = 0, Indeterminate = 1, Normal = 2, Error = 4, Paused = 8 }

    public static class Windows7Taskbar
    {
        public static void SetProgressState(IntPtr hwnd, ThumbnailProgressState state) { }
        public static void SetProgressValue(IntPtr hwnd, ulong current, ulong maximum) { }
    }
}
