/*
 * Holds a label and an integer index for one button.
 */
using UnityEngine;

public class DropDownButton : MonoBehaviour
{
	public UILabel label;
	public int index;
}
