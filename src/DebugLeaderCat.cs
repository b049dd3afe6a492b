/*
 * Declares an empty subclass of DebugUniversityLeaders, adding no members of its own.
 */
using UnityEngine;

public class DebugLeaderCat : DebugUniversityLeaders
{
}
