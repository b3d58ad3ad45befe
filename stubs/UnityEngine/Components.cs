// Stand-in for the engine's built-in components the scripts drive: Animation, ParticleSystem and Camera.
namespace UnityEngine
{
    public sealed class Animation : Behaviour
    {
        /// <summary>The clip Play was last asked for.</summary>
        public string lastClip { get; private set; }
        public bool Play(string animation) { lastClip = animation; return true; }
        public override string Describe() => lastClip == null ? null : "Animation " + lastClip;
    }

    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public override string Describe() => isPlaying ? "ParticleSystem playing" : null;
    }

    /// <summary>An orthographic camera whose world units are screen pixels: ScreenToWorldPoint is the identity, so a point
    /// under a canvas at world (540, 960) with scale 1 is at its screen point.</summary>
    public sealed class Camera : Behaviour
    {
        public static Camera main => Engine.FindFirst<Camera>(c => c.isActiveAndEnabled);
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }
}
