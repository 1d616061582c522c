/*
 * One day slot of a daily bonus display, holding inspector-set rewards and switching between
 * normal, highlighted and selected looks by toggling three child objects.
 */
using UnityEngine;
using System.Collections.Generic;

public class DailyBonusDay : MonoBehaviour
{   
    [SerializeField] private GameObject _normalObject = null;
    [SerializeField] private GameObject _highlightObject = null;
    [SerializeField] private GameObject _selectObject = null;

    [SerializeField] private List<DayReward> _rewards = null;

    /// <summary>
    /// Returns the serialized list itself, so changes made through it alter this day's rewards.
    /// </summary>
    public List<DayReward> Rewards
    {
        get
        {
            return _rewards;
        }
    }

    public enum RewardType
    {
        Coin,
        Rewind,
        UpgradeKit
    }

    [System.Serializable]
    public class DayReward
    {
        public RewardType RewardType;
        public int Amount;
    }

    public void Awake()
    {
        
    }

    public void Start()
    {
        _normalObject.SetActive(true);
        _selectObject.SetActive(false);
        _highlightObject.SetActive(false);
    }

    public void Highlight()
    {
        _normalObject.SetActive(false);
        _highlightObject.SetActive(true);
    }

    /// <summary>
    /// Selected is the highlighted look plus the select overlay; Start resets to the normal look
    /// only.
    /// </summary>
    public void Select()
    {
        Highlight();
        _selectObject.SetActive(true);
    }
}
