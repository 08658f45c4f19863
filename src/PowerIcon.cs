/*
 * Places a spinning icon at (0, 75, 750), grows it from zero scale at 200 units per second on each
 * axis until its x scale reaches 150 (about 0.75 s), and spins it at 400 degrees per second.
 */
using UnityEngine;

public class PowerIcon : MonoBehaviour {

	// Use this for initialization
	void Start () {
        transform.localScale = Vector3.zero;
        transform.position =new Vector3(0.0f, 75.0f, 750.0f);
        this.name = "PwrIcon";
    }
	
	// Update is called once per frame
	void Update () {
        GrowPower();
	}

    void GrowPower()
    {
        if (transform.localScale.x < 150)
        {
        transform.localScale +=
           new Vector3(200 * Time.deltaTime, 200 * Time.deltaTime, 200 * Time.deltaTime);
               
        }
        transform.Rotate(Vector3.up * (400) * Time.deltaTime);
        
    }
}
