/*
 * Touch controls for the cinematic camera. One finger rotates the registered Cinematic state by a
 * damped drag delta. Two fingers pinch to change the camera distance, which is kept between 1 and
 * 3. Input is ignored until a Cinematic state registers itself.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UIUtils;

namespace MusicRacer.UI.Modules.SplineCarModules {
  public class OrbitalCameraUI: MonoBehaviour{
    public Cinematic CinematicState;

    public SplineCarUIModule Module;

    public DragPanel DragPanel;

    private Vector2 smoothDelta;

    private Vector2 smoothDeltaCurr;

    private float lastPointerDistance;

    private float currCamDist;

    private void Start() {
      DragPanel.OnPointerDownEvent += OnPointerDown;
    }

    private void OnDestroy() {
      DragPanel.OnPointerDownEvent -= OnPointerDown;
    }

    private void OnPointerDown( PointerEventData data ) {
      // Resetting here means the first two-finger frame after a new touch gives zero change,
      // instead of a jump from a stale distance.
      lastPointerDistance = 0;
    }

    public void Update() {
      if ( CinematicState != null && DragPanel.Pointers.Count > 0 ) {
        if ( DragPanel.Pointers.Count == 1 ) {
          Vector3 eulerAngles = CinematicState.EulerAngles;
          PointerEventData p = DragPanel.Pointers[0];
          // Damped over 0.3 s, so rotation eases in and out rather than following raw finger
          // motion.
          smoothDelta = Vector2.SmoothDamp( smoothDelta, p.delta, ref smoothDeltaCurr, 0.3f );
          // Vertical drag changes pitch and horizontal drag changes yaw, each wrapped into 0–360.
          eulerAngles.x = Mathf.Repeat( eulerAngles.x - smoothDelta.y, 360 );
          eulerAngles.y = Mathf.Repeat( eulerAngles.y - smoothDelta.x, 360 );
          CinematicState.EulerAngles = eulerAngles;
        } else if ( DragPanel.Pointers.Count == 2 ) {
          PointerEventData p1 = DragPanel.Pointers[0];
          PointerEventData p2 = DragPanel.Pointers[1];
          Vector2 pos0 = Module.Cam.ScreenToViewportPoint( p1.position );
          Vector2 pos1 = Module.Cam.ScreenToViewportPoint( p2.position );
          float currDist = Vector2.Distance( pos0, pos1 );
          float delta = 0;
          if ( lastPointerDistance != 0 ) {
            // Distances are in viewport units; spreading the fingers from 0.40 to 0.50 gives 0.2,
            // which lowers the camera distance by 0.2.
            delta = (currDist - lastPointerDistance) * 2;
          }
          lastPointerDistance = currDist;
          currCamDist -= delta;
          currCamDist = Mathf.Clamp( currCamDist, 1, 3 );
          Module.SetCameraDistance( currCamDist );
        }
      }
    }
  }
}
