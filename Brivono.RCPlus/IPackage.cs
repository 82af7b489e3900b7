using System;

namespace Brivono.RCPlus
{
    public interface IPackage
    {
        Guid Id { get; }
    }

    /// <summary>
    /// Where a package's attachments are read from.
    /// </summary>
    public interface IPackageStore : IDisposable
    {
        byte[] GetData(string contentName);

        int DataLength { get; }

        DateTime Timestamp { get; }

        byte[] Hash { get; }
    }
}
