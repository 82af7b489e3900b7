/*
 * Finds a named type in the Galrilor theme assembly and exposes a ResourceManager built on it,
 * plus a culture for lookups.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Globalization;

namespace Brivono.RCPlus.Themes
{
	public class ResourceHelper
	{
		private readonly ResourceManager resourceMan;

		/// <summary>
		/// Never assigned, so it stays null, and lookups fall back to the thread's current UI
		/// culture.
		/// </summary>
		private readonly CultureInfo resourceCulture;

        public ResourceHelper(string typeName)
        {
            const string themeAssemblyName = "Brivono.RCPlus.Themes.Galrilor";

            // If the type is not found, GetType returns null and the next line throws.
            Type type = Assembly.Load(themeAssemblyName).GetType(themeAssemblyName + "." + typeName);

            resourceMan = new global::System.Resources.ResourceManager(type.FullName, type.Assembly);
        }

        public ResourceManager Manager
        {
            get { return resourceMan; }
        }

        public CultureInfo Culture
        {
            get { return resourceCulture; }
        }
	}
}
