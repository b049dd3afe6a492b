/*
 * Declares an empty MonoBehaviour component; no fields, methods or callbacks.
 */
using UnityEngine;

public class DebugHud : MonoBehaviour
{
}
