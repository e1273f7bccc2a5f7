/*
 * Turns this object toward the spline point at parameter t, converting it from coords into scene
 * space first and keeping world up.
 */
using CoordinatesAnchor;
using MusicRacer.LevelModules;
using UnityEngine;

public class LookToSplinePoint : MonoBehaviour {

    public void LookToPoint(ISplineBuilder pointsCreator, CoordsSystem coords, double t) {
        transform.LookAt(coords.CoordsPosToScene(pointsCreator.GetPoint(t)), Vector3.up);
    }
}
