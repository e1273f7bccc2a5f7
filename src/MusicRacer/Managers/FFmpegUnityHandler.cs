/*
 * Bridges FFmpeg callbacks to Unity code. Start registers this component as FFmpegParser.Handler,
 * and each IFFmpegHandler method it then receives is rebroadcast through a matching static event.
 * Listeners subscribe to those static events without needing a reference to the instance.
 * EnterCommand passes a raw command string straight to FFmpegCommands.DirectInput.
 */
using FFmpeg;
using System;
using UnityEngine;

namespace MusicRacer.Managers
{
    public class FFmpegUnityHandler : SingletonMonoBeh<FFmpegUnityHandler>, IFFmpegHandler
    {
        public static event Action OnStartEvent;
        public static event Action<string> OnProgressEvent;
        public static event Action<string> OnFailureEvent;
        public static event Action<string> OnSuccessEvent;
        public static event Action OnFinishEvent;

        public static void EnterCommand(string command)
        {
            FFmpegCommands.DirectInput(command);
        }

        // IFFmpegHandler interface implementation ////////////////////
        public void OnStart()
        {
            // Each callback uses ?.Invoke, so with no subscribers it does nothing.
            OnStartEvent?.Invoke();
        }
        public void OnProgress(string msg)
        {
            OnProgressEvent?.Invoke(msg);
        }
        public void OnFailure(string msg)
        {
            OnFailureEvent?.Invoke(msg);
        }
        public void OnSuccess(string msg)
        {
            OnSuccessEvent?.Invoke(msg);
        }
        public void OnFinish()
        {
            OnFinishEvent?.Invoke();
        }
        ///////////////////////////////////////////////////////////////

        private void Start()
        {
            // Custom Unity Handler of FFmpeg Commands and data parser :)
            FFmpegParser.Handler = this;
        }
    }
}
