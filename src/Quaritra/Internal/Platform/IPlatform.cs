/*
 * Abstract contract for a platform backend: starting and running the engine with completion
 * delegates, and managing protected values through long handles. A handle comes from
 * CreateSecuDataType, is passed to each get, set, add and subtract call, and is handed back
 * through ReleaseSecuDataType.
 */
using UnityEngine;

namespace Quaritra.Internal.Platform
{
	public abstract class IPlatform
	{
		/// <summary>
		/// These return void, so outcomes reach the caller only through the delegate.
		/// </summary>
		public abstract void quaritraInitEngine(int serviceId, QUARITRA.QuaritraInitDelegate callback);
		public abstract void quaritraRunEngine(string npaCode, string npSN, QUARITRA.QuaritraRunDelegate callback);

		public abstract long CreateSecuDataType(EUnityDataType eSecuDataType);
		public abstract void ReleaseSecuDataType(long shandle);
		public abstract long GetSecuDataType(long shandle);
		public abstract bool SetSecuDataType(long shandle, long data);
		public abstract bool AddSecuDataType(long shandle, long data);
		public abstract bool SubSecuDataType(long shandle, long data);
		public abstract float GetSecuDataTypeFloat(long shandle);
		public abstract bool SetSecuDataTypeFloat(long shandle, float data);
		public abstract bool AddSecuDataTypeFloat(long shandle, float data);
		public abstract bool SubSecuDataTypeFloat(long shandle, float data);
		public abstract double GetSecuDataTypeDouble(long shandle);
		public abstract bool SetSecuDataTypeDouble(long shandle, double data);
		public abstract bool AddSecuDataTypeDouble(long shandle, double data);
		public abstract bool SubSecuDataTypeDouble(long shandle, double data);
	}
}
