/*
 * Strongly typed access to the images of Properties/Resources.resx.
 */
using System.Drawing;
using System.Resources;

namespace RalmeTia.Properties
{
    internal static class Resources
    {
        private static ResourceManager resourceManager = new ResourceManager("RalmeTia.Properties.Resources", typeof(Resources).Assembly);

        internal static Bitmap warningred
        {
            get { return (Bitmap)resourceManager.GetObject("warningred"); }
        }

        internal static Bitmap vallavan
        {
            get { return (Bitmap)resourceManager.GetObject("vallavan"); }
        }

        internal static Bitmap warning
        {
            get { return (Bitmap)resourceManager.GetObject("warning"); }
        }

        internal static Bitmap flag
        {
            get { return (Bitmap)resourceManager.GetObject("flag"); }
        }
    }
}
