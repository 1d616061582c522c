/*
 * At Awake, points each reference atlas and font at either its retina or its normal variant.
 * Retina is chosen when the screen height is at least ScreenHeightTreshold.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIRetinaSupport : MonoBehaviour
{
	public List<AtlasSet> AtlasSets;
	public List<FontSet> FontSets;
	/// <summary>
	/// For example, a screen height of 1536 selects retina, and 1535 selects normal.
	/// </summary>
	public int ScreenHeightTreshold = 1536;
	
	#region methods
	
	private void Awake()
	{
		if (Screen.height >= ScreenHeightTreshold)
		{
			Debug.Log("Screen height is above retina treshold, setting HD atlases and fonts.");
			SetRetinaAtlasesAndFonts();
		}
		else
		{
			SetNormalAtlasesAndFonts();
		}
	}
	
	private void SetRetinaAtlasesAndFonts()
	{
		foreach (AtlasSet atlasSet in AtlasSets)
		{
			if (atlasSet.Reference == null || atlasSet.Retina == null)
			{
				Debug.LogError("Invalid atlas set specified.");
				// The return leaves the whole method, so the remaining atlas sets and all font
				// sets stay unchanged.
				return;
			}
			
			atlasSet.Reference.replacement = atlasSet.Retina;
		}
		foreach (FontSet fontSet in FontSets)
		{
			if (fontSet.Reference == null || fontSet.Retina == null)
			{
				Debug.LogError("Invalid font set specified.");
				return;
			}
			
			fontSet.Reference.replacement = fontSet.Retina;
		}
	}
	
	private void SetNormalAtlasesAndFonts()
	{
		foreach (AtlasSet atlasSet in AtlasSets)
		{
			if (atlasSet.Reference == null || atlasSet.Normal == null)
			{
				Debug.LogError("Invalid atlas set specified.");
				return;
			}
			
			atlasSet.Reference.replacement = atlasSet.Normal;
		}
		foreach (FontSet fontSet in FontSets)
		{
			if (fontSet.Reference == null || fontSet.Normal == null)
			{
				Debug.LogError("Invalid font set specified.");
				return;
			}
			
			fontSet.Reference.replacement = fontSet.Normal;
		}
	}
	#endregion
	
	#region Classes
	[System.Serializable]
	public class AtlasSet
	{
		/// <summary>
		/// Reference is the asset the widgets use. Only its replacement is redirected, so the
		/// widgets themselves need no changes.
		/// </summary>
		public UIAtlas Reference;
		public UIAtlas Normal;
		public UIAtlas Retina;
	}
	[System.Serializable]
	public class FontSet
	{
		public UIFont Reference;
		public UIFont Normal;
		public UIFont Retina;
	}
	#endregion
}
