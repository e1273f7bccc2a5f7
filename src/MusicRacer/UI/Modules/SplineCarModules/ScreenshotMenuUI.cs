/*
 * Screenshot mode for a level. Opening it stops the camera state from rotating the module, hides
 * the other UI and remembers the virtual camera's pose. The player can then fly the camera with
 * move inputs and rotate it by dragging. Taking a screenshot hides this menu for one capture,
 * copies the image to the pictures folder and enables sharing; closing restores the UI and the
 * camera's saved pose.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using MusicRacer.UI.Modules.SplineCarModules;
using UnityEngine.EventSystems;

namespace MusicRacer.UI.Modules.SplineCarModules {
  public class ScreenshotMenuUI: MonoBehaviour{
    [SerializeField] private SplineCarUIModule module;
    [SerializeField] private Vector2 sens;
    [SerializeField] private float moveSpeed;
    [SerializeField] private GameObject shareButton;
    public string lastSavedScreenshotPath { get; private set; }
    private Vector3 camStartPos;
    private Quaternion camStartRot;
    private Transform camTr;
    private float moveF;
    private float moveR;
    public void OpenMenu() {
      shareButton.SetActive( false );
      // Stops the active camera state from overwriting the module rotation while the player frames
      // the shot.
      module.CanRotate = false;
      module.MainUIObj.gameObject.SetActive( false );
      module.ControlUIObj.gameObject.SetActive( false );
      module.PauseUIObj.gameObject.SetActive( false );
      gameObject.SetActive( true );
      camTr = module.VirtualCamera.transform;
      camStartPos = camTr.position;
      // Saved so CloseMenu can put the camera back exactly.
      camStartRot = camTr.rotation;
    }
    public void CloseMenu() {
      // Cinematic mode keeps the main and control UI hidden, so they are brought back only in
      // other modes.
      if ( module.SplineCarObj.LevelLogic.GameMode != "LevelMode_Cinematic" ) {
        module.MainUIObj.gameObject.SetActive( true );
        module.ControlUIObj.gameObject.SetActive( true );
      }
      module.PauseUIObj.gameObject.SetActive( true );
      gameObject.SetActive( false );
      module.CanRotate = true;
      camTr.position = camStartPos;
      camTr.rotation = camStartRot;
    }

    public void TakeScreenshot() {
      // Scale zero hides the menu from the capture without deactivating it, which would stop the
      // coroutine.
      transform.localScale = Vector3.zero;
      StartCoroutine( TakeScreenshotDelayed() );
    }

    IEnumerator TakeScreenshotDelayed() {
      // Waits for the frame to render with the menu hidden before capturing.
      yield return new WaitForEndOfFrame();
      string filename = "Music_Racer" + Random.Range( 0, 99999 ).ToString() + ".png";
      ScreenCapture.CaptureScreenshot( filename, 1 );
      // The copy waits a second for the capture to be written; the code expects the file under
      // persistentDataPath.
      yield return new WaitForSecondsRealtime( 1 );
      string startPath = Application.persistentDataPath + "/" + filename;
      string endPath = System.Environment.GetFolderPath( System.Environment.SpecialFolder.MyPictures ) + "/" + filename;
      // A repeated name (one of only 100000 random values) overwrites the older picture; a
      // capture that could not be copied still brings the menu back.
      try {
        File.Copy( startPath, endPath, true );
        File.Delete( startPath );
        shareButton.SetActive( true );
        lastSavedScreenshotPath = endPath;
      } catch ( IOException e ) {
        Debug.LogError( e );
      }
      transform.localScale = Vector3.one;
    }

    /// <summary>
    /// The value persists until it is set again, so a held control keeps moving the camera every
    /// frame.
    /// </summary>
    public void MoveForward( float f ) {
      moveF = f;
    }
    public void MoveRight( float f ) {
      moveR = f;
    }

    private void Update() {
      Vector3 input = new Vector3( moveR, 0, moveF ) * moveSpeed;
      // Unscaled time keeps the camera moving while the level is paused.
      camTr.position += camTr.forward * input.z * Time.unscaledDeltaTime;
      camTr.position += camTr.right * input.x * Time.unscaledDeltaTime;
    }

    public void OnDrag( BaseEventData eventData ) {
      Vector2 mouseInput = ((PointerEventData)eventData).delta * sens;
      // Horizontal drag turns the camera around its local up axis; vertical drag pitches it,
      // inverted.
      Vector3 moveVec = new Vector3( -mouseInput.y, mouseInput.x, 0 );
      camTr.Rotate( moveVec, Space.Self );
    }

    public void ShareLastScreenshot() {
      string path = this.lastSavedScreenshotPath;
      new NativeShare().AddFile(path, null).SetSubject("Music Racer Game")
        .SetText( "My car in Music Racer! Download for free: https://play.google.com/store/apps/details?id=com.solmevo.music_racer" ).Share();
    }
  }
}
