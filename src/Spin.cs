/*
 * Rotates the object about SpinAxis by SpinSpeed degrees per second.
 */
using UnityEngine;

public class Spin : MonoBehaviour
{
    public float SpinSpeed = 20f;

    public Vector3 SpinAxis = Vector3.up;

    private void Update()
    {
        transform.Rotate(SpinAxis, Time.deltaTime * SpinSpeed);
    }
}
