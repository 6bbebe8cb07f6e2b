/*
 * Stands in for the maker's MercatorWM library: brings one of this program's windows to the front.
 */
using System;
using System.Windows.Forms;

namespace MercatorWM
{
    public static class WMdll
    {
        public static bool SetForegroundWindow(IntPtr handle)
        {
            Form form = Control.FromHandle(handle) as Form;
            if (form == null)
                return false;
            form.Activate();
            form.BringToFront();
            return true;
        }
    }
}
