// Stand-in for UnityEngine.Audio's mixer and mixer groups: exposed parameters keep the values set on them.
using System.Collections.Generic;

namespace UnityEngine.Audio {
    public class AudioMixer : Object {
        Dictionary<string, float> parameters = new Dictionary<string, float>();

        public AudioMixer() { name = "AudioMixer"; }

        public bool SetFloat(string name, float value) {
            parameters[name] = value;
            return true;
        }

        /// <summary>False when the parameter was never set.</summary>
        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);

        public bool ClearFloat(string name) => parameters.Remove(name);
    }

    public class AudioMixerGroup : Object {
        /// <summary>The host builds groups; in Unity they come with the mixer asset.</summary>
        public AudioMixerGroup(AudioMixer mixer, string name = "Master") {
            audioMixer = mixer;
            this.name = name;
        }

        public AudioMixer audioMixer { get; }
    }
}
