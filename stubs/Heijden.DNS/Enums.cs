// Stand-in for the Heijden.DNS resolver library, written for this project: query type and class
// (DNS wire values).
namespace Heijden.DNS
{
    public enum QType : ushort
    {
        SRV = 33,
        ANY = 255
    }

    public enum QClass : ushort
    {
        IN = 1
    }
}
