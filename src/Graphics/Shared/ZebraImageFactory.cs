/*
 * Current lazily builds one shared IZebraImageFactory from ZebraImageFactoryImpl the first time it
 * is read. With PublicationOnly, threads racing on that first read may each build a factory, but
 * only one is kept. If the result is null, a NotImplementedException is thrown.
 */
namespace Zebra.Sdk.Graphics.Shared
{
    public class ZebraImageFactory
    {
        static Lazy<IZebraImageFactory> Implementation = new(() => Create(), LazyThreadSafetyMode.PublicationOnly);
        public static IZebraImageFactory Current =>
            Implementation.Value ?? throw NotImplementedInReferenceAssembly();
        static IZebraImageFactory Create()
        {
            return new Internal.ZebraImageFactoryImpl();
        }
        internal static Exception NotImplementedInReferenceAssembly() =>
            new NotImplementedException("This functionality is not implemented in the portable version of this assembly.  You should reference the NuGet package from your main application project in order to reference the platform-specific implementation.");
    }
}
