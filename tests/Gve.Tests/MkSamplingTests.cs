/*
 * Runs three small helpers through traced values: an LRU map of capacity two, a sampler that keeps
 * the last N ints with their min, max and average, and MkEase curves advanced by elapsed time.
 */
using Mk.Common;
using Xunit;

public class MkSamplingTests {
    [Fact]
    public void LRUEvictsLeastRecentlyUsed() {
        var lru = new MkLRU<string, object>(2);
        object a = new object(), b = new object(), c = new object(), a2 = new object();
        Assert.Null(lru.Write("a", a));
        Assert.Null(lru.Write("b", b));
        Assert.Same(a, lru.Read("a"));
        // Reading a made it the most recent entry, so writing c evicts b, and Write returns the
        // evicted value.
        Assert.Same(b, lru.Write("c", c));
        Assert.Null(lru.Read("b"));
        // Writing an existing key returns the value it replaces, and the list runs from most
        // recent to least.
        Assert.Same(a, lru.Write("a", a2));
        Assert.Equal(new[] { a2, c }, lru.ToList());
        lru.Clear();
        Assert.Null(lru.Read("a"));
    }

    [Fact]
    public void SamplerKeepsTheLastSamples() {
        var s = new MkSamplerInt(3);
        foreach (int v in new[] { 100, 10, 20, 30 }) {
            s.Add(v);
        }
        // Capacity 3 drops the first sample, 100, so min, max and average come from 10, 20 and 30.
        Assert.Equal(30, s.Last);
        Assert.Equal(10, s.Min);
        Assert.Equal(30, s.Max);
        Assert.Equal(20.0, s.Average);
    }

    [Fact]
    public void EaseCurvesRunFromZeroToOneAfterTheDelay() {
        var inOut = new MkEase(1f, MkEase.EaseStyle.EaseInOut, 0.5f);
        // Update adds the elapsed time and returns true once done. With a 0.5 delay, 0.25 is still
        // waiting (W 0), 1.0 in total is halfway (0.5), and 1.5 finishes at 1.
        Assert.False(inOut.Update(0.25f));
        Assert.Equal(0f, inOut.W);
        Assert.False(inOut.Update(0.75f));
        Assert.Equal(0.5f, inOut.W, 5);
        Assert.True(inOut.Update(0.5f));
        Assert.Equal(1f, inOut.W);

        var easeIn = new MkEase(2f, MkEase.EaseStyle.EaseIn);
        easeIn.Update(1f);
        Assert.Equal(0.25f, easeIn.W, 5);

        var cubic = new MkEase(1f, MkEase.EaseStyle.Cubic);
        cubic.Update(0.2f);
        // Cubic follows 4t³ up to the midpoint: t 0.2 gives 0.032, and t 0.8 mirrors it to 1 -
        // 0.032.
        Assert.Equal(0.032f, cubic.W, 5);
        cubic.Update(0.6f);
        Assert.Equal(0.968f, cubic.W, 5);
    }
}
