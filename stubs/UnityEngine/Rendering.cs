// Stand-in for the Unity engine's rendering, animation and audio components. Nothing is drawn or
// heard: they keep the state the scripts set (materials, colours, IK goals, the playing clip) so
// that it can be read back.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object { }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { }
    }

    public class Sprite : Object { }

    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
        public Vector2 mainTextureOffset;
        public Material(string name) { this.name = name; }
        /// <summary>
        /// The value is discarded, whereas a Unity material keeps it and returns it from GetFloat.
        /// </summary>
        public void SetFloat(string propertyName, float value) { }
    }

    public class Renderer : Component
    {
        bool m_Enabled = true;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public Material material;
        /// <summary>
        /// Uses the position as centre and lossyScale as size, not the mesh's own extents as Unity
        /// does.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        public Gradient colorGradient;
    }

    public class Gradient { }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys.OrderBy(k => k.time).ToArray(); }

        /// <summary>
        /// Interpolates linearly between neighbouring keys, while Unity evaluates the curve through
        /// each key's tangents, so values between keys can differ.
        /// </summary>
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                    return Mathf.Lerp(keys[i - 1].value, keys[i].value, (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time));
            return keys[keys.Length - 1].value;
        }
    }

    public class ParticleSystem : Component
    {
        Gradient m_ColorOverLifetime;
        public bool isPlaying { get; private set; }
        public int playCount { get; private set; }
        public void Play()
        {
            isPlaying = true;
            playCount++;
        }
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem m_System;
            internal ColorOverLifetimeModule(ParticleSystem system) { m_System = system; }
            public Gradient color { get { return m_System.m_ColorOverLifetime; } set { m_System.m_ColorOverLifetime = value; } }
        }
    }

    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }
    public enum AvatarIKHint { LeftKnee, RightKnee, LeftElbow, RightElbow }

    public class Animator : Behaviour
    {
        readonly Dictionary<AvatarIKGoal, Vector3> m_Positions = new Dictionary<AvatarIKGoal, Vector3>();
        readonly Dictionary<AvatarIKGoal, Quaternion> m_Rotations = new Dictionary<AvatarIKGoal, Quaternion>();
        readonly Dictionary<AvatarIKGoal, float> m_PositionWeights = new Dictionary<AvatarIKGoal, float>();
        readonly Dictionary<AvatarIKGoal, float> m_RotationWeights = new Dictionary<AvatarIKGoal, float>();
        readonly Dictionary<AvatarIKHint, Vector3> m_Hints = new Dictionary<AvatarIKHint, Vector3>();
        readonly Dictionary<AvatarIKHint, float> m_HintWeights = new Dictionary<AvatarIKHint, float>();
        public float lookAtWeight { get; private set; }

        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) => m_Positions[goal] = goalPosition;
        public Vector3 GetIKPosition(AvatarIKGoal goal) => m_Positions.TryGetValue(goal, out var v) ? v : Vector3.zero;
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) => m_Rotations[goal] = goalRotation;
        public Quaternion GetIKRotation(AvatarIKGoal goal) => m_Rotations.TryGetValue(goal, out var v) ? v : Quaternion.identity;
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) => m_PositionWeights[goal] = value;
        public float GetIKPositionWeight(AvatarIKGoal goal) => m_PositionWeights.TryGetValue(goal, out var v) ? v : 0f;
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) => m_RotationWeights[goal] = value;
        public float GetIKRotationWeight(AvatarIKGoal goal) => m_RotationWeights.TryGetValue(goal, out var v) ? v : 0f;
        public void SetIKHintPosition(AvatarIKHint hint, Vector3 hintPosition) => m_Hints[hint] = hintPosition;
        public Vector3 GetIKHintPosition(AvatarIKHint hint) => m_Hints.TryGetValue(hint, out var v) ? v : Vector3.zero;
        public void SetIKHintPositionWeight(AvatarIKHint hint, float value) => m_HintWeights[hint] = value;
        public float GetIKHintPositionWeight(AvatarIKHint hint) => m_HintWeights.TryGetValue(hint, out var v) ? v : 0f;
        public void SetLookAtWeight(float weight) => lookAtWeight = weight;
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        float m_StartedAt = float.NegativeInfinity;
        public AudioClip clip;
        public void Play() => m_StartedAt = Time.time;
        public bool isPlaying => clip != null && Time.time < m_StartedAt + clip.length;
    }
}
