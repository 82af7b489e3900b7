namespace Brivono.RCPlus.Themes
{
    public class Commands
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
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap cancel_16
        {
            get
            {
                object obj = ResourceManager.GetObject("cancel_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap delete_yellow_24
        {
            get
            {
                object obj = ResourceManager.GetObject("delete_yellow_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap install_yellow_24
        {
            get
            {
                object obj = ResourceManager.GetObject("install_yellow_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap player_pause_24
        {
            get
            {
                object obj = ResourceManager.GetObject("player_pause_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap player_play_24
        {
            get
            {
                object obj = ResourceManager.GetObject("player_play_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap player_stop_24
        {
            get
            {
                object obj = ResourceManager.GetObject("player_stop_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap refresh_24
        {
            get
            {
                object obj = ResourceManager.GetObject("refresh_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap warning_yellow_24
        {
            get
            {
                object obj = ResourceManager.GetObject("warning_yellow_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
