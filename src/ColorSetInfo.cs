/*
 * Cuts a palette texture into colour sets. Each set is one row of colorSetWidth pixels, taken row
 * by row within columns of colorSetHeight sets. Setup must run before colorSets is read, and it
 * needs a readable texture.
 */
using System;
using UnityEngine;

[Serializable]
public class ColorSetInfo
{
    [Serializable]
    public class ColorSet
    {
        public Color[] colors;
    }

    public ColorSet[] colorSets;
    public Texture2D colorSetTexture;

    public void Setup(int colorSetWidth = 9, int colorSetHeight = 16, int columns = 1)
    {
        Color[] pixels = colorSetTexture.GetPixels();
        colorSets = new ColorSet[colorSetHeight * columns];
        for (int i = 0; i < colorSets.Length; i++)
        {
            int column = i / colorSetHeight;
            int row = i % colorSetHeight;
            Color[] setColors = new Color[colorSetWidth];
            for (int j = 0; j < setColors.Length; j++)
            {
                // Example with width 9, height 16 and a texture 18 pixels wide: i = 17 falls in
                // column 1, row 1, so it reads pixels 9 + 18 = 27..35. Row 0 is the bottom row,
                // because GetPixels starts at the bottom left.
                setColors[j] = pixels[column * colorSetWidth + row * colorSetTexture.width + j];
            }
            colorSets[i] = new ColorSet
            {
                colors = setColors
            };
        }
    }
}
