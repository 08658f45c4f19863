/*
 * Holds the per-tree flags and the spectrum band index that TreeIcon reads each frame.
 */
using UnityEngine;

public class TreeIconHelper : MonoBehaviour {
    public bool isBouncy;
    public int freqId;
    public bool SpitHashTag;
}
