/*
 * Each frame moves the world position part of the way toward a target transform, which is set
 * directly or picked by index from a list.
 */
using UnityEngine;

public class TransformSmoothFollow : MonoBehaviour
{
	public float lerpSpeed;
	public Transform target;
	public Transform[] targets;

	public void SetTarget(Transform targ) {
		target = targ;
	}
	
	public void SetTargetFromList(int index) {
		if (targets != null) {
			target = targets[index];
		}
	}

	void Update()
	{
		if (target != null)
		{
			Vector3 was = transform.position;
			Vector3 now = Vector3.Lerp(was, target.position, lerpSpeed * Time.deltaTime);
			
			// Once the lerp no longer changes the position, the assignment is skipped.
			if (was != now) transform.position = now;
		}
	}	
}
