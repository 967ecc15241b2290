/*
 * Splits a palette texture into groups of colorSetColors pixels each at Setup, then hands out a
 * group by index. Setup must run first, because ColorSetToColors reads the array that Setup fills.
 */
using UnityEngine;
using System;

public class LabMonsterColorSetController : MasterBehaviour
{
	[Header("References")]
	public Texture2D colorSetTexture;
	public Color defaultEmptyMixColor;
	public Color defaultLiquidMixColor;
	private ColorSetInfo [] _colorSets;

	[Header("Config")]
	public int colorSetColors = 4;
	public int colorSetRows = 16;
	public int colorSetColumns = 4;
    public int defaultColorSet = 5;

	public override void Setup()
	{
		Color [] allColors = colorSetTexture.GetPixels();

		_colorSets = new ColorSetInfo[colorSetRows*colorSetColumns];
        int columns = colorSetRows;
        for (int i = 0; i < _colorSets.Length; i++)
		{
			_colorSets[i] = new ColorSetInfo();
			_colorSets[i].colors = new Color[colorSetColors];
			// With the defaults (16 rows, so columns is 16, and 4 colors), set 17 gives 272;
			// 272/256 is 1, so its start becomes 272%256 + 1*4 = 20 and it reads pixels 20 to 23.
			int pixelPosition = i*columns;
			int rowOffSet = pixelPosition/(columns*colorSetRows);
			pixelPosition = (pixelPosition%(columns*colorSetRows))+rowOffSet*colorSetColors;

			for (int c = 0; c < colorSetColors; c++)
			{
				_colorSets[i].colors[c] = allColors[pixelPosition+c];
			}
		}
	}

	public ColorSetInfo ColorSetToColors(int colorSet)
	{
        // A negative index falls back to defaultColorSet.
        if (colorSet < 0)
            colorSet = defaultColorSet;
		return _colorSets[colorSet];
	}






	[Serializable]
	public class ColorSetInfo
	{
		public Color [] colors;
	}
}
