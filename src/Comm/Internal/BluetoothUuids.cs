namespace Zebra.Sdk.Comm.Internal
{
    class BluetoothUuids
    {
        public BluetoothUuids()
        {
        }

        /// <summary>
        /// Both IDs are upper-case because discovered UUIDs are upper-cased before comparison.
        /// </summary>
        internal static readonly string STATUS_CHANNEL_ID = "AEB33570-0B7B-11E3-8FFD-0800200C9A66";

        /// <summary>
        /// The static string PRINTING_CHANNEL_ID constant is populated with the text UUID for the printing channel.
        /// </summary>
        internal static readonly string PRINTING_CHANNEL_ID = "00001101-0000-1000-8000-00805F9B34FB";
    }
}
