using System.Collections.Generic;
using Mk.Common.Gamecore;
using UnityEngine;

/// <summary>
/// Fog of war of the battle as this client sees it. Each frame the game clears the observers, adds
/// one per own unit, castle and observing effect (a position and a vision range; a detector also
/// sees invisible things), and applies them with UpdateFowShaders. A point is visible when it lies
/// within range of an applied observer on the ground plane. FOWRenderers show or hide the
/// renderers of a unit or effect by that visibility.
/// </summary>
public class GveFOW
{
    /// <summary>
    /// A unit or effect that knows whether it is to be drawn.
    /// </summary>
    public interface IFOWRenderer
    {
        bool IsRendered { get; }
    }

    private struct Observer
    {
        public Vector3 Position;
        public float Range;
        public bool IsDetector;
    }

    private readonly List<Observer> observers = new List<Observer>();
    private readonly List<Observer> appliedObservers = new List<Observer>();

    public bool IsInitShaderDone { get; private set; }

    public void InitFowShader()
    {
        IsInitShaderDone = true;
    }

    public void ClearObservers()
    {
        observers.Clear();
    }

    public void AddObserver(Vector3 position, float observerRange, bool isDetector)
    {
        observers.Add(new Observer { Position = position, Range = observerRange, IsDetector = isDetector });
    }

    /// <summary>
    /// Applies the observers added since ClearObservers; visibility answers from them until the
    /// next call. With MkGame.DbgDisableFOWShader no fog is applied and everything is visible.
    /// </summary>
    public void UpdateFowShaders()
    {
        appliedObservers.Clear();
        appliedObservers.AddRange(observers);
    }

    /// <summary>
    /// Whether an observer sees the position; an invisible thing needs a detector.
    /// </summary>
    public bool IsVisible(Vector3 position, bool isInvisible)
    {
        if (MkGame.DbgDisableFOWShader)
        {
            return true;
        }
        foreach (Observer observer in appliedObservers)
        {
            float dx = position.x - observer.Position.x;
            float dz = position.z - observer.Position.z;
            if (dx * dx + dz * dz <= observer.Range * observer.Range && (observer.IsDetector || !isInvisible))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Shows or hides every Renderer under a GameObject: a secondary one follows its owner's
    /// IsRendered, a primary one the fog at the object's own position.
    /// </summary>
    public class FOWRenderer
    {
        private readonly GameObject go;
        private readonly IFOWRenderer owner;
        private readonly GveFOW fow;
        private readonly bool isHiddenByFOW;
        private readonly bool isInvisible;
        private Renderer[] renderers = new Renderer[0];

        private FOWRenderer(GameObject go, IFOWRenderer owner, GveFOW fow, bool isHiddenByFOW, bool isInvisible)
        {
            this.go = go;
            this.owner = owner;
            this.fow = fow;
            this.isHiddenByFOW = isHiddenByFOW;
            this.isInvisible = isInvisible;
            UpdateRenderers();
        }

        public static FOWRenderer CreateSecondary(IFOWRenderer owner, GameObject go)
        {
            return new FOWRenderer(go, owner, null, false, false);
        }

        public static FOWRenderer CreatePrimaryObject(GveFOW fow, bool isHiddenByFOW, GameObject go, bool isInvisible)
        {
            return new FOWRenderer(go, null, fow, isHiddenByFOW, isInvisible);
        }

        private bool IsRendered
        {
            get
            {
                return owner != null ? owner.IsRendered : !isHiddenByFOW || fow.IsVisible(go.transform.position, isInvisible);
            }
        }

        /// <summary>
        /// Collects the renderers again, after children such as weapons were added or removed.
        /// </summary>
        public void UpdateRenderers()
        {
            renderers = go.GetComponentsInChildren<Renderer>();
        }

        public void UpdateRefresh(long tRender)
        {
            bool isRendered = IsRendered;
            foreach (Renderer renderer in renderers)
            {
                renderer.enabled = isRendered;
            }
        }
    }
}
