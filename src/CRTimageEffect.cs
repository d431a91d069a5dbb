/*
 * Applies a CRT-style full-screen shader to the camera image. Awake looks up crtShader by name if
 * it is unassigned, and CheckResources builds the material from it through the post-effect base
 * class. CheckResources runs on enable and again in every OnRenderImage, which either copies the
 * source unchanged or blits it through that material. The inspector settings reach the material
 * only through UpdateValues, which runs on enable or from the context menu, so edits made while
 * running show only after it is called again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

[ExecuteInEditMode]
[RequireComponent (typeof(Camera))]
public class CRTImageEffect : PostEffectsBase
{
	/// <summary>
	/// Keyword names that UpdateValues collects into the material's keyword list; a feature whose
	/// keyword is left out of the list is switched off in the shader.
	/// </summary>
	public static string CRT_PHOSPHOR_ENABLED = "PHOSPHORENABLED_ON";
	public static string CRT_PHOSPHOR_BLOOM_ENABLED = "PHOSPHORBLOOMENABLED_ON";
	public static string CRT_BLEEDING_ENABLED = "BLEEDENABLED_ON";
	public static string CRT_SCANLINES_ENABLED = "SCANLINESENABLED_ON";

	/// <summary>
	/// Property IDs are resolved once with PropertyToID so that each material call passes an int
	/// rather than a string.
	/// </summary>
	public static readonly int CRT_ID_PHOSPHOR_TEXTURE = Shader.PropertyToID("_PhosphorTex");
	public static readonly int CRT_ID_PHOSPHOR_GAIN = Shader.PropertyToID("_PhosphorGain");
	public static readonly int CRT_ID_PHOSPHOR_WEIGHT = Shader.PropertyToID("_PhosphorWeight");
	public static readonly int CRT_ID_PHOSPHOR_BLOOM = Shader.PropertyToID("_Bloom");
	public static readonly int CRT_ID_BLEED_OFFSET = Shader.PropertyToID("_BleedOffset");
	public static readonly int CRT_ID_BLEED_GAIN = Shader.PropertyToID("_BleedGain");
	public static readonly int CRT_ID_SCANLINES_TEXTURE = Shader.PropertyToID("_ScanlinesTex");
	public static readonly int CRT_ID_SCANLINES_WEIGHT = Shader.PropertyToID("_ScanlinesWeight");

	public Shader crtShader;
	private Material crtMaterial;
	/// <summary>
	/// Kept between UpdateValues calls and cleared there, so the list is not reallocated on every
	/// update.
	/// </summary>
	private List<string> shaderKeywords;

	public bool crtEnabled = true;

	[Header("Phosphor settings")]
	public bool phosphorEnabled = true;
	[Range(0.1f, 8f)]
	public float phosphorTextureScale = 1f;
	public float phosphorGain = 0.6f;
	[Range(0.01f, 1f)]
	public float phosphorWeight = 0.75f;

	[Header("Phosphor bloom settings")]
	public bool phosphorBloomEnabled = true;
	public Vector2 phosphorBloomOffset = new Vector2(2f, 1f);
	public float phosphorBloomGain = 2.5f;

	[Header("Bleeding")]
	public bool bleedingEnabled = true;
	public float bleedOffset = 4f;
	public Vector3 bleedGainRGB = new Vector3(0.35f, 0.4f, 0.1f);
	public float bleedGainGlobal = 4f;

	[Header("Scanlines")]
	public bool scanlinesEnabled = true;
	[Range(0.1f, 8f)]
	public float scanlinesTextureScale = 1f;
	[Range(0f, 1f)]
	public float scanlinesWeight = 1f;

	public Texture2D phosphorTexture;
	public Texture2D scanlinesTexture;

	/// <summary>
	/// Scratch vectors reused by UpdateValues; tempV2 is a Vector4, and only its x and y are filled
	/// before it is passed as a texture scale.
	/// </summary>
	protected Vector4 tempV2 = default(Vector2);
	protected Vector4 tempV4 = default(Vector4);

	/// <summary>
	/// Awake runs before OnEnable, so the shader is resolved before OnEnable first builds the
	/// material.
	/// </summary>
	protected void Awake()
	{
		if(crtShader == null)
		{
			crtShader = Shader.Find("Hidden/ImageEffect_CRT");
		}
	}

	void OnEnable()
	{
		CheckResources();
		// Must follow CheckResources, because UpdateValues does nothing until the material exists.
		UpdateValues();
	}

	public override bool CheckResources ()
	{
		// The false argument asks for no depth texture.
		CheckSupport (false);

		crtMaterial = CheckShaderAndCreateMaterial(crtShader, crtMaterial);

		// When the effect is unsupported this is reported and false is returned, which sends
		// OnRenderImage to the plain copy.
		if (!isSupported) {
			ReportAutoDisable ();
		}
		return isSupported;
	}

	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		// The plain copy keeps the camera image on screen when the effect is switched off or the
		// material cannot be made.
		if(crtEnabled == false || CheckResources() == false)
		{
			Graphics.Blit(source, destination);
			return;
		}

		Graphics.Blit(source, destination, crtMaterial);
	}

	[ContextMenu("Update values")]
	public void UpdateValues()
	{
		// Without a material there is nothing to configure, so calling this from the context menu
		// before the component is enabled has no effect.
		if(crtMaterial == null)
		{
			return;
		}

		if(shaderKeywords == null)
		{
			shaderKeywords = new List<string>();
		}
		else
		{
			shaderKeywords.Clear();
		}

		// Bloom sits inside the phosphor branch, so its keyword is added only when phosphor is
		// also enabled.
		if(phosphorEnabled)
		{
			shaderKeywords.Add(CRT_PHOSPHOR_ENABLED);

			crtMaterial.SetTexture(CRT_ID_PHOSPHOR_TEXTURE, phosphorTexture);
			// Both axes get the same scale, so a value of 2 repeats the phosphor texture twice in
			// each direction.
			tempV2.x = phosphorTextureScale;
			tempV2.y = phosphorTextureScale;
			crtMaterial.SetTextureScale(CRT_ID_PHOSPHOR_TEXTURE, tempV2);
			crtMaterial.SetFloat(CRT_ID_PHOSPHOR_GAIN, phosphorGain);
			crtMaterial.SetFloat(CRT_ID_PHOSPHOR_WEIGHT, phosphorWeight);

			if(phosphorBloomEnabled)
			{
				shaderKeywords.Add(CRT_PHOSPHOR_BLOOM_ENABLED);
				// Packed as (offset x, offset y, gain, 0); the defaults give (2, 1, 2.5, 0).
				tempV4.x = phosphorBloomOffset.x;
				tempV4.y = phosphorBloomOffset.y;
				tempV4.z = phosphorBloomGain;
				tempV4.w = 0f;
				crtMaterial.SetVector(CRT_ID_PHOSPHOR_BLOOM, tempV4);
			}
		}

		if(bleedingEnabled)
		{
			shaderKeywords.Add(CRT_BLEEDING_ENABLED);
			crtMaterial.SetFloat(CRT_ID_BLEED_OFFSET, bleedOffset);
			// The per-channel gains go in xyz and the global gain in w; the defaults give (0.35,
			// 0.4, 0.1, 4).
			tempV4.x = bleedGainRGB.x;
			tempV4.y = bleedGainRGB.y;
			tempV4.z = bleedGainRGB.z;
			tempV4.w = bleedGainGlobal;
			crtMaterial.SetVector(CRT_ID_BLEED_GAIN, tempV4);
		}

		if(scanlinesEnabled)
		{
			shaderKeywords.Add(CRT_SCANLINES_ENABLED);
			crtMaterial.SetTexture(CRT_ID_SCANLINES_TEXTURE, scanlinesTexture);
			crtMaterial.SetFloat(CRT_ID_SCANLINES_WEIGHT, scanlinesWeight);
		}

		// Replaces the whole keyword set on the material, so the keyword of any feature that is
		// now disabled is removed.
		crtMaterial.shaderKeywords = shaderKeywords.ToArray();
	}
}
