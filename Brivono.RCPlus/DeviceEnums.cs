using System;

namespace Brivono.RCPlus
{
    /// <summary>
    /// Protocol generation of a module (which message set and config layout it uses).
    /// </summary>
    public enum ProtocalVersion
    {
        Version1 = 1,
        Version2 = 2,
        Version3 = 3,
    }

    /// <summary>
    /// Product series; picks the list of sound slots (SoundDevice.GetSupportedTypes).
    /// </summary>
    public enum DeviceType
    {
        Series1,
        Series2,
        Series3,
        Motorcycle,
    }

    /// <summary>
    /// Layout version of the system config block, sent as u32 (firmware info 4D, first word of
    /// the 46/47 block). 0 and FFFFFFFF mean a blank block.
    /// </summary>
    public enum DeviceConfigVersion : uint
    {
        Version1 = 1,
        _v1 = Version1,
        Ver1 = Version1,
    }

    public enum BrakeMode : byte
    {
        Enabled = 0,
        Brake = 1,
        CruiseBrakeElectromagnetic = 2,
    }

    public enum BatteryType : byte
    {
        镍氢充电电池 = 0,
        L2 = 1,
        Li = 2,
    }

    public enum TriggerMode : byte
    {
    }

    /// <summary>
    /// Sound slot of a module, sent as one byte (3D, 33, 60, 79). Each slot has one value; the
    /// other names are the names the writers and readers of each generation use for it, so that
    /// a track written under one name is read back under the slot's list name:
    /// WsaeF = Standard (V1 Level1) = Engine (V2/V3 engine loop) = Idle;
    /// WsaeR = Break (V1 Level2) = Collision (V2/V3);
    /// IngitionOnOff = Valve (V1 Level3) = Launch (V2/V3 launch start) = Rev = Turbo;
    /// Ring = Special (V1 Care) = Horn0 (V2/V3 Sound0) = Custom;
    /// Horn = Horn1 (V2/V3 Sound0 with custom id 1).
    /// </summary>
    public enum AudioType : byte
    {
        Unknown = 0,
        WsaeF = 1,
        WsaeR = 2,
        IngitionOnOff = 3,
        Ring = 4,
        Horn = 5,
        LICENSE = 6,

        Standard = WsaeF,
        Engine = WsaeF,
        Idle = WsaeF,
        Break = WsaeR,
        Collision = WsaeR,
        Valve = IngitionOnOff,
        Launch = IngitionOnOff,
        Rev = IngitionOnOff,
        Turbo = IngitionOnOff,
        Special = Ring,
        Horn0 = Ring,
        Custom = Ring,
        Horn1 = Horn,
    }

    public enum CustomerId
    {
        None = 0,
    }
}

namespace Brivono.RCPlus
{
    /// <summary>
    /// Kinds of model a module or a sound resource is for (u16 on the wire). 0 (None, Undefined,
    /// Unknown, BMW) means no particular kind: a resource without a kind suits every module.
    /// </summary>
    [Flags]
    public enum VehicleTypes : ushort
    {
        None = 0,
        Undefined = None,
        Unknown = None,
        BMW = None,
        Car = 0x0001,
        Boat = 0x0002,
        Aircraft = 0x0004,
    }
}
