using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every camera of the show, in spawn order: the main camera is index 0. One shows at a time.
/// </summary>
public static class CameraHandler {
    public static List<GameObject> SpawnedCameras = new List<GameObject>();

    public static GameObject SpawnCam()
    {
        GameObject cam = new GameObject("Camera");
        // A new camera stays off until Activate shows it.
        cam.AddComponent<Camera>().enabled = false;
        SpawnedCameras.Add(cam);
        return cam;
    }

    public static void Activate(GameObject cam)
    {
        foreach (GameObject item in SpawnedCameras)
        {
            item.GetComponent<Camera>().enabled = item == cam;
        }
    }
}
