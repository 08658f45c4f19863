using System.Collections.Generic;
using UnityEngine;

public class BoxSpawnerHelper : MonoBehaviour {
    /// <summary>
    /// Every hashtag the box spawned, in order. Main gathers them in the slow part and drops them in the finale.
    /// </summary>
    public static List<GameObject> spawnedHashtags = new List<GameObject>();

    public void SpawnHashTag()
    {
        GameObject hashtag = (GameObject)Instantiate(Resources.Load("HashTagPreFab"));
        hashtag.transform.position = transform.position;
        hashtag.name = "hashtag";
        spawnedHashtags.Add(hashtag);
    }
}
