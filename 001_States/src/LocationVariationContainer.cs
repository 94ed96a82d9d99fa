/*
 * Activates at most one child at random, hiding the others.
 */
using UnityEngine;

public class LocationVariationContainer : MonoBehaviour {

	public void ShowRandomVariation(bool allowVariations)
	{
		if (this.transform.childCount > 0)
		{
			int index = -1;

			// Half the time, or whenever variations are off, the index stays -1 and every child is
			// hidden.
			if(allowVariations == true && Random.value <= 0.5f)
			{
				index = Random.Range(0, this.transform.childCount);
			}

			for (int i = 0; i < this.transform.childCount; i++)
			{
				this.transform.GetChild(i).gameObject.SetActive(i == index);
			}
		}
    }
}
