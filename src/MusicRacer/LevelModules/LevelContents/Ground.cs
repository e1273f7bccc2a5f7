/*
 * A ground tile that begins sinking once the observer is more than threshold units past it in z.
 * It is destroyed 10 s after that point.
 */
namespace MusicRacer.LevelModules.LevelContents
{
    using MathUtilsUnity;
    using UnityEngine;

    public class Ground : LevelContentObj
    {
        public float threshold = 100;

        public float outroDestroyTimer = 5;

        public float outroLerpSpeed = 10;

        bool isOutro;

        private void Update()
        {
            if (CoordsGoComponent.Coords.Observer.position.z - CoordsGoComponent.Tr.position.z > threshold)
            {
                UnityEngine.Object.Destroy(gameObject, 10);

                isOutro = true;
            }

            if (isOutro)
            {
                // Scaled by deltaTime, so outroLerpSpeed 10 lowers the tile 10 units per second
                // whatever the frame rate.
                CoordsGoComponent.PosInCoords -= new Vector3d(0, outroLerpSpeed * Time.deltaTime, 0);
            }
        }


    }
}
