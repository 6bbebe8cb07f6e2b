// Stand-in for Mercator.dll: UpdaterEntry reports a few steps back through the updater's
// UpdaterCaller by reflection, as the host does when the updater calls it on page 98.
using System;
using System.Threading;

namespace Mercator
{
    public class UpdaterEntry
    {
        public UpdaterEntry()
        {
        }

        public void Do(string langue, object caller)
        {
            const int steps = 5;
            Call(caller, "WaitWindow", "Mercator stand-in (" + langue + "): starting");
            Call(caller, "ProgressCreate", steps);
            for (int i = 1; i <= steps; i++)
            {
                Thread.Sleep(400);
                Call(caller, "WaitWindow", "Mercator stand-in (" + langue + "): step " + i + "/" + steps);
                Call(caller, "ProgressIncrement", 1);
            }
            Thread.Sleep(400);
            Call(caller, "ProgressDestroy");
            Call(caller, "WaitClear");
        }

        private static void Call(object caller, string name, params object[] args)
        {
            caller.GetType().GetMethod(name).Invoke(caller, args);
        }
    }
}
