/*
 * Each frame reads the tree's TreeIconHelper. A bouncy tree stretches in y to 35 + 8 × its chosen
 * spectrum band. While SpitHashTag is true, a new hashtag tied to this tree through HashtagHelper
 * is spawned 35 units above the tree every frame.
 */
using System;
using UnityEngine;

public class TreeIcon : MonoBehaviour
{

    System.Random rnd = new System.Random();
    void Awake()
    {
    }
    void Update()
    {

        TreeIconHelper t = this.GetComponent<TreeIconHelper>();
        if (t.isBouncy)
        {
            this.transform.localScale = new Vector3(35, 35 + MusicHandler.freqband[t.freqId] * 8, 35);
        }

        if (t.SpitHashTag)
        {
            GameObject spithash = (GameObject)UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("HashTagPreFab"));
            HashtagHelper hhelp = spithash.GetComponent<HashtagHelper>();
            hhelp.relativeto = this.gameObject;
            hhelp.TreeSpawner();
            spithash.transform.position = this.gameObject.transform.position;
            spithash.transform.position += new Vector3(0, 35, 0);
            spithash.name = "spithash";
        }
    }
}
