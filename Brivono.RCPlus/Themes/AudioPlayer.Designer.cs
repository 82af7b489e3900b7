namespace Brivono.RCPlus.Themes
{
    public class AudioPlayer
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
        
        public static System.Drawing.Bitmap miniplayer_circle_256 {
            get {
                object obj = ResourceManager.GetObject("miniplayer_circle_256", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap miniplayer_empty_256 {
            get {
                object obj = ResourceManager.GetObject("miniplayer_empty_256", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap miniplayer_play_256 {
            get {
                object obj = ResourceManager.GetObject("miniplayer_play_256", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap miniplayer_play_disable_256 {
            get {
                object obj = ResourceManager.GetObject("miniplayer_play_disable_256", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap miniplayer_stop_256 {
            get {
                object obj = ResourceManager.GetObject("miniplayer_stop_256", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap miniplayer_stop_disable_256 {
            get {
                object obj = ResourceManager.GetObject("miniplayer_stop_disable_256", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap tachometer_dial {
            get {
                object obj = ResourceManager.GetObject("tachometer_dial", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap tachometer_needle {
            get {
                object obj = ResourceManager.GetObject("tachometer_needle", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
