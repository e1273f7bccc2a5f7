/*
 * Pillar content whose destroy action only moves its coordinate position far below the level,
 * leaving the object alive.
 */
using MusicRacer.Characters;
using UnityEngine;

namespace MusicRacer.LevelModules.LevelContents
{
    public class Pillar : LevelContentObj
    {
        public void DestroyPillar(SplineRacer character)
        {
            coordsGoComponent.PosInCoords = new MathUtilsUnity.Vector3d(0, -9999999f, 0);
        }
    }
}
