/*
 * Adds a button component that displays a unit's icon. Create it through InitInstance, which
 * caches the "ImageUnitIcon" Image before SetUnit can assign its sprite.
 */
using Mk.Common.Gve;
using UnityEngine;
using UnityEngine.UI;

public class GveUI_ButtonDeadUnit : MonoBehaviour
{
    private static readonly Mk.Common.MkLog log = new Mk.Common.MkLog(typeof(GveUI_ButtonDeadUnit));

    Image imageUnitIcon;

    public GveCharacter Unit { get; private set; }

    public static GveUI_ButtonDeadUnit InitInstance(GameObject buttonGameObject)
    {
        var ins = buttonGameObject.AddComponent<GveUI_ButtonDeadUnit>();

        ins.Init();

        return ins;
    }

    void Init()
    {
        imageUnitIcon = GveUtil.FindComponent<Image>(this, "ImageUnitIcon");
    }

    public void SetUnit(GveCharacter Unit)
    {
        this.Unit = Unit;

        // Needs Init to have run first, or imageUnitIcon is unset.
        imageUnitIcon.sprite = GveGame.GetIconImage(Unit.Character);
    }

    public void Show(bool visible)
    {
        // Deactivating the GameObject also hides its child objects.
        gameObject.SetActive(visible);
    }
}
