/*
 * Keeps the login form fields in one shared, lazily created instance that is reached through
 * Default.
 */
using System.Web;

namespace Brivono.RCPlus.UI
{
    public class LoginFormData
    {
        private static LoginFormData instance;
        public static LoginFormData Default
        {
            get {
                if (instance == null)
                {
                    instance = new LoginFormData();
                }
                return instance;
            }
        }

        /// <summary>
        /// The private constructor leaves Default as the only way to get an instance, so every
        /// caller sees the same field values.
        /// </summary>
        private LoginFormData()
        { }
        public string From { get; set; }
        public string Username { get;set; }
        public string Password { get; set; }
        public string Code { get; set; }
        public bool RememberPassword { get; set; }
    }

    
}
