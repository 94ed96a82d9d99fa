/*
 * Play records the local position, rotation and scale and resets the clock; each frame, Update
 * offsets them by speed times the elapsed seconds.
 */
using UnityEngine;

// Moves, turns and scales its object at a steady rate while playing; Stop puts it back.
public class AnimateTransform : MonoBehaviour
{
	public Vector3 moveSpeed;
	public Vector3 rotationSpeed;
	public Vector3 scaleSpeed;

	private bool _playing;
	private float _time;
	private Vector3 _startPosition;
	private Quaternion _startRotation;
	private Vector3 _startScale;

	public void Play()
	{
		// A second Play while already playing keeps the recorded start and the clock, so the
		// motion carries on.
		if (!_playing)
		{
			_startPosition = transform.localPosition;
			_startRotation = transform.localRotation;
			_startScale = transform.localScale;
			_time = 0f;
		}
		_playing = true;
	}

	public void Stop()
	{
		if (!_playing)
		{
			return;
		}
		_playing = false;
		transform.localPosition = _startPosition;
		transform.localRotation = _startRotation;
		transform.localScale = _startScale;
	}

	void Update()
	{
		if (!_playing)
		{
			return;
		}
		_time += Time.deltaTime;
		transform.localPosition = _startPosition + moveSpeed * _time;
		if (rotationSpeed.x != 0f || rotationSpeed.y != 0f || rotationSpeed.z != 0f)
		{
			// Rotation is set outright from the elapsed angle: a speed of (0,90,0) after 2 s gives
			// 180 degrees about y.
			transform.localRotation = Quaternion.Euler(rotationSpeed * _time);
		}
		transform.localScale = _startScale + scaleSpeed * _time;
	}
}
