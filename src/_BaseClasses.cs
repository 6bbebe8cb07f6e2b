/*
 * Small building blocks of the wizard: a timer that runs its handler once, a moment after it is
 * created, then stops and disposes itself.
 */
using System;
using System.Windows.Forms;

namespace RalmeTia._BaseClasses
{
    internal class TimerOneShot : Timer
    {
        internal TimerOneShot(EventHandler handler)
        {
            Tick += delegate
            {
                Stop();
                Dispose();
            };
            Tick += handler;
            Interval = 10;
            Start();
        }
    }
}
