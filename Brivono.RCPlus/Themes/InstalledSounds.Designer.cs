namespace Brivono.RCPlus.Themes
{
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public class InstalledSounds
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
        
        public static string All {
            get {
                return ResourceManager.GetString("All", resourceCulture);
            }
        }
        
        public static string Brake {
            get {
                return ResourceManager.GetString("Brake", resourceCulture);
            }
        }
        
        public static string BrakeDescription {
            get {
                return ResourceManager.GetString("BrakeDescription", resourceCulture);
            }
        }

        
        public static System.Drawing.Bitmap component_aircraft_engine_48 {
            get {
                object obj = ResourceManager.GetObject("component_aircraft_engine_48", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        
        public static System.Drawing.Bitmap component_boat_engine_48 {
            get {
                object obj = ResourceManager.GetObject("component_boat_engine_48", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap component_brake_48 {
            get {
                object obj = ResourceManager.GetObject("component_brake_48", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap component_engine_48 {
            get {
                object obj = ResourceManager.GetObject("component_engine_48", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap component_gun_48 {
            get {
                object obj = ResourceManager.GetObject("component_gun_48", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap component_horn_48 {
            get {
                object obj = ResourceManager.GetObject("component_horn_48", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap component_turbo_48 {
            get {
                object obj = ResourceManager.GetObject("component_turbo_48", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap component_turbo2_48 {
            get {
                object obj = ResourceManager.GetObject("component_turbo2_48", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string CustomAircraft {
            get {
                return ResourceManager.GetString("CustomAircraft", resourceCulture);
            }
        }
        
        public static string CustomAircraftDescription {
            get {
                return ResourceManager.GetString("CustomAircraftDescription", resourceCulture);
            }
        }
        
        public static string CustomVehicle {
            get {
                return ResourceManager.GetString("CustomVehicle", resourceCulture);
            }
        }
        
        public static string CustomVehicleDescription {
            get {
                return ResourceManager.GetString("CustomVehicleDescription", resourceCulture);
            }
        }
        
        public static string Engine {
            get {
                return ResourceManager.GetString("Engine", resourceCulture);
            }
        }
        
        public static string EngineDescription {
            get {
                return ResourceManager.GetString("EngineDescription", resourceCulture);
            }
        }
        
        public static string Turbo {
            get {
                return ResourceManager.GetString("Turbo", resourceCulture);
            }
        }
        
        public static string TurboDescription {
            get {
                return ResourceManager.GetString("TurboDescription", resourceCulture);
            }
        }
    }
}
