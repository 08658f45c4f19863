/*
 * Plays the track, fires the scene's named events once each as playback passes set times, and each
 * frame turns the audio spectrum into eight band levels in the static freqband array that other
 * scripts read. Play must run after Awake has cached the AudioSource. Awake creates 15 one-shot
 * flags, and indices 0 to 10 guard the triggers. Every event therefore fires once except
 * PassingCarsEvent, which has two flags and fires at 4.9 s and at 16 s.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class MusicHandler : MonoBehaviour {
    public static System.Diagnostics.Stopwatch playTime;
    private static AudioSource music;
    List<bool> hasTriggered = new List<bool>();
    public static float[] samples = new float[512];
    public static float[] freqband = new float[8];

    void Awake()
    {
        music = GetComponent<AudioSource>();
        playTime = new System.Diagnostics.Stopwatch();
        genHasTriggered(15);
    }

    void genHasTriggered(int tot)
    {
        for(int i = 0; i < tot; i++)
        {
            hasTriggered.Add(false);
        }
    }
    public static void Play() {
        music.Play();
        playTime.Start();
        EventManager.TriggerEvent("StartMusicEvent");
    }

    /// <summary>
    /// Thresholds crossed in the same physics step fire in the order written, so at 16 s
    /// FastClapEvent goes out before the second PassingCarsEvent.
    /// </summary>
    public void FixedUpdate()
    {

        if (music.time > 1.0f && !hasTriggered[10])
        {
            hasTriggered[10] = true;
            EventManager.TriggerEvent("StartShaking");
        }
        if (music.time > 4.9 && !hasTriggered[0])
        {
            hasTriggered[0] = true;
            EventManager.TriggerEvent("PassingCarsEvent");
        }
        if (music.time > 11.0f && !hasTriggered[1])
        {
            hasTriggered[1] = true;
            EventManager.TriggerEvent("ClapEvent");
        }
        if (music.time > 16.0f && !hasTriggered[2])
        {
            hasTriggered[2] = true;
            EventManager.TriggerEvent("FastClapEvent");
        }
        if (music.time > 22.0f && !hasTriggered[3])
        {
            hasTriggered[3] = true;
            EventManager.TriggerEvent("Droppet");
        }
        if (music.time > 23.0f && !hasTriggered[4])
        {
            hasTriggered[4] = true;
            EventManager.TriggerEvent("Droppet_CamChange");
        }
        if (music.time > 43.5f && !hasTriggered[5])
        {
            hasTriggered[5] = true;
            EventManager.TriggerEvent("PostDrop");
        }
        if (music.time > 44.0f && !hasTriggered[6])
        {
            hasTriggered[6] = true;
            EventManager.TriggerEvent("SlowPart");
        }
        if (music.time > 54f && !hasTriggered[7])
        {
            hasTriggered[7] = true;
            EventManager.TriggerEvent("Stretschy");
        }
        if (music.time > 66.5f && !hasTriggered[8])
        {
            hasTriggered[8] = true;
            EventManager.TriggerEvent("Finale");
        }
        if (music.time > 16.0f && !hasTriggered[9])
        {
            hasTriggered[9] = true;
            EventManager.TriggerEvent("PassingCarsEvent");
        }

        // hasTriggered[0] is set only after playback has passed 4.9 s, so the quit cannot fire
        // before the track has started.
        if (music.isPlaying == false && hasTriggered[0])
        {
            Application.Quit();
        }

    }

    public static bool isBass(float threshold)
    {

        return (freqband[0] > threshold);
    }
    // Update is called once per frame
    void Update()
    {
        GetSpectrum();
    }

    void GetSpectrum()
    {
        music.GetSpectrumData(samples, 0, FFTWindow.Blackman);

        int count = 0;

        for (int i = 0; i < 8; i++)
        {
            float average = 0.0f;
            // Band i takes 2^(i+1) samples (2, 4, …, 256), plus 2 extra for band 7, which uses up
            // all 512. Each sample is weighted by its index + 1, the sum is divided by count, the
            // running total of samples used so far (2, 6, 14, …, 512), and the result is scaled by
            // 10.
            int sampleCount = (int)Mathf.Pow(2, i) * 2;
            if (i == 7)
            {
                sampleCount += 2;
            }
            for (int j = 0; j < sampleCount; j++)
            {
                average += samples[count] * (count + 1);
                count++;
            }

            average /= count;
            freqband[i] = average * 10;
        }

    }


    /// <summary>
    /// Returns the band 0 level times a 50 Hz sine of game time, so the value ranges between minus
    /// and plus that level.
    /// </summary>
    public static float getAmplitude()
    {
        return (freqband[0] * (Mathf.Sin(Time.time * 2 * Mathf.PI * 50)));
    }
}
