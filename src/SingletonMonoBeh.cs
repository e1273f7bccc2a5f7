/*
 * Gives a component class static access to the first scene object of type T, found on first use
 * and cached in the shared field.
 */
using UnityEngine;

public class SingletonMonoBeh<T> : MonoBehaviour where T : MonoBehaviour
{
	protected static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				instance = (T) FindObjectOfType(typeof(T));

				if (instance == null)
				{
					Debug.LogError("An instance of " + typeof(T) +
					               " is needed in the scene, but there is none.");
				}
			}

			// When no object was found this returns null, and the next access searches the scene
			// again.
			return instance;
		}
	}
}
