/*
 * Extends a city cell with eight border pieces around it. After the base setup it computes the
 * same area-based shader float as the base class. It then checks the eight neighbours through the
 * decorator: borders that face an OpenArea neighbour are destroyed, and the rest receive the
 * property block.
 */
using UnityEngine;

public class TopDownBorderedCell : TopDownCell
{
    [Tooltip("8 borders must be set starting at bottom-left corner, iterating from left to right, bottom to top, row by row")]
    public GameObject[] borderObjects = new GameObject[8];

    public override TopDownCell ConfigureCell(int x_, int y_, int areaID, int maxAreaID, CityDecorator decorator)
    {
        base.ConfigureCell(x_, y_, areaID, maxAreaID, decorator);

		MaterialPropertyBlock block = new MaterialPropertyBlock();
		if (groundSpriteRenderer != null)
		{
			groundSpriteRenderer.GetPropertyBlock(block);
		}

		if (ShitFactorID == -1)
		{
			ShitFactorID = Shader.PropertyToID("_ShitFactor");
		}

		// Example: areaID 0 with maxAreaID 4 gives 1 - 1/4 = 0.75.
		block.SetFloat(ShitFactorID, (1.0f - (float)(areaID + 1) / (float)maxAreaID));

		ConfigureBorders(x_, y_, decorator, block);

		return this;
    }

	protected void ConfigureBorders(int x, int y, CityDecorator decorator, MaterialPropertyBlock block)
	{	
		int currentIndex = 0;
		// Row from row below to top row
		for (int j = -1; j < 2; j++)
		{
			// Column from left to right for each row
			for (int i = -1; i < 2; i++)
			{
				// Skip the center, as it's the cell we are evaluating
				if (i == 0 && j == 0)
				{
					continue;
				}

				// The neighbour order matches borderObjects: j=-1, i=-1 is index 0 and j=1, i=1 is
				// index 7.
				if (decorator.NodeTypeAt(x + i, y + j) == CellType.OpenArea)
				{
					DestroyImmediate(borderObjects[currentIndex]);
				}
				else
				{
					Renderer renderer = borderObjects[currentIndex].GetComponent<Renderer>();
					if (renderer)
					{
						renderer.SetPropertyBlock(block);
					}
				}

				currentIndex++;
			}
		}
	}
}
