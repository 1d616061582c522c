/*
 * Jitters an object each frame by a random x and y offset of up to Intensity around the position
 * it had in Start, leaving z unchanged. It listens to the recorder's rewind events and stops
 * shaking while a rewind runs.
 */
using UnityEngine;
using FennoRo.GamePlay;

public class ObjectShaker : MonoBehaviour
{
	public float Intensity;

	private Transform _transform;
	private Vector3 _originalPosition;
	private bool _isRewinding;

	public void Start()
	{
		GameManager.Instance.LevelManager.PlayerDataRecorder.RewindStarted += RewindStarted;
		GameManager.Instance.LevelManager.PlayerDataRecorder.RewindEnded += RewindEnded;

		_transform = transform;
		_originalPosition = _transform.position;
	}

	public void Update()
	{
		if(_isRewinding)
		{
			return;
		}

		// Returning to the original position first keeps the random offsets from adding up over
		// frames.
		_transform.position = _originalPosition;
		const float centerOffset = 0;
		Vector3 offsetValue = new Vector3(Random.Range(-Intensity, Intensity), Random.Range(-Intensity, Intensity), centerOffset);
		_transform.position += offsetValue;
	}

	private void RewindStarted(RecordData data, RewindEventArgs args)
	{
		_isRewinding = true;
	}

	private void RewindEnded(RecordData data, RewindEventArgs args)
	{
		_isRewinding = false;
	}
}
