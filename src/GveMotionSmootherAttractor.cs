using System;
using Mk.Common;
using Mk.Common.GveInterface;

/// <summary>
/// Hides the jump between the end of one animation and the start of the next: when a new animation
/// starts, the gap between the last shown position and the new one becomes an offset that decays
/// toward zero, so the unit is drawn to its model position instead of snapping to it.
/// </summary>
public class GveMotionSmootherAttractor
{
    /// <summary>
    /// Time for the offset to fall to 1/e of itself.
    /// </summary>
    private const float TimeConstantMs = 150f;

    /// <summary>
    /// Gaps longer than this, in grid units, are teleports and are not smoothed.
    /// </summary>
    private const float MaxSmoothedGap = 3f;

    private bool hasLast;
    private long tLast;
    private long tTriggerLast = -1;
    private float lastX, lastY;
    private float offsetX, offsetY;

    public MkAStarUnitPosition GetSmoothed(long tGameNow, MkGameAction2Animate currentAnimation, MkAStarUnitPosition updatePosition)
    {
        MkVector2 grid = updatePosition.Grid;
        if (currentAnimation.TTrigger != tTriggerLast)
        {
            tTriggerLast = currentAnimation.TTrigger;
            offsetX = hasLast ? lastX - grid.x : 0;
            offsetY = hasLast ? lastY - grid.y : 0;
            if (offsetX * offsetX + offsetY * offsetY > MaxSmoothedGap * MaxSmoothedGap)
            {
                offsetX = offsetY = 0;
            }
        }
        else
        {
            float decay = (float)Math.Exp(-(tGameNow - tLast) / TimeConstantMs);
            offsetX *= decay;
            offsetY *= decay;
        }
        tLast = tGameNow;
        lastX = grid.x + offsetX;
        lastY = grid.y + offsetY;
        hasLast = true;
        return new MkAStarUnitPosition(new MkVector2(lastX, lastY), updatePosition.Forward);
    }
}
