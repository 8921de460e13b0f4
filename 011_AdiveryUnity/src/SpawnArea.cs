/*
 * Declares a component that holds only a private transform field and has no behavior.
 */
using UnityEngine;

public class SpawnArea : MonoBehaviour {
    Transform verticesParent;

}
