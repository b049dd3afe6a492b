/*
 * Empty component that marks each instantiated health bar object.
 */
using UnityEngine;

public class HealthBarController : MonoBehaviour
{
}
