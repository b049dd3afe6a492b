using UnityEngine;

/// <summary>
/// The window that builds random single-player levels from the RandomLevelBuilderConfig; WinMgr
/// keeps one reference to it.
/// </summary>
public class RandomLevelBuilder : MonoBehaviour
{
}
