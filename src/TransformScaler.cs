/*
 * Eases local scale toward a min or max target each frame; the Now methods jump at once, the
 * others only change the target.
 */
using UnityEngine;

public class TransformScaler : MonoBehaviour
{
	public bool toMinNowOnEnable;
	public bool toMaxOnEnable;
	public float lerpSpeed;
	public Vector3 min;
	public Vector3 max;
	
	/// <summary>
	/// Starts as the zero vector, so without any call the scale shrinks toward zero.
	/// </summary>
	private Vector3 targScale;
	private Transform tr;

	void Awake() {
		tr = transform;
	}

	void OnEnable() {
		if (toMinNowOnEnable) ToMinNow();
		if (toMaxOnEnable) ToMax();
	}
	
	public  void ToMinNow() {
		tr.localScale = min;
		targScale = min;
	}
	
	public  void ToMaxNow() {
		tr.localScale = max;
		targScale = max;
	}

	public void ToMin() {
		targScale = min;
	}

	public void ToMax() {
		targScale = max;
	}

	void Update() {
		// With lerpSpeed 5 and a 0.02 s frame, each frame covers 10% of the remaining gap.
		tr.localScale = Vector3.Lerp(tr.localScale, targScale, lerpSpeed * Time.deltaTime);
	}
}
