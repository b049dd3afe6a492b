/*
 * Unity component that only exposes a public EntityController reference.
 */
using UnityEngine;

public class Root : MonoBehaviour {
    public EntityController entity;
}
