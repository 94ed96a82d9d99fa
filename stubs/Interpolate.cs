// Stands in for Interpolate (the Unify community easing script): easing functions of the form f(start, distance, elapsedTime, duration).
using System;

public static class Interpolate
{
	/// <summary>
	/// Only two ease types here; the Unify script's EaseType offers many more, Linear among them.
	/// </summary>
	public enum EaseType { EaseOutCubic, EaseInCirc }
	public delegate float Function(float start, float distance, float elapsedTime, float duration);

	public static Function Ease(EaseType type)
	{
		switch (type)
		{
			case EaseType.EaseOutCubic: return EaseOutCubic;
			default: return EaseInCirc;
		}
	}

	static float Progress(float elapsedTime, float duration) { return elapsedTime > duration ? 1 : elapsedTime / duration; }

	static float EaseOutCubic(float start, float distance, float elapsedTime, float duration)
	{
		float t = Progress(elapsedTime, duration) - 1;
		return distance * (t * t * t + 1) + start;
	}

	static float EaseInCirc(float start, float distance, float elapsedTime, float duration)
	{
		float t = Progress(elapsedTime, duration);
		return -distance * (MathF.Sqrt(1 - t * t) - 1) + start;
	}
}
