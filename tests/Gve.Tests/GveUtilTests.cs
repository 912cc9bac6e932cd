using System;
using System.Collections.Generic;
using System.IO;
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
        Child(Child(rowSound, "Inner"), "TextLabel");
        var rowMusic = Child(panel, "PanelRowMusic");
        var musicCheckbox = Child(rowMusic, "CheckboxButton");
        Child(rowSound, "CheckboxButton");
        var label = Child(panel, "TextLabel");
        label.AddComponent<Text>();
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
        Assert.Throws<ArgumentException>(() => button.FindChildComponent<Text>("Border/TextOverlay"));
    }

    [Fact]
    public void LayersAndChildrenOfAHierarchy() {
        var character = new GameObject("Knight");
        var mount = Child(Child(character, "Rig"), "Weapon_RightHand");
        Child(Child(mount, "Sword"), "Blade");
        Child(mount, "Shield");

        GveUtil.SetLayerRecursive(character.transform, LayerMask.NameToLayer("UnitsEnemy"));
        Assert.Equal(11, mount.transform.GetChild(0).GetChild(0).gameObject.layer);

        GveUtil.DestroyChildren(mount.transform);
        PlayerLoop.RunFrame();
        Assert.Equal(0, mount.transform.childCount);
        Assert.True(mount != null);
    }

    [Fact]
    public void CornersSpanARectAndNaNMarksNoPosition() {
        var corners = new[] { new Vector3(10, 20, 0), new Vector3(10, 70, 0), new Vector3(110, 70, 0), new Vector3(110, 20, 0) };
        Rect r = corners.CornersToRect();
        Assert.Equal(new[] { 10f, 20f, 100f, 50f }, new[] { r.x, r.y, r.width, r.height });
        Assert.Equal(r, GveUtil.CornersToRect(new List<Vector3>(corners)));
        Assert.True(float.IsNaN(GveUtil.Vector3NaN.x) && float.IsNaN(GveUtil.Vector3NaN.y) && float.IsNaN(GveUtil.Vector3NaN.z));
    }

    [Fact]
    public void TellAFriendOpensMailSmsAndTweetWithEscapedText() {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try {
            GveUtil.LaunchMailTo(null, "Join me", "Play at http://game.example/play/");
            GveUtil.LaunchMailTo("support@game-site.example", "Help & feedback", null);
            GveUtil.LaunchSMS(null, "Play at http://game.example/play/");
            GveUtil.LaunchTwitter("Fight me!", "http://game.example/play/");
        } finally {
            Console.SetOut(console);
        }
        Assert.Equal(new[] {
            "OpenURL: mailto:?subject=Join%20me&body=Play%20at%20http%3A%2F%2Fgame.example%2Fplay%2F",
            "OpenURL: mailto:support@game-site.example?subject=Help%20%26%20feedback",
            "OpenURL: sms:?body=Play%20at%20http%3A%2F%2Fgame.example%2Fplay%2F",
            "OpenURL: https://twitter.com/intent/tweet?text=Fight%20me%21&url=http%3A%2F%2Fgame.example%2Fplay%2F",
        }, output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
    }
}
