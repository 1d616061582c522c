/*
 * Builds the look of one level-select button from saved statistics. Start looks up the level
 * record by a chapter/level key, and UpdateLayout adds star, cutscene and lock widgets as children
 * of the button. RemoveLockIcon later destroys the lock widget that UpdateLayout created, if there
 * is one.
 */
using System.Collections.Generic;

using UnityEngine;

[RequireComponent(typeof(UIButton))]
public class LevelButton : MonoBehaviour
{
	private FennoRo.GamePlay.LevelInfo _levelInfo;

	private UISprite _lockSprite;

	public int ChapterIndex = 1;
	public int LevelIndex = 1;

	public UILabel NumberLabel;

	public UIAtlas IconAtlas;

	public bool HasCutscene;

	private void Start()
	{
		// The key pads both numbers to two digits, so chapter 2 level 7 gives "C02L07".
		// LevelLoadView builds its keys in the same format with D2.
		_levelInfo = FennoRo.GamePlay.GameManager.Instance.Statistics.GetLevelInfo(string.Format("C{0:00}L{1:00}", ChapterIndex, LevelIndex));
		UpdateLayout();
	}

	public void UpdateLayout()
	{
		if (_levelInfo == null)
		{
			Debug.LogError("No LevelInfo available for LevelButton.", gameObject);
			return;
		}

		if (NumberLabel != null)
		{
			NumberLabel.text = string.Format("{0}", LevelIndex);
		}

		if (_levelInfo.IsUnlocked)
		{
			List<UISprite> starSprites = new List<UISprite>();

			// One star widget is created per earned star. Only counts of 1 to 3 are placed by the
			// switch below.
			for (int i = 0; i < _levelInfo.Stars; i++)
			{
				UISprite starSprite = NGUITools.AddWidget<UISprite>(gameObject);
				starSprite.atlas = IconAtlas;
				starSprite.spriteName = "StarIcon";
				starSprite.transform.localScale = new Vector3(32f, 31f, 0f);
				starSprites.Add(starSprite);
			}

			// Stars are centred and spaced 36 units apart, 38 units below the button origin. Two
			// stars sit at x = -18 and 18, and three sit at -36, 0 and 36.
			switch (_levelInfo.Stars)
			{
				case 1:
					starSprites[0].transform.localPosition = new Vector3(0f, -38f, 0f);
					break;
				case 2:
					starSprites[0].transform.localPosition = new Vector3(-18f, -38f, 0f);
					starSprites[1].transform.localPosition = new Vector3(18f, -38f, 0f);
					break;
				case 3:
					starSprites[0].transform.localPosition = new Vector3(-36f, -38f, 0f);
					starSprites[1].transform.localPosition = new Vector3(0f, -38f, 0f);
					starSprites[2].transform.localPosition = new Vector3(36f, -38f, 0f);
					break;
			}
		}

		// Chapter 3 buttons never get the cutscene icon, even when HasCutscene is set.
		if (HasCutscene && ChapterIndex != 3)
		{
			UISprite cutsceneSprite = NGUITools.AddWidget<UISprite>(gameObject);
			cutsceneSprite.atlas = IconAtlas;
			cutsceneSprite.spriteName = "CutsceneIcon";
			cutsceneSprite.transform.localScale = new Vector3(54f, 48f, 0f);
			cutsceneSprite.transform.localPosition = new Vector3(54f, -60f, 0f);
		}

		// _lockSprite is assigned only here, so on unlocked levels RemoveLockIcon has nothing to
		// destroy. Each call to UpdateLayout adds new widgets without removing earlier ones.
		if (!_levelInfo.IsUnlocked)
		{
			_lockSprite = NGUITools.AddWidget<UISprite>(gameObject);
			_lockSprite.atlas = IconAtlas;
			_lockSprite.spriteName = "LockIcon";
			_lockSprite.transform.localScale = new Vector3(39f, 50f, 0f);
			_lockSprite.transform.localPosition = new Vector3(0f, -60f, 0f);
		}
	}

	public void RemoveLockIcon()
	{
		if (_lockSprite != null)
		{
			GameObject.Destroy(_lockSprite.gameObject);
		}
	}
}
