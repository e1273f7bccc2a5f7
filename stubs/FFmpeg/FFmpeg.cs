// Stand-in for the FFmpeg plugin (namespace FFmpeg): a command runs Debian's ffmpeg program, and
// start, progress, success or failure and finish are reported to the handler on the main thread.
using System;
using System.Diagnostics;
using UnityEngine;

namespace FFmpeg
{
    public interface IFFmpegHandler
    {
        void OnStart();
        void OnProgress(string msg);
        void OnFailure(string msg);
        void OnSuccess(string msg);
        void OnFinish();
    }

    public static class FFmpegParser
    {
        public static IFFmpegHandler Handler { get; set; }
    }

    public static class FFmpegCommands
    {
        /// <summary>Runs ffmpeg with the command's arguments, split on spaces as the plugin does.</summary>
        public static void DirectInput(string command)
        {
            var handler = FFmpegParser.Handler;
            var info = new ProcessStartInfo("ffmpeg") { RedirectStandardError = true, UseShellExecute = false };
            foreach (var arg in command.Split(' ', StringSplitOptions.RemoveEmptyEntries)) info.ArgumentList.Add(arg);
            Engine.Post(() => handler?.OnStart());
            Process process;
            Engine.BeginBackground();
            try { process = Process.Start(info); }
            catch (Exception e)
            {
                Engine.EndBackground(() => { handler?.OnFailure(e.Message); handler?.OnFinish(); });
                return;
            }
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) Engine.Post(() => handler?.OnProgress(e.Data)); };
            process.EnableRaisingEvents = true;
            process.Exited += (s, e) =>
            {
                int code = process.ExitCode;
                Engine.EndBackground(() =>
                {
                    if (code == 0) handler?.OnSuccess("ffmpeg finished");
                    else handler?.OnFailure("ffmpeg exited with code " + code);
                    handler?.OnFinish();
                });
            };
            process.BeginErrorReadLine();
        }
    }
}
