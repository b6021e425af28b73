namespace Sharp.UnusedReferences
{
    using System.Drawing;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Sharp.UnusedReferences.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string CanNotCreateWindow
        {
            get { return ResourceManager.GetString("CanNotCreateWindow"); }
        }

        internal static Bitmap Delete
        {
            get { return (Bitmap)ResourceManager.GetObject("Delete"); }
        }

        internal static Bitmap Scan
        {
            get { return (Bitmap)ResourceManager.GetObject("Scan"); }
        }

        internal static string ToolWindowTitle
        {
            get { return ResourceManager.GetString("ToolWindowTitle"); }
        }
    }
}
