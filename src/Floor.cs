using UnityEngine;

public class Floor {

    /// <summary>
    /// The road between the tree rows at x = ±75: 100 wide, its top at y = 0, from z = 0 to size * 10.
    /// </summary>
    public void GenerateFloor(int size)
    {
        GameObject floor = GameObject.CreatePrimitive(PrimitiveType.Cube);
        floor.name = "floor";
        floor.transform.localScale = new Vector3(100.0f, 1.0f, size * 10);
        floor.transform.position = new Vector3(0.0f, -0.5f, size * 5);
    }
}
