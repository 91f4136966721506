/*
 * Declares a serializable MonoBehaviour component whose body has no members.
 */
using UnityEngine;

[System.Serializable]
public class PPAssemblyLocatorJS : MonoBehaviour {}
