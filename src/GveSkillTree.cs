/*
 * Builds and drives an interactive skill tree in a Unity scene. Start finds the named child
 * objects under the SkillTree root and hides the template objects. It then builds the skill data
 * from the placed skills and puts every skill in its starting look, with only skill 63 reachable.
 * GveSkill and GveSkillConnection redraw themselves by instantiating hidden templates held in
 * static fields, so those fields must be filled before any skill or path is drawn. When the test
 * UI is enabled, mouse releases pick the skill nearest the click ray; clicking the selected skill
 * again acquires it if it is Available, and UpdateGraph then spreads availability to its
 * neighbours and marks the paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public class GveSkillTree : MonoBehaviour
{
    private const bool DbgTest500 = false;

    /// <summary>Silence some errors due to incomplete graph info.</summary>
    private const bool SilentIfNoGraphInfo = false;

    //  List of colors/sizes for iteration, partly since we can't iterate enum directly.
    private readonly ReadOnlyCollection<GveSkillTreeData.GveSkillColor> skillColors = new List<GveSkillTreeData.GveSkillColor>() {
        GveSkillTreeData.GveSkillColor.Red,
        GveSkillTreeData.GveSkillColor.Green,
        GveSkillTreeData.GveSkillColor.Blue,
    }.AsReadOnly();
    private readonly ReadOnlyCollection<GveSkillTreeData.GveSkillSize> skillSizes = new List<GveSkillTreeData.GveSkillSize>() {
        GveSkillTreeData.GveSkillSize.S,
        GveSkillTreeData.GveSkillSize.M,
        GveSkillTreeData.GveSkillSize.L,
    }.AsReadOnly();

    /// <summary>
    /// The controller must be a direct child of a transform with this name, and Start looks up
    /// every other named object relative to that parent.
    /// </summary>
    private const string NameRoot = "SkillTree";
    private const string NameSelectedL = "L_Selected";
    private const string NameSelectedM = "M_Selected";
    private const string NameSelectedS = "S_Selected";

    public const string NameSkillsPlaced = "Skills_Placed";
    private const string NamePathDisabled = "Path_Disabled";
    private const string NamePathAcquired = "Path_Acquired";

    private const string NameSkillTreePaths = "SkillTree_Paths";
    private const string NameAltLayout = "Alt_Layout";
    private const string NameSkillsTemplates = "Skills_Template";

    //  For ealier skill tree layout
    private const bool HidePathLayout = true;
    private const bool HideAltLayout = true;

    /// <summary>Set true to force all paths between skills to be Acquired, 2023-11-20.</summary>
    private const bool ForceAllPathsAcquired = false;

    public const string NameTech = "Tech";
    public const string NameCamera = "Main Camera";

    /// <summary>
    /// Skill 63 is made Available at startup and the drag plane passes through it. Start also uses
    /// it as the upper bound when it lists skill numbers 1 through 63 that have no info.
    /// </summary>
    public const int FirstSkillNumber = 63;

    //  Unity components, not set until Start().
    private Transform tech;
    private Camera skillTreeCamera;
    /// <summary>
    /// One marker per skill size. SetSelected shows only the marker whose key matches the selected
    /// skill's size.
    /// </summary>
    private Dictionary<GveSkillTreeData.GveSkillSize, Transform> selectedMarkers;
    private Transform skillsPlaced;

    //  Non-null after Start().
    public GveSkillTreeData SkillTreeData { get; private set; }

    //  Not-null if a skill is selected.
    public GveSkill CurrentSelection { get; private set; }

    //  Horizontal plane through the first skill.
    public Plane DragPlane { get; private set; }

    /// <summary>Templates for each size/color/state of a skill, collected in Start().</summary>
    private static ReadOnlyCollection<GveSkillMode> skillTemplates;

    /// <summary>Skill path connection game objects are generated into this parent, for UI Inspector ease, 2023-12-07.</summary>
    private static GameObject pathConnectionsParent;

    /// <summary>Template for Paths between skills indicating not Acquired, 2023-12-07.</summary>
    private static Transform pathTemplateDisabled;
    /// <summary>Template for Paths between skills indicating Acquired, 2023-12-07.</summary>
    private static Transform pathTemplateAcquired;

    /// <summary>Allow selecting and acquiring skills by mouse click.</summary>
    public bool EnableTestUI = true;

    /// <summary>
    /// Undirected edge between two skills that owns the path object drawn between them.
    /// </summary>
    public class GveSkillConnection
    {
        public readonly GveSkill SkillA;
        public readonly GveSkill SkillB;
        public bool IsAcquired { get; private set; }

        private GameObject Path;

        public GveSkillConnection(GveSkill SkillA, GveSkill SkillB)
        {
            this.SkillA = SkillA;
            this.SkillB = SkillB;
        }

        public bool IsConnection(GveSkill skill1, GveSkill skill2)
        {
            // Order-insensitive, so (A,B) and (B,A) both match the same connection.
            return ((skill1 == SkillA) && (skill2 == SkillB)) || ((skill1 == SkillB) && (skill2 == SkillA));
        }

        public GveSkill GetOther(GveSkill skill)
        {
            // Example: for a connection between skills 12 and 40, GetOther(12) returns 40, and
            // passing any other skill throws.
            if (!(SkillA == skill || SkillB == skill))
            {
                throw new ArgumentException("GetOther neither skill is " + skill + " in " + this);
            }
            return (SkillA != skill) ? SkillA : SkillB;
        }

        /// <summary>
        /// Set whether this connection is acquired according to Acquired/Disabled graphics, 2023-12-07.
        /// </summary>
        /// <param name="acquired"></param>
        public void SetIsAcquired(bool acquired)
        {
            // The first call always builds a path, because Path starts null. Later calls only
            // rebuild when the acquired flag actually changes.
            if ((Path != null) && (IsAcquired == acquired))
            {
                return;
            }
            IsAcquired = acquired;
            //  We don't cache but instead re-generate, it is simpler for not great loss, 2023-12-07.
            if (Path != null)
            {
                GameObject.Destroy(Path);
            }

            // These static templates are assigned in Start, so connections can only be drawn after
            // Start has found them.
            Transform pathTemplate = IsAcquired ? pathTemplateAcquired : pathTemplateDisabled;
            //  https://docs.unity3d.com/2022.1/Documentation/ScriptReference/Object.Instantiate.html
            Path = GameObject.Instantiate(pathTemplate).gameObject;
            // The path is parented without keeping its world position, and its world position is
            // then set explicitly to SkillA.
            Path.transform.SetParent(pathConnectionsParent.transform, false);
            Path.transform.position = SkillA.SkillTransform.position;
            // Pointing local z at SkillB and scaling z by the distance stretches the template
            // along the gap. Example: skills 4 units apart give a scale of (1, 1, 4).
            Path.transform.LookAt(SkillB.SkillTransform);
            float distance = (SkillA.SkillTransform.position - SkillB.SkillTransform.position).magnitude;
            Path.transform.localScale = new Vector3(1, 1, distance);
            // Example name: "12_40_Acquired".
            Path.name = SkillA.SkillNumber + "_" + SkillB.SkillNumber + (IsAcquired ? "_Acquired" : "_Disabled");
            // Start deactivates the path templates and the copies inherit that, so each instance
            // is switched on explicitly.
            Path.SetActive(true);
        }

        public override string ToString()
        {
            return "(" + SkillA + "-" + SkillB + ")";
        }
    }

    /// <summary>
    /// Parse transform names of form Size_Color_State.
    /// </summary>
    private class GveSkillMode
    {
        /// <summary>
        /// The pattern is unanchored and matches three underscore-free parts. "S_Red_Disabled"
        /// yields S, Red and Disabled.
        /// </summary>
        public static readonly Regex SKILL_MODE_NAME_PATTERN = new Regex(@"([^_]+)_([^_]+)_([^_]+)");

        public readonly Transform ModeTransform;
        public readonly GveSkillTreeData.GveSkillSize Size;
        public readonly GveSkillTreeData.GveSkillColor Color;
        public readonly GveSkillTreeData.GveSkillState State;

        public GveSkillMode(Transform ModeTransform, string size, string color, string state)
        {
            this.ModeTransform = ModeTransform;
            // Each part is converted through GveSkillTreeData's parse tables, so every part of a
            // template name must be a name those tables know.
            this.Size = GveSkillTreeData.GveSkillInfo.ParseSkillSize[size];
            this.Color = GveSkillTreeData.GveSkillInfo.ParseSkillColor[color];
            this.State = GveSkillTreeData.GveSkillInfo.ParseSkillState[state];
        }

        /// <summary>
        /// Parse a transform name of form Size_Color_State.
        /// </summary>
        /// <param name="transform"></param>
        /// <exception cref="System.ArgumentException"></exception>
        public static GveSkillMode Create(Transform transform)
        {
            Match match = SKILL_MODE_NAME_PATTERN.Match(transform.name);
            if (match.Success)
            {
                return new GveSkillMode(
                    transform,
                    match.Groups[1].Value,
                    match.Groups[2].Value,
                    match.Groups[3].Value);
            }
            Debug.LogError("GveSkillMode cannot parse name " + transform.name);
            // Returning null instead of throwing lets Start skip the unparseable child and go on
            // collecting the rest.
            return null;
        }

        public bool Is(GveSkillTreeData.GveSkillSize size, GveSkillTreeData.GveSkillColor color, GveSkillTreeData.GveSkillState state)
        {
            return (Size == size) && (Color == color) && (State == state);
        }

        public override string ToString()
        {
            return Size + " " + Color + " " + State;
        }
    }

    /// <summary>
    /// A skill in the Geo-Evo skill tree.
    /// </summary>
    public class GveSkill
    {
        /// <summary>Optional verbose debugging.</summary>
        private const bool Verbose = false;

        /// <summary>
        /// Transform of the skill; its child shows the current size/color/state,
        /// instantiated from the matching template at the skill's local origin.
        /// </summary>
        public readonly Transform SkillTransform;
        /// <summary>
        /// "Skill12" gives 12. A name without "Skill" followed by digits is logged and gives -1.
        /// </summary>
        public readonly int SkillNumber; // from SkillTransform name
        public ReadOnlyCollection<GveSkillConnection> Connections { get; private set; }
        public ReadOnlyCollection<GveSkill> ConnectedSkills { get; private set; }
        public string Comment { get; private set; }

        private static readonly Regex SKILL_NAME_PATTERN = new Regex(@"Skill(\d+)");

        public GveSkillTreeData.GveSkillSize ModeSize { get; private set; }
        public GveSkillTreeData.GveSkillColor ModeColor { get; private set; }
        public GveSkillTreeData.GveSkillState ModeState { get; private set; }
        /// <summary>
        /// Derived from ModeState, so acquiring a skill means calling SetState with Acquired.
        /// </summary>
        public bool IsAcquired {  get { return ModeState == GveSkillTreeData.GveSkillState.Acquired; } }

        public GveSkill(Transform transform)
        {
            SkillTransform = transform;
            try
            {
                Match match = SKILL_NAME_PATTERN.Match(transform.name);
                if (!match.Success)
                {
                    throw new ArgumentException("GveSkill bad skill name " + transform.name);
                }
                SkillNumber = int.Parse(match.Groups[1].Value);
            }
            catch (Exception e)
            {
                Debug.LogError("GveSkill " + transform.name + " init error: " + e);
                SkillNumber = -1;
            }
        }

        public void SetConnections(IEnumerable<GveSkillConnection> connections)
        {
            // Connections is stored before the duplicate check below runs.
            Connections = connections.ToList().AsReadOnly();
            List<GveSkill> others = new List<GveSkill>();
            foreach (GveSkillConnection connection in connections)
            {
                GveSkill other = connection.GetOther(this);
                // Two connections leading to the same neighbour throw, so each entry in
                // ConnectedSkills is distinct.
                if (others.Contains(other))
                {
                    throw new ArgumentException("SetConnections dup connection from " + this + " to " + other);
                }
                others.Add(other);
            }
            ConnectedSkills = others.AsReadOnly();
        }

        public void Init(GveSkillTreeData.GveSkillSize size, GveSkillTreeData.GveSkillColor color, string comment)
        {
            // Every skill starts Disabled. Only Start's first skill and the neighbours reached
            // through UpdateGraph are raised above that.
            SetMode(size, color, GveSkillTreeData.GveSkillState.Disabled);
            Comment = comment;
        }

        public void SetState(GveSkillTreeData.GveSkillState newState)
        {
            // Keeps the size and colour and changes only the state, which swaps the displayed
            // template.
            SetMode(ModeSize, ModeColor, newState);
        }

        private void SetMode(GveSkillTreeData.GveSkillSize size, GveSkillTreeData.GveSkillColor color, GveSkillTreeData.GveSkillState state)
        {
            // Calls that leave size, colour and state all unchanged return here without destroying
            // or instantiating anything.
            if ((ModeSize == size) && (ModeColor == color) && (ModeState == state))
            {
                return;
            }
            this.ModeSize = size;
            this.ModeColor = color;
            this.ModeState = state;

            GveSkillMode template = null;
            // The search needs skillTemplates to have been filled by Start. The whole list is
            // scanned, so if several templates match, the last one wins.
            foreach (GveSkillMode candidate in skillTemplates)
            {
                if (candidate.Is(ModeSize, ModeColor, ModeState))
                {
                    template = candidate;
                }
            }
            // If no template matches, the mode fields are still updated but the old child graphic
            // stays.
            if (template == null)
            {
                Debug.LogError("SetMode no template matches " + size + " " + color + " " + state);
                return;
            }

            //  Destroy any skill children that may exist.
            //  https://docs.unity3d.com/2022.1/Documentation/ScriptReference/Object.Destroy.html
            foreach (Transform child in SkillTransform)
            {
                // Unity's Destroy takes effect at the end of the frame, so destroying children
                // while looping over this transform's children is allowed.
                GameObject.Destroy(child.gameObject);
            }

            //  Instantiate template under transform.
            //  https://docs.unity3d.com/2022.1/Documentation/ScriptReference/Object.Instantiate.html
            Transform instantiated = GameObject.Instantiate(template.ModeTransform);
            // The copy is parented without keeping its world position, then moved to the skill's
            // local origin.
            instantiated.SetParent(SkillTransform, false);
            instantiated.localPosition = Vector3.zero;
            // Templates were deactivated in Start and the copy inherits that state, so it is shown
            // explicitly.
            instantiated.gameObject.SetActive(true);
        }

        public float MinDistance(Ray ray)
        {
            // Cross product magnitude of a unit direction with the offset gives the perpendicular
            // distance to the ray's infinite line. Example: direction (0,0,1) and offset (3,0,5)
            // give a cross product of (0,3,0), so the distance is 3.
            return Vector3.Cross(ray.direction, SkillTransform.position - ray.origin).magnitude;
        }

        public override string ToString()
        {
            return "Skill " + SkillNumber;
        }
    }

    void Start()
    {
        // Reading TimeElapsedMs starts the shared stopwatch if it is not already running.
        long Time0 = TimeElapsedMs;

        //  Assure we are child of required parent.
        Transform parent = transform.parent;
        if ((parent == null) || !NameRoot.Equals(parent.name))
        {
            Debug.LogError("GvE SkillTreeController must be under parent " + NameRoot);
            return;
        }

        try
        {
            tech = FindChildOrThrow(parent, NameTech);
            skillTreeCamera = FindChildOrThrow(tech, NameCamera).GetComponent<Camera>();

            Transform skillTreePaths = FindChildOrThrow(tech, NameSkillTreePaths);
            // The older path layout and alternative layout are hidden. A missing object in this
            // block is only logged, and Start carries on.
            skillTreePaths.gameObject.SetActive(false);
            Transform altLayout = FindChildOrThrow(tech, NameAltLayout);
            altLayout.gameObject.SetActive(false);
        }
        catch (ArgumentException e)
        {
            Debug.LogError("GvE did not find " + e);
        }

        //  Setup selected size markers.
        selectedMarkers = new Dictionary<GveSkillTreeData.GveSkillSize, Transform>();
        try
        {
            // A missing marker, placed-skills parent or path template is logged and Start returns
            // here, leaving the tree uninitialised.
            selectedMarkers[GveSkillTreeData.GveSkillSize.S] = FindChildOrThrow(parent, NameSelectedS);
            selectedMarkers[GveSkillTreeData.GveSkillSize.M] = FindChildOrThrow(parent, NameSelectedM);
            selectedMarkers[GveSkillTreeData.GveSkillSize.L] = FindChildOrThrow(parent, NameSelectedL);

            skillsPlaced = FindChildOrThrow(parent, NameSkillsPlaced);

            pathTemplateDisabled = FindChildOrThrow(parent, NamePathDisabled);
            pathTemplateAcquired = FindChildOrThrow(parent, NamePathAcquired);
        }
        catch (ArgumentException e)
        {
            Debug.LogError("GvE did not find " + e);
            return;
        }
        // A fresh parent under the root collects every generated path instance.
        pathConnectionsParent = new GameObject();
        pathConnectionsParent.name = "Connections";
        pathConnectionsParent.transform.SetParent(parent, false);

        // The templates stay hidden so that only the instantiated copies are visible.
        pathTemplateDisabled.gameObject.SetActive(false);
        pathTemplateAcquired.gameObject.SetActive(false);

        // AllSkills and AllConnections from this object drive the rest of startup and UpdateGraph.
        SkillTreeData = new GveSkillTreeData(skillsPlaced);

        //  Collect the hidden skill mode templates.
        Transform templatesParent = FindChildOrThrow(parent, NameSkillsTemplates);
        List<GveSkillMode> templates = new List<GveSkillMode>();
        foreach (Transform child in templatesParent)
        {
            // The child named Skill_SceneLocator is not parsed as a template, but it is still
            // hidden along with the rest.
            if (!child.name.Equals("Skill_SceneLocator"))
            {
                GveSkillMode mode = GveSkillMode.Create(child);
                if (mode != null)
                {
                    templates.Add(mode);
                }
            }
            child.gameObject.SetActive(false);
        }
        // This assignment must come before any skill Init or SetState call, because SetMode
        // searches these templates.
        skillTemplates = templates.AsReadOnly();
        templatesParent.gameObject.SetActive(false);
        // Having fewer than 27 templates is only reported, and startup continues.
        if (skillTemplates.Count < 27)
        {
            Debug.LogError("GveSkillTree too few skill templates, found " + skillTemplates.Count);
        }

        Debug.Log("GvE found " + SkillTreeData.AllSkills.Count + " skills");

        //  Index skill info by skill number.
        Dictionary<int, GveSkillTreeData.GveSkillInfo> skillInfoByNumber = new Dictionary<int, GveSkillTreeData.GveSkillInfo>();
        foreach (GveSkillTreeData.GveSkillInfo info in GveSkillTreeData.RawSkillInfo)
        {
            // When a skill number appears twice in RawSkillInfo, the first entry is kept and later
            // ones are logged.
            if (!skillInfoByNumber.ContainsKey(info.SkillNumber))
            {
                skillInfoByNumber[info.SkillNumber] = info;
            }
            else
            {
                Debug.LogError("GvE dup SkillInfo for SKillNumber " + info.SkillNumber);
            }
        }
        // Range(1, FirstSkillNumber) covers skills 1 to 63. If only 5 and 9 lacked info, this
        // would log "Missing SkillInfo {5, 9}".
        Debug.Log("Missing SkillInfo " + Join(Enumerable.Range(1, FirstSkillNumber).Where(x => !skillInfoByNumber.ContainsKey(x)).ToList(), ", "));

        foreach (GveSkillConnection connection in SkillTreeData.AllConnections)
        {
            // Every path is drawn in its Disabled look first, so later calls to
            // SetIsAcquired(true) replace an existing path object.
            connection.SetIsAcquired(false);
        }

        foreach (GveSkill skill in SkillTreeData.AllSkills)
        {
            if (skillInfoByNumber.ContainsKey(skill.SkillNumber))
            {
                GveSkillTreeData.GveSkillInfo info = skillInfoByNumber[skill.SkillNumber];
                skill.Init(info.Size, info.Color, info.Comment);
            }
            else
            {
                // Skills without info fall back to small, blue and no comment.
                skill.Init(GveSkillTreeData.GveSkillSize.S, GveSkillTreeData.GveSkillColor.Blue, null);
            }
        }

        try
        {
            GveSkill firstSkill = SkillTreeData.GetSkillByNumber(FirstSkillNumber);
            // Making this skill Available is what allows the first acquisition. If it is missing,
            // the catch below logs it and DragPlane keeps its default value.
            firstSkill.SetState(GveSkillTreeData.GveSkillState.Available);
            DragPlane = new Plane(Vector3.up, firstSkill.SkillTransform.position);
        }
        catch (KeyNotFoundException)
        {
            Debug.LogError("GvE did not first first skill " + FirstSkillNumber);
        }

        // UpdateGraph has nothing to spread yet, since no skill is Acquired. ClearSelected hides
        // all the markers.
        UpdateGraph();
        ClearSelected();
    }

    void Update()
    {
        // A left button release starts at most one click per frame.
        if (EnableTestUI && Input.GetMouseButtonUp(0))
        {
            OnClick(Input.mousePosition);
        }
    }

    /// <summary>
    /// Update the graph to show reachable skills, etc.
    /// </summary>
    public void UpdateGraph()
    {
        // A single pass raises only the Disabled direct neighbours of Acquired skills to
        // Available. Skills never drop back to Disabled here.
        foreach (GveSkill skill in SkillTreeData.AllSkills)
        {
            if (skill.ModeState == GveSkillTreeData.GveSkillState.Acquired)
            {
                foreach (GveSkill neighbor in skill.ConnectedSkills)
                {
                    if (neighbor.ModeState == GveSkillTreeData.GveSkillState.Disabled)
                    {
                        neighbor.SetState(GveSkillTreeData.GveSkillState.Available);
                    }
                }
            }
        }
        foreach (GveSkillConnection connection in SkillTreeData.AllConnections)
        {
            // A path turns Acquired when either end is Acquired. This method never sets a path
            // back to not acquired.
            if (connection.SkillA.IsAcquired || connection.SkillB.IsAcquired)
            {
                connection.SetIsAcquired(true);
            }
        }
    }

    public void SetSelected(GveSkill skill)
    {
        //  Mark / show selected skill and hide others.
        foreach (KeyValuePair<GveSkillTreeData.GveSkillSize, Transform> entry in selectedMarkers)
        {
            Transform selectedMarker = entry.Value;
            // Only the marker for the selected skill's size is moved onto it and shown, and the
            // other sizes are hidden.
            if (entry.Key == skill.ModeSize)
            {
                selectedMarker.position = skill.SkillTransform.position;
                selectedMarker.gameObject.SetActive(true);
            } else
            {
                selectedMarker.gameObject.SetActive(false);
            }
        }
        CurrentSelection = skill;
    }

    public void ClearSelected()
    {
        //  Hide all markers, skill is not selected.
        foreach (KeyValuePair<GveSkillTreeData.GveSkillSize, Transform> entry in selectedMarkers)
        {
            Transform selectedMarker = entry.Value;
            selectedMarker.gameObject.SetActive(false);
        }
        CurrentSelection = null;
    }

    private void OnClick(Vector2 position)
    {
        Ray ray = skillTreeCamera.ScreenPointToRay(position);

        // The skill chosen is the one whose centre lies closest to the click ray's line, however
        // far the click was from it.
        GveSkill nearestSkill = FindMinimum(SkillTreeData.AllSkills, (skill) => skill.MinDistance(ray));
        if (nearestSkill != null)
        {
            Debug.Log("OnClick ray " + ray + " nearest " + nearestSkill);
            // The first click on a skill selects it. A second click on the same skill deselects it
            // and acquires it if it is Available. For example, clicking the first skill twice
            // acquires it and makes its neighbours Available.
            if (nearestSkill == CurrentSelection)
            {
                ClearSelected();
                if (nearestSkill.ModeState == GveSkillTreeData.GveSkillState.Available)
                {
                    nearestSkill.SetState(GveSkillTreeData.GveSkillState.Acquired);
                    UpdateGraph();
                }
            } else
            {
                SetSelected(nearestSkill);
            }
        }
    }

    /// <summary>Find the value with the smallest metric.</summary>
    private static T FindMinimum<T>(IEnumerable<T> list, Func<T, float> metric)
    {
        // Strict less-than keeps the first of any tied values. An empty list, or metrics that are
        // never below infinity, give default(T), which is null for GveSkill and is checked by
        // OnClick.
        float bestMetric = float.PositiveInfinity;
        T bestValue = default(T);
        foreach (T value in list)
        {
            float valueMetric = metric(value);
            if (valueMetric < bestMetric)
            {
                bestMetric = valueMetric;
                bestValue = value;
            }
        }
        return bestValue;
    }

    public static Transform FindChildOrThrow(Transform parent, string name)
    {
        // A missing child becomes an ArgumentException, so callers can wrap several lookups in a
        // single try.
        Transform child = parent.FindChild(name);
        if (child == null)
        {
            throw new ArgumentException("Could not find " + name);
        }
        return child;
    }

    /// <summary>Unclear what the event order is for a Unity script so we need this.</summary>
    private static readonly System.Object lockElapsedTimeStopWatch = new System.Object();
    /// <summary>Created on first use, normally at startup.</summary>
    private static Stopwatch elapsedTimeStopWatch = null;

    /// <summary>Milliseconds elapsed since first use, for startup debugging.</summary>
    private static long TimeElapsedMs
    {
        get
        {
            // Double-checked locking creates and starts the stopwatch only once, even if the first
            // readers race.
            if (elapsedTimeStopWatch == null)
            {
                lock (lockElapsedTimeStopWatch)
                {
                    if (elapsedTimeStopWatch == null)
                    {
                        elapsedTimeStopWatch = new Stopwatch();
                        elapsedTimeStopWatch.Start();
                    }
                }
            }
            return elapsedTimeStopWatch.ElapsedMilliseconds;
        }
    }

    private static string Join<T>(IEnumerable<T> values, string separator = ", ")
    {
        if (values == null)
        {
            return "null";
        }
        // Output looks like "{1, 2, null}": the values are wrapped in braces and null elements are
        // written as "null".
        return "{" + string.Join(separator, values.Select(v => (v != null) ? v.ToString() : "null").ToArray()) + "}";
    }
}
