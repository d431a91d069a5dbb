namespace GARNOVO
{
    /// <summary>
    /// Sizes for Vectrosity lines.
    /// </summary>
    public static class VectrosityExtensions
    {
        /// <summary>
        /// Line width in screen pixels that shows a texture at its sprite size under an
        /// orthographic camera: (textureHeight / pixelsPerUnit) units at screenHeight / (2 * orthoSize)
        /// pixels per unit.
        /// </summary>
        public static float GetScaleForOrthoView(float screenHeight, float orthoSize, float textureHeight, float pixelsPerUnit)
        {
            return textureHeight / pixelsPerUnit * screenHeight / (2f * orthoSize);
        }
    }
}
