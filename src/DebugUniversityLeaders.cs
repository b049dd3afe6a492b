/*
 * Declares an empty plain class, not a MonoBehaviour, used as a base class.
 */
using UnityEngine;

public class DebugUniversityLeaders
{
}
