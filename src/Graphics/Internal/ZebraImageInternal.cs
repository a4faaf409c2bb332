namespace Zebra.Sdk.Graphics.Internal
{
    /// <summary>
    /// An image read one row of ARGB pixels at a time.
    /// </summary>
    internal interface ZebraImageInternal
    {
        int Width { get; }

        int Height { get; }

        int[] GetRow(int rowIndex);
    }
}
