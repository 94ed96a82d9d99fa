// Implemented by scripts that redraw their text when the player switches language
// (SystemScreen calls it on every MonoBehaviour under the UI roots).
public interface OnLanguageChange
{
	void OnLanguageChange();
}
