namespace Installer.Properties
{
    using System.Drawing;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to the pictures in Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Installer.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static Bitmap Install
        {
            get { return (Bitmap)ResourceManager.GetObject("Install"); }
        }

        internal static Bitmap NotaryImage
        {
            get { return (Bitmap)ResourceManager.GetObject("NotaryImage"); }
        }
    }
}
