/*
 * Abstract base for the project's MonoBehaviour components, adding no members.
 */
using UnityEngine;

public abstract class BasicBehaviour : MonoBehaviour { }
