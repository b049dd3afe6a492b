/*
 * Declares an empty MonoBehaviour component; it defines no members or behaviour.
 */
using UnityEngine;

public class DebugBuildingSweep : MonoBehaviour
{
}
