using UnityEngine;

public class HashtagHelper : MonoBehaviour {
    public GameObject relativeto;

    /// <summary>
    /// Launches the hashtag up and along x toward the road, away from the side of the tree that spat it.
    /// </summary>
    public void TreeSpawner()
    {
        float towardRoad = relativeto.transform.position.x > 0 ? -20.0f : 20.0f;
        GetComponent<Rigidbody>().velocity = new Vector3(towardRoad, 60.0f, 0.0f);
    }
}
