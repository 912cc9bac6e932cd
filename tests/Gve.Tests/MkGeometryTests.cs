/*
 * Pins MkUtil's geometry helpers and the velocity sampler to hand-computed cases: signed rotation
 * angles, the nearest point on a segment, rectangle overlap, NaN checks, and velocity over recent
 * timed samples.
 */
using Mk.Common;
using Mk.Common.Util;
using UnityEngine;
using Xunit;

public class MkGeometryTests {
    [Fact]
    public void RotationsTurnTheSecondOntoTheFirst() {
        // With x right and y up, these cases give a positive angle when the first vector lies
        // clockwise of the second. (1,0) is 90 clockwise of (0,1), opposite vectors give 180, and
        // a vector turned 170 counterclockwise gives -170.
        Assert.Equal(90f, MkUtil.rotationTo(new Vector2(1, 0), new Vector2(0, 1)), 3);
        // The XZ form drops y and uses x and z as the plane's axes, so this is the 2D case with
        // the vectors swapped.
        Assert.Equal(-90f, MkUtil.rotationXZTo(new Vector3(0, 5, 1), new Vector3(1, 0, 0)), 3);
        Assert.Equal(180f, MkUtil.rotationTo(new Vector2(0, -1), new Vector2(0, 1)), 3);
        Assert.Equal(-170f, MkUtil.rotationTo(new Vector2(-Mathf.Sin(170 * Mathf.Deg2Rad), Mathf.Cos(170 * Mathf.Deg2Rad)), new Vector2(0, 1)), 3);
    }

    [Fact]
    public void SegmentDistanceAndRectangleOverlap() {
        Vector2 o = Vector2.zero;
        // The point lies beside the segment, so the nearest point is its foot (0,50) at distance
        // 30, squared 900; o receives that point.
        Assert.Equal(900f, MkUtil.MinSqrDistanceToLineSegment(new Vector2(0, 0), new Vector2(0, 100), new Vector2(-30, 50), ref o));
        Assert.Equal(new Vector2(0, 50), o);
        // Past the end the nearest point is the end (0,100): offsets 3 and 4 give 9 + 16 = 25.
        Assert.Equal(25f, MkUtil.MinSqrDistanceToLineSegment(new Vector2(0, 0), new Vector2(0, 100), new Vector2(3, 104), ref o));
        Assert.Equal(new Vector2(0, 100), o);
        Assert.True(MkUtil.IsOverlappingRectangle(new Vector2(0, 0), new Vector2(10, 10), new Vector2(9, 9), new Vector2(20, 20)));
        // Each rectangle is given by two corners; here x starts at 11, past the first rectangle's
        // 10, so they do not overlap.
        Assert.False(MkUtil.IsOverlappingRectangle(new Vector2(0, 0), new Vector2(10, 10), new Vector2(11, 0), new Vector2(20, 10)));
        Assert.True(MkUtil.isNaN(new Vector3(0, float.NaN, 0)));
        Assert.True(MkVector2.NaN.isNaN());
    }

    [Fact]
    public void VelocityFromRecentSamples() {
        var v = new MkVelocitySample(10, 0);
        v.AddSample(new Vector2(0, 0), 1000);
        Assert.Equal(Vector2.zero, v.GetVelocity(1010, 20, 50));
        v.AddSample(new Vector2(10, 0), 1020);
        v.AddSample(new Vector2(40, 0), 1040);
        v.AddSample(new Vector2(100, 0), 1060);
        // From the sample at 1000 (60 ms back, past the preferred 50) to the newest: 100 px in 60 ms.
        Assert.Equal(1666.67f, v.GetVelocity(1060, 20, 50).x, 1);
        v.Clear();
        Assert.Equal(Vector2.zero, v.GetVelocity(1060, 20, 50));
    }
}
