/*
 * Copies the target's world position onto this object every frame, in either Update or LateUpdate
 * as chosen by UseLateUpdate. Rotation is left untouched, and a null target is skipped.
 */
using UnityEngine;

public class HardFollow : MonoBehaviour {

    public Transform target;
    public bool UseLateUpdate;

    void Update() {
        if (!UseLateUpdate && target != null) {
            transform.position = target.position;
        }
    }

    void LateUpdate() {
        if (UseLateUpdate && target != null) {
            transform.position = target.position;
        }
    }
}
