/*
 * Blocks the calling thread for the given milliseconds through Thread.Sleep.
 */
namespace Zebra.Sdk.Util.Internal
{
    internal static class Sleeper
    {
        public static void Sleep(long milliseconds)
        {
            Thread.Sleep((int)milliseconds);
        }
    }
}
