// Stand-in for Unity engine: Animation and Animator record what they are asked to play; curves evaluate their keys linearly; nothing moves.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class AnimationState
    {
        public float time { get; set; }
    }

    /// <summary>
    /// Play sets isPlaying (until Stop) and records the clip name in lastPlayed (null for the
    /// default clip). The indexer gives one AnimationState per clip name, made on first use.
    /// </summary>
    public class Animation : Behaviour
    {
        // Kept outside the component so that an instantiated copy starts with states of its own.
        static readonly ConditionalWeakTable<Animation, Dictionary<string, AnimationState>> statesOf =
            new ConditionalWeakTable<Animation, Dictionary<string, AnimationState>>();

        public bool isPlaying { get; private set; }
        public string lastPlayed { get; private set; } // stand-in only

        public AnimationState this[string name]
        {
            get
            {
                Dictionary<string, AnimationState> states = statesOf.GetOrCreateValue(this);
                AnimationState state;
                if (!states.TryGetValue(name, out state))
                {
                    state = new AnimationState();
                    states[name] = state;
                }
                return state;
            }
        }

        public bool Play()
        {
            isPlaying = true;
            lastPlayed = null;
            return true;
        }

        public bool Play(string animation)
        {
            isPlaying = true;
            lastPlayed = animation;
            return true;
        }
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }
    }

    /// <summary>The current state is the last one played; its normalized time stays where Play put it.</summary>
    public class Animator : Behaviour
    {
        float normalizedTime;

        public string currentState { get; private set; } // stand-in only

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            currentState = stateName;
            this.normalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo info = new AnimatorStateInfo();
            info.normalizedTime = normalizedTime;
            return info;
        }
    }

    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    /// <summary>
    /// Evaluate interpolates linearly between the keys (sorted by time) and holds the first and last
    /// values outside them; an empty curve gives 0.
    /// </summary>
    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] sorted = new Keyframe[0];

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get { return (Keyframe[])sorted.Clone(); }
            set
            {
                sorted = value != null ? (Keyframe[])value.Clone() : new Keyframe[0];
                Array.Sort(sorted, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public float Evaluate(float time)
        {
            if (sorted.Length == 0) return 0f;
            if (time <= sorted[0].time) return sorted[0].value;
            for (int i = 1; i < sorted.Length; i++)
            {
                if (time <= sorted[i].time)
                {
                    Keyframe a = sorted[i - 1], b = sorted[i];
                    float span = b.time - a.time;
                    return span > 0 ? a.value + (b.value - a.value) * (time - a.time) / span : b.value;
                }
            }
            return sorted[sorted.Length - 1].value;
        }
    }
}
