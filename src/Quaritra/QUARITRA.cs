/*
 * Public entry point. The static init and run calls forward to a lazily loaded platform backend,
 * and QuaritraResult carries the integer code reported back to the delegates. The backend is
 * resolved on first use and then reused. Where no backend exists, PlatformImpl is null.
 */
using Quaritra.Internal;
using Quaritra.Internal.Platform;
using System;
using UnityEngine;

namespace Quaritra
{
	public class QUARITRA
	{
		/// <summary>
		/// Init the QUARITRA
		/// </summary>
		public static void quaritraInit(int serviceId, QuaritraInitDelegate quaritraInitDelegate)
		{
			PlatformImpl.quaritraInitEngine(serviceId, quaritraInitDelegate);
		}

		/// <summary>
		/// Run the QUARITRA
		/// </summary>
		public static void quaritraRun(string npaCode, string npSN, QuaritraRunDelegate quaritraRunDelegate)
		{
			PlatformImpl.quaritraRunEngine(npaCode, npSN, quaritraRunDelegate);
		}

		/// <summary>
		/// Gets the platform implemenation.
		/// </summary>
		/// <value>The platform implemenation.</value>
		private static IPlatform PlatformImpl
		{
			get
			{
				if (null == platform)
				{
					// A null result is not cached, so the loader runs again on the next access.
					platform = PlatformLoader.GetTargetPlatform() as IPlatform;
				}

				return platform;
			}
		}

		private static IPlatform platform;

		public delegate void QuaritraInitDelegate(QuaritraResult result);
		public delegate void QuaritraRunDelegate(QuaritraResult result);
	}

	public class QuaritraResult
	{
		public const int SUCCESS = 0;

		private int code;
		private string message;

		public QuaritraResult(int code)
		{
			this.code = code;
		}

		public QuaritraResult(string code)
		{
			// Parses the decimal text sent back by the native side. Text that is not an integer
			// throws FormatException, and a null string gives 0.
			this.code = Convert.ToInt32(code);
		}

		public QuaritraResult(int code, string message)
		{
			this.code = code;
			this.message = message;
		}

		public int Code
		{
			get { return code; }
		}

		public string Message
		{
			get { return message; }
		}

		/// <summary>
		/// Success means only code 0, the same value as SUCCESS.
		/// </summary>
		public bool IsSuccess()
		{
			if (code == 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	}
}
