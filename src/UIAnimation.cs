/*
 * Plays one clip on the required Animation component, optionally after a delay, and raises
 * OnAnimationFinished afterwards. When IgnoreTimescale is set, both the delay and the playback run
 * on real time. In that mode the clip is stepped by hand each frame at the accumulated real time,
 * so it keeps moving when Time.timeScale is zero. If the GameObject is inactive when playback
 * would begin, nothing plays.
 */
using System.Collections;
using RalviTra.Library.Extensions;

using UnityEngine;

[RequireComponent(typeof(Animation))]
public class UIAnimation : MonoBehaviour
{
	#region delegates
	
	public delegate void AnimationFinishedHandler (UIAnimation anim);
	
	#endregion
	
	#region events
	
	public event AnimationFinishedHandler OnAnimationFinished;
	
	#endregion
	
	#region variables
	
	public AnimationClip Clip;
	public string Name;
	public bool UsedAsViewTransition;
	public bool IgnoreTimescale;
	/// <summary>
	/// The parameterless Play uses this delay. It is hidden from the inspector, so code sets it.
	/// </summary>
	[HideInInspector] public float Delay;
	[HideInInspector] public int Group;
	
	private Animation _animationComponent;
	
	#endregion
	
	#region methods

	public void Awake ()
	{
		_animationComponent = animation;
		if (string.IsNullOrEmpty(Name))
		{
			Debug.LogError("Error: UIAnimations must have a unique non-empty name in the context of their parent view.", gameObject);
		}
	}
	
	public void Play ()
	{
		// A Delay of zero or less plays immediately, without starting a coroutine.
		if (Delay > 0f)
		{
			StartCoroutine(PlayAnimationWithDelay(Delay));
		}
		else 
		{
			PlayAnimation();
		}
	}
	
	public void Play (float delay)
	{
		StartCoroutine(PlayAnimationWithDelay(delay));
	}
	
	public void Stop ()
	{
		if (_animationComponent.IsPlaying(Clip.name))
		{
			_animationComponent.Stop(Clip.name);
		}
	}
	
	private void PlayAnimation ()
	{
		if (!gameObject.activeSelf)
		{
			// Returning here also means OnAnimationFinished is never raised for this call.
			return;
		}
		if (IgnoreTimescale)
		{
			StartCoroutine(PlayAnimationIgnoringTimescale());
		}
		else
		{
			_animationComponent.Play(Clip.name);
			// The finish event is timed from Clip.length in scaled time and is not read from the
			// Animation state.
			StartCoroutine(RaiseAnimationFinishedEventWithDelay(Clip.length));
		}
	}
	
	private IEnumerator PlayAnimationWithDelay (float delay)
	{
		if (IgnoreTimescale)
		{
			yield return StartCoroutine(YieldExtensions.WaitForRealSeconds(delay));
		}
		else
		{
			yield return new WaitForSeconds(delay);
		}
		PlayAnimation();
	}
	
	private IEnumerator RaiseAnimationFinishedEventWithDelay (float delay)
	{
		if (IgnoreTimescale)
		{
			yield return StartCoroutine(YieldExtensions.WaitForRealSeconds(delay));
		}
		else
		{
			yield return new WaitForSeconds(delay);
		}
		if (OnAnimationFinished != null)
		{
			OnAnimationFinished(this);
		}
	}
	
	private IEnumerator PlayAnimationIgnoringTimescale ()
	{
		AnimationState animState = _animationComponent[Clip.name];

		_animationComponent.Play(Clip.name);

		float previousTime = Time.realtimeSinceStartup;
		float time = 0.0f;
		
		// Time accumulates real-time deltas until it passes the clip length. For example, a 0.5 s
		// clip at 60 fps runs about 31 frames, with the last sample slightly beyond 0.5.
		while (time <= Clip.length)
		{
			// update animation at realtime
			float currentTime = Time.realtimeSinceStartup;
			time += currentTime - previousTime;
			animState.time = time;
			_animationComponent.Sample();
			
			previousTime = currentTime;
			
			// Widgets under this object are marked changed each frame so NGUI rebuilds them with
			// the values the sample just applied.
			var widgets = GetComponentsInChildren<UIWidget>();
			foreach (var widget in widgets)
			{
				widget.MarkAsChanged();
			}
			
			yield return new WaitForEndOfFrame();
		}
		
		if (OnAnimationFinished != null)
		{
			OnAnimationFinished(this);
		}
	}
	
	#endregion
}
