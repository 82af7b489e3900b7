// Namespaces imported by the device files that hold no types.
namespace Brivono.RCPlus.Comms
{
}

namespace Brivono.RCPlus.Crc
{
}
