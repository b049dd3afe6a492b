/*
 * Android backend. The engine calls go through a static Java plugin class and pass the callback
 * GameObject's name as the reply target, whose InitCallback and RunCallback methods receive the
 * result code. Each secure-data method forwards straight to an export of the native quaritra
 * library. quaritraInitEngine must run first, because it creates the Java class reference that
 * quaritraRunEngine checks. The callback is registered before each Java call so the handler
 * already exists when the reply arrives.
 */
using UnityEngine;
using System.Runtime.InteropServices;

namespace Quaritra.Internal.Platform
{
	public class PlatformAOS : IPlatform
	{
		/// <summary>
		/// Created lazily by quaritraInitEngine. While it is null, quaritraRunEngine treats the
		/// engine as not initialized.
		/// </summary>
		private AndroidJavaClass platformAndroidClass;
		private CallbackController platformCallbackController;

		public PlatformAOS()
		{
			platformCallbackController = new CallbackController();
		}

		public override void quaritraInitEngine(int serviceId, QUARITRA.QuaritraInitDelegate callback)
		{
			if (null == platformAndroidClass)
			{
				platformAndroidClass = new AndroidJavaClass("com.cyletix.quaritra.unityplugin.QuaritraPluginActivity");
			}

			// Reading the property creates the callback GameObject if none exists yet, so a valid
			// name is passed to the plugin.
			string objectName = CallbackManager.QuaritraCallbakObject.name;

			// The return value is ignored. If an init handler is still pending, this callback is
			// not stored, but the Java call still happens.
			platformCallbackController.SetQuaritraInitCallback(callback);
			platformAndroidClass.CallStatic("quaritra_init", objectName, serviceId);
		}

		public override void quaritraRunEngine(string npaCode, string npSN, QUARITRA.QuaritraRunDelegate callback)
		{
			if (null == platformAndroidClass)
			{
				// Returns before registering the callback, so the run delegate is not invoked in
				// this case.
				Debug.LogWarning("QUARITRA not initalized.");
				return;
			}
			string objectName = CallbackManager.QuaritraCallbakObject.name;

			platformCallbackController.SetQuaritraRunCallback(callback);
			platformAndroidClass.CallStatic("quaritra_run", objectName, npaCode, npSN);
		}

		/// <summary>
		/// All entry points bind to the native library "quaritra"; a missing library surfaces as
		/// DllNotFoundException on first call.
		/// </summary>
		[DllImport("quaritra")]
		static public extern long CreateSecuData(int cESecuDataTye);
		/// <summary>
		/// The enum is passed as its underlying int, and the returned long is the handle used by
		/// all later calls on this value.
		/// </summary>
		public override long CreateSecuDataType(EUnityDataType eSecuDataType)
		{
			return CreateSecuData((int)eSecuDataType);
		}

		[DllImport("quaritra")]
		static public extern void ReleaseSecuData(long sHandle);
		[DllImport("quaritra")]
		static public extern void ReleaseSecuDataAll();
		public override void ReleaseSecuDataType(long shandle)
		{
			ReleaseSecuData(shandle);
		}

		/// <summary>
		/// The bool results use default marshalling, a 4-byte integer where any nonzero value means
		/// true.
		/// </summary>
		[DllImport("quaritra")]
		static public extern bool SetSecuData(long sHandle, long cSecuValue);
		[DllImport("quaritra")]
		static public extern long GetSecuData(long sHandle);
		[DllImport("quaritra")]
		static public extern bool AddSecuData(long sHandle, long cSecuValue);
		[DllImport("quaritra")]
		static public extern bool SubSecuData(long sHandle, long cSecuValue);

		/// <summary>
		/// Each integer wrapper forwards the handle and value unchanged and returns the native
		/// result as is.
		/// </summary>
		public override long GetSecuDataType(long shandle)
		{
			return GetSecuData(shandle);
		}

		public override bool SetSecuDataType(long shandle, long data)
		{
			return SetSecuData(shandle, data);
		}

		public override bool AddSecuDataType(long shandle, long data)
		{
			return AddSecuData(shandle, data);
		}

		public override bool SubSecuDataType(long shandle, long data)
		{
			return SubSecuData(shandle, data);
		}

		[DllImport("quaritra")]
		static public extern bool SetSecuDataFloat(long sHandle, float cSecuValue);
		[DllImport("quaritra")]
		static public extern float GetSecuDataFloat(long sHandle);
		[DllImport("quaritra")]
		static public extern bool AddSecuDataFloat(long sHandle, float cSecuValue);
		[DllImport("quaritra")]
		static public extern bool SubSecuDataFloat(long sHandle, float cSecuValue);

		/// <summary>
		/// The float and double wrappers mirror the integer ones, with the value marshalled as
		/// float or double.
		/// </summary>
		public override float GetSecuDataTypeFloat(long shandle)
		{
			return GetSecuDataFloat(shandle);
		}

		public override bool SetSecuDataTypeFloat(long shandle, float data)
		{
			return SetSecuDataFloat(shandle, data);
		}

		public override bool AddSecuDataTypeFloat(long shandle, float data)
		{
			return AddSecuDataFloat(shandle, data);
		}

		public override bool SubSecuDataTypeFloat(long shandle, float data)
		{
			return SubSecuDataFloat(shandle, data);
		}

		[DllImport("quaritra")]
		static public extern bool SetSecuDataDouble(long sHandle, double cSecuValue);
		[DllImport("quaritra")]
		static public extern double GetSecuDataDouble(long sHandle);
		[DllImport("quaritra")]
		static public extern bool AddSecuDataDouble(long sHandle, double cSecuValue);
		[DllImport("quaritra")]
		static public extern bool SubSecuDataDouble(long sHandle, double cSecuValue);

		public override double GetSecuDataTypeDouble(long shandle)
		{
			return GetSecuDataDouble(shandle);
		}

		public override bool SetSecuDataTypeDouble(long shandle, double data)
		{
			return SetSecuDataDouble(shandle, data);
		}

		public override bool AddSecuDataTypeDouble(long shandle, double data)
		{
			return AddSecuDataDouble(shandle, data);
		}

		public override bool SubSecuDataTypeDouble(long shandle, double data)
		{
			return SubSecuDataDouble(shandle, data);
		}
	}
}
