/*
 * Places condition icons in one row going left from the background's bottom-right world corner.
 * Each icon is width+1 apart, shifted 1 right and 1 down.
 */
using UnityEngine;

internal class MonsterHUD : CharacterHUD
{
	protected override void PositionConditionGraphics()
	{
		Vector3 labelCorner = background.worldCorners[3];
		int i = 0;

		foreach(var kvp in _condDict)
		{
			UISprite condSprite = kvp.Value;

			condSprite.transform.position = labelCorner;
			condSprite.transform.localPosition += new Vector3((-i * (condSprite.width + 1)) + 1, -1);

			++i;
		}
	}
}
