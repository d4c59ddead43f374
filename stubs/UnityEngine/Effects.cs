// Stand-in for the game engine (Unity): particle systems and audio that only record what they were told,
// written for this project.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        bool _playing;
        [SerializeField] internal float velocityX, velocityY, velocityZ;

        public bool isPlaying => _playing;
        public void Play() { _playing = true; }
        public void Stop() { _playing = false; }

        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);

        // Like the engine's modules: a handle whose setters write into its particle system.
        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem system;
            internal VelocityOverLifetimeModule(ParticleSystem system) { this.system = system; }

            public float x { get => system.velocityX; set => system.velocityX = value; }
            public float y { get => system.velocityY; set => system.velocityY = value; }
            public float z { get => system.velocityZ; set => system.velocityZ = value; }
        }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        // A blank clip of the given length; no samples are kept.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;
        bool _playing;

        // Not in the engine: every clip this source was asked to play, in order.
        [System.NonSerialized] public List<AudioClip> played = new List<AudioClip>();

        public bool isPlaying => _playing;

        public void Play()
        {
            played.Add(clip);
            _playing = true;
        }

        public void Stop() { _playing = false; }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1);
        public void PlayOneShot(AudioClip clip, float volumeScale) { played.Add(clip); }
    }
}
