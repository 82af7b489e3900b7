/*
 * Checks whether the process runs with administrator rights and gives the system shield icon as a
 * bitmap.
 */
using System.Drawing;
using System.Security.Principal;

namespace Brivono.RCPlus.Win
{
    /// <summary>
    /// User Account Control helpers.
    /// </summary>
    public static class UAC
    {
        public static bool IsRunAsAdmin()
        {
            var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static Image GetUacShieldImage()
        {
            // ToBitmap makes a new Bitmap on each call; the caller owns it and disposes it.
            return SystemIcons.Shield.ToBitmap();
        }
    }
}
