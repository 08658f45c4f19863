/*
 * Drives the whole show with no window. Each test builds a mono song of bass pulses and hands it
 * to Player.LoadScene, which resets every static, the frame clock included. It then steps
 * Player.Frame in 1/60 s frames until a time or a condition is reached, and inspects the result.
 * Objects are found by name in Engine.scene, cameras by index in CameraHandler.SpawnedCameras and
 * hashtags in BoxSpawnerHelper.spawnedHashtags. Since Time.time restarts at 0 on each load, the
 * times in the tests count seconds since the load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NAudio.Wave;
using UnityEngine;
using Xunit;

// The scripts keep their state in statics, so one show plays at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test loads the scene through the Player with a song of its own: 70 s of silence with
/// full-scale 43 Hz bass pulses of 0.2 s at the given song times.
/// </summary>
public class ShowTests {

    static float[] Song(int channels, params float[] pulses)
    {
        // 70 s at 44100 Hz, interleaved: 3,087,000 floats for mono and twice that for stereo.
        float[] data = new float[70 * 44100 * channels];
        foreach (float pulse in pulses)
        {
            // A pulse at 2 covers samples 88200 up to about 97020, so about 8820 samples.
            for (int i = (int)(pulse * 44100); i < (int)((pulse + 0.2f) * 44100); i++)
            {
                // Only channel 0 gets the tone, so a stereo song's second channel stays silent.
                // The sine's phase counts from the song's start, not from the pulse's.
                data[i * channels] = MathF.Sin(2 * MathF.PI * 43 * i / 44100);
            }
        }
        return data;
    }

    static void Load(params float[] pulses)
    {
        AudioClip clip = AudioClip.Create("song", 70 * 44100, 1, 44100, false);
        clip.SetData(Song(1, pulses), 0);
        Player.LoadScene(clip);
    }

    static void PlayTo(float time)
    {
        // Stops after the first frame whose clock reaches the time, so a check can land up to one
        // frame past it.
        while (Time.time < time)
        {
            Player.Frame();
        }
    }

    static void RunUntil(Func<bool> done)
    {
        while (!done())
        {
            Player.Frame();
        }
    }

    static IEnumerable<GameObject> Named(string name) => Engine.scene.Where(o => o.name == name);

    static Vector3 Cam(int index) => CameraHandler.SpawnedCameras[index].transform.position;

    /// <summary>
    /// Single throws unless exactly one camera is enabled, so this also checks that only one camera
    /// shows.
    /// </summary>
    static int Showing() => CameraHandler.SpawnedCameras.IndexOf(CameraHandler.SpawnedCameras.Single(c => c.GetComponent<Camera>().enabled));

    static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.05f)
    {
        // Compares the distance between the two points, not each axis on its own.
        Assert.True((expected - actual).magnitude <= tolerance, actual + " is not " + expected);
    }

    [Fact]
    public void ShowPlaysEachCueOnceAndQuitsAtTheSongsEnd()
    {
        // Silent: no hashtag to gather in the slow part and the finale.
        Load();
        List<string> heard = new List<string>();
        foreach (string cue in new[] { "StartMusicEvent", "StartShaking", "PassingCarsEvent", "ClapEvent", "FastClapEvent", "Droppet", "Droppet_CamChange", "PostDrop", "SlowPart", "Finale" })
        {
            // Heard only when Main's handler, which listens first, went through.
            EventManager.StartListening(cue, () => heard.Add(cue + " " + Time.time.ToString("F1")));
        }
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        // The 70 s clip must not end the show early, and by 70.1 s, past the clip's end, the show
        // must have quit.
        PlayTo(69.9f);
        Assert.False(Engine.quit);
        PlayTo(70.1f);
        Console.SetOut(console);

        Assert.True(Engine.quit);
        // Each entry is Time.time to one decimal when the cue's listeners ran. PassingCarsEvent is
        // heard twice, at 4.9 and 16.0.
        Assert.Equal(new[] { "StartMusicEvent 0.0", "StartShaking 1.0", "PassingCarsEvent 4.9", "ClapEvent 11.0", "FastClapEvent 16.0", "PassingCarsEvent 16.0", "Droppet 22.0", "Droppet_CamChange 23.0", "PostDrop 43.5", "SlowPart 44.0", "Finale 66.5" }, heard);
        // Engine.Call catches a script's exception and logs its type name, such as
        // NullReferenceException, so this finds errors that never stop the frames.
        Assert.DoesNotContain("Exception", log.ToString());
    }

    [Fact]
    public void BassPulseLiftsTheLowBandAndSilenceDropsIt()
    {
        Load(2);
        // The pulse lasts from 2.0 to 2.2 s, so at 2.1 the spectrum's window ends inside the tone.
        PlayTo(2.1f);
        Assert.True(MusicHandler.isBass(4f));
        // 43 Hz falls in the low bands, so the highest band, index 7, stays near zero.
        Assert.True(MusicHandler.freqband[7] < 0.1f);
        Assert.InRange(MusicHandler.getAmplitude(), -MusicHandler.freqband[0], MusicHandler.freqband[0]);
        PlayTo(2.4f);
        // By 2.4 s the window of the last 2 × samples.Length samples must no longer reach the
        // pulse's end at 2.2 s. Only zeros are left, so every band reads exactly 0.
        Assert.All(MusicHandler.freqband, band => Assert.Equal(0, band));
        Assert.False(MusicHandler.isBass(1f));
        Assert.Equal(0, MusicHandler.getAmplitude());
    }

    [Fact]
    public void OpeningLaysTheRoadTreesAndGrassWithOneCameraBehindTheBox()
    {
        Load();
        PlayTo(1);
        GameObject floor = Named("floor").Single();
        // These match Floor.GenerateFloor with size 500: depth 500 × 10 = 5000, centred at z = 500
        // × 5 = 2500.
        Near(new Vector3(0, -0.5f, 2500), floor.transform.position);
        Near(new Vector3(100, 1, 5000), floor.transform.localScale);
        Assert.Equal(100, Engine.scene.Count(o => o.GetComponent<TreeIcon>() != null));
        for (int i = 0; i < 100; i++)
        {
            GameObject tree = Named("treez" + i).Single();
            // Even trees stand at x = 75 and odd ones at x = -75, 50 apart along z: tree 0 at z
            // 50, tree 99 at z 5000, the road's end.
            Near(new Vector3(i % 2 == 0 ? 75 : -75, 0, 50 * (i + 1)), tree.transform.position);
            Assert.True(tree.GetComponent<TreeIconHelper>().isBouncy);
            Assert.InRange(tree.GetComponent<TreeIconHelper>().freqId, 0, 7);
        }
        Assert.Same(Resources.Load("Grass"), Named("gress").Single().GetComponent<Renderer>().material);
        Assert.Equal(0, Showing());
        Assert.Single(CameraHandler.SpawnedCameras);
        // At 1 s the camera is near z 90 and the box near z 145, and the box gains 5 units a
        // second on the camera.
        Near(new Vector3(0, 14, 70 + 20 * Time.time), Cam(0));
        Near(new Vector3(0, 0, 120 + 25 * Time.time), Main.SpawnerBox.transform.position);
    }

    [Fact]
    public void EachBassPulseSpawnsOneHashtagWhereTheBoxIs()
    {
        Load(2, 3, 5);
        while (Time.time < 6)
        {
            // Counting before and after each frame ties a new hashtag to the box's position in the
            // frame that spawned it.
            int count = BoxSpawnerHelper.spawnedHashtags.Count;
            Player.Frame();
            if (BoxSpawnerHelper.spawnedHashtags.Count > count)
            {
                Near(Main.SpawnerBox.transform.position, BoxSpawnerHelper.spawnedHashtags.Last().transform.position);
            }
        }
        // Each 0.2 s pulse spans about 12 frames yet must give exactly one hashtag.
        Assert.Equal(3, BoxSpawnerHelper.spawnedHashtags.Count);
    }

    [Fact]
    public void TreesBounceWithTheirBandAndSpitLaunchedHashtags()
    {
        Load(2);
        PlayTo(2.1f);
        List<TreeIconHelper> trees = Engine.scene.Select(o => o.GetComponent<TreeIconHelper>()).Where(t => t != null).ToList();
        // A band of 0 leaves a tree at height 35, so one taller tree shows that the pulse reached
        // some band.
        Assert.Contains(trees, t => t.transform.localScale.y > 35);
        // Height is 35 + band × 8 to three decimals: a band of 0.5 gives 39.
        Assert.All(trees, t => Assert.Equal(35 + MusicHandler.freqband[t.freqId] * 8, t.transform.localScale.y, 3));

        foreach (string name in new[] { "treez0", "treez1" })
        {
            GameObject tree = Named(name).Single();
            tree.GetComponent<TreeIconHelper>().SpitHashTag = true;
            Player.Frame();
            Player.Frame();
            // Each tree has the flag on for two frames, and over both trees the final count must
            // be 4.
            tree.GetComponent<TreeIconHelper>().SpitHashTag = false;
            GameObject spit = Named("spithash").Last();
            Near(tree.transform.position + new Vector3(0, 35, 0), spit.transform.position);
            Vector3 velocity = spit.GetComponent<Rigidbody>().velocity;
            // An x velocity opposite in sign to the tree's x points toward the road between the
            // rows, as the ±20 in HashtagHelper.TreeSpawner does.
            Assert.True(velocity.y > 0 && velocity.x * tree.transform.position.x < 0);
        }
        Assert.Equal(4, Named("spithash").Count());
    }

    [Fact]
    public void WheelsRollPastTwiceTheSecondTimeFurtherOut()
    {
        Load();
        RunUntil(() => Named("hjul1").Any());
        // Each wheel is found 500/60 ≈ 8.3 short of z 350 or 400, and a frame later another 8.3:
        // they roll toward -z at 500 units a second.
        Near(new Vector3(35, 9, 350 - 500 / 60f), Named("hjul1").Single().transform.position);
        Near(new Vector3(-35, 9, 400 - 500 / 60f), Named("hjul2").Single().transform.position);
        Player.Frame();
        Near(new Vector3(35, 9, 350 - 1000 / 60f), Named("hjul1").Single().transform.position);
        RunUntil(() => Named("hjul1").Count() == 2);
        // The second pass starts 400 further along z, at 750 and 800.
        Near(new Vector3(35, 9, 750 - 500 / 60f), Named("hjul1").Last().transform.position);
        Near(new Vector3(-35, 9, 800 - 500 / 60f), Named("hjul2").Last().transform.position);
    }

    // The camera's turn about the spawner box in one frame, in degrees.
    static float Spin()
    {
        Vector3 before = Cam(0) - Main.SpawnerBox.transform.position;
        Player.Frame();
        Vector3 after = Cam(0) - Main.SpawnerBox.transform.position;
        // Compares the heading of the camera's horizontal offset from the box before and after one
        // frame; height is ignored.
        return MathF.Abs(MathF.Atan2(after.x, after.z) - MathF.Atan2(before.x, before.z)) * 180 / MathF.PI;
    }

    [Fact]
    public void ClapsRaiseTheCameraThenOrbitTheBoxEverFaster()
    {
        Load();
        PlayTo(11);
        float y = Cam(0).y;
        PlayTo(12);
        Assert.InRange(Cam(0).y - y, 9.5f, 10.5f);
        Vector3 toBox = Main.SpawnerBox.transform.position - Cam(0);
        // Forward within 0.001 of the unit vector toward the box means the camera looks at it.
        Near(toBox * (1 / toBox.magnitude), CameraHandler.SpawnedCameras[0].transform.forward, 0.001f);

        PlayTo(16);
        y = Cam(0).y;
        RunUntil(() => Cam(0).y > y + 100);
        // The first frame with a rise past 100 already shows about 140, so the camera gets there
        // in one jump, not in a climb.
        Assert.InRange(Cam(0).y - y, 139.9f, 140.5f);
        float spin = Spin();
        PlayTo(18);
        Assert.InRange(spin, 0.5f, 2);
        // By 18 s one frame's turn must be over three times the first one measured.
        Assert.True(Spin() > 3 * spin);
    }

    [Fact]
    public void DropGrowsTheSpinningIconAndFliesTheCameraIn()
    {
        Load();
        RunUntil(() => Named("PowerPreFab(Clone)").Any());
        float behind = Cam(0).z - Named("PowerPreFab(Clone)").Single().transform.position.z;
        // The range allows one frame of the camera's 800-per-second move before the check.
        Assert.InRange(behind, 1550 - 800 / 60f, 1550);
        float z = Cam(0).z;
        PlayTo(Time.time + 1);
        Assert.InRange(z - Cam(0).z, 790, 820);

        GameObject icon = Named("PwrIcon").Single();
        Near(new Vector3(0, 75, 750), icon.transform.position);
        // Scale x starts at 150 and grows up to 200 a second, so the range is one frame's growth.
        Assert.InRange(icon.transform.localScale.x, 150, 150 + 200 / 60f);
        Vector3 forward = icon.transform.forward;
        Player.Frame();
        // The angle between horizontal forward vectors over one frame must be 400/60 ≈ 6.7
        // degrees, a spin of 400 degrees a second. Clamp keeps rounding from giving Acos a value
        // outside -1..1, which would yield NaN.
        Assert.Equal(400 / 60f, MathF.Acos(Math.Clamp(forward.x * icon.transform.forward.x + forward.z * icon.transform.forward.z, -1, 1)) * 180 / MathF.PI, 1);

        PlayTo(43.5f);
        float scale = icon.transform.localScale.z;
        RunUntil(() => icon.transform.localScale.z >= 5000);
        PlayTo(44.5f);
        // After passing 5000, the z scale must be back by 44.5 s at no more than its 43.5 value,
        // and at most one 20000-per-second frame below it.
        Assert.InRange(icon.transform.localScale.z, scale - 20000 / 60f, scale);
    }

    [Fact]
    public void DropCamerasSwitchInTurnOnBassThenCameraFourJumpsAroundTheIcon()
    {
        Load(24, 25, 26, 27, 28);
        PlayTo(23.5f);
        // Camera 0 plus four drop cameras, with the main one still showing.
        Assert.Equal(5, CameraHandler.SpawnedCameras.Count);
        Assert.Equal(0, Showing());
        for (int cam = 1; cam <= 4; cam++)
        {
            PlayTo(23.5f + cam);
            // Each pulse from 24 to 27 s switches to the next camera in order.
            Assert.Equal(cam, Showing());
        }
        RunUntil(() => MusicHandler.isBass(4f));
        Vector3 offset = Cam(4) - Named("PwrIcon").Single().transform.position;
        Assert.Equal(4, Showing());
        Assert.InRange(offset.x, -350, 350);
        Assert.InRange(offset.y, 0, 350);
        Assert.InRange(offset.z, -500, 500);
    }

    [Fact]
    public void ShakeMovesEveryCameraAndLeavesNoDisplacement()
    {
        Load(30, 43.9f);
        Vector3 spawn2 = new Vector3(668, 123, 1127), spawn4 = new Vector3(-268, 395, 800);
        PlayTo(30.1f);
        Assert.True((Cam(4) - spawn4).magnitude > 0.1f);
        // Both cameras are moved by the same vector, so the shake offset is shared.
        Near(Cam(4) - spawn4, Cam(2) - spawn2, 0.001f);
        PlayTo(44.5f);
        // The pulse at 43.9 s must not leave camera 4 moved: by 44.5 it is back on its spawn
        // point.
        Near(spawn4, Cam(4), 0.001f);
    }

    [Fact]
    public void SlowPartGathersTheHashtagsIntoAWaveAndSlowsTheDropCameras()
    {
        Load(2, 3, 5, 24, 25, 26, 27, 45);
        PlayTo(46);
        float z = Cam(4).z;
        Player.Frame();
        // Camera 4 now moves 50/60 toward -z per frame, which is 50 units a second.
        Assert.Equal(50 / 60f, z - Cam(4).z, 3);

        PlayTo(56);
        List<GameObject> hashtags = BoxSpawnerHelper.spawnedHashtags;
        // Eight pulses must give seven hashtags.
        Assert.Equal(7, hashtags.Count);
        for (int i = 0; i < hashtags.Count; i++)
        {
            Vector3 at = hashtags[i].transform.position;
            Assert.Equal(0, at.x, 1);
            Assert.InRange(at.y, 140, 360);
            // The hashtags line up 5 apart around z 750. With 7 of them, 5 × 7 / 2 is 17 in
            // integer division, so they sit at 733, 738 … 763.
            Assert.Equal(750 - 5 * hashtags.Count / 2 + 5 * i, at.z, 1);
            Assert.False(hashtags[i].GetComponent<Rigidbody>().useGravity);
            Assert.False(hashtags[i].GetComponent<BoxCollider>().enabled);
        }
    }

    [Fact]
    public void FinaleDropsTheHashtagsAndTheirCollidersReturnASecondLater()
    {
        Load(2, 3);
        PlayTo(67.4f);
        Assert.Equal(-180, Physics.gravity.y);
        Assert.All(BoxSpawnerHelper.spawnedHashtags, h => Assert.True(h.GetComponent<Rigidbody>().useGravity && !h.GetComponent<BoxCollider>().enabled));
        PlayTo(67.7f);
        // 0.3 s later every collider must be on again.
        Assert.All(BoxSpawnerHelper.spawnedHashtags, h => Assert.True(h.GetComponent<BoxCollider>().enabled));
    }

    [Fact]
    public void PlayerPlaysAStereoWavFileToItsEnd()
    {
        string path = Path.Combine(Path.GetTempPath(), "show-song.wav");
        float[] song = Song(2, 2, 3);
        using (WaveFileWriter writer = new WaveFileWriter(path, new WaveFormat(44100, 16, 2)))
        {
            // Only the first 8 s are written: the count includes both channels, 8 × 44100 × 2. The
            // file stores the samples as 16-bit PCM.
            writer.WriteSamples(song, 0, 8 * 44100 * 2);
        }
        // Loads the scene from the file and runs frames until the show quits at the end of the 8 s
        // clip.
        Player.Main(new[] { path });
        Assert.Equal(2, BoxSpawnerHelper.spawnedHashtags.Count);
        Assert.InRange(Time.time, 8, 8.1f);
    }
}
