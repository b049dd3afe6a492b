/*
 * Window that can be shown and exposes its Unity GameObject.
 */
using UnityEngine;

public interface IUIWindow
{
	void Show();
	GameObject GetGameObject();
}
