/*
 * Drives the pose from device tilt and a vertical touch drag. Each Update maps the accelerometer's
 * y axis, scaled by the sensitivity setting, to a rotation in -1..1. It then follows one tracked
 * finger, whose vertical offset from a start point gives the brake in -1..1. With no tracked
 * finger the brake eases back to zero, unless FreezeController is set. In that case the next touch
 * places its start point so the held brake value carries on smoothly.
 */
using UnityEngine;

namespace FennoRo.GamePlay
{
	public class GyroController : ControllerSystem
	{
		/// <summary>
		/// Pixel span of a full brake drag; the constructor also uses it as the rotation
		/// multiplier.
		/// </summary>
		private const float TouchDistance = 25f;
		private const float RotationInputMin = 0f;
		/// <summary>
		/// Tilt range that maps to full rotation; after scaling, a tilt of 0.175 gives 0.5, and
		/// 0.35 or more gives 1.
		/// </summary>
		private const float RotationInputMax = 0.35f;

		private readonly Gyroscope _gyroscope;
		private          float     _yStartingPosition;
		/// <summary>
		/// -1 means no finger is tracked; any other value is the fingerId that controls the brake.
		/// </summary>
		private          int       _fingerTrackId = -1;

		public GyroController()
		{
			RotationMultiplyer = TouchDistance;
			BrakeMultiplyer    = 200f;

			_gyroscope               = Input.gyro;
			// Turns off sensor compensation, so acceleration stays in device axes and is not
			// remapped for screen orientation; the LandscapeRight sign flip below handles that
			// case.
			Input.compensateSensors = false;
		}

		public override void Dispose()
		{
		}

		public void Start()
		{
			// We need to call this every frame as the Mono backend updates the "enabled" flag of the Gyro via the Input class.
			_gyroscope.enabled = true;
		}

		public override void Update()
		{
            // Set again every frame for the reason given in Start.
            _gyroscope.enabled = true;
			
			if (!Enabled)
				return;

			var acceleration = Input.acceleration.y;
			if (Screen.orientation == ScreenOrientation.LandscapeRight)
				acceleration *= -1f;

			// Sensitivity 0..1 scales the tilt by 1..2; for example, 0.5 multiplies it by 1.5.
			acceleration = Mathf.Lerp(1f, 2f, GameManager.Instance.Settings.AccelerometerSensitivity) * acceleration;

			if (acceleration > 0)
			{
				acceleration = Mathf.InverseLerp(RotationInputMin, RotationInputMax, acceleration);
			}
			else
			{
				// Mirror of the positive branch; InverseLerp clamps, so -0.5 becomes -1.
				acceleration = -Mathf.InverseLerp(-RotationInputMin, -RotationInputMax, acceleration);
			}

			PoseInfo = new Vector2(acceleration, PoseInfo.y);

			foreach (var touch in Input.touches)
			{
				// Only a touch that begins while no finger is tracked becomes the tracked one; the
				// other touches are ignored.
				if (_fingerTrackId == -1 && touch.phase == TouchPhase.Began)
				{
                    // Offsets the start point so the first drag update reproduces the held value;
                    // with y = -0.4 the start point sits 10 pixels above the touch, and
                    // UpdateYTouchControl then gives -(10/25) = -0.4.
                    if (FreezeController)
                    {
                        if (PoseInfo.y < 0f)
                        {
                            _yStartingPosition = touch.position.y + Mathf.Lerp(0f, TouchDistance, Mathf.Abs(PoseInfo.y));
                        }
                        else
                        {
                            _yStartingPosition = touch.position.y - Mathf.Lerp(0f, TouchDistance, Mathf.Abs(PoseInfo.y));
                        }
                       
                        FreezeController = false;
                    }
                    else
                    {
                        _yStartingPosition = touch.position.y;
                    }
					_fingerTrackId = touch.fingerId;
					// Returning skips the release easing below, so the brake holds while a finger
					// is tracked.
					return;
				}
				else if (touch.fingerId == _fingerTrackId)
				{
					if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
					{
						_fingerTrackId = -1;
					}
					else
					{
						UpdateYTouchControl(touch.position);
					}

					return;
				}
			}

            // A frozen controller keeps its brake value until the next touch resumes it.
            if (FreezeController)
                return;

			if (PoseInfo.y > 0f)
			{
				var middle = (PoseInfo.y - ReleaseEaseSpeed * Time.deltaTime);
				if (middle < 0f)
					middle = 0f;

				PoseInfo = new Vector2(PoseInfo.x, middle);
			}
			else if (PoseInfo.y < 0f)
			{
				var middle = (PoseInfo.y + ReleaseEaseSpeed * Time.deltaTime);
				if (middle > 0f)
					middle = 0f;

				PoseInfo = new Vector2(PoseInfo.x, middle);
			}
		}

		/// <summary>
		/// Maps the vertical distance from _yStartingPosition to a brake value in -1..1, clamped at
		/// TouchDistance.
		/// </summary>
		public void UpdateYTouchControl(Vector2 touchPosition)
		{
			float middle = 0f;

			if (touchPosition.y > _yStartingPosition)
			{
				// Dragging past the range pulls the start point along, so reversing direction
				// responds at once; with start 100 and touch at 140, the start becomes 115 and the
				// value is 1.
				if (_yStartingPosition + TouchDistance < touchPosition.y)
					_yStartingPosition = touchPosition.y - TouchDistance;

				middle = Mathf.InverseLerp(_yStartingPosition, _yStartingPosition + TouchDistance, touchPosition.y);
			}
			else if (touchPosition.y < _yStartingPosition)
			{
                // Same dragging of the start point for downward motion past the range.
                if(_yStartingPosition - TouchDistance > touchPosition.y)
                    _yStartingPosition = touchPosition.y + TouchDistance;

				middle = -Mathf.InverseLerp(_yStartingPosition, _yStartingPosition - TouchDistance, touchPosition.y);
			}

			PoseInfo = new Vector2(PoseInfo.x, middle);
		}
	}
}
