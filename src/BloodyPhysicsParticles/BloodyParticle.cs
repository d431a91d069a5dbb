/*
 * Extends BloodySplat with the lifetime, velocity and stickiness state that BloodyParticleSystem
 * simulates each frame, and writes each particle into the shared mesh arrays as a single
 * four-vertex quad.
 */
using GARNOVO.Math;
using UnityEngine;

namespace BloodyPhysicsParticles
{

    public class BloodyParticle : BloodySplat
    {
        public float deathTime;
        public float birthTime;
        /// <summary>
        /// Reciprocal of the lifetime, or 1 when the lifetime is 0 or less, so (now − birthTime) ×
        /// invLifeSpan runs from 0 at birth to 1 at death.
        /// </summary>
        public float invLifeSpan;
        public float initialSize;
        public Vector2 velocity;
        public float forceScale;
        public int nextFrameToUpdate;
        public Vector2 lastPositionUpdated;

        public void UpdateMeshData(Vector3[] vertices, Color[] colors, int index)
        {
            UpdateMeshData(vertices, colors, index, index + 1, index + 2, index + 3);
        }

        /// <summary>
        /// Builds a square with side 8*size. The start corner is V3_ONE scaled by −4*size and
        /// shifted by position in x and y, and the walk then goes up, right and down, matching the
        /// UV order set in BuildMesh. Example: size 0.5 gives a side of 4.
        /// </summary>
        public void UpdateMeshData(Vector3[] vertices, Color[] colors, int index0, int index1, int index2, int index3)
        {
            Vector3 corner = Constants.V3_ONE * size * -4.0f;
            corner.x += this.position.x;
            corner.y += this.position.y;

            float scaledSize = size * 8.0f;

            vertices[index0] = corner;
            corner.y += scaledSize;
            vertices[index1] = corner;
            corner.x += scaledSize;
            vertices[index2] = corner;
            corner.y -= scaledSize;
            vertices[index3] = corner;

            colors[index0] = color;
            colors[index1] = color;
            colors[index2] = color;
            colors[index3] = color;
        }
    }

}
