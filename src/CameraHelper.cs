using UnityEngine;

/// <summary>
/// Moves the home map camera: a one-finger swipe pans it by the finger's movement (a rail step pans
/// it to a point), a pinch or the mouse wheel zooms it, within MIN_ZOOM..MAX_ZOOM of orthographic size.
/// </summary>
public class CameraHelper
{
	public const float MIN_ZOOM = 3f;

	public const float MAX_ZOOM = 12f;

	/// <summary>
	/// World units of zoom per pixel of pinch, and per unit of mouse wheel.
	/// </summary>
	private const float PINCH_ZOOM_RATE = 0.01f;

	private const float SCROLL_ZOOM_RATE = 1f;

	/// <summary>
	/// The main camera's orthographic size, kept within the zoom limits.
	/// </summary>
	public static float OrthographicSize
	{
		get
		{
			return Camera.main.orthographicSize;
		}
		set
		{
			Camera.main.orthographicSize = Mathf.Clamp(value, MIN_ZOOM, MAX_ZOOM);
		}
	}

	public CameraHelper()
	{
	}

	protected virtual Camera GetCamera()
	{
		return Camera.main;
	}

	public void OnSwipe(Gesture gesture)
	{
		Camera camera = GetCamera();
		// A pixel covers twice the orthographic size over the screen height in world units; the
		// camera moves against the finger so the map follows it.
		float unitsPerPixel = 2f * camera.orthographicSize / Mathf.Max(1, Screen.height);
		Pan(-gesture.DeltaSwipe * unitsPerPixel);
	}

	/// <summary>
	/// Moves the camera by a world-space offset.
	/// </summary>
	public void Pan(Vector2 delta)
	{
		Camera camera = GetCamera();
		Vector3 position = camera.transform.position;
		position.x += delta.x;
		position.y += delta.y;
		camera.transform.position = position;
	}

	public void OnPinch(Gesture gesture)
	{
		Zoom(-gesture.DeltaPinch * PINCH_ZOOM_RATE);
	}

	public void OnMouseScrolled(float delta)
	{
		Zoom(-delta * SCROLL_ZOOM_RATE);
	}

	protected void Zoom(float change)
	{
		Camera camera = GetCamera();
		camera.orthographicSize = Mathf.Clamp(camera.orthographicSize + change, MIN_ZOOM, MAX_ZOOM);
	}
}
