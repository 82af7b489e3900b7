/*
 * Keeps one current user's data for the process and raises MemberChanged when that record is
 * replaced. LoadUserData reads UserData.xml from the user's folder, or creates and saves a fresh
 * record when the file is absent. SaveUserData writes the current record back to the same place.
 * The CurrentUser setter fires the event only when the stored value changes, so code that edits
 * the record in place must call FireChanged itself.
 */
using System;
using System.IO;
using System.Reflection;
using Common.Logging;

namespace Brivono.RCPlus
{
    public class LocalUserManager
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static LocalUserManager instance = null;

        protected UserData userData;

        public static LocalUserManager Default
        {
            get
            {
                if (instance == null)
                {
                    instance = new LocalUserManager();
                }
                return instance;
            }
        }

        private LocalUserManager()
        {

        }

        /// <summary>
        /// userId defaults to 0. If anything fails, CurrentUser is cleared before the exception is
        /// rethrown, which raises MemberChanged if a record was loaded. A caller therefore never
        /// keeps a stale user after a failed load.
        /// </summary>
        public void LoadUserData(long userId = 0)
        {
            try
            {
                string path = GlobalSettings.Default.GetUserDataPath(userId);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                string fileName = Path.Combine(path, "UserData.xml");
                UserData data = null;
                try
                {
                    data = UserData.FromXml(fileName);
                }
                catch (FileNotFoundException)
                {
                    data = null;
                }
                if (data == null)
                {
                    data = new UserData(userId);
                    data.WriteXml(fileName);
                }
                this.CurrentUser = data;
            }
            catch (System.Exception)
            {
                this.CurrentUser = null;
                throw;
            }
        }

        public void SaveUserData()
        {
            if (this.userData == null)
            {
                return;
            }
            // The folder comes from the user id stored in the record, so the save always goes to
            // the folder of the user it was loaded for.
            string path = GlobalSettings.Default.GetUserDataPath(this.userData.UserId);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string fileName = Path.Combine(path, "UserData.xml");
            try
            {
                this.userData.WriteXml(fileName);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public UserData CurrentUser
        {
            get
            {
                return this.userData;
            }
            private set
            {
                // Assigning the value already held raises no event.
                if (this.userData == value)
                {
                    return;
                }
                this.userData = value;
                if (this.MemberChanged != null)
                {
                    this.MemberChanged(this, EventArgs.Empty);
                }
            }
        }

        public void FireChanged()
        {
            if (this.MemberChanged != null)
            {
                this.MemberChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler MemberChanged;
    }
}
