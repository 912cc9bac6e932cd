using UnityEngine;

/// <summary>
/// Spins its transform at RotationSpeed, an angular velocity in degrees per second: the rotation
/// axis is its direction and the speed its length.
/// </summary>
public class GveRotateThis : MonoBehaviour
{
    public Vector3 RotationSpeed;

    private void Update()
    {
        transform.Rotate(RotationSpeed.normalized, RotationSpeed.magnitude * Time.deltaTime);
    }
}
