// Stand-in for Unity's High Definition Render Pipeline: a volume with a profile, and the
// depth-of-field override with its parameters. Nothing is rendered.
namespace UnityEngine.Rendering
{
    public sealed class Volume : Component
    {
        public bool isGlobal { get; set; }

        public float priority { get; set; }

        public float weight { get; set; }

        public VolumeProfile sharedProfile { get; set; }
    }

    public sealed class VolumeProfile : ScriptableObject
    {
        /// <summary>
        /// HDRP's Add also puts the new component into the profile and returns it; this stub
        /// returns a fresh one, keeps nothing and ignores overrides.
        /// </summary>
        public T Add<T>(bool overrides) where T : VolumeComponent, new() => new();
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active { get; set; }
    }

    public sealed class VolumeParameter<T>
    {
        public T value { get; set; }

        public bool overrideState { get; set; }
    }
}

namespace UnityEngine.Rendering.HighDefinition
{
    public enum DepthOfFieldMode
    {
        Manual
    }

    public sealed class DepthOfField : VolumeComponent
    {
        public VolumeParameter<DepthOfFieldMode> focusMode { get; } = new();

        public VolumeParameter<float> nearFocusStart { get; } = new();

        public VolumeParameter<float> nearFocusEnd { get; } = new();

        public VolumeParameter<float> farFocusStart { get; } = new();

        public VolumeParameter<float> farFocusEnd { get; } = new();

        public float nearMaxBlur { get; set; }

        public float farMaxBlur { get; set; }
    }
}
