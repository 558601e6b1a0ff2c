/*
 * Holds three public static strings that the static constructor fills from StringTable by numeric
 * id, but only after RuntimeBootstrap.Initialize has run. The instance constructor repeats that
 * initialization call before any instance is used.
 */
using System.Runtime.CompilerServices;
using StringLookup;
namespace RENNEZO
{
    public partial class DeviceFeaturesStrings
    {
        /// <summary>
        /// Each field is null until the static constructor runs, and because it is public and
        /// writable, any later assignment replaces the looked-up text.
        /// </summary>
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
            // Initialization comes first, so the three StringTable lookups below run only after
            // RuntimeBootstrap.Initialize has returned.
            TriggerInitialization();
            AutoCaptureBlocking = StringTable.GetString(18098);
            MultipleUSBConnectionsAllowed = StringTable.GetString(18144);
            Resolution1000DPI = StringTable.GetString(18212);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void TriggerInitialization()
        {
            RuntimeBootstrap.Initialize();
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
