/*
 * Each Update, faces along target.forward with an up vector made by reflecting target.up in the
 * plane normal to mirror.right and then negating it.
 */
using UnityEngine;

public class LocalRotationMirror:MonoBehaviour {
    public Transform mirror;
    public Transform target;

    void Update () {
        var up = -Vector3.Reflect(target.up, mirror.right);
        transform.rotation = Quaternion.LookRotation(target.forward, up);
    }
}
