using System.IO;

namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// An open link to a printer, as a pair of streams.
    /// </summary>
    internal interface ZebraSocket
    {
        void Close();

        BinaryReader GetInputStream();

        BinaryWriter GetOutputStream();
    }
}
