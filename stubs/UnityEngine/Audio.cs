// Stand-in for the Unity engine: the song's clip, its source on the frame clock, and its spectrum.
using System;
using MathNet.Numerics;
using MathNet.Numerics.IntegralTransforms;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        internal float[] data;
        public int samples, channels, frequency;

        public float length => (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        // Interleaved samples, as Unity takes them.
        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, this.data, offsetSamples * channels, data.Length);
            return true;
        }
    }

    public enum FFTWindow
    {
        Blackman
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        float startTime = -1;

        public void Play()
        {
            startTime = Time.time;
        }

        // The play position in seconds, counted on the frame clock from Play() to the clip's end.
        public float time => startTime < 0 ? 0 : Math.Min(Time.time - startTime, clip.length);

        public bool isPlaying => startTime >= 0 && Time.time - startTime < clip.length;

        // Amplitudes 0..1 of the last 2 × samples.Length samples of the channel up to the play
        // position (zeros before the start), under the Blackman window.
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            int n = samples.Length * 2;
            int end = (int)(time * clip.frequency);
            double[] blackman = Window.Blackman(n);
            Complex32[] buffer = new Complex32[n];
            for (int i = 0; i < n; i++)
            {
                int s = end - n + i;
                if (s >= 0)
                {
                    buffer[i] = new Complex32((float)(clip.data[s * clip.channels + channel] * blackman[i]), 0);
                }
            }
            Fourier.Forward(buffer, FourierOptions.NoScaling);
            for (int k = 0; k < samples.Length; k++)
            {
                samples[k] = buffer[k].Magnitude * 2 / n;
            }
        }
    }
}
