/*
 * Declares an empty MonoBehaviour component; it defines no fields or methods.
 */
using System.Security.Cryptography;
using UnityEngine;

public class DebugUniversity : MonoBehaviour
{
}
