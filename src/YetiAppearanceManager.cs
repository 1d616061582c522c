/*
 * Switches the yeti's visible skin, costume, protection gear, snowboard, scarf, trail and face
 * expression by name, turning on one entry per category from lists filled in the inspector. Awake
 * hides every entry. Start then reads the equipped items from the game inventory and passes each
 * through the matching *Changed method, which turns inventory data into a usable item and sets a
 * name-based property. Gear and costume share state: while a gear is active the remembered costume
 * stays hidden, and removing the gear shows it again. When no skin or snowboard is given, a
 * coroutine equips a standard one in the inventory at the end of the frame.
 */
using UnityEngine;
using System.Collections;
using FennoRo.GamePlay;
using System.Collections.Generic;
using System.Linq;                // Used to use Linq

public class YetiAppearanceManager : MonoBehaviour
{
    /// <summary>
    /// Inventory item ids that the default-skin and default-snowboard coroutines equip when no
    /// usable item is supplied.
    /// </summary>
    private const int StandardSkinId = 36;
    private const int StandardSnowboardId = 31;

    public Renderer SkinRenderer;
    public Renderer ScarfBaseRenderer;
    public Renderer ScarfTrailRenderer;
    public Material SnowboardMaterial;
    public Renderer TrailRenderer;

    /// <summary>
    /// Catalogues filled in the inspector. The string properties and *Changed methods match against
    /// each entry's Name and take the first entry with that name.
    /// </summary>
    public List<Skin> Skins = new List<Skin>();
    public List<Gear> Gears = new List<Gear>();
    public List<Emotion> Emotions = new List<Emotion>();
    public List<Costume> Costumes = new List<Costume>();
    public List<Snowboard> Snowboards = new List<Snowboard>();

    /// <summary>
    /// The entry currently shown in each category, or null. The setters compare against these to
    /// skip repeated requests and to hide the previous entry.
    /// </summary>
    private Skin _currentSkin;
    private Gear _currentGear;
    private Emotion _currentEmotion;
    private Costume _currentCostume;
    private Snowboard _currentSnowboard;
    private Material _trailMaterial;
    /// <summary>
    /// Handle of the pending default-snowboard coroutine, so a later snowboard change can cancel it
    /// without touching other coroutines.
    /// </summary>
    private Coroutine _defaultSnowboardRoutine;

    #region Properties
    public string ActiveSkin
    {
        set
        {
            // An unknown name leaves the current skin in place. For protection and costume, by
            // contrast, no match means removal.
            var skin = Skins.FirstOrDefault(s => s.Name == value);
            if (skin == null) { return; }
            if (skin == _currentSkin) { return; }
            // Body and head renderers are toggled together. Because Awake hid every skin, only the
            // new pair is visible afterwards.
            if (_currentSkin != null)
            {
                // If we had a skin before, switch it off
                _currentSkin.SkinHeadRenderer.gameObject.SetActive(false);
                _currentSkin.SkinRenderer.gameObject.SetActive(false);
            }
            _currentSkin = skin;
            _currentSkin.SkinHeadRenderer.gameObject.SetActive(true);
            _currentSkin.SkinRenderer.gameObject.SetActive(true);
        }
    }

    public string ActiveProtection
    {
        set
        {
            // A name with no matching entry yields null, which is handled as taking the gear off.
            var gear = Gears.FirstOrDefault(g => g.Name == value);
            if (gear == _currentGear) { return; }
            if (_currentGear != null)
            {
                _currentGear.GearRenderer.gameObject.SetActive(false);
            }
            _currentGear = gear;
            if (gear == null)
            {
                // No gear is active any more, so show the costume again
                var hiddenCostume = _currentCostume;
                _currentCostume = null;
                ActiveCostume = hiddenCostume != null ? hiddenCostume.Name : string.Empty;
            }
            else
            {
                // If a gear is active, disable the costume
                Costume oldCostume = _currentCostume;
                ActiveCostume = string.Empty;
                _currentCostume = oldCostume;
                _currentGear.GearRenderer.gameObject.SetActive(true);
            }
        }
    }

    public string ActiveEmotion
    {
        get { return _currentEmotion.Name; }
        set
        {
            // Emotions work by shifting the head material's texture offset, so nothing happens
            // until a skin is active.
            if (_currentSkin == null) { return; }
            var emotion = Emotions.FirstOrDefault(e => e.Name == value);
            if (emotion == null) { return; }
            if (emotion == _currentEmotion) { return; }
            _currentEmotion = emotion;
            // Reading Renderer.material gives this renderer its own material instance, so the
            // offset changes only this head.
            _currentSkin.SkinHeadRenderer.material.mainTextureOffset = _currentEmotion.MaterialOffset;
        }
    }

    public string ActiveCostume
    {
        set
        {
            var costume = Costumes.FirstOrDefault(s => s.Name == value);
            // A name with no matching entry gives null, which hides the current costume and leaves
            // none selected.
            if (costume == _currentCostume) { return; }
            if (_currentCostume != null)
            {
                _currentCostume.SkinRenderer.gameObject.SetActive(false);
            }
            _currentCostume = costume;
            // The new costume is recorded even while a gear is active, so ActiveProtection can
            // reveal it once the gear is removed.
            if (costume == null) { return; }
            // If a gear is active, don't use it
            if (_currentGear != null) { return; }
            _currentCostume.SkinRenderer.gameObject.SetActive(true);
        }
    }

    public Material TrailMaterial
    {
        get { return _trailMaterial; }
        set
        {
            _trailMaterial = value;
            // A null material is stored, but the renderer keeps whatever material it already had.
            if (value == null) { return; }
            TrailRenderer.material = value;
        }
    }

    #endregion

    public virtual void Awake()
    {
        // Missing references are only logged, and Awake carries on.
        if (SkinRenderer == null)
        {
            Debug.LogError("Error in YetiAppearanceManager: SkinRenderer not set in the inspector.", gameObject);
        }
        if (ScarfBaseRenderer == null)
        {
            Debug.LogError("Error in Yeti: ScarfBaseRenderer not set in the inspector.", gameObject);
        }
        if (ScarfTrailRenderer == null)
        {
            Debug.LogError("Error in Yeti: ScarfTrailRenderer not set in the inspector.", gameObject);
        }
        if (SnowboardMaterial == null)
        {
            Debug.LogError("Error in YetiAppearanceManager: SnowboardMaterial not set in the inspector.", gameObject);
        }
        if (TrailRenderer == null)
        {
            Debug.LogError("Error in YetiAppearanceManager: TrailRenderer not set in the inspector.", gameObject);
        }

        // Every catalogue entry starts hidden, so only entries picked later by the setters become
        // visible.
        foreach (var skin in Skins)
        {
            skin.SkinHeadRenderer.gameObject.SetActive(false);
            skin.SkinRenderer.gameObject.SetActive(false);
        }

        foreach (var costume in Costumes)
        {
            costume.SkinRenderer.gameObject.SetActive(false);
        }

        foreach (var gear in Gears)
        {
            gear.GearRenderer.gameObject.SetActive(false);
        }

        foreach (var snowboard in Snowboards)
        {
            snowboard.BoardObject.SetActive(false);
        }
    }

    public void Start()
    {
        // Equipment has to be applied before the emotion, because ActiveEmotion does nothing until
        // a skin is active.
        CheckEquipment();
        ActiveEmotion = "Default";
    }

    private void CheckEquipment()
    {
        // Each category is read from the inventory and passed on as returned, possibly null.
        // Protection is not read here.
        var item = GameManager.Instance.Inventory.GetEquipment(ItemType.Trail);
        TrailChanged(item);

        item = GameManager.Instance.Inventory.GetEquipment(ItemType.Skin);
        SkinChanged(item);

        item = GameManager.Instance.Inventory.GetEquipment(ItemType.Scarf);
        ScarfChanged(item);

        item = GameManager.Instance.Inventory.GetEquipment(ItemType.Costume);
        CostumeChanged(item);

        item = GameManager.Instance.Inventory.GetEquipment(ItemType.Snowboard);
        SnowboardChanged(item);
    }

    #region Public Changes

    /// <summary>
    /// The ItemData overloads convert inventory data with CreateUsableItem. If the result is of
    /// another type, the as cast makes it null and it is handled like an empty slot.
    /// </summary>
    public void ScarfChanged(ItemData item)
    {
        if (item != null)
        {
            var itemScarf = item.CreateUsableItem() as ItemScarf;
            ScarfChanged(itemScarf);
        }
        else
        {
            ScarfBaseRenderer.enabled = false;
            ScarfTrailRenderer.enabled = false;
        }
    }

    public virtual void ScarfChanged(ItemScarf scarf)
    {
        if (scarf != null)
        {
            // The tint is set on each renderer's own material instance, so other objects that
            // share the original material keep their colour.
            ScarfBaseRenderer.material.SetColor("_TintColor", scarf.Color);
            ScarfTrailRenderer.material.SetColor("_TintColor", scarf.Color);
            ScarfBaseRenderer.enabled = true;
            ScarfTrailRenderer.enabled = true;
        }
        else
        {
            ScarfBaseRenderer.enabled = false;
            ScarfTrailRenderer.enabled = false;
        }
    }

    public void SkinChanged(ItemData item)
    {
        // StopAllCoroutines cancels a pending default skin and also a pending default snowboard,
        // since both run on this component.
        StopAllCoroutines();
        if (item != null)
        {
            var itemSkin = item.CreateUsableItem() as ItemSkin;
            SkinChanged(itemSkin);
        }
        else
        {
            StartCoroutine(AddDefaultSkin());
        }
    }

    public void SkinChanged(ItemSkin skin)
    {
        StopAllCoroutines();
        // A skin item with a missing or empty name is treated like no skin and falls back to the
        // standard skin.
        if (skin != null && !string.IsNullOrEmpty(skin.SkinName))
        {
            ActiveSkin = skin.SkinName;
        }
        else
        {
            StartCoroutine(AddDefaultSkin());
        }
    }

    private IEnumerator AddDefaultSkin()
    {
        // Equipping waits until the end of the frame instead of happening inside the current
        // change call.
        yield return new WaitForEndOfFrame();
        GameManager.Instance.Inventory.EquipItem(StandardSkinId, addIfNotAvailable: true);
    }

    public void CostumeChanged(ItemData item)
    {
        if (item != null)
        {
            var itemCostume = item.CreateUsableItem() as ItemCostume;
            CostumeChanged(itemCostume);
        }
        else
        {
            ActiveCostume = string.Empty;
        }
    }

    public void CostumeChanged(ItemCostume costume)
    {
        if (costume != null)
        {
            ActiveCostume = costume.CostumeName;
        }
        else
        {
            ActiveCostume = string.Empty;
        }
    }

    public void SnowboardChanged(ItemData item)
    {
        // Only stops a pending AddDefaultSnowboard; a pending AddDefaultSkin keeps running.
        if (_defaultSnowboardRoutine != null) { StopCoroutine(_defaultSnowboardRoutine); }
        if (item != null)
        {
            var itemSnowboard = item.CreateUsableItem() as ItemSnowboard;
            SnowboardChanged(itemSnowboard);
        }
        else
        {
            _defaultSnowboardRoutine = StartCoroutine(AddDefaultSnowboard());
        }
    }

    public virtual void SnowboardChanged(ItemSnowboard snowboard)
    {
        // The queued default is cancelled whenever a board arrives, so a board passed in before
        // the frame ends replaces the standard one.
        if (_defaultSnowboardRoutine != null) { StopCoroutine(_defaultSnowboardRoutine); }
        if (snowboard == null)
        {
            _defaultSnowboardRoutine = StartCoroutine(AddDefaultSnowboard());
            return;
        }

        // Find the snowboard
        var newBoard = Snowboards.FirstOrDefault(s => s.Name == snowboard.SnowboardName);
        // An unknown board name leaves the current board shown and the tint unchanged.
        if (newBoard == null) { return; }

        if (_currentSnowboard != null)
        {
            _currentSnowboard.BoardObject.SetActive(false);
        }

        _currentSnowboard = newBoard;
        if (SnowboardMaterial != null)
        {
            // This tints the Material referenced by the field itself, so every renderer that uses
            // it changes colour.
            SnowboardMaterial.SetColor("_TintColor", snowboard.Tint);
        }
        _currentSnowboard.BoardObject.SetActive(true);
    }

    private IEnumerator AddDefaultSnowboard()
    {
        yield return new WaitForEndOfFrame();
        GameManager.Instance.Inventory.EquipItem(StandardSnowboardId, addIfNotAvailable: true);
    }

    public void ProtectionChanged(ItemData item)
    {
        if (item == null)
        {
            // Clearing protection also shows a remembered costume again, through ActiveProtection.
            ActiveProtection = string.Empty;
        }
        else
        {
            var itemProtection = item.CreateUsableItem() as ItemProtection;
            ProtectionChanged(itemProtection);
        }
    }

    public void ProtectionChanged(ItemProtection protection)
    {
        if (protection == null)
        {
            ActiveProtection = string.Empty;
        }
        else
        {
            ActiveProtection = protection.Name;
        }
    }

    public void PlayActiveProtectionParticle()
    {
        // Without an active gear there is no particle system to play.
        if (_currentGear == null) { return; }
        _currentGear.HitParticleSystem.Play(withChildren: true);
    }

    public void TrailChanged(ItemData item)
    {
        if (item == null)
        {
            // TrailRenderer is checked here because Awake only logs when it is missing.
            if (TrailRenderer != null)
            {
                TrailRenderer.enabled = false;
            }
        }
        else
        {
            var itemTrail = item.CreateUsableItem() as ItemTrail;
            TrailChanged(itemTrail);
        }
    }

    public void TrailChanged(ItemTrail trail)
    {
        if (TrailRenderer == null) { return; }

        // A trail item without a material hides the trail instead of keeping the previous
        // material.
        if (trail == null || trail.TrailMaterial == null)
        {
            TrailRenderer.enabled = false;
        }
        else
        {
            TrailRenderer.enabled = true;
            TrailMaterial = trail.TrailMaterial;
        }
    }

    #endregion

    /// <summary>
    /// Marked serializable so Unity shows and saves these entries in the inspector lists above.
    /// </summary>
    [System.Serializable]
    public class Skin
    {
        public string Name;
        public Renderer SkinRenderer;
        public Renderer SkinHeadRenderer;
    }

    [System.Serializable]
    public class Gear
    {
        public string Name;
        public Renderer GearRenderer;
        public ParticleSystem HitParticleSystem;
    }

    [System.Serializable]
    public class Emotion
    {
        public string Name;
        /// <summary>
        /// Written to the head material's main texture offset to shift the face texture for this
        /// emotion.
        /// </summary>
        public Vector2 MaterialOffset;
    }

    [System.Serializable]
    public class Costume
    {
        public string Name;
        public Renderer SkinRenderer;
    }

    [System.Serializable]
    public class Snowboard
    {
        public string Name;
        public GameObject BoardObject;
    }
}
