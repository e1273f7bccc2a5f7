/*
 * A window that moves a toggle control and a set of color choices between two poses: showing sends
 * the toggle to its min pose and the choices to max, hiding does the reverse. TransformTranslator
 * snaps its transform to dirMax or dirMin whenever State is set.
 */
using UnityEngine;

namespace MusicRacer.UI
{
[System.Serializable]
public class TransformTranslator
{
	public Transform obj;
	public Vector3 dirMin;
	public Vector3 dirMax;
	public float speed;
	
	bool state;

	/// <summary>
	/// Reapplies the stored state, false unless set earlier, so the transform starts at dirMin.
	/// </summary>
	public void Init()
	{
		State = state;
	}
		
	public bool State
	{
		get
		{
			return state;
		}
		set
		{
			state = value;
				
			if(value)
				obj.localPosition = dirMax;
			else
				obj.localPosition = dirMin;
		}
	}
	
	public void ToMax()
	{
		State = true;
	}
	
	public void ToMin()
	{
		State = false;
	}
}
	
	
public class ColorWindowUI : MonoBehaviour
{
	public TransformTranslator toggle;
	public TransformScaler[] colVariants;
	bool isVisible;
	
	public void ToggleWindow()
	{
		if(isVisible) HideWindow();
		else ShowWindow();
	}
	
	public void ShowWindow()
	{
		toggle.ToMin();
		if(colVariants != null)
			for(int i = 0; i < colVariants.Length; i++)
				colVariants[i].ToMax();
		
		isVisible = true;
	}
	
	public void HideWindow()
	{
		toggle.ToMax();
		if(colVariants != null)
			for(int i = 0; i < colVariants.Length; i++)
				colVariants[i].ToMin();
				
		isVisible = false;
	}
}
}
