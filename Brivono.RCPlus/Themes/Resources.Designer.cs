namespace Brivono.RCPlus.Themes
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources
	{
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal Resources()
		{
		}
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Brivono.RCPlus.Themes.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
				}
                return resourceMan;
			}
		}
        
        /// <summary>
        ///  Returns the language of the resource used by this class.
        ///  Overrides the current thread's CurrentUICulture property for all
        ///  resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
			}
            set
            {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Agent_Galdanix
        {
            get
            {
                object obj = ResourceManager.GetObject("Agent_Galdanix", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Agent_LorbeNo
        {
            get
            {
                object obj = ResourceManager.GetObject("Agent_LorbeNo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Agent_ZalteNor
        {
            get
            {
                object obj = ResourceManager.GetObject("Agent_ZalteNor", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        
        public static System.Drawing.Bitmap apply_16x16 {
            get {
                object obj = ResourceManager.GetObject("apply_16x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        
        public static System.Drawing.Bitmap cancel_16x16 {
            get {
                object obj = ResourceManager.GetObject("cancel_16x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        
        public static System.Drawing.Bitmap component_alarm_128 {
            get {
                object obj = ResourceManager.GetObject("component_alarm_128", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        
        public static System.Drawing.Bitmap component_brake_128 {
            get {
                object obj = ResourceManager.GetObject("component_brake_128", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        
        public static System.Drawing.Bitmap component_turbo_128 {
            get {
                object obj = ResourceManager.GetObject("component_turbo_128", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        
        public static System.Drawing.Bitmap component_unknown_128 {
            get {
                object obj = ResourceManager.GetObject("component_unknown_128", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap download_16x16
        {
            get
            {
                object obj = ResourceManager.GetObject("download_16x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap nav_contact_24
        {
            get
            {
                object obj = ResourceManager.GetObject("nav_contact_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap nav_device_unknown_24
        {
            get
            {
                object obj = ResourceManager.GetObject("nav_device_unknown_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap nav_download_24
        {
            get
            {
                object obj = ResourceManager.GetObject("nav_download_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap nav_engine_24
        {
            get
            {
                object obj = ResourceManager.GetObject("nav_engine_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        
        public static System.Drawing.Bitmap nav_engine_air_24 {
            get {
                object obj = ResourceManager.GetObject("nav_engine_air_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        
        public static System.Drawing.Bitmap nav_engine_one_24 {
            get {
                object obj = ResourceManager.GetObject("nav_engine_one_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        
        public static System.Drawing.Bitmap nav_engine_pro_24 {
            get {
                object obj = ResourceManager.GetObject("nav_engine_pro_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap nav_film_24
        {
            get
            {
                object obj = ResourceManager.GetObject("nav_film_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap nav_home_24
        {
            get
            {
                object obj = ResourceManager.GetObject("nav_home_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap nav_music_record_24
        {
            get
            {
                object obj = ResourceManager.GetObject("nav_music_record_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap nav_picture_24
        {
            get
            {
                object obj = ResourceManager.GetObject("nav_picture_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap nav_product_24
        {
            get
            {
                object obj = ResourceManager.GetObject("nav_product_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        
        public static System.Drawing.Bitmap nav_galrilor_24 {
            get {
                object obj = ResourceManager.GetObject("nav_galrilor_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        
        public static System.Drawing.Bitmap nav_settings_24 {
            get {
                object obj = ResourceManager.GetObject("nav_settings_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap nav_shopping_bag_24
        {
            get
            {
                object obj = ResourceManager.GetObject("nav_shopping_bag_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        
        public static System.Drawing.Bitmap nav_zaltenor_24 {
            get {
                object obj = ResourceManager.GetObject("nav_zaltenor_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap nav_video_24
        {
            get
            {
                object obj = ResourceManager.GetObject("nav_video_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
