/*
 * Drives a music-synced scene as a chain of stages. MusicHandler fires named events at set
 * playback times, and the on* handlers registered in OnEnable build objects and switch stages on
 * or off in ThingsToUpdate. Every frame, Update calls the update* method of each stage whose flag
 * is true. The stages share the main camera, the spawner box that moves forward every frame, the
 * power icon and BoxSpawnerHelper's hashtag list. The drop stage cycles through four extra cameras
 * on bass hits, the slow stage pulls the hashtags into a moving sine curve, and the finale drops
 * them under stronger gravity.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Events;

public class Main : MonoBehaviour {

    UnityAction StartMusicEvent;
    UnityAction PassingCarsEvent;
    UnityAction ClapEvent;
    UnityAction FastClapEvent;
    UnityAction Droppet;
    UnityAction Droppet_CamChange;
    UnityAction PostDrop;
    UnityAction StartShaking;
    UnityAction SlowPart;
    UnityAction Finale;

    private float Cameraspeed = 15;
    /// <summary>
    /// Stage flags, keyed by the names that Update switches on. A handler registers its own stage
    /// with Add and turns another stage off by setting its value to false; false entries stay in
    /// the dictionary and are skipped. Add throws on a duplicate key, so each handler that uses it
    /// must run only once, which MusicHandler's one-shot triggers provide.
    /// </summary>
    Dictionary<string, bool> ThingsToUpdate = new Dictionary<string, bool>();
    bool followSpawnPoint = true;

    System.Random rnd;
    float SpawnPointSpeed;
    int increaseSpin = 50;

    Vector3 SpawnPoint;
    public static GameObject SpawnerBox;
    BoxSpawnerHelper SpawnBoxHelper;


    // Use this for initialization
    void Start () {
        // Start runs after every Awake in the scene, so MusicHandler has already cached its
        // AudioSource by the time Play is called here.
        Cursor.visible = false;
        MusicHandler.Play();
        Physics.gravity = new Vector3(0, -90.0f, 0);

        // The spawner box starts 50 units ahead of the camera position set in onStartMusicEvent (z
        // 120 against 70), and Update moves it forward from then on.
        SpawnPoint = new Vector3(0.0f, 0.0f, 120.0f);
        SpawnerBox = (GameObject) Instantiate(Resources.Load("CarPreFab"));
        SpawnerBox.transform.localScale = new Vector3(150, 150, 150);
        SpawnerBox.transform.Rotate(Vector3.up * -(90));

        SpawnerBox.transform.position = SpawnPoint;
        SpawnPointSpeed = 25.0f;
        SpawnBoxHelper = SpawnerBox.GetComponent<BoxSpawnerHelper>();
    }


    /// <summary>
    /// Unity calls OnEnable after Awake and before Start, so every stage listener is registered
    /// before Start triggers the first event through MusicHandler.Play.
    /// </summary>
    private void OnEnable()
    {
        EventManager.StartListening("StartMusicEvent", onStartMusicEvent);
        EventManager.StartListening("PassingCarsEvent", onPassingCarsEvent);
        EventManager.StartListening("ClapEvent", onClapEvent);
        EventManager.StartListening("FastClapEvent", onFastClapEvent);
        EventManager.StartListening("Droppet", onDroppet);
        EventManager.StartListening("Droppet_CamChange", onDroppet_CamChange);
        EventManager.StartListening("PostDrop", onPostDrop);
        EventManager.StartListening("StartShaking", onStartShaking);
        EventManager.StartListening("SlowPart", onSlowPart);
        EventManager.StartListening("Finale", onFinale);
    }

    void Awake()
    {
        // rnd supplies the tree yaw, each tree's spectrum band, and the last drop camera's random
        // position and speed.
        rnd = new System.Random();
        StartMusicEvent = onStartMusicEvent;
        PassingCarsEvent = onPassingCarsEvent;
        ClapEvent = onClapEvent;
        FastClapEvent = onFastClapEvent;
        Droppet = onDroppet;
        Droppet_CamChange = onDroppet_CamChange;
        PostDrop = onPostDrop;
        StartShaking = onStartShaking;
        SlowPart = onSlowPart;
        Finale = onFinale;
    }
    void onStartShaking()
    {
        enableCameraShake();
    }

   void Update () {
        // The box moves along z at 25 units per second whether or not any stage is active. The
        // main camera follows at 20 per second in updateStartMusicEvent, so the gap between them
        // widens by 5 units each second.
        SpawnerBox.transform.position += Vector3.forward * SpawnPointSpeed * Time.deltaTime;
        foreach(KeyValuePair<string, bool> item in ThingsToUpdate)
        {
            // None of the update methods called below adds or removes keys. That matters because
            // changing the dictionary's keys during this foreach would throw.
            if (item.Value)
            {
                switch (item.Key)
                {
                    case "updateStartMusicEvent":
                        updateStartMusicEvent();
                        break;
                    case "updatePassingCarsEvent":
                        updatePassingCarsEvent();
                        break;
                    case "updateClapEvent":
                        updateClapEvent();
                        break;
                    case "updateFastClapEvent":
                        updateFastClapEvent();
                        break;
                    case "updateDroppet":
                        updateDroppet();
                        break;
                    case "updateDropped_CamChange":
                        updateDropped_CamChange();
                        break;
                    case "updatePostDrop":
                        updatePostDrop();
                        break;
                    case "cameraShake":
                        updateCameraShake();
                        break;
                    case "updateonSlowPart":
                        updateonSlowPart();
                        break;
                    case "updateFinale":
                        updateFinale();
                        break;

                }
            }
        }

    }

 

    void onStartMusicEvent()
    {
        ThingsToUpdate.Add("updateStartMusicEvent", true);
        Floor f = new Floor();
        int floorSize = 500;
        f.GenerateFloor(floorSize);

        // 500 / 10 is integer division and gives 50, so treeSpawn places 100 trees 50 units apart.
        treeSpawn(floorSize/10);

        mainCam = CameraHandler.SpawnCam();
        mainCam.transform.position = new Vector3(0.0f, 14.0f, 70.0f);
        CameraHandler.Activate(mainCam);


        // Unity's plane primitive is 10 by 10 units, so a scale of 2000 makes it 20000 units
        // across. Centred at (1000, -1, 1000), it lies one unit below y 0, where the trees stand.
        GameObject grass = GameObject.CreatePrimitive(PrimitiveType.Plane);
        grass.name = "gress";
        grass.transform.localScale = new Vector3(2000.0f, 2000.0f, 2000.0f);
        grass.transform.position = new Vector3(1000.0f, -1.0f, 1000.0f);
        grass.transform.Rotate(Vector3.up * 90);
        Renderer m = grass.GetComponent<Renderer>();
        Material mym = Resources.Load("Grass") as Material;

        m.material = mym;
        m.material.mainTextureScale = new Vector2(1f, 1f);

    }


    /// <summary>
    /// Places density * 2 trees along z, each density further than the last, alternating between x
    /// = 75 for even i and x = -75 for odd i. With density 50 that gives 100 trees from z 50 to z
    /// 5000, so each side has a tree every 100 units. Each call replaces the trees list.
    /// </summary>
    void treeSpawn(float density) { 
        trees = new List<GameObject>();
        float lineposition = 0.0f;
        for (int i = 0; i < density * 2; i++)
        {
            lineposition += density;
            GameObject t = (GameObject)Instantiate(Resources.Load("TreePreFab"));
            t.transform.localScale = new Vector3(35, 35, 35);
            t.transform.Rotate(Vector3.up * (float) (rnd.NextDouble() * 360));
            t.name = "treez" + i;

            if (i % 2 == 0)
            {
                t.transform.position = new Vector3(75.0f, 0, lineposition);
            }
            else
            {
                t.transform.position = new Vector3(-75.0f, 0, lineposition);
            }

            trees.Add(t);

            TreeIconHelper trh = t.GetComponent<TreeIconHelper>();
            trh.isBouncy = true;
            // NextDouble is below 1, so the product is below 7.9 and the cast gives 0 to 7, a
            // valid index into MusicHandler.freqband's eight bands.
            trh.freqId = (int) (rnd.NextDouble() * 7.9);
        }
    }
    void updateStartMusicEvent()
    {

        // Spawns one hashtag per bass hit. spawnHash1 latches when band 0 rises above 2 and is
        // cleared only once it falls to 1 or below, so a level between 1 and 2 neither spawns
        // again nor re-arms the latch.
        if (MusicHandler.isBass(2f))
        {
            if (!spawnHash1)
            {
                spawnHash1 = true;
                SpawnBoxHelper.SpawnHashTag();
            }
        }

        if(!MusicHandler.isBass(1f) && spawnHash1)
        {
            spawnHash1 = false;
        }

        if (followSpawnPoint)
        {
            // 0.8 of the box's 25 units per second gives 20. The follow stops for good once
            // onDroppet clears followSpawnPoint.
            mainCam.transform.position += new Vector3(0.0f, 0.0f, (float)(SpawnPointSpeed * 0.8) * Time.deltaTime);

        }
        
    }

    Boolean spawnHash1 = false;
    /// <summary>
    /// MusicHandler fires this event twice, at 4.9 s and at 16 s. The first call adds the stage.
    /// The second finds the key, turns the stage back on after onClapEvent switched it off, and
    /// starts the new pair 400 units further out. Each call instantiates a new pair and overwrites
    /// hjul1 and hjul2, so only the latest pair is moved.
    /// </summary>
    void onPassingCarsEvent()
    {

        hjul1 = (GameObject)Instantiate(Resources.Load("nofilter"));
        hjul1.transform.localScale = new Vector3(10, 10, 10);
        hjul1.transform.Rotate(Vector3.up * 90);
        hjul1.name = "hjul1";

        hjul2 = (GameObject)Instantiate(Resources.Load("nofilter"));
        hjul2.transform.localScale = new Vector3(10, 10, 10);
        hjul2.transform.Rotate(Vector3.up * 90);
        hjul2.name = "hjul2";
        if (!ThingsToUpdate.ContainsKey("updatePassingCarsEvent"))
        {
            ThingsToUpdate.Add("updatePassingCarsEvent", true);

            hjul1.transform.position = new Vector3(35, 9, 350);
            hjul2.transform.position = new Vector3(-35, 9, 400);
        } else
        {
            ThingsToUpdate["updatePassingCarsEvent"] = true;

            hjul1.transform.position = new Vector3(35, 9, 750);
            hjul2.transform.position = new Vector3(-35, 9, 800);
        }
    }


    GameObject mainCam;

    GameObject hjul1;
    GameObject hjul2;

    List<GameObject> trees;

    GameObject pwrIcon;
    /// <summary>
    /// The pair spins at 1000 degrees per second and approaches at 500 units per second, so a car
    /// starting at z 350 passes z 0 after 0.7 s.
    /// </summary>
    void updatePassingCarsEvent()
    {
        hjul1.transform.Rotate(Vector3.back * (1000) * Time.deltaTime);
        hjul2.transform.Rotate(Vector3.back * (1000) * Time.deltaTime);

        hjul1.transform.position += new Vector3(0, 0.0f, -500 * Time.deltaTime);
        hjul2.transform.position += new Vector3(0, 0.0f, -500 * Time.deltaTime);
        
    }


    /// <summary>
    /// At 11 s the cars stop where they are and the camera starts rising. Meanwhile
    /// updateStartMusicEvent keeps moving the camera forward.
    /// </summary>
    void onClapEvent()
    {
        ThingsToUpdate["updatePassingCarsEvent"] = false;
        ThingsToUpdate.Add("updateClapEvent", true);
    }
    void updateClapEvent()
    {
        mainCam.transform.position += new Vector3(0.0f,10 * Time.deltaTime,0.0f);

        mainCam.transform.LookAt(SpawnerBox.transform.position);
    }
    
    void updateFastClapEvent()
    {

        // increaseSpin grows by 2 every frame, not every second, so the orbit speeds up with frame
        // rate: starting at 50 degrees per second, it reaches 250 after 100 frames.
        increaseSpin += 2;
        mainCam.transform.RotateAround(SpawnerBox.transform.position,Vector3.up,increaseSpin * Time.deltaTime);
    }
    void onFastClapEvent()
    {
        ThingsToUpdate["updateClapEvent"] = false;
        ThingsToUpdate.Add("updateFastClapEvent", true);
        // The 140-unit jump happens once, here. The orbit then circles the box at that height
        // around the vertical axis through the box, and because updateStartMusicEvent is still
        // active the camera also drifts forward.
        mainCam.transform.position += new Vector3(0.0f, 140.0f, 0.0f);
        mainCam.transform.LookAt(SpawnerBox.transform.position);

    }
    /// <summary>
    /// At 22 s the orbit stops and the power icon is spawned. The camera jumps 1550 units past the
    /// icon in z so it can fly back toward targetCamPos, which sits 25 units up at the icon's z.
    /// </summary>
    void onDroppet()
    {
        ThingsToUpdate["updateFastClapEvent"] = false;
        ThingsToUpdate.Add("updateDroppet", true);

        pwrIcon =(GameObject)Instantiate(Resources.Load("PowerPreFab"));
        targetCamPos = new Vector3(0.0f, 25, pwrIcon.transform.position.z);
        mainCam.transform.position = new Vector3(50.0f, 120.0f, pwrIcon.transform.position.z + 1550);
        // Clearing followSpawnPoint stops updateStartMusicEvent from pushing the camera forward
        // against this fly-back.
        followSpawnPoint = false;
        mainCam.transform.LookAt(pwrIcon.transform);
    }

    Vector3 previousCamPos, targetCamPos;

    void updateDroppet()
    {
        mainCam.transform.LookAt(pwrIcon.transform.position);

        // At 800 units per second, the 1550-unit z gap would take about 1.9 s. onDroppet_CamChange
        // stops this stage at 23 s, when the camera is about 800 units in.
        moveCamTo(targetCamPos, mainCam, 800);

    }

    /// <summary>
    /// Each axis moves only while the camera's coordinate is greater than the target's. The camera
    /// therefore approaches only from the positive side, and an axis that starts at or below its
    /// target stays put. The step is not clamped, so an axis can pass its target by up to one
    /// frame's step and then stops.
    /// </summary>
    void moveCamTo(Vector3 target, GameObject cam, float speed)
    {

        float x = target.x - cam.transform.position.x;
        float y = target.y - cam.transform.position.y;
        float z = target.z - cam.transform.position.z;
        // The offset is divided by |dz|, so z moves at exactly `speed` units per second and x and
        // y move in proportion. Example: an offset of (-50, -95, -1550) at speed 800 gives about
        // (-25.8, -49, -800) per second. When z reaches the target, inverseZ is infinite and the
        // x and y values become infinite or NaN.
        float inverseZ = 1 / z;
        x = x * Mathf.Abs(inverseZ) * speed;
        y = y * Mathf.Abs(inverseZ) * speed;
        z = z * Mathf.Abs(inverseZ) * speed;

        if (cam.transform.position.x > target.x)
        {
            cam.transform.position += new Vector3(x * Time.deltaTime, 0, 0);
        }

        if (cam.transform.position.y > target.y)
        {
            cam.transform.position += new Vector3(0, y * Time.deltaTime, 0);
        }

        if (cam.transform.position.z > target.z)
        {
            cam.transform.position += new Vector3(0, 0, z * Time.deltaTime);
        }
    }

    Vector3 lookingat;

    /// <summary>
    /// fillCameraDropsList fills these public lists at runtime by appending. The position list must
    /// be empty beforehand, because onDroppet_CamChange reads indices 0 to 3 as the four new
    /// positions.
    /// </summary>
    public List<float> CameraOnDropsSpeed;
    public List<Vector3> CameraOnDropsPosition;

    public List<int> CameraOnDropstimercount;
    public int CameraDropSpawn;

    public int PreCameraDropSpawn;

    /// <summary>
    /// bassCameraInt is the number of frames a drop camera holds before another bass hit can switch
    /// cameras, and bassCameraOnDropsSpeed is the drop-camera speed. onSlowPart lowers the speed
    /// and raises the hold.
    /// </summary>
    int bassCameraInt = 20;
    int bassCameraOnDropsSpeed = 400;

    void onDroppet_CamChange()
    {

        ThingsToUpdate["updateDroppet"] = false;
        ThingsToUpdate.Add("updateDropped_CamChange", true);
        // Both indices are taken before the four drop cameras are spawned. If only the main camera
        // exists, CameraDropSpawn is 0 and the drop cameras take indices 1 to 4, which matches the
        // index 4 that updateDropped_CamChange treats as the last.
        PreCameraDropSpawn = CameraHandler.SpawnedCameras.Count - 1;
        fillCameraDropsList();
        CameraDropSpawn = CameraHandler.SpawnedCameras.Count - 1;


        GameObject cam = CameraHandler.SpawnCam();
        // These four spawns must match the four positions added by fillCameraDropsList. The speed
        // and timer lists hold the main camera's entry first, so CameraDropSpawn indexes them too.
        cam.transform.position = CameraOnDropsPosition[0];
        cam = CameraHandler.SpawnCam();
        cam.transform.position = CameraOnDropsPosition[1];
        cam = CameraHandler.SpawnCam();
        cam.transform.position = CameraOnDropsPosition[2];
        cam = CameraHandler.SpawnCam();
        cam.transform.position = CameraOnDropsPosition[3];

        // lookingat is the aim point for every drop camera until the slow part moves it to the
        // middle hashtag.
        lookingat = pwrIcon.transform.position;
    }

    void fillCameraDropsList()
    {
        // The main camera keeps its fly-in speed until the first bass hit switches cameras.
        CameraOnDropsSpeed.Add(800);
        CameraOnDropstimercount.Add(bassCameraInt);
        // Each position is an offset from the power icon. The first drop camera moves at double
        // speed.
        CameraOnDropsPosition.Add(new Vector3(pwrIcon.transform.position.x - 250, pwrIcon.transform.position.y + 580, pwrIcon.transform.position.z + 400));
        CameraOnDropsSpeed.Add(bassCameraOnDropsSpeed *2 );
        CameraOnDropstimercount.Add(bassCameraInt);
        CameraOnDropsPosition.Add(new Vector3(pwrIcon.transform.position.x + 668, pwrIcon.transform.position.y + 48, pwrIcon.transform.position.z + 377));
        CameraOnDropsSpeed.Add(bassCameraOnDropsSpeed);
        CameraOnDropstimercount.Add(bassCameraInt);
        CameraOnDropsPosition.Add(new Vector3(pwrIcon.transform.position.x - 488, pwrIcon.transform.position.y + 78, pwrIcon.transform.position.z - 250));
        CameraOnDropsSpeed.Add(bassCameraOnDropsSpeed);
        CameraOnDropstimercount.Add(bassCameraInt);
        CameraOnDropsPosition.Add(new Vector3(pwrIcon.transform.position.x - 268, pwrIcon.transform.position.y + 320, pwrIcon.transform.position.z+50));
        CameraOnDropsSpeed.Add(bassCameraOnDropsSpeed);
        CameraOnDropstimercount.Add(bassCameraInt);
    }

    /// <summary>
    /// readyForNextCam blocks further switches until the active camera's frame timer runs out.
    /// cameraChangeThreshold is the band 0 level that counts as a bass hit.
    /// </summary>
    Boolean readyForNextCam = true;
    float cameraChangeThreshold = 4;
    /// <summary>
    /// Each frame, the active drop camera moves toward targetCamPos at its own speed and aims at
    /// lookingat. A bass hit while ready advances to the next camera and activates it; from index 4
    /// on, the same camera is re-placed instead. With bassCameraInt at 20, a newly active camera
    /// holds for at least 20 frames.
    /// </summary>
    void updateDropped_CamChange()
    {
        GameObject cam = CameraHandler.SpawnedCameras[CameraDropSpawn];
        if (MusicHandler.isBass(cameraChangeThreshold) && readyForNextCam)
        {
            readyForNextCam = false;
            // Once index 4, the last drop camera, is reached, that camera is reused. Each bass hit
            // sends it to a random point around the icon, and it holds for three times the usual
            // frame count.
            if (CameraDropSpawn == 4)
            {

                cam = CameraHandler.SpawnedCameras[4];
                readyForNextCam = false;
                Vector3 cp = new Vector3(pwrIcon.transform.position.x + rnd.Next(-300, 300), pwrIcon.transform.position.y + rnd.Next(50, 300), pwrIcon.transform.position.z + rnd.Next(-450, 450));
                CameraHandler.SpawnedCameras[CameraDropSpawn].transform.position = cp;
                // cameraChangeThreshold is set to 1 only in onSlowPart, so this branch gives the
                // slow-part speed.
                if (cameraChangeThreshold == 1f)
                {
                    CameraOnDropsSpeed[4] = bassCameraOnDropsSpeed;
                }
                else { CameraOnDropsSpeed[4] = rnd.Next(200, 500); }
                CameraOnDropstimercount[4] = bassCameraInt*3;
                CameraHandler.Activate(cam);
                
            }
            else { 
            CameraDropSpawn++;
            cam = CameraHandler.SpawnedCameras[CameraDropSpawn];
            CameraHandler.Activate(cam);
            }
        }

        
        moveCamTo(targetCamPos, cam, CameraOnDropsSpeed[CameraDropSpawn]);
        cam.transform.LookAt(lookingat);
        // The timer counts frames, so the hold time depends on frame rate. The timers for indices
        // 1 to 3 are never reset and keep going below zero after they expire.
        CameraOnDropstimercount[CameraDropSpawn] = CameraOnDropstimercount[CameraDropSpawn] - 1;
        if (CameraOnDropstimercount[CameraDropSpawn] <= 0) {
            readyForNextCam = true;
        }
    }

    /// <summary>
    /// Stores the icon's z scale so that updatePostDrop can shrink the icon back to that size.
    /// </summary>
    public void onPostDrop()
    {
        Debug.Log("Postdrop");
        ThingsToUpdate.Add("updatePostDrop", true);
        PwrIconZsize = pwrIcon.transform.localScale.z;
    }

    
    float PwrIconZsize;
    Boolean hitZoom = false;
    /// <summary>
    /// Stretches the icon along z at 20000 units per second until it reaches 5000. hitZoom then
    /// latches, and the icon shrinks back at the same rate until it is no longer above
    /// PwrIconZsize. From a z scale of 150, each leg takes about 0.24 s, so the pulse ends before
    /// onSlowPart switches this stage off half a second later.
    /// </summary>
    public void updatePostDrop()
    {
        if (pwrIcon.transform.localScale.z <  5000 && !hitZoom)
        {
            pwrIcon.transform.localScale += new Vector3(0, 0, 20000 * Time.deltaTime);
        } else
        {
            hitZoom = true;
            if (pwrIcon.transform.localScale.z > PwrIconZsize) { 
            pwrIcon.transform.localScale -= new Vector3(0, 0, 20000 * Time.deltaTime);
                    }
        }

    }

    float perlinX;
    float perlinY;
    float perlinStep;
    /// <summary>
    /// shakeOffset is the offset currently added to every spawned camera. disableCameraShake
    /// subtracts it so the cameras return to their unshaken positions.
    /// </summary>
    private void enableCameraShake() { ThingsToUpdate.Add("cameraShake", true);shakeOffset = new Vector3(); }
    private void disableCameraShake() { ThingsToUpdate.Remove("cameraShake"); foreach (GameObject item in CameraHandler.SpawnedCameras) { item.transform.position -= shakeOffset; } shakeOffset = new Vector3(); }
    private Vector3 shakeOffset = new Vector3();

    Boolean shaking = false;
    float shakeStartTime;

    /// <summary>
    /// A loud band 0 (above 2.2) shakes every spawned camera by Perlin noise centred on zero,
    /// scaled by the band level and shakeAmplitude. At a level of 3, each axis offset stays within
    /// about ±15. Quieter frames keep shaking for shakeHoldTime seconds after the last loud one.
    /// </summary>
    private void updateCameraShake() {

        float dist = MusicHandler.freqband[0];
        if(dist > 2.2)
        {

            shaking = true;
            shakeStartTime = Time.time;
            float offsetX = (Mathf.PerlinNoise(perlinX, perlinStep) - 0.5f) * dist * shakeAmplitude;
            float offsetY = (Mathf.PerlinNoise(perlinY, perlinStep) - 0.5f) * dist * shakeAmplitude;
            perlinStep += shakeIntensity;

            Vector3 newPos = new Vector3(offsetX, offsetY, 0);
            // Only the change from the previous offset is applied, so each offset replaces the
            // last one instead of piling up on the cameras' positions.
            Vector3 difPos = newPos - shakeOffset;
            foreach (GameObject item in CameraHandler.SpawnedCameras)
            {
                item.transform.position += difPos;
            }
            shakeOffset = newPos;


        } else
        {
            // During the hold, phase rises from 1 to 2, so the offset grows with the time since
            // the last loud frame, while dist is the current, quieter level. After the hold ends,
            // the last offset stays on the cameras.
            if(Time.time >= shakeStartTime + shakeHoldTime)
            {
                shaking = false;
            } else
            {
                float timeSinceShakeStart = Time.time - shakeStartTime;
                float phase = 1 + timeSinceShakeStart / shakeHoldTime;
                float offsetX = (Mathf.PerlinNoise(perlinX, perlinStep) - 0.5f) * dist * phase * shakeAmplitude;
                float offsetY = (Mathf.PerlinNoise(perlinY, perlinStep) - 0.5f) * dist * phase * shakeAmplitude;
                perlinStep += shakeIntensity;

                Vector3 newPos = new Vector3(offsetX, offsetY, 0);
                Vector3 difPos = newPos - shakeOffset;
                foreach (GameObject item in CameraHandler.SpawnedCameras)
                {
                    item.transform.position += difPos;
                }
                shakeOffset = newPos;
            }

        }


    }
    private float shakeIntensity = 0.346986f;
    private float shakeAmplitude = 10f;
    private float shakeHoldTime = 1f;

    private float collectStartTime;
    private int collectDuration;
    private float sinustid;
    Boolean stopUpdatingslow = false;

    /// <summary>
    /// Reads pos as degrees along the wave, adds the phase sinustid, and returns a point at z = pos
    /// that is 100 × the sine high. With sinustid 0, pos 90 gives sin(π/2) = 1 and the point (0,
    /// 100, 90). The loop wraps only values at or above 2π.
    /// </summary>
    private Vector3 getSnakeVector(float pos)
    {
        float SinusPhaseSize = 1;
        float SinusPhaseIntens = 100;
        float sinuspos = (((pos * SinusPhaseSize) / 360 ) * 2 * (float)Math.PI) + sinustid;
        while (sinuspos >= 2 * (float)Math.PI) { sinuspos -= 2 * (float)Math.PI; }
        float sinusval = (float)Math.Sin(sinuspos);

        return new Vector3(0, sinusval * SinusPhaseIntens, pos);
    }

    /// <summary>
    /// At 44 s the earlier stages stop and the hashtag gathering starts, but the drop-camera cycle
    /// stays on. The values below apply from the next switch onward: any band 0 level above 1
    /// counts as a hit, and the camera at index 4 holds for 150 frames and moves at 50.
    /// </summary>
    private void onSlowPart()
    {
        collectStartTime = Time.time;
        collectDuration = 10;
        ThingsToUpdate.Add("updateonSlowPart", true);
        ThingsToUpdate["updatePassingCarsEvent"] = false;
        ThingsToUpdate["updateStartMusicEvent"] = false;
        ThingsToUpdate["updatePostDrop"] = false;

        disableCameraShake();
        bassCameraInt = 50;
        cameraChangeThreshold = 1f;
        bassCameraOnDropsSpeed = 50;

    }
    private void updateonSlowPart()
    {
        // The middle object of the list is the camera's look target. With an empty list the
        // cameras keep the target they had.
        if (BoxSpawnerHelper.spawnedHashtags.Count > 0)
        {
            lookingat = BoxSpawnerHelper.spawnedHashtags[BoxSpawnerHelper.spawnedHashtags.Count / 2].transform.position;
        }
        sinustid = Time.time;
        for (int i = 0; i < BoxSpawnerHelper.spawnedHashtags.Count; i++)
        {
            GameObject t = BoxSpawnerHelper.spawnedHashtags[i];
            // Physics is switched off each frame so that gravity, leftover velocity and collisions
            // don't fight the scripted movement.
            Rigidbody r = t.GetComponent<Rigidbody>();
            r.velocity = new Vector3();
            r.useGravity = false;
            BoxCollider bc = t.GetComponent<BoxCollider>();
            bc.enabled = false;
            // Hashtag i targets the sine point at pos 5i, lifted 250 units and shifted in z so the
            // row of 5-unit steps is centred on the icon. With 7 hashtags, (5 × 7) / 2 is integer
            // division and gives 17, so the row spans icon z − 17 to icon z + 13.
            Vector3 tosnakevector = getSnakeVector(5 * i) + new Vector3(0, 250, pwrIcon.transform.position.z - ((5 * BoxSpawnerHelper.spawnedHashtags.Count) / 2));
            Vector3 vecttomove = tosnakevector - t.transform.position;
            float currtime = Time.time - collectStartTime;
            float increaseDist = 0;
            // While the gathering is under 10 s old and the hashtag is more than 10 units away,
            // each frame covers deltaTime / (remaining time) of the gap, which lands on a still
            // target exactly at the 10 s mark. At 8 s with deltaTime 0.02, that is 1% of the gap.
            // Otherwise each frame closes 23 × deltaTime of the gap.
            if (currtime < collectDuration && vecttomove.magnitude > 10)
            {
                increaseDist = (Time.deltaTime / (collectDuration - (currtime)));
            }
            else
            {
                increaseDist = 23 * Time.deltaTime;
            }

            vecttomove *= increaseDist;
            t.transform.position += vecttomove;
        }
    }

    /// <summary>
    /// At 66.5 s the gathering stops and every hashtag falls from rest under gravity doubled to
    /// -180. The colliders stay off until updateFinale turns them on.
    /// </summary>
    private void onFinale()
    {
        ThingsToUpdate.Add("updateFinale", true);
        ThingsToUpdate["updateonSlowPart"] = false;
        for (int i = 0; i < BoxSpawnerHelper.spawnedHashtags.Count; i++)
        {
            GameObject t = BoxSpawnerHelper.spawnedHashtags[i];
            Rigidbody r = t.GetComponent<Rigidbody>();
            r.velocity = new Vector3();
            r.useGravity = true;
            finaleStartTime = Time.time;
        }
        Physics.gravity = new Vector3(0, -180.0f, 0);
    }
    float finaleStartTime;

    private void updateFinale()
    {
        if (BoxSpawnerHelper.spawnedHashtags.Count > 0)
        {
            lookingat = BoxSpawnerHelper.spawnedHashtags[BoxSpawnerHelper.spawnedHashtags.Count / 2].transform.position;
        }
        // For the first second, the hashtags fall with their colliders off and pass through
        // anything. After that, every frame re-enables the colliders of all of them.
        if (Time.time-finaleStartTime > 1f) {
            Debug.Log("ok");
            for (int i = 0; i < BoxSpawnerHelper.spawnedHashtags.Count; i++)
            {
                GameObject t = BoxSpawnerHelper.spawnedHashtags[i];

                BoxCollider bc = t.GetComponent<BoxCollider>();
                bc.enabled = true;
            }
        }

    }
}
