/*
 * Option enumerations for the Beautify image effect: outline mode, presets, quality and tone
 * mapping.
 */
namespace BeautifyEffect
{
	public enum BEAUTIFY_OUTLINE_MODE
	{
		Depth = 0,
		Sobel = 1
	}

	public enum BEAUTIFY_PRESET
	{
		Soft = 10,
		Medium = 20,
		Strong = 30,
		Exaggerated = 40,

		Custom = 999
	}

	public enum BEAUTIFY_QUALITY
	{
		BestQuality,
		BestPerformance, 
		Basic
	}

	public enum BEAUTIFY_TMO
	{
		Linear = 0,
		ACES = 10
	}
}
