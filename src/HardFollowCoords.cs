/*
 * Each Update, places coordsGo at target's coords position plus offset, computed in doubles. Both
 * references must be assigned.
 */
using CoordinatesAnchor;
using MathUtilsUnity;
using UnityEngine;


public class HardFollowCoords : MonoBehaviour {

    public CoordsTr coordsGo;
    public CoordsTr target;
    public Vector3d offset;

    void Update() {
        coordsGo.PosInCoords = target.PosInCoords + offset;
    }
}
