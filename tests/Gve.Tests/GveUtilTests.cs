/*
 * Checks GveUtil's lookups on a small object tree: finding an object or component by name or slash
 * path below a root, with inactive objects included. It also checks turning four corners into a
 * Rect. Dispose resets the PlayerLoop after each test.
 */
using System;
using System.Collections.Generic;
using Mk.Common.Gve;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GveUtilTests : IDisposable {
    public void Dispose() {
        PlayerLoop.Reset();
    }

    private static GameObject Child(GameObject parent, string name) {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    [Fact]
    public void LookupsFindTheNearestObjectByNameOrPath() {
        var panel = new GameObject("Panel");
        var rowSound = Child(panel, "PanelRowSound");
        // A deeper TextLabel is added before the direct child one below, so FindChild has to
        // prefer the shallower match.
        Child(Child(rowSound, "Inner"), "TextLabel");
        var rowMusic = Child(panel, "PanelRowMusic");
        var musicCheckbox = Child(rowMusic, "CheckboxButton");
        // A second CheckboxButton under the sound row; searching from PanelRowMusic still picks
        // the music one.
        Child(rowSound, "CheckboxButton");
        var label = Child(panel, "TextLabel");
        label.AddComponent<Text>();
        // The music row is inactive, yet both it and its child are still found.
        rowMusic.SetActive(false);
        var button = Child(panel, "DbgLogButton");
        button.AddComponent<Image>();

        // A child wins over a deeper namesake found earlier; inactive objects are found too.
        Assert.Same(label, GveUtil.FindChild(panel, "TextLabel"));
        Assert.Same(label.GetComponent<Text>(), panel.FindComponent<Text>("TextLabel"));
        Assert.Same(musicCheckbox, GveUtil.FindGameObject(GveUtil.FindGameObject(panel, "PanelRowMusic"), "CheckboxButton"));
        Assert.Same(musicCheckbox, panel.FindChild("PanelRowMusic/CheckboxButton"));
        // The object itself counts, as GveDebug finds a button's own Image from the button.
        Assert.Same(button.GetComponent<Image>(), GveUtil.FindComponent<Image>(button.AddComponent<Button>(), "DbgLogButton"));
        // Found, but without the component asked for.
        Assert.Null(GveUtil.FindChildComponent<Image>(panel, "TextLabel"));
    }

    [Fact]
    public void AMissingChildThrowsArgumentException() {
        var button = new GameObject("ImageButton");
        Child(button, "Border");
        // There is no TextOverlay below Border, so the path lookup throws ArgumentException
        // instead of returning null.
        Assert.Throws<ArgumentException>(() => button.FindChildComponent<Text>("Border/TextOverlay"));
    }

    [Fact]
    public void CornersSpanARect() {
        var corners = new[] { new Vector3(10, 20, 0), new Vector3(10, 70, 0), new Vector3(110, 70, 0), new Vector3(110, 20, 0) };
        Rect r = corners.CornersToRect();
        // The rect starts at the least x and y, 10 and 20, and spans 110 - 10 = 100 by 70 - 20 =
        // 50.
        Assert.Equal(new[] { 10f, 20f, 100f, 50f }, new[] { r.x, r.y, r.width, r.height });
        // The list overload gives the same rect as the array extension.
        Assert.Equal(r, GveUtil.CornersToRect(new List<Vector3>(corners)));
    }
}
