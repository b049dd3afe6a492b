// Stand-in for the NGUI plug-in: UIFont, a bitmap font asset (kept as a reference only).
using UnityEngine;

public class UIFont : MonoBehaviour
{
}
