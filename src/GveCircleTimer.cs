using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Placed on a radial-filled Image: Fraction is the part of the circle shown, 1 full and 0 empty.
/// </summary>
public class GveCircleTimer : MonoBehaviour
{
    public float Fraction
    {
        get { return GetComponent<Image>().fillAmount; }
        set { GetComponent<Image>().fillAmount = Mathf.Clamp01(value); }
    }
}
