namespace Brivono.RCPlus.Themes
{
    public class Contacts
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
        public static System.Drawing.Bitmap contacts_hover_32
        {
            get
            {
                object obj = ResourceManager.GetObject("contacts_hover_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap contacts_hover_48
        {
            get
            {
                object obj = ResourceManager.GetObject("contacts_hover_48", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap contacts_normal_32
        {
            get
            {
                object obj = ResourceManager.GetObject("contacts_normal_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap contacts_normal_48
        {
            get
            {
                object obj = ResourceManager.GetObject("contacts_normal_48", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap contacts_pressed_32
        {
            get
            {
                object obj = ResourceManager.GetObject("contacts_pressed_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap contacts_pressed_48
        {
            get
            {
                object obj = ResourceManager.GetObject("contacts_pressed_48", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap contacts_white_32
        {
            get
            {
                object obj = ResourceManager.GetObject("contacts_white_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap contacts_white_48
        {
            get
            {
                object obj = ResourceManager.GetObject("contacts_white_48", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
