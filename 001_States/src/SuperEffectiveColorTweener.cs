using UnityEngine;

// Once enabled, cycles its label through the colours of the rainbow, for super effective hits.
public class SuperEffectiveColorTweener : MonoBehaviour
{
	public float cycleTime = 0.5f;

	private static readonly Color[] Colors = { Color.red, Color.yellow, Color.green, Color.cyan, Color.blue, Color.magenta };

	private UILabel _label;
	private float _time;

	void OnEnable()
	{
		_label = GetComponent<UILabel>();
		_time = 0f;
	}

	void Update()
	{
		if (_label == null)
		{
			return;
		}
		_time += Time.deltaTime;
		float t = Mathf.Repeat(_time / cycleTime, 1f) * Colors.Length;
		int i = (int)t;
		Color c = Color.Lerp(Colors[i % Colors.Length], Colors[(i + 1) % Colors.Length], t - i);
		c.a = _label.color.a;
		_label.color = c;
	}
}
