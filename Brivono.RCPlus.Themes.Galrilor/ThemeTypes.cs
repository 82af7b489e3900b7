namespace Brivono.RCPlus.Themes.Galrilor
{
    // Each type names one resource set of this theme ("<full name>.resources"); Brivono.RCPlus's
    // ThemeResources and Themes classes find them by name.

    public class Resources
    {
    }

    public class AudioPlayer
    {
    }

    public class Commands
    {
    }

    public class Contacts
    {
    }

    public class DeviceSelector
    {
    }

    public class Downloading
    {
    }

    public class DrawingResources
    {
    }

    public class InstalledSounds
    {
    }
}
