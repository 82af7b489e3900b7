#pragma warning disable 1591

namespace Brivono.RCPlus {
    
    public partial class ThemeResources {
        
        private static System.Resources.ResourceManager resourceMan;

		private static readonly System.Type baseType = typeof(Brivono.RCPlus.Themes.Galrilor.Resources);

		private static Brivono.RCPlus.Themes.ResourceHelper helper = new Brivono.RCPlus.Themes.ResourceHelper(baseType.Name);
        
        private ThemeResources() {
        }


        private static global::System.Globalization.CultureInfo resourceCulture
        {
            get { return helper.Culture; }
        }

        private static global::System.Resources.ResourceManager ResourceManager
        {
            get { return helper.Manager; }
        }
        
        public static System.Drawing.Bitmap accept_16 {
            get {
                object obj = ResourceManager.GetObject("accept_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap accept_24 {
            get {
                object obj = ResourceManager.GetObject("accept_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap arrow_left_24 {
            get {
                object obj = ResourceManager.GetObject("arrow_left_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap arrow_right_24 {
            get {
                object obj = ResourceManager.GetObject("arrow_right_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap back_24 {
            get {
                object obj = ResourceManager.GetObject("back_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap cancel_16 {
            get {
                object obj = ResourceManager.GetObject("cancel_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap cancel_24 {
            get {
                object obj = ResourceManager.GetObject("cancel_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap collapsed_16 {
            get {
                object obj = ResourceManager.GetObject("collapsed_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap collapsed2_16 {
            get {
                object obj = ResourceManager.GetObject("collapsed2_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap contact_email_24 {
            get {
                object obj = ResourceManager.GetObject("contact_email_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap contact_email_hover_24 {
            get {
                object obj = ResourceManager.GetObject("contact_email_hover_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap contact_email_pressed_24 {
            get {
                object obj = ResourceManager.GetObject("contact_email_pressed_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap contact_facebook_24 {
            get {
                object obj = ResourceManager.GetObject("contact_facebook_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap contact_facebook_hover_24 {
            get {
                object obj = ResourceManager.GetObject("contact_facebook_hover_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap contact_facebook_pressed_24 {
            get {
                object obj = ResourceManager.GetObject("contact_facebook_pressed_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap contact_wechat_24 {
            get {
                object obj = ResourceManager.GetObject("contact_wechat_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap contact_wechat_hover_24 {
            get {
                object obj = ResourceManager.GetObject("contact_wechat_hover_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap contact_wechat_pressed_24 {
            get {
                object obj = ResourceManager.GetObject("contact_wechat_pressed_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap contact_weibo_24 {
            get {
                object obj = ResourceManager.GetObject("contact_weibo_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap contact_weibo_hover_24 {
            get {
                object obj = ResourceManager.GetObject("contact_weibo_hover_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap contact_weibo_pressed_24 {
            get {
                object obj = ResourceManager.GetObject("contact_weibo_pressed_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap contact_youtube_24 {
            get {
                object obj = ResourceManager.GetObject("contact_youtube_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap contact_youtube_hover_24 {
            get {
                object obj = ResourceManager.GetObject("contact_youtube_hover_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap contact_youtube_pressed_24 {
            get {
                object obj = ResourceManager.GetObject("contact_youtube_pressed_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap edit_16 {
            get {
                object obj = ResourceManager.GetObject("edit_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap edit_24 {
            get {
                object obj = ResourceManager.GetObject("edit_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap logo_138x32 {
            get {
                object obj = ResourceManager.GetObject("logo_138x32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap logo_white_128x32 {
            get {
                object obj = ResourceManager.GetObject("logo_white_128x32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap menu_device {
            get {
                object obj = ResourceManager.GetObject("menu_device", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap menu_device_selected {
            get {
                object obj = ResourceManager.GetObject("menu_device_selected", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap refresh_24 {
            get {
                object obj = ResourceManager.GetObject("refresh_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap reset_24 {
            get {
                object obj = ResourceManager.GetObject("reset_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap search_24 {
            get {
                object obj = ResourceManager.GetObject("search_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap warning_yellow_24 {
            get {
                object obj = ResourceManager.GetObject("warning_yellow_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap wizard_arrow_16 {
            get {
                object obj = ResourceManager.GetObject("wizard_arrow_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap wizard_arrow_24 {
            get {
                object obj = ResourceManager.GetObject("wizard_arrow_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap wizard_arrow_32 {
            get {
                object obj = ResourceManager.GetObject("wizard_arrow_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap wizard_yes_16 {
            get {
                object obj = ResourceManager.GetObject("wizard_yes_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap wizard_yes_24 {
            get {
                object obj = ResourceManager.GetObject("wizard_yes_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap wizard_yes_32 {
            get {
                object obj = ResourceManager.GetObject("wizard_yes_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
