/*
 * Shows a short rating text after each snowboard landing and clears it after
 * MaximumLandingScoreLabelTime seconds. The view subscribes to the static LandingEvent in Start
 * and unsubscribes in OnDestroy. The event handler maps the landing score to a localized text. The
 * string overload writes that text in upper case and raises or lowers the visibility flag. Update
 * then counts time while the flag is set.
 */
using UnityEngine;
using FennoRo.GamePlay;

public class LandingInfoView : NGUIView
{
	public UILabel LandingInfoLabel;
	/// <summary>
	/// Measured in seconds of Time.deltaTime. The label stays up for about this long after a
	/// landing is shown.
	/// </summary>
	public readonly float MaximumLandingScoreLabelTime = 1f;

	private float _landingScoreLabelTimer;
	private bool _isLandingScoreLabelVisible;

	public override void Awake()
	{
		base.Awake();

		if(this.LandingInfoLabel == null)
		{
			Debug.LogError("Error in LandingInfoView: LandingInfoLabel not set in the inspector.", this.gameObject);
			return;
		}
	}

	public override void Start()
	{
		base.Start();
		YetiSnowboard.LandingEvent += this.ShowLandingFeedback;
	}

	public override void Update()
	{
		base.Update();

		if(this._isLandingScoreLabelVisible)
		{
			// The timer does not restart when new text arrives, so text shown partway through a
			// countdown is cleared when the running total reaches the limit.
			this._landingScoreLabelTimer += Time.deltaTime;
			if(this._landingScoreLabelTimer >= this.MaximumLandingScoreLabelTime)
			{
				this._landingScoreLabelTimer = 0f;
				// Passing an empty string clears the label and drops the visibility flag, the same
				// path that ends any shown text.
				this.ShowLandingFeedback(string.Empty);
				this._isLandingScoreLabelVisible = false;
			}
		}
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		YetiSnowboard.LandingEvent -= this.ShowLandingFeedback;
	}

	private void ShowLandingFeedback(string text)
	{
		this.LandingInfoLabel.text = text.ToUpper();

		if(string.IsNullOrEmpty(text))
		{
			this._isLandingScoreLabelVisible = false;
		}
		else
		{
			this._isLandingScoreLabelVisible = true;
		}
	}

	/// <summary>
	/// Lower scores rate better, and a score of 0.5 or less shows nothing. For example, 2.4 fails
	/// the 2.1 test and passes the 2.7 test, so it shows "landing_good". A score of 3.5 or more
	/// shows "landing_bad".
	/// </summary>
	private void ShowLandingFeedback(YetiSnowboard source, LandingEventArgs args)
	{
		float landingScore = args.LandingScore;
		if(landingScore > 0.5f)
		{
			// Perfect
			if(landingScore < 2.1f)
			{
				this.ShowLandingFeedback(RalviTra.Library.Localization.Localization.Instance.GetLocalizedString("landing_perfect"));
			}
			else if(landingScore < 2.7f)
			{
				this.ShowLandingFeedback(RalviTra.Library.Localization.Localization.Instance.GetLocalizedString("landing_good"));
			}
			else if(landingScore < 3.5f)
			{
				this.ShowLandingFeedback(RalviTra.Library.Localization.Localization.Instance.GetLocalizedString("landing_average"));
			}
			// Bad
			else if(landingScore >= 3.5f)
			{
				this.ShowLandingFeedback(RalviTra.Library.Localization.Localization.Instance.GetLocalizedString("landing_bad"));
			}
		}
	}
}
