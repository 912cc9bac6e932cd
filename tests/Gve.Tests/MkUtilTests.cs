using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Mk.Common;
using Xunit;

public class MkUtilTests {
    [Fact]
    public void EpochConversionsAreUtcMilliseconds() {
        var t = new DateTime(2017, 3, 1, 12, 0, 0, 250, DateTimeKind.Utc);
        Assert.Equal(1488369600250L, MkUtil.ToEpochMs(t));
        Assert.Equal(1488369600250L, MkUtil.ToEpochMs(t.ToLocalTime()));
        Assert.Equal(t, MkUtil.FromEpochMs(1488369600250L));
        Assert.Equal(DateTimeKind.Utc, MkUtil.FromEpochMs(0).Kind);
    }

    [Fact]
    public void ClocksAdvance() {
        int t0 = MkUtil.TimeElapsedMs;
        long r0 = MkUtil.ElapsedRealtimeMs;
        Thread.Sleep(30);
        Assert.InRange(MkUtil.TimeElapsedMs - t0, 25, 2000);
        Assert.InRange(MkUtil.ElapsedRealtimeMs - r0, 15, 2000);
    }

    [Fact]
    public void DecibelsConvertBothWays() {
        Assert.Equal(0.1f, MkUtil.dB2Linear(-20), 5);
        Assert.Equal(1f, MkUtil.dB2Linear(0), 5);
        Assert.Equal(-35f, MkUtil.dB2Linear(-35f).linear2dB(), 4);
        Assert.Equal(float.NegativeInfinity, MkUtil.linear2dB(0));
    }

    [Fact]
    public void JoinSeparatesAndRedactsLongItems() {
        var token = new Dictionary<string, object> { { "access_token", "EAAB1234567890abcdef" } };
        Assert.Equal("1, 2, 3", new List<int> { 1, 2, 3 }.Join());
        Assert.Equal("[access_token, E...", MkUtil.Join(token, ", ", true));
        Assert.Equal("Knight; Archer", MkUtil.Join<string>(new[] { "Knight", "Archer" }, "; ", false));
    }

    [Fact]
    public void FieldOfViewAndEffectWeight() {
        Assert.Equal(60f, MkUtil.HorizontalFOVDegrees(60f, 1f), 3);
        Assert.Equal(91.49f, MkUtil.HorizontalFOVDegrees(60f, 16f / 9f), 2);
        Assert.Equal(0.25f, MkUtil.ComputeEffectW(1250, 1000, 2000));
        Assert.Equal(0f, MkUtil.ComputeEffectW(900, 1000, 2000));
        Assert.Equal(1f, MkUtil.ComputeEffectW(2500, 1000, 2000));
        Assert.Equal(1f, MkUtil.ComputeEffectW(1000, 1000, 1000));
    }

    [Fact]
    public void ListHelpers() {
        var list = Enumerable.Range(0, 20).ToList();
        MkUtil.Shuffle(list);
        Assert.Equal(Enumerable.Range(0, 20), list.OrderBy(x => x));
        Assert.Contains(list.AsReadOnly().PickRandom(), list);
        Assert.Equal(-3, MkUtil.FindMinimum(new[] { 4, -3, 7 }, x => x));
        list.SetList(new[] { 5, 6 });
        Assert.Equal(new[] { 5, 6 }, list);
    }

    [Fact]
    public void TextChecks() {
        Assert.True(MkUtil.IsValidEmailIsh("ann@example.org"));
        Assert.False(MkUtil.IsValidEmailIsh("ann"));
        Assert.False(MkUtil.IsValidEmailIsh("@example.org"));
        Assert.False(MkUtil.IsValidEmailIsh("ann@org."));
        Assert.True(MkUtil.IsBlank("  "));
        Assert.Equal(-12, MkUtil.ParseInt("-12"));
        Assert.Equal("FF", MkUtil.LongToHex(255));
    }

    [Fact]
    public void InitReadsTestDeviceFlag() {
        Environment.SetEnvironmentVariable("MK_TEST_DEVICE", "1");
        try {
            MkUtil.Init();
            Assert.True(MkUtil.IsTestDevice);
            Assert.True(MkUtil.IsUnityInitDone);
        } finally {
            Environment.SetEnvironmentVariable("MK_TEST_DEVICE", null);
            MkUtil.Init();
        }
        Assert.False(MkUtil.IsTestDevice);
    }
}
