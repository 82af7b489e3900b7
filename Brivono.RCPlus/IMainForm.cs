using System;

namespace Brivono.RCPlus
{
    /// <summary>
    /// The main window, as the library and the web pages call it.
    /// </summary>
    public interface IMainForm
    {
        void Login();

        void WriteAudio(Guid resourceId);
    }

    public interface IUserSettings
    {
    }
}
