using System.Runtime.CompilerServices;
using StringLookup;
using esEYKM5RFATvlUNoSg;
namespace RENNEZO
{
    public partial class DeviceFeaturesStrings
    {
        public static string AutoCaptureBlocking;
        public static string MultipleUSBConnectionsAllowed;
        public static string Resolution1000DPI;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DeviceFeaturesStrings()
        {
            TriggerInitialization();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        static DeviceFeaturesStrings()
        {
            TriggerInitialization();
            // The fields are static and filled once in the type initializer, so every instance
            // shares the same three strings.
            AutoCaptureBlocking = StringTable.e3u2EZYMB(18098);
            MultipleUSBConnectionsAllowed = StringTable.e3u2EZYMB(18144);
            Resolution1000DPI = StringTable.e3u2EZYMB(18212);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void TriggerInitialization()
        {
            RuntimeBootstrap.RUflJu3zE9NYS();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool AlwaysTrue()
        {
            return true;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool AlwaysFalse()
        {
            return false;
        }
    }
}
