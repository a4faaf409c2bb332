using System.Text;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// Makes printer objects for an open connection.
    /// </summary>
    public static class ZebraPrinterFactory
    {
        public static ZebraPrinter GetInstance(Connection connection)
        {
            return new ZebraPrinter(connection);
        }

        /// <summary>
        /// Null when the printer reports no appl.link_os_version.
        /// </summary>
        public static ZebraPrinterLinkOs CreateLinkOsPrinter(ZebraPrinter printer)
        {
            string linkOsVersion = GetSgdValue(printer.Connection, "appl.link_os_version");
            return string.IsNullOrEmpty(linkOsVersion) ? null : new ZebraPrinterLinkOs(printer.Connection);
        }

        public static ZebraPrinterLinkOs GetLinkOsPrinter(Connection connection)
        {
            return CreateLinkOsPrinter(GetInstance(connection));
        }

        /// <summary>
        /// Asks the printer for a setting and gives its value without the quotes.
        /// </summary>
        internal static string GetSgdValue(Connection connection, string name)
        {
            connection.Write(Encoding.UTF8.GetBytes("! U1 getvar \"" + name + "\"\r\n"));
            return StringUtilities.StripQuotes(Encoding.UTF8.GetString(connection.Read()));
        }
    }
}
