/*
 * Every frame, including in edit mode, sets the x scale to the y scale times the camera aspect
 * ratio and aspectCoeff.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TrAspectScaler : MonoBehaviour
{
    public float aspectCoeff = 1f;
    public Camera cam;
    
    private Transform tr;

    void Awake()
    {
        tr = GetComponent<Transform>();
    }

    void Update()
    {
        if (cam == null) return;
        Vector3 scl = tr.localScale; 
        // Example: y 2, aspect 1.5 and coeff 1 give x 3.
        scl.x = scl.y * cam.aspect * aspectCoeff;
        tr.localScale = scl;
    }
}
