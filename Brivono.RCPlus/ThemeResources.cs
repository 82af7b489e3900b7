using System.IO;

namespace Brivono.RCPlus
{
    /*-------------------------------------------------------------------------------------*/

    //	Note:
    //	Please consider that the ThemeResources.cs file is only a template, feel free to change content.
    //	But do not remove any parameter or method.

    /*-------------------------------------------------------------------------------------*/

	public partial class ThemeResources
	{
		#region Skin Data

		private const string KEY_MetropolisDark = "Metropolis Dark";
		private const string KEY_MetropolisDarkOrange = "Metropolis Dark Orange";
		private const string KEY_MetropolisDarkRed = "Metropolis Dark Red";

		private const string skinName = KEY_MetropolisDarkRed;
		private const string skinPath = "res\\skins\\galrilor\\";

		/// Root path for seal skins files.
		public static string SkinPath
		{
			get
			{
				// skinPath is relative, so it resolves under the startup folder.
				return Path.Combine(GlobalSettings.StartupPath, skinPath);
			}
		}

		/// <summary>
		/// This method initialize skin values. Required by Brivono.RCPlus.
		/// </summary>
		/// <remarks>It's a internal method, please do not call nor change.</remarks>
		public static void GetSkinData(out string skinName, out string relativePath, out System.Reflection.Assembly skinAssembly, out string skinXml)
		{
      // The out parameter hides the skinName constant, so this key is reported directly.
      skinName = KEY_MetropolisDarkRed;
			// Gives "Brivono.RCPlus.Themes.Galrilor.SkinData.", since baseType lives in that
			// namespace; resource names follow the trailing dot.
			relativePath = baseType.Namespace + ".SkinData.";
			skinAssembly = baseType.Assembly;
      skinXml = null;
		}

		#endregion
	}
}
