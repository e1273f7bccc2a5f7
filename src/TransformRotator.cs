/*
 * Rotates the object in local space by axis times coeff degrees per second.
 */
using UnityEngine;

public class TransformRotator : MonoBehaviour
{
	public float coeff;
	public Vector3 axis;

	void Update() {
		transform.Rotate(axis * coeff * Time.deltaTime, Space.Self);
	}
}
