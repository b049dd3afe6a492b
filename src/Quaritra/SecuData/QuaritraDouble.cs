/*
 * Double-precision protected value, stored with type U_DOUBLE through the backend's double
 * accessors.
 */
using Quaritra.Internal.Platform;

namespace Quaritra.SecuData
{
	public class QuaritraDouble : QuaritraSecuData<double>
	{
		public QuaritraDouble() : base(EUnityDataType.U_DOUBLE)
		{
		}

		public QuaritraDouble(double data) : base(EUnityDataType.U_DOUBLE)
		{
			// Sets the value after the base constructor has run, and the bool result of SetData is
			// discarded.
			SetData(data);
		}

		public override double GetData()
		{
			return PlatformImpl.GetSecuDataTypeDouble(m_shandle);
		}

		public override bool SetData(double data)
		{
			return PlatformImpl.SetSecuDataTypeDouble(m_shandle, data);
		}

		public override bool AddData(double data)
		{
			return PlatformImpl.AddSecuDataTypeDouble(m_shandle, data);
		}

		public override bool SubData(double data)
		{
			return PlatformImpl.SubSecuDataTypeDouble(m_shandle, data);
		}
	}
}
