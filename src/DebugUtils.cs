using System.IO.Compression;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class DebugUtils
{
}
