/*
 * Switches NGUI sprites between their atlas and a grayscale copy of it. Each copy is created once
 * and cached in two dictionaries, so either atlas maps to the other.
 */
using System.Collections.Generic;
using UnityEngine;

public static class SpriteGrayscaler
{
	private const string grayscaleShaderName = "Unlit/Premultiplied Colored Cull Back Grayscale";

    private static Dictionary<UIAtlas, UIAtlas>	grayToOrig = new Dictionary<UIAtlas, UIAtlas>();
	private static Dictionary<UIAtlas, UIAtlas>	origToGray = new Dictionary<UIAtlas, UIAtlas>();

	public static void MakeGray(UISprite sprite)
	{
        UIAtlas origAtlas = sprite.atlas;

        // A cached gray copy is reused. A sprite already on a gray atlas is left as it is.
        if (origToGray.ContainsKey(origAtlas))
        {
            sprite.atlas = origToGray[origAtlas];
            sprite.CreatePanel();
        } 
        else if (grayToOrig.ContainsKey(origAtlas))
        {
			// already is gray (woops)
			// do nothing.
        }
        else
        {
            // The copy gets its own material so the grayscale shader leaves the original atlas
            // unchanged.
            UIAtlas grayAtlas = GameObject.Instantiate( origAtlas ) as UIAtlas;
            grayAtlas.spriteMaterial = new Material(grayAtlas.spriteMaterial);
            grayAtlas.spriteMaterial.shader = Shader.Find(grayscaleShaderName);
			sprite.atlas = grayAtlas;
			sprite.CreatePanel();
			
			origToGray.Add(origAtlas, grayAtlas);
			grayToOrig.Add(grayAtlas, origAtlas);
        }
	}

	public static void Restore(UISprite sprite)
	{
		// A sprite whose atlas has no gray copy is left alone.
		if (grayToOrig.ContainsKey(sprite.atlas))
		{
			sprite.atlas = grayToOrig[sprite.atlas];
			sprite.CreatePanel();
		}
	}

	public static void SetGrayState(UISprite sprite, bool makeGray, bool includeChildren = false)
	{
		List<UISprite>	spriteList = new List<UISprite> { sprite };

		// GetComponentsInChildren includes the sprite itself, so it is processed twice. The second
		// MakeGray or Restore on it does nothing.
		if (includeChildren)
			spriteList.AddRange( sprite.GetComponentsInChildren<UISprite>(true) );

		foreach(UISprite spr in spriteList)
		{
			if (makeGray)
				MakeGray(spr);
			else
				Restore(spr);
		}
	}
}
