// Stand-in for the game engine (Unity): particle systems and audio that only record what they were told,
// written for this project.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        bool _playing;
        [SerializeField] internal float velocityX, velocityY;

        public bool isPlaying => _playing;
        public void Play() { _playing = true; }

        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);

        // Like the engine's modules: a handle whose setters write into its particle system.
        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem system;
            internal VelocityOverLifetimeModule(ParticleSystem system) { this.system = system; }

            public float x { get => system.velocityX; set => system.velocityX = value; }
            public float y { get => system.velocityY; set => system.velocityY = value; }
        }
    }

    public class AudioClip : Object
    {
        // A blank clip; neither its length nor samples are kept.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;

        // Not in the engine: every clip this source was asked to play, in order.
        [System.NonSerialized] public List<AudioClip> played = new List<AudioClip>();

        public void Play()
        {
            played.Add(clip);
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1);
        public void PlayOneShot(AudioClip clip, float volumeScale) { played.Add(clip); }
    }
}
