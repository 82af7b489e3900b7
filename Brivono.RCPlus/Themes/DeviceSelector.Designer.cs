namespace Brivono.RCPlus.Themes
{
    public class DeviceSelector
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
        public static System.Drawing.Bitmap boat_32
        {
            get
            {
                object obj = ResourceManager.GetObject("boat_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap car_32
        {
            get
            {
                object obj = ResourceManager.GetObject("car_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap plane_32
        {
            get
            {
                object obj = ResourceManager.GetObject("plane_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
