/*
 * Controls the menu camera. Awake records the camera's starting position, orthographic size and z
 * rotation so Reset can restore them, and named transition clips can be played forwards or
 * backwards. Awake must run before Reset or any animation call.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
[RequireComponent(typeof(Animation))]
public class MainMenuCamera : MonoBehaviour
{
	private CameraSettings _defaultCamera;
	
	private Camera _camera;
	private Animation _animation;

	public Transform Transform { get; private set; }

	public void Awake()
	{
		Transform = transform;
		_camera = camera;
		_animation = animation;
		_defaultCamera = new CameraSettings(_camera);
	}

	public void Reset()
	{
		// Only the z rotation is restored; the x and y rotation are set to zero.
		_defaultCamera.SetCamera(ref _camera);
		SetCameraEnabled(true);
	}

	public void LoadLevel(bool reversed = false)
	{
		PlayAnimation("MainMenuCamera-ToLevelLoad", reversed);
	}

	public void Store(bool reversed = false)
	{
		PlayAnimation("MainMenuCamera-ToStore", reversed);
	}

	private void PlayAnimation(string anim, bool reversed)
	{
		SetCameraEnabled(true);
		if (reversed)
		{
			// Reverse playback starts at the clip's end with speed -1, so the clip runs back to
			// its first frame.
			_animation[anim].speed = -1f;
			_animation[anim].time = _animation[anim].length;
		}
		else
		{
			_animation[anim].speed = 1f;
			_animation[anim].time = 0f;
		}

		_animation.Play(anim);
	}

	public void SetCameraEnabled(bool e)
	{
		_camera.enabled = e;
	}

	private struct CameraSettings
	{
		/// <summary>
		/// Stores a snapshot, so later camera moves do not change the saved values.
		/// </summary>
		public CameraSettings(Camera camera)
		{
			Position = camera.transform.position;
			Size = camera.orthographicSize;
			ZRotation = camera.transform.rotation.eulerAngles.z;
		}

		private Vector3 Position { get; set; }
		private float Size { get; set; }
		private float ZRotation { get; set; }

		public void SetCamera(ref Camera camera)
		{
			camera.transform.position = Position;
			camera.transform.rotation = Quaternion.Euler(0, 0, ZRotation);
			camera.orthographicSize = Size;
		}
	}
}
