using MathUtilsUnity;
using UnityEngine;

namespace CoordinatesAnchor
{
    /// <summary>An object placed in a CoordsSystem by a double-precision position.</summary>
    public interface ICoordsObj
    {
        CoordsSystem Coords { get; set; }
        Vector3d PosInCoords { get; set; }
        Quaternion RotationInCoords { get; set; }
    }
}
