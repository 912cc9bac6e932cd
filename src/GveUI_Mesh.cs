using UnityEngine;
using Mk.Common;

/// <summary>
/// Wraps a Unity Mesh whose vertex and uv arrays are sized once by the factory; updates rewrite
/// those arrays in place and reassign them to the mesh.
/// </summary>
public class GveUI_Mesh {
    private static readonly MkLog log = new MkLog(typeof(GveUI_Mesh));
    private readonly Mesh mesh;
    private Vector3[] vertices;
    private Vector2[] uvs;
    private int[] triangles;

    /// <summary>
    /// Create a circle GveUI_Mesh.
    /// </summary>
    /// <param name="canvasRenderer"> the canvas renderer to display the mesh (may be null for no display)</param>
    /// <param name="mesh"> the mesh to hold the trianmgle data </param>
    /// <param name="center">The center.</param>
    /// <param name="radius">The radius.</param>
    /// <param name="nSegments">The n segments.</param>
    /// <param name="clockwise">if set to <c>true</c> [clockwise].</param>
    /// <param name="xzPlane">if set to <c>true</c> then use xz-plane (use x-y plane otherwise).</param>
    public static GveUI_Mesh CreateCircle(CanvasRenderer canvasRenderer, Mesh mesh, Vector3 center, float radius, int nSegments, bool clockwise, bool xzPlane, bool filled, bool dashed, float nonFilledInnerRadiusFraction) {
        if (dashed && filled) {
            throw new System.ArgumentException("CreateCircle dashed must not be filled");
        }
        if (dashed && nSegments % 2 != 0) {
            throw new System.ArgumentException("CreateCircle dashed must have an even number of segments");
        }

        int nVertices, nTriangles;
        if (filled) {
            // Filled: vertex 0 is the center plus nSegments+1 rim vertices, the last one repeating
            // the start angle so the fan closes; e.g. 8 segments gives 10 vertices.
            nVertices = 2 + nSegments;
            nTriangles = 3 * nSegments;
        } else {
            // Ring: an outer/inner vertex pair per rim point, nSegments+1 pairs; e.g. 8 segments
            // gives 18 vertices.
            nVertices = 2 * (1 + nSegments);
            // This count is of triangle indices; a ring segment needs two triangles (six indices),
            // and dashed skips every odd segment, so half as many.
            nTriangles = (dashed ? 1 : 2) * 3 * nSegments;
        }

        GveUI_Mesh uiMesh = new GveUI_Mesh(canvasRenderer, mesh, nVertices, nTriangles);
        uiMesh.SetModeCircle(center, radius, nSegments, clockwise, xzPlane, filled, dashed, nonFilledInnerRadiusFraction);
        // Vertices must exist before triangles are assigned, because Unity rejects indices past
        // the current vertex count.
        uiMesh.UpdateCircleVertices(1.0f);

        int iTriangle = 0;
        if (filled) {
            // Starts at 1 because vertex 0 is the center; iSegment+1 reaches nSegments+1, the
            // closing rim vertex.
            for (int iSegment = 1; iSegment <= nSegments; ++iSegment) {
                if (!clockwise) {
                    // The winding is reversed for counter-clockwise so the faces keep the same facing
                    // either way.
                    uiMesh.triangles[iTriangle++] = 0;
                    uiMesh.triangles[iTriangle++] = iSegment + 1;
                    uiMesh.triangles[iTriangle++] = iSegment;
                } else {
                    uiMesh.triangles[iTriangle++] = 0;
                    uiMesh.triangles[iTriangle++] = iSegment;
                    uiMesh.triangles[iTriangle++] = iSegment + 1;
                }
            }
        } else {
            for (int iSegment = 0; iSegment < nSegments; ++iSegment) {
                if (dashed && iSegment % 2 == 1) {
                    continue;
                }
                // Pair j occupies vertices 2j (outer) and 2j+1 (inner), so a segment spans
                // iStart..iStart+3.
                int iStart = iSegment * 2;
                if (!clockwise) {
                    uiMesh.triangles[iTriangle++] = iStart;
                    uiMesh.triangles[iTriangle++] = iStart + 1;
                    uiMesh.triangles[iTriangle++] = iStart + 3;
                    uiMesh.triangles[iTriangle++] = iStart;
                    uiMesh.triangles[iTriangle++] = iStart + 3;
                    uiMesh.triangles[iTriangle++] = iStart + 2;
                } else {
                    uiMesh.triangles[iTriangle++] = iStart;
                    uiMesh.triangles[iTriangle++] = iStart + 3;
                    uiMesh.triangles[iTriangle++] = iStart + 1;
                    uiMesh.triangles[iTriangle++] = iStart;
                    uiMesh.triangles[iTriangle++] = iStart + 2;
                    uiMesh.triangles[iTriangle++] = iStart + 3;
                }
            }
        }
        // Triangles are set only once here; later UpdateCircleVertices calls must keep the same
        // vertex count.
        uiMesh.InitTriangles();

        return uiMesh;
    }

    /// <summary>
    /// Gets the number of line segments in a circular arc.
    /// </summary>
    /// <value>
    /// The n segments.
    /// </value>
    public int NSegments {
        get; private set;
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="GveUI_Mesh"/> is clockwise.
    /// </summary>
    /// <value>
    ///   <c>true</c> if clockwise; otherwise, <c>false</c>.
    /// </value>
    public bool Clockwise {
        get; private set;
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="GveUI_Mesh"/> is filled.
    /// </summary>
    /// <value>
    ///   <c>true</c> if filled; otherwise, <c>false</c>.
    /// </value>
    public bool Filled {
        get; private set;
    }

    /// <summary>
    /// Inits as a circle. 
    /// </summary>
    /// <param name="center">The center.</param>
    /// <param name="radius">The radius.</param>
    /// <param name="nSegments">The n segments.</param>
    /// <param name="clockwise">if set to <c>true</c> [clockwise].</param>
    /// <param name="xzPlane">if set to <c>true</c> then use xz-plane (use x-y plane otherwise).</param>
    private void SetModeCircle(Vector3 center, float radius, int nSegments, bool clockwise, bool xzPlane, bool filled, bool dashed, float nonFilledInnerRadiusFraction) {
        isCircle = true;
        this.center = center;
        this.radius = radius;
        this.NSegments = nSegments;
        this.Clockwise = clockwise;
        this.xzPlane = xzPlane;
        this.Filled = filled;
        this.nonFilledInnerRadiusFraction = nonFilledInnerRadiusFraction;
        this.dashed = dashed;
    }

    private void InitTriangles() {
        mesh.triangles = triangles;
        mesh.RecalculateNormals();
    }

    private GveUI_Mesh(CanvasRenderer canvasRenderer, Mesh mesh, int nVertices, int nTriangles) {
        this.canvasRenderer = canvasRenderer;
        this.mesh = mesh;
        this.vertices = new Vector3[nVertices];
        this.uvs = new Vector2[nVertices];
        // The constructor gets index counts, not triangle counts; the filled branch already passes
        // 3 * nSegments, so this allocates three times as many entries as the loops write.
        this.triangles = new int[nTriangles * 3];
    }

    /// <summary>
    /// Circle
    /// </summary>
    private CanvasRenderer canvasRenderer;
    private bool isCircle = false;
    private Vector3 center;
    private float radius;
    private bool xzPlane;
    private float nonFilledInnerRadiusFraction;
    private bool dashed = false;
    private float fractionFilled;

    /// <summary>
    /// Rewrites vertex positions for a partial arc; every rim point past the fraction collapses
    /// onto the end angle, so the topology stays fixed.
    /// </summary>
    public void UpdateCircleVertices(float fractionFilled) {
        if (!isCircle) {
            throw new System.InvalidOperationException("UpdateCircleVertices on ! isCircle" + this);
        }

        this.fractionFilled = fractionFilled;

        if (Filled) {
            vertices[0] = center;
            uvs[0] = new Vector2(0.0f, 0.0f);
        }

        // Clamped only after being stored in the field, so the field keeps the raw value.
        fractionFilled = Mathf.Clamp01(fractionFilled);
        float frac = 1.0f / NSegments;
        for (int j = 0; j <= NSegments; ++j) {
            // E.g. 4 segments at 0.6: points at 0, 0.25, 0.5, 0.6, 0.6 of a turn.
            float minFrac = Mathf.Min(j * frac, fractionFilled);
            // 0.25 of a turn puts the start at the top (+y, or +z in the xz plane); clockwise subtracts
            // and counter-clockwise adds.
            float angleRad = (Clockwise ? 0.25f - minFrac : 0.25f + minFrac) * 2.0f * Mathf.PI;
            float x = radius * Mathf.Cos(angleRad);
            float y = radius * Mathf.Sin(angleRad);
            if (Filled) {
                vertices[j + 1] = (xzPlane ? new Vector3(center.x + x, center.y, center.z + y) : new Vector3(center.x + x, center.y + y, center.z));
                uvs[j + 1] = new Vector2(1.0f, 0.0f);
            } else {
                int iStart = j * 2;
                vertices[iStart + 0] = (xzPlane ? new Vector3(center.x + x, center.y, center.z + y) : new Vector3(center.x + x, center.y + y, center.z));
                // The inner ring scales the same offset by nonFilledInnerRadiusFraction, so 0.8
                // gives a ring 20% of the radius thick.
                vertices[iStart + 1] = (xzPlane ? new Vector3(center.x + nonFilledInnerRadiusFraction * x, center.y, center.z + nonFilledInnerRadiusFraction * y) : new Vector3(center.x + nonFilledInnerRadiusFraction * x, center.y + nonFilledInnerRadiusFraction * y, center.z));
                // U is 1 on the outer edge and 0 on the center or inner edge, so a texture can
                // shade across the band.
                uvs[iStart + 0] = new Vector2(1.0f, 0.0f);
                uvs[iStart + 1] = new Vector2(0.0f, 0.0f);
            }
        }
        mesh.vertices = vertices;
        mesh.uv = uvs;
        if (canvasRenderer != null) {
            canvasRenderer.SetMesh(mesh);
        }

    }

}
