using System;
using UnityEngine;

namespace ExitGames.Client.GUI
{
    /// <summary>
    /// Gizmo type drawer. Draws local gizmo types.
    /// </summary>
    public class GizmoTypeDrawer
    {
        /// <summary>
        /// Draws the given gizmo at the defined position and size.
        /// </summary>
        /// <param name="center">The center of the gizmo.</param>
        /// <param name="type">Type of the gizmo.</param>
        /// <param name="color">Color of the gizmo.</param>
        /// <param name="size">Size of the gizmo.</param>
        public static void Draw(Vector3 center, GizmoType type, Color color, float size)
        {
            // Gizmos.color is global state, so it is set before drawing and stays in effect for
            // later gizmo calls.
            Gizmos.color = color;
            // Types not listed here draw nothing.
            switch (type)
            {
                case GizmoType.Cube:
                    Gizmos.DrawCube(center, Vector3.one*size);
                    break;
                case GizmoType.Sphere:
                    // Spheres treat size as a diameter: size 2 gives radius 1, matching a cube of
                    // edge 2.
                    Gizmos.DrawSphere(center, size*0.5f);
                    break;
                case GizmoType.WireCube:
                    Gizmos.DrawWireCube(center, Vector3.one*size);
                    break;
                case GizmoType.WireSphere:
                    Gizmos.DrawWireSphere(center, size*0.5f);
                    break;
            }
        }
    }
}
