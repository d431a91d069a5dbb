/*
 * Base particle record with position, size, color and a falling offset. UpdateMeshData writes it
 * as eight vertices forming two stacked quads, and UVForIndex gives the matching texture
 * coordinate for each of the eight indices.
 */
using UnityEngine;
using GARNOVO.Math;

namespace BloodyPhysicsParticles
{
    
    public class BloodySplat
    {
        /// <summary>
        /// Matches the eight vertex and color entries that UpdateMeshData writes per splat.
        /// </summary>
        public const int VERTICES_PER_PARTICLE = 8;

        public float maxDistance = 1.0f;

        public Vector2 position;
        public float size;
        public float distanceFalling;
        public float fallingVelocity;
        public Color color;
        /// <summary>
        /// Scratch vertex; only x and y are ever assigned, so z stays 0.
        /// </summary>
        private Vector3 corner;

        /// <summary>
        /// Indices 0–3 are the upper half (left-middle, left-top, right-top, right-middle) and 4–7
        /// the lower half (left-bottom, left-middle, right-middle, right-bottom). The texture's
        /// lower half therefore maps onto the falling quad. Index 7 and any index above it get
        /// V2_RIGHT.
        /// </summary>
        public static Vector2 UVForIndex(int index)
        {
            if(index == 0 || index == 5)
            {
                return Constants.V2_CENTER_LEFT;
            }
            if(index == 1)
            {
                return Constants.V2_UP;
            }
            if(index == 2)
            {
                return Constants.V2_ONE;
            }
            if(index == 3 || index == 6)
            {
                return Constants.V2_CENTER_RIGHT;
            }
            if(index == 4)
            {
                return Constants.V2_ZERO;
            }
            return Constants.V2_RIGHT;
        }

        /// <summary>
        /// Builds a square of side 8*size split at position.y. The upper quad spans from position.y
        /// to position.y + 4*size, and the lower one from position.y − 4*size + distanceFalling up
        /// to position.y. Example: size 0.25 with distanceFalling −1 stretches the lower quad's
        /// bottom from y−1 down to y−2.
        /// </summary>
        public void UpdateMeshData(Vector3[] vertices, Color[] colors, int index)
        {
            float invScaledSize = size * -4.0f;
            corner.x = this.position.x + invScaledSize;
            corner.y = this.position.y + invScaledSize;

            float scaledSize = size * 8.0f;
            float scaledSizeHalf = size * 4.0f;

            float yFallingSourced = corner.y + distanceFalling;
            float corenerX = corner.x;
            float cornerRightX = corner.x + scaledSize;
            corner.y += scaledSizeHalf;

            vertices[index] = corner;
            colors[index] = color;
            corner.y += scaledSizeHalf;
            vertices[++index] = corner;
            colors[index] = color;
            corner.x = cornerRightX;
            vertices[++index] = corner;
            colors[index] = color;
            corner.y -= scaledSizeHalf;
            vertices[++index] = corner;
            colors[index] = color;
            corner.x = corenerX;
            corner.y = yFallingSourced;
            vertices[++index] = corner;
            colors[index] = color;
            // Returns to middle height: yFallingSourced + half − distanceFalling equals the
            // unshifted bottom plus half.
            corner.y += scaledSizeHalf - distanceFalling;
            vertices[++index] = corner;
            colors[index] = color;
            corner.x = cornerRightX;
            vertices[++index] = corner;
            colors[index] = color;
            corner.y = yFallingSourced;
            vertices[++index] = corner;
            colors[index] = color;
        }
    }

}
