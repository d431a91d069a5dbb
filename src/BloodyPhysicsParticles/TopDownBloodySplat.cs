/*
 * Turns one splat into a stretched axis-aligned quad: UpdateMeshData writes four corners around
 * position, in the same order as the UVs UVForIndex returns.
 */
namespace BloodyPhysicsParticles {

    using GARNOVO.Math;

    using UnityEngine;

    public class TopDownBloodySplat {
        public Vector2 position;
        public float size;
        public float stretchRatio = 0.5f;
        public float stretchMaxRatio = 1f;
        public Vector2 stretch;
        public Color color;

        private Vector3 corner;

        public const int VERTICES_PER_PARTICLE = 4;

        /// <summary>
        /// Indices above 3 fall back to (1,0), the same as index 3.
        /// </summary>
        public static Vector2 UVForIndex(int index) {
            if ( index == 0 ) return Constants.V2_ZERO;
            if ( index == 1 ) return Constants.V2_UP;
            if ( index == 2 ) return Constants.V2_ONE;
            if ( index == 3 ) return Constants.V2_RIGHT;
            return Constants.V2_RIGHT;
        }

        public void UpdateMeshData(Vector3[] vertices, Color[] colors, int index) {
            // The first corner is offset by -(stretch * size * 4 * stretchRatio), and the opposite
            // corner is twice that away. E.g. stretch (1, 1), size 0.1 and ratio 0.5 put the
            // vertices at (-0.2,-0.2), (-0.2,0.2), (0.2,0.2) and (0.2,-0.2) from position, all
            // with z 0.
            corner = stretch * size * -VERTICES_PER_PARTICLE * stretchRatio;
            Vector2 normal;
            normal.x = corner.x * -2;
            normal.y = corner.y * -2;
            corner.x += position.x;
            corner.y += position.y;
            vertices[index] = corner;
            colors[index] = color;
            corner.y += normal.y;
            vertices[++index] = corner;
            colors[index] = color;
            corner.x += normal.x;
            vertices[++index] = corner;
            colors[index] = color;
            corner.y -= normal.y;
            vertices[++index] = corner;
            colors[index] = color;
        }
    }
}
