using System;
using System.Collections.Generic;

namespace Mk.Common {
    /** A polyline through grid points, walked by distance from its first point. */
    public class MkMovePathLinear {
        private readonly List<MkVector2> points = new List<MkVector2>();
        private readonly List<float> distances = new List<float>();

        /** Replaces the path with the line through the given points. */
        public void Create(params MkVector2[] newPoints) {
            points.Clear();
            distances.Clear();
            float distance = 0;
            for (int i = 0; i < newPoints.Length; i++) {
                if (i > 0) {
                    distance += (newPoints[i] - newPoints[i - 1]).magnitude;
                }
                points.Add(newPoints[i]);
                distances.Add(distance);
            }
        }

        public float EndDistance { get { return distances.Count > 0 ? distances[distances.Count - 1] : 0; } }

        public IList<MkVector2> Points { get { return points.AsReadOnly(); } }

        /** The point at a distance along the path (clamped to its ends), facing along its segment. */
        public MkAStarUnitPosition ComputePosition(float distance) {
            int i = 1;
            while (i < points.Count - 1 && distances[i] < distance) {
                i++;
            }
            if (points.Count < 2) {
                return new MkAStarUnitPosition(points.Count > 0 ? points[0] : MkVector2.zero, new MkVector2(1, 0));
            }
            MkVector2 segment = points[i] - points[i - 1];
            float length = distances[i] - distances[i - 1];
            float w = length > 0 ? Math.Min(Math.Max((distance - distances[i - 1]) / length, 0), 1) : 1;
            return new MkAStarUnitPosition(points[i - 1] + w * segment, length > 0 ? segment.normalized : new MkVector2(1, 0));
        }
    }
}
