using UnityEngine;

public class FloatingAnimation : MonoBehaviour
{
	private Vector3 _startPosition = Vector3.zero;
	private Vector3 _offsetPosition = Vector3.zero;
	public Vector3 MaxFloatPositionOffset;

	public float Smooth = 5;

	public bool IsUsingRotation = false;
	public Vector3 RotationValues;

	private Transform _transform;
	
	private bool _isReversed;
	private float _elapsedAnimationTime;

	public void Start()
	{
		_transform = transform;

		//Calculate what the maximum and start positions are
		_startPosition = _transform.position;
		// Fixed from the position at start, so the animation ignores later moves of the object.
		_offsetPosition = _startPosition + MaxFloatPositionOffset;

		//Randomize the animation state which first elapsed timespan, so it doesn't start at the same time
		_elapsedAnimationTime += Random.Range(0.0f, 1.0f);
	}

	// Update is called once per frame
	public void Update()
	{
		MoveObjectBackAndForth(_startPosition, _offsetPosition, Smooth);
		RotateObject();
	}
		
	/// <summary>
	/// This method makes an object in referrence to it's original (frame) position and moves it to and from this point.
	/// </summary>
	/// <param name='startPos'>
	/// the start position of the object NOT the original position.
	/// </param>
	/// <param name='endPos'>
	/// The end position of the object.
	/// </param>
	/// <param name='timeSmooth'>
	/// The time until the object is at the point you chose.
	/// </param>
	private void MoveObjectBackAndForth(Vector3 startPos, Vector3 endPos, float timeSmooth)
	{
		//Check if the animation has to be reversed
		if(_isReversed)
		{
			Vector3 temp = startPos;
			startPos = endPos;
			endPos = temp;
		}

		// Smooth is the number of seconds per leg. For example, Smooth 5 gives 0.2 of progress per
		// second and a full round trip of 10 seconds. A Smooth of zero divides by zero here.
		float timeScaled = 1.0f / timeSmooth;

		//Using an elapsed timespan to time the animation step
		if(_elapsedAnimationTime < 1)
		{
			_elapsedAnimationTime += Time.deltaTime * timeScaled;
			_transform.position = Vector3.Lerp(startPos, endPos, _elapsedAnimationTime);
		}
		else
		{
			//Reset the elapsed timespan
			_elapsedAnimationTime = 0.0f;

			//Reverse the animation for next round
			_isReversed = !_isReversed;
		}
	}

	private void RotateObject()
	{
		if(!IsUsingRotation)
		{
			return;
		}

		// Rotates by RotationValues every frame, so the rotation speed depends on the frame rate.
		_transform.Rotate(RotationValues);
	}
}
