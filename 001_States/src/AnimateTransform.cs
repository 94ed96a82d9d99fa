using UnityEngine;

// Moves, turns and scales its object at a steady rate while playing; Stop puts it back.
public class AnimateTransform : MonoBehaviour
{
	public Vector3 moveSpeed;
	public Vector3 rotationSpeed;
	public Vector3 scaleSpeed;

	private bool _playing;
	private Vector3 _startPosition;
	private Quaternion _startRotation;
	private Vector3 _startScale;

	public void Play()
	{
		if (!_playing)
		{
			_startPosition = transform.localPosition;
			_startRotation = transform.localRotation;
			_startScale = transform.localScale;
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
		transform.localPosition += moveSpeed * Time.deltaTime;
		transform.localRotation *= Quaternion.Euler(rotationSpeed * Time.deltaTime);
		transform.localScale += scaleSpeed * Time.deltaTime;
	}
}
