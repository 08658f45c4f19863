using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using NAudio.Wave;
using UnityEngine;

/// <summary>
/// The start: does the part of Unity's editor and player. It builds the prefabs and the scene, loads
/// the song and runs frames of 1/60 s until the show quits.
/// </summary>
public static class Player {
    static AudioSource song;
    static int second;

    public static void Main(string[] args)
    {
        // With no WAV file, a silent 70-second clip is the blank placeholder for the song.
        LoadScene(args.Length > 0 ? ReadWav(args[0]) : AudioClip.Create("silence", 70 * 44100, 1, 44100, false));
        while (!Engine.quit)
        {
            Frame();
        }
    }

    static AudioClip ReadWav(string path)
    {
        using (WaveFileReader reader = new WaveFileReader(path))
        {
            WaveFormat format = reader.WaveFormat;
            float[] data = new float[reader.SampleCount * format.Channels];
            reader.ToSampleProvider().Read(data, 0, data.Length);
            AudioClip clip = AudioClip.Create(path, (int)reader.SampleCount, format.Channels, format.SampleRate, false);
            clip.SetData(data, 0);
            return clip;
        }
    }

    /// <summary>
    /// A fresh scene, as play mode loads it: the statics of the engine and of the scripts back at
    /// their initial values, the prefabs and the Grass material, then the music and Main.
    /// </summary>
    public static void LoadScene(AudioClip clip)
    {
        foreach (Type type in typeof(global::Main).Assembly.GetTypes().Concat(typeof(Engine).Assembly.GetTypes()))
        {
            // Every static field back to its default, then the type's initializer run again.
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsLiteral && !f.IsInitOnly))
            {
                field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            }
            if (type.TypeInitializer != null)
            {
                // Called as a plain method: the runtime itself runs an initializer only once.
                DynamicMethod initializer = new DynamicMethod("initializer", null, null, type.Module, true);
                ILGenerator il = initializer.GetILGenerator();
                il.Emit(OpCodes.Call, type.TypeInitializer);
                il.Emit(OpCodes.Ret);
                initializer.Invoke(null, null);
            }
        }
        Resources.AddPrefab("CarPreFab", typeof(BoxSpawnerHelper));
        Resources.AddPrefab("TreePreFab", typeof(TreeIcon), typeof(TreeIconHelper));
        Resources.AddPrefab("nofilter");
        Resources.AddPrefab("PowerPreFab", typeof(PowerIcon));
        Resources.AddPrefab("HashTagPreFab", typeof(HashtagHelper), typeof(Rigidbody), typeof(BoxCollider));
        Resources.Add("Grass", new Material());

        GameObject music = new GameObject("Music");
        song = music.AddComponent<AudioSource>();
        song.clip = clip;
        music.AddComponent<MusicHandler>();
        new GameObject("Main").AddComponent<global::Main>();
        second = 0;
    }

    /// <summary>
    /// One frame, and once per second of song time a line: the enabled camera and the hashtag count.
    /// </summary>
    public static void Frame()
    {
        Engine.RunFrame(1 / 60f);
        if ((int)song.time > second)
        {
            second = (int)song.time;
            GameObject cam = CameraHandler.SpawnedCameras.First(c => c.GetComponent<Camera>().enabled);
            Console.WriteLine("{0} s: camera at {1} looking {2}, {3} hashtags", second, cam.transform.position, cam.transform.forward, BoxSpawnerHelper.spawnedHashtags.Count);
        }
    }
}
