/*
 * Checks the fog of war. Observers added to a GveFOW take effect only when UpdateFowShaders
 * applies them, and IsVisible then answers by ground distance, with a separate rule for invisible
 * targets. FOWRenderer wrappers switch Renderer.enabled on UpdateRefresh, following either the fog
 * or an owner. Dispose resets the PlayerLoop after each test.
 */
using System;
using UnityEngine;
using Xunit;

public class GveFOWTests : IDisposable {
    public void Dispose() {
        PlayerLoop.Reset();
    }

    /// <summary>
    /// An owner whose IsRendered the test sets by hand.
    /// </summary>
    private class Unit : GveFOW.IFOWRenderer {
        public bool IsRendered { get; set; }
    }

    private static Renderer AddRenderedChild(GameObject parent) {
        var child = new GameObject("Mesh");
        child.transform.SetParent(parent.transform, false);
        return child.AddComponent<Renderer>();
    }

    [Fact]
    public void ObserversRevealTheirRangeAndOnlyDetectorsRevealInvisibles() {
        var fow = new GveFOW();
        fow.AddObserver(new Vector3(0, 0, 0), 10f, false);
        fow.AddObserver(new Vector3(30, 0, 0), 5f, true);
        // Nothing is applied before UpdateFowShaders.
        Assert.False(fow.IsVisible(new Vector3(5, 0, 0), false));
        fow.UpdateFowShaders();

        // Range is measured on the ground: height does not count.
        Assert.True(fow.IsVisible(new Vector3(6, 40, 8), false));
        // The point (6, 40, 8) above is sqrt(36 + 64) = 10 from the origin on the ground, exactly
        // the range, and counts as visible; (8, 0, 8) is about 11.3 away.
        Assert.False(fow.IsVisible(new Vector3(8, 0, 8), false));
        // Invisible targets need a detector: the observer at the origin is not one, while the one
        // at x 30 with range 5 sees (33, 0, 4), exactly 5 away.
        Assert.False(fow.IsVisible(new Vector3(5, 0, 0), true));
        Assert.True(fow.IsVisible(new Vector3(33, 0, 4), true));

        // Cleared observers stay applied until the next UpdateFowShaders.
        fow.ClearObservers();
        Assert.True(fow.IsVisible(new Vector3(5, 0, 0), false));
        fow.UpdateFowShaders();
        Assert.False(fow.IsVisible(new Vector3(5, 0, 0), false));
    }

    [Fact]
    public void RenderersFollowTheFogOrTheirOwner() {
        var fow = new GveFOW();
        var effect = new GameObject("Effect");
        effect.transform.position = new Vector3(20, 0, 0);
        var effectRenderer = AddRenderedChild(effect);
        var primary = GveFOW.FOWRenderer.CreatePrimaryObject(fow, true, effect, false);

        var owner = new Unit();
        var character = new GameObject("Character");
        var secondary = GveFOW.FOWRenderer.CreateSecondary(owner, character);
        // A weapon added later is hidden only after UpdateRenderers collects it.
        var weaponRenderer = AddRenderedChild(character);
        // The weapon has not been collected yet, so a refresh leaves it enabled.
        secondary.UpdateRefresh(0);
        Assert.True(weaponRenderer.enabled);
        secondary.UpdateRenderers();
        secondary.UpdateRefresh(0);
        Assert.False(weaponRenderer.enabled);
        // The secondary follows its owner: once the owner is rendered, the weapon is enabled
        // again.
        owner.IsRendered = true;
        secondary.UpdateRefresh(0);
        Assert.True(weaponRenderer.enabled);

        fow.UpdateFowShaders();
        primary.UpdateRefresh(0);
        // The effect at x 20 is fogged with no observer; an observer at x 15 with range 6 covers
        // it from 5 units away.
        Assert.False(effectRenderer.enabled);
        fow.AddObserver(new Vector3(15, 0, 0), 6f, false);
        fow.UpdateFowShaders();
        primary.UpdateRefresh(0);
        Assert.True(effectRenderer.enabled);
    }
}
