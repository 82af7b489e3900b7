namespace Brivono.RCPlus.Themes
{
    public class DrawingResources
	{
		private static ResourceHelper helper = new ResourceHelper(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);

        private static global::System.Globalization.CultureInfo resourceCulture
        {
            get { return helper.Culture; }
        }

        private static global::System.Resources.ResourceManager ResourceManager
        {
            get { return helper.Manager; }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Color.
        /// </summary>
        public static System.Drawing.Color MenuCheckedColor
        {
            get
            {
                object obj = ResourceManager.GetObject("MenuCheckedColor", resourceCulture);
                return ((System.Drawing.Color)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Color.
        /// </summary>
        public static System.Drawing.Color MenuCheckedHoveredColor
        {
            get
            {
                object obj = ResourceManager.GetObject("MenuCheckedHoveredColor", resourceCulture);
                return ((System.Drawing.Color)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Color.
        /// </summary>
        public static System.Drawing.Color MenuCheckedPressedColor
        {
            get
            {
                object obj = ResourceManager.GetObject("MenuCheckedPressedColor", resourceCulture);
                return ((System.Drawing.Color)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Color.
        /// </summary>
        public static System.Drawing.Color MenuHoverColor
        {
            get
            {
                object obj = ResourceManager.GetObject("MenuHoverColor", resourceCulture);
                return ((System.Drawing.Color)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Color.
        /// </summary>
        public static System.Drawing.Color MenuPressedColor
        {
            get
            {
                object obj = ResourceManager.GetObject("MenuPressedColor", resourceCulture);
                return ((System.Drawing.Color)(obj));
            }
        }
    }
}
