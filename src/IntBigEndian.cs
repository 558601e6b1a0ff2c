/*
 * Stores an int in network (big-endian) byte order and converts it to and from host order through
 * implicit operators. Writing goes through the constructor, which swaps the bytes with
 * IPAddress.HostToNetworkOrder. Reading goes through the int conversion, which swaps them back, so
 * a round trip returns the original value.
 */
using System.Runtime.CompilerServices;
using System.Net;
using StringLookup;

namespace RENNEZO
{
    public struct IntBigEndian
    {
        /// <summary>
        /// Holds the bytes already in network order, so on a little-endian host the value 1 is
        /// stored as 0x01000000. A default(IntBigEndian) skips the constructor and reads back as 0.
        /// </summary>
        int val;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IntBigEndian(int value)
        {
            TriggerInitialization();
            val = ToNetworkOrder(value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static implicit operator int(IntBigEndian value)
        {
            return ToHostOrder(value.val);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static implicit operator IntBigEndian(int value)
        {
            return new IntBigEndian(value);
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
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ToNetworkOrder(int e)
        {
            return System.Net.IPAddress.HostToNetworkOrder(e);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ToHostOrder(int e)
        {
            return System.Net.IPAddress.NetworkToHostOrder(e);
        }
    }
}
