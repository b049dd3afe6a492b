/*
 * Declares an empty MonoBehaviour component; it has no members of its own.
 */
using UnityEngine;

public class DebugQAPurchasesWin : MonoBehaviour
{
}
