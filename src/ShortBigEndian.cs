/*
 * Holds a short in big-endian byte order; implicit conversions swap bytes to and from host order,
 * so callers use plain shorts.
 */
using System.Net;

namespace RENNEZO
{
	public struct ShortBigEndian
	{
		private short val;

		public ShortBigEndian(short value)
		{
			this.val = IPAddress.HostToNetworkOrder(value);
		}

		public static implicit operator short(ShortBigEndian value)
		{
			return IPAddress.NetworkToHostOrder(value.val);
		}

		public static implicit operator ShortBigEndian(short value)
		{
			return new ShortBigEndian(value);
		}
	}
}
