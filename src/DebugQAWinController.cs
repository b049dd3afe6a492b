/*
 * Declares an empty MonoBehaviour used as the base of several subclasses.
 */
using UnityEngine;

public class DebugQAWinController : MonoBehaviour
{
}
