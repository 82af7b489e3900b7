namespace Brivono.RCPlus.ResourceBuilder.WinLite.Properties
{
    /// <summary>
    /// The program's resources (Resources.resx).
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("Brivono.RCPlus.ResourceBuilder.WinLite.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// The package icon (the blank placeholder art/placeholder.png).
        /// </summary>
        internal static global::System.Drawing.Bitmap music_256
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("music_256"); }
        }
    }
}
