/*
 * Byte-sized protected value, stored through the backend's integer accessors with type U_NORMAL.
 */
using Quaritra.Internal.Platform;

namespace Quaritra.SecuData
{
	public class QuaritraByte : QuaritraSecuData<byte>
	{
		public QuaritraByte() : base(EUnityDataType.U_NORMAL)
		{
		}

		public QuaritraByte(byte data) : base(EUnityDataType.U_NORMAL)
		{
			SetData(data);
		}

		public override byte GetData()
		{
			// The stored long is narrowed by an unchecked cast that keeps the low 8 bits, so 300
			// reads back as 44.
			return (byte)PlatformImpl.GetSecuDataType(m_shandle);
		}

		public override bool SetData(byte data)
		{
			return PlatformImpl.SetSecuDataType(m_shandle, data);
		}

		public override bool AddData(byte data)
		{
			return PlatformImpl.AddSecuDataType(m_shandle, data);
		}

		public override bool SubData(byte data)
		{
			return PlatformImpl.SubSecuDataType(m_shandle, data);
		}
	}
}
