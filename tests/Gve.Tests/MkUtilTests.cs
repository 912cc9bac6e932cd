/*
 * Pins MkUtil conversions and helpers to exact values: epoch milliseconds, decibels, joined lists,
 * field of view, effect weight and the loose email check.
 */
using System;
using System.Collections.Generic;
using Mk.Common;
using Xunit;

public class MkUtilTests {
    [Fact]
    public void EpochConversionsAreUtcMilliseconds() {
        var t = new DateTime(2017, 3, 1, 12, 0, 0, 250, DateTimeKind.Utc);
        Assert.Equal(1488369600250L, MkUtil.ToEpochMs(t));
        // A local-time value is the same instant, so it gives the same milliseconds, and the
        // reverse conversion returns a UTC DateTime.
        Assert.Equal(1488369600250L, MkUtil.ToEpochMs(t.ToLocalTime()));
        Assert.Equal(t, MkUtil.FromEpochMs(1488369600250L));
        Assert.Equal(DateTimeKind.Utc, MkUtil.FromEpochMs(0).Kind);
    }

    [Fact]
    public void DecibelsConvertBothWays() {
        // Decibels are 20·log10 of the linear factor: -20 dB is 0.1, 0 dB is 1, and linear 0 has
        // no finite dB value.
        Assert.Equal(0.1f, MkUtil.dB2Linear(-20), 5);
        Assert.Equal(1f, MkUtil.dB2Linear(0), 5);
        Assert.Equal(-35f, MkUtil.dB2Linear(-35f).linear2dB(), 4);
        Assert.Equal(float.NegativeInfinity, MkUtil.linear2dB(0));
    }

    [Fact]
    public void JoinSeparatesAndRedactsLongItems() {
        var token = new Dictionary<string, object> { { "access_token", "EAAB1234567890abcdef" } };
        Assert.Equal("1, 2, 3", new List<int> { 1, 2, 3 }.Join());
        // With redaction on, the dictionary entry is written as [key, value] and here cut after
        // its first 16 characters, followed by "...".
        Assert.Equal("[access_token, E...", MkUtil.Join(token, ", ", true));
        Assert.Equal("Knight; Archer", MkUtil.Join<string>(new[] { "Knight", "Archer" }, "; ", false));
    }

    [Fact]
    public void FieldOfViewAndEffectWeight() {
        Assert.Equal(60f, MkUtil.HorizontalFOVDegrees(60f, 1f), 3);
        // For a 60° vertical view at 16:9, the horizontal view is 2·atan(tan 30° · 16/9) ≈ 91.49°;
        // at aspect 1 it equals the vertical.
        Assert.Equal(91.49f, MkUtil.HorizontalFOVDegrees(60f, 16f / 9f), 2);
        // Effect weight is the clamped fraction of the way from start to end, so (1250 - 1000) /
        // 1000 = 0.25. Equal start and end give 1 rather than dividing by zero.
        Assert.Equal(0.25f, MkUtil.ComputeEffectW(1250, 1000, 2000));
        Assert.Equal(0f, MkUtil.ComputeEffectW(900, 1000, 2000));
        Assert.Equal(1f, MkUtil.ComputeEffectW(2500, 1000, 2000));
        Assert.Equal(1f, MkUtil.ComputeEffectW(1000, 1000, 1000));
    }

    [Fact]
    public void EmailCheckOfAFriendSearch() {
        Assert.True(MkUtil.IsValidEmailIsh("ann@example.org"));
        Assert.False(MkUtil.IsValidEmailIsh("ann"));
        Assert.False(MkUtil.IsValidEmailIsh("@example.org"));
        Assert.False(MkUtil.IsValidEmailIsh("ann@org."));
    }
}
