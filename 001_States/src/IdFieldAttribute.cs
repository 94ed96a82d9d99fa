/*
 * Property attribute with flags for the buttons an ID field shows; the bool constructor switches
 * from copy and generate to paste and clear.
 */
using UnityEngine;

public class IdFieldAttribute : PropertyAttribute {

	public bool showPaste;
	public bool showClear;
	public bool showCopy = true;
	public bool showGenerate = true;

	public IdFieldAttribute() {
	}

	public IdFieldAttribute( bool paste ) {
		showPaste = true;
		showClear = true;
		showCopy = false;
		showGenerate = false;
	}
}
