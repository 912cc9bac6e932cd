using UnityEngine;

/// <summary>
/// Placed on an effect prefab whose size follows the effect radius: Scale is the radius asked for
/// over DefaultRadius, the radius the prefab was built with.
/// </summary>
public class GveScaleEffect : MonoBehaviour
{
    public float DefaultRadius = 1f;

    public float Scale
    {
        get { return transform.localScale.x; }
        set { transform.localScale = new Vector3(value, value, value); }
    }
}
