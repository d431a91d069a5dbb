/*
 * Hoistway cell that, after the base setup, writes a label built from labelFormat into every floor
 * label, where {0} becomes the floor number and {1} a letter from the cell index, so cell 1 gives
 * A and cell 3 gives C.
 */
using UnityEngine;
using GARNOVO;
using TMPro;

public class BuildingCellHoistway : BuildingCell
{
	[SerializeField]
	protected TextMeshProUGUI[] floorLabels = new TextMeshProUGUI[0];
	public string labelFormat = "F[0]";

	public override void ConfigureCell(int floor_, int cell_, float propsRatio_)
	{
		base.ConfigureCell(floor_, cell_, propsRatio_);
		if(floorLabels.Length == 0) return;

		string labelText = labelFormat;
		labelText = labelText.Replace("{0}", floor.ToString());
		labelText = labelText.Replace("{1}", ((char)('A'+cell-1)).ToString());

		for(int i = 0; i < floorLabels.Length; ++i)
		{
			TextMeshProUGUI label = floorLabels[i];
			label.text = labelText;
		}
	}
}
