/*
 * Level content with a size; DestroyRoom moves it far below the coordinate origin instead of
 * destroying the object.
 */
using MathUtilsUnity;
using MusicRacer.Characters;
using UnityEngine;

namespace MusicRacer.LevelModules.LevelContents
{
    public class Room : LevelContentObj
    {
	    public Vector3 size;

	    public void DestroyRoom(SplineRacer character)
	    {
		    coordsGoComponent.PosInCoords = new Vector3d(0,-9999999,0);
	    }
    }
}
