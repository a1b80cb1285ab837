// Stand-in for the engine's video player: it keeps its settings and state and renders nothing.
using System;

namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip,
        Url,
    }

    public enum VideoRenderMode
    {
        CameraFarPlane,
        CameraNearPlane,
        RenderTexture,
        MaterialOverride,
        APIOnly,
    }

    public enum VideoAudioOutputMode
    {
        None,
        AudioSource,
        Direct,
        APIOnly,
    }

    public class VideoPlayer : Behaviour
    {
        public VideoSource source;
        public VideoRenderMode renderMode;
        public VideoAudioOutputMode audioOutputMode;
        public string url = "";
        public RenderTexture targetTexture;
        [NonSerialized] private bool prepared;
        [NonSerialized] private bool playing;

        public bool isPrepared => prepared;
        public bool isPlaying => playing;

        /// <summary>
        /// Prepared at once here, while Unity prepares in the background and isPrepared turns true
        /// later.
        /// </summary>
        public void Prepare() => prepared = true;

        public void Play() => prepared = playing = true;

        public void Stop() => prepared = playing = false;
    }
}
