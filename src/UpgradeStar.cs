/*
 * Activates the enabled star object on Show; nothing here deactivates it.
 */
using UnityEngine;
using RalviTra.Library.Extensions;

public class UpgradeStar : MonoBehaviour
{
    [SerializeField]
    private GameObject _enabledStar;

    public void Awake()
    {
    }

    public void Show()
    {
        _enabledStar.SetActive(true);
    }
}
