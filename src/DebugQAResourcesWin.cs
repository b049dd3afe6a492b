/*
 * Declares an empty subclass of DebugQAWinController, adding no fields or methods.
 */
using UnityEngine;

public class DebugQAResourcesWin : DebugQAWinController
{
}
