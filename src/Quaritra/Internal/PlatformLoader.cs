/*
 * Chooses the backend class name from the runtime platform and instantiates it by reflection
 * through its parameterless constructor. Only Android maps to a class, so every other platform
 * gets null.
 */
using UnityEngine;
using System;
using Quaritra.Internal;
using Quaritra.Internal.Platform;

namespace Quaritra.Internal
{
	public class PlatformLoader
	{
		private const string quaritra_namespace = "Quaritra.Internal.Platform";

		public static object GetTargetPlatform()
		{
			string targetPlatform = string.Empty;

			if (Application.platform == RuntimePlatform.Android)
			{
				targetPlatform = "PlatformAOS";
			}

			string classCode = quaritra_namespace + "." + targetPlatform;
			// Type.GetType with a namespace-qualified name searches only the calling assembly and
			// mscorlib, so the backend must live in this assembly.
			Type type = Type.GetType(classCode);

			if (null != type)
			{
				return Activator.CreateInstance(type);
			}
			else
			{
				// Off Android the name is "Quaritra.Internal.Platform." with no class, so nothing is
				// created.
				Debug.LogWarning("[PlatformLoader] Not supported platform");
			}

			return null;
		}
	}
}
