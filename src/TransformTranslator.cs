/*
 * Eases local position between min and max as a two-state slider; the Now methods snap, the others
 * set the target, and Update closes the gap.
 */
using UnityEngine;

public class TransformTranslator : MonoBehaviour
{
	public bool toMinNowOnEnable;
	public bool toMaxOnEnable;
	public float lerpSpeed;
	public Vector3 min;
	public Vector3 max;
    
	private Vector3 targPos;
	private Transform tr;

	void Awake() {
		tr = transform;
	}

	void OnEnable() {
		if (toMinNowOnEnable) ToMinNow();
		// With both flags set, the object snaps to min and then slides toward max.
		if (toMaxOnEnable) ToMax();
	}
	
	public  void ToMinNow() {
		tr.localPosition = min;
		targPos = min;
	}
	
	public  void ToMaxNow() {
		tr.localPosition = max;
		targPos = max;
	}

	/// <summary>
	/// true selects min and false selects max.
	/// </summary>
	public void SetState(bool state) {
		if (state) {
			ToMin();
		} else {
			ToMax();
		}
	}
	
	public void ToMin() {
		targPos = min;
	}

	public void ToMax() {
		targPos = max;
	}

	void Update() {
		tr.localPosition = Vector3.Lerp(tr.localPosition, targPos, lerpSpeed * Time.deltaTime);
	}
}
