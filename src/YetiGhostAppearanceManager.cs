/*
 * Appearance manager for the ghost yeti, whose looks are set from a list of item ids saved with
 * the ghost and whose scarf colours are drawn in grey. Awake hides every catalogue entry and
 * starts fetching the opponent's profile picture. UserThumbnail shows that picture either from the
 * cache at once or after user data or a thumbnail download arrives. Update keeps the thumbnail and
 * the rewind overlay at a fixed world rotation.
 */
using UnityEngine;
using System.Collections;
using FennoRo.GamePlay;
using RalviTra.Library.Social.Facebook;
using System.Collections.Generic;

public class YetiGhostAppearanceManager : YetiAppearanceManager
{
    public Renderer UserThumbnail;
    public Transform RewindOverlay;

    public override void Awake()
    {
        foreach (var skin in Skins)
        {
            skin.SkinHeadRenderer.gameObject.SetActive(false);
            skin.SkinRenderer.gameObject.SetActive(false);
        }

        foreach (var gear in Gears)
        {
            gear.GearRenderer.gameObject.SetActive(false);
        }

        foreach (var costume in Costumes)
        {
            costume.SkinRenderer.gameObject.SetActive(false);
        }

        foreach (var snowboard in Snowboards)
        {
            snowboard.BoardObject.SetActive(false);
        }

        ActiveEmotion = "Default";

        // The thumbnail lookup depends only on GameManager.GhostFile, not on the downloaded ghost
        // data.
        SetOpponentThumbnail();
    }

    public void OnDestroy()
    {
        GameManager.Instance.FacebookThumbnailCache.OnThumbnailDownloaded -= FacebookThumbnailDownloaded;
    }


    public override void ScarfChanged(ItemScarf scarf)
    {
        if (scarf != null)
        {
            // A weighted sum of the channels gives a brightness, and 0.4 is added to each channel.
            // Pure red (1,0,0) gives 0.21 and a grey of 0.61; pure green gives 1.11 in every
            // channel.
            var desaturatedColor = (0.21f * scarf.Color.r + 0.71f * scarf.Color.g + 0.07f * scarf.Color.b);
            var color = new Color(desaturatedColor + 0.4f, desaturatedColor + 0.4f, desaturatedColor + 0.4f);

            ScarfBaseRenderer.material.SetColor("_TintColor", color);
            ScarfTrailRenderer.material.SetColor("_TintColor", color);
            ScarfBaseRenderer.enabled = true;
            ScarfTrailRenderer.enabled = true;
        }
        else
        {
            ScarfBaseRenderer.enabled = false;
            ScarfTrailRenderer.enabled = false;
        }
    }

    public void SetEquipment(ArrayList equipment)
    {
        // Casting null selects the ItemData overloads. Scarf and protection start off and stay
        // hidden unless the list holds one, while skin, snowboard and costume keep their previous
        // state.
        ProtectionChanged((ItemData)null);
        ScarfChanged((ItemData)null);

        foreach (var id in equipment)
        {
            int userItemId;
            // Each entry goes through ToString, so either a boxed number or a string form of an id
            // is accepted. Anything that does not parse as an integer is skipped.
            if (!int.TryParse(id.ToString(), out userItemId)) { continue; }

            var item = ItemManager.Instance.GetItem(userItemId);
            if (item == null) { continue; }

            // Each usable item gets TurnGhost before it is applied. Item types not listed here,
            // such as Trail, are ignored.
            switch (item.ItemType)
            {
                case ItemType.Scarf:
                    ItemScarf scarf = item.CreateUsableItem() as ItemScarf;
                    if (scarf != null) { scarf.TurnGhost(); }
                    ScarfChanged(scarf);
                    break;
                case ItemType.Protection:
                    ItemProtection protection = item.CreateUsableItem() as ItemProtection;
                    if (protection != null) { protection.TurnGhost(); }
                    ProtectionChanged(protection);
                    break;
                case ItemType.Skin:
                    ItemSkin skin = item.CreateUsableItem() as ItemSkin;
                    if (skin != null) { skin.TurnGhost(); }
                    SkinChanged(skin);
                    break;
                case ItemType.Snowboard:
                    ItemSnowboard snowboard = item.CreateUsableItem() as ItemSnowboard;
                    if (snowboard != null) { snowboard.TurnGhost(); }
                    SnowboardChanged(snowboard);
                    break;
                case ItemType.Costume:
                    ItemCostume costume = item.CreateUsableItem() as ItemCostume;
                    if (costume != null) { costume.TurnGhost(); }
                    CostumeChanged(costume);
                    break;
            }
        }
    }

    private void SetOpponentThumbnail()
    {
        if (GameManager.Instance.GhostFile == null)
        {
            Debug.LogError("No ghost file found by YetiGhost.");
            return;
        }

        // For a cached user the texture can be set at once. Otherwise the user's data is loaded
        // first and UserDataLoaded continues.
        FacebookUser user = FacebookTF.Instance.GetUser(GameManager.Instance.GhostFile.FacebookUser);
        if (user == null)
        {
            FacebookTF.Instance.LoadUsersData(new List<long> { GameManager.Instance.GhostFile.FacebookUser }, UserDataLoaded);
        }
        else
        {
            // Subscribing before fetching the texture lets a later download for this user replace
            // whatever the cache returns now.
            GameManager.Instance.FacebookThumbnailCache.OnThumbnailDownloaded += FacebookThumbnailDownloaded;
            UserThumbnail.material.mainTexture = GameManager.Instance.FacebookThumbnailCache.GetThumbnailTexture(user);
        }
    }

    private void UserDataLoaded(bool success, Dictionary<long, FacebookUser> usersData, List<long> userIdsThatFailedToLoad, params object[] values)
    {
        if (!success)
        {
            Debug.LogError("Could not get user data for ghost.");
            return;
        }

        GameManager.Instance.FacebookThumbnailCache.OnThumbnailDownloaded += FacebookThumbnailDownloaded;

        // Each returned user overwrites the texture, and only the ghost's user id was requested.
        foreach (var kv in usersData)
        {
            UserThumbnail.material.mainTexture = GameManager.Instance.FacebookThumbnailCache.GetThumbnailTexture(kv.Value);
        }
    }


    private void FacebookThumbnailDownloaded(bool success, long userId, Texture2D texture)
    {
        // The event fires for any user, so other users are ignored. The handler unsubscribes on
        // this ghost's user even if that download failed.
        if (userId != GameManager.Instance.GhostFile.FacebookUser) { return; }
        GameManager.Instance.FacebookThumbnailCache.OnThumbnailDownloaded -= FacebookThumbnailDownloaded;
        if (!success) { return; }
        UserThumbnail.material.mainTexture = texture;
    }

    public void Update()
    {
        // Both are set to Euler angles (0,0,1) every frame, holding them at a fixed world rotation
        // however the ghost moves.
        UserThumbnail.transform.rotation = Quaternion.Euler(Vector3.forward);
        RewindOverlay.rotation = Quaternion.Euler(Vector3.forward);
    }

}
