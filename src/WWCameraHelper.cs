using UnityEngine;

/// <summary>
/// The world war map's camera moves like the home camera: the same pans and zooms, applied to the
/// world war camera instead of the main one.
/// </summary>
public class WWCameraHelper : CameraHelper
{
	public WWCameraHelper()
	{
	}

	protected override Camera GetCamera()
	{
		return Main.GetInstance().wwCamera.GetComponent<Camera>();
	}
}
