/*
 * Contracts for firmware sources: IResourceFile yields an A20File or HexFile, and IUpdateFile
 * reports version, device type, load status and error text after Load.
 */
using System.IO;
using Obvavia.Update.Enums;

namespace Obvavia.Update.Files
{
    public interface IResourceFile
    {
        A20File LoadA20();
        HexFile LoadHex();
    }

    public interface IUpdateFile
    {
        double Version { get; }
        DeviceType Type { get; }
        bool Loaded { get; }
        string Error { get; }
        uint Total { get; }
        string Name { get; }
        bool Load(string path, Stream inStream, bool checks);
    }
}
