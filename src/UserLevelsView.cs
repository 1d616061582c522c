/*
 * Lists user-made levels in a scrollable NGUI grid. Awake builds a list of 100 randomly generated
 * level entries. The Popular, Downloaded and My Levels buttons each sort that shared list and
 * rebuild the grid from the entries a filter accepts. Rebuilding runs as a coroutine that destroys
 * the current items, waits a frame, instantiates one prefab per entry, lays the items out and
 * resets the scroll position. Pressing an item opens the level info view for that entry; Back or
 * Escape returns to the start menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalviTra.Library.Audio;
using UnityEngine;

public class UserLevelsView : NGUIView
{
    public GameObject UserLevelItemPrefab;
    public UIGrid GridList;

    /// <summary>
    /// Shared source list; two handlers sort it in place, and MyLevelsPressed replaces it with a
    /// sorted copy.
    /// </summary>
    private List<FennoRo.UserLevelInfo> _userLevelItems = new List<FennoRo.UserLevelInfo>();
    /// <summary>
    /// Items currently in the grid, tracked so their LevelPressedEvent subscriptions can be removed
    /// before the items are destroyed.
    /// </summary>
    private readonly List<UserLevelItem> _displayedLevels = new List<UserLevelItem>(); 

    private Transform _gridTransform;
    private UIDraggablePanel _dragPanel;

    public override void OnDestroy()
    {
        base.OnDestroy();
        foreach (var levelItem in _displayedLevels)
        {
            levelItem.LevelPressedEvent -= LevelPressed;
        }
        _displayedLevels.Clear();
    }

    public override void Awake()
    {
        base.Awake();

        if (UserLevelItemPrefab == null)
        {
            Debug.LogError("Error in UserLevelView: User level item prefab not set in the inspector.", gameObject);
        }

        if (GridList == null)
        {
            Debug.LogError("Error in UserLevelView: Grid list prefab not set in the inspector.", gameObject);
        }
        else
        {
            _gridTransform = GridList.transform;
            // The grid's parent must carry the UIDraggablePanel that the items attach to and that
            // is reset after each rebuild.
            _dragPanel = _gridTransform.parent.GetComponent<UIDraggablePanel>();
            if (_dragPanel == null)
            {
                Debug.LogError("Error in UserLevelView: The parent of the grid is not the draggable panel.", gameObject);
            }
        }

        // Random.Range with ints excludes the upper bound: Rating is 1 to 5, the name prefix and
        // Downloaded each come from a 0-or-1 draw, and IsOwner is true when a draw from 0 to 9
        // gives 0.
        for (int i = 0; i < 100; i++)
        {
            var userLevelItem = new FennoRo.UserLevelInfo()
            {
                Number = i + 1,
                Downloads = UnityEngine.Random.Range(0, 10000),
                Name = (UnityEngine.Random.Range(0, 2) == 0 ? "A" : "B") + " Custom level " + i,
                Rating = UnityEngine.Random.Range(1, 6),
                IsOwner = UnityEngine.Random.Range(0, 10) == 0,
                Downloaded = UnityEngine.Random.Range(0, 2) == 0
            };
            _userLevelItems.Add(userLevelItem);
        }
    }

    public override void Update()
    {
        base.Update();

        // Checked only while the view is Visible; GetKey is true on every frame the key is held.
        if (VisibilityState == UIViewVisibilityState.Visible && Input.GetKey(KeyCode.Escape))
        {
            BackPressed();
        }
    }

    public void BackPressed()
    {
        // The sound plays even when there is no UIManager to switch views.
        AudioManager.Instance.Play2DSoundFx("menu", "button", false, false);

        if (UIManager == null)
        {
            return;
        }

        // Two views are shown before this one hides.
        UIManager.ShowUIView("StartMenu");
        UIManager.ShowUIView("Missions");
        UIManager.HideUIView(Name, true);
    }

    public void PopularPressed()
    {
        AudioManager.Instance.Play2DSoundFx("menu", "button", false, false);

        // Sorts by Downloads in descending order, then the index filter keeps the first five
        // positions, which hold the five most downloaded entries. Equal counts return 0, so their
        // relative order is not fixed.
        _userLevelItems.Sort((a, b) =>
        {
            if (a.Downloads == b.Downloads)
            {
                return 0;
            }

            return a.Downloads > b.Downloads ? -1 : 1;
        });
        PopulateGrid((item, index) => index < 5);
    }

    public void DownloadedPressed()
    {
        AudioManager.Instance.Play2DSoundFx("menu", "button", false, false);

        _userLevelItems.Sort((a, b) =>
        {
            // Ascending by Number; the filter then keeps the downloaded entries.
            return a.Number < b.Number ? -1 : 1;
        });
        PopulateGrid(item => item.Downloaded);
    }

    public void MyLevelsPressed()
    {
        AudioManager.Instance.Play2DSoundFx("menu", "button", false, false);

        // OrderBy compares names as strings, so 'A Custom level 10' sorts before 'A Custom level
        // 2', and all 'A' names come before 'B' names.
        _userLevelItems = _userLevelItems.OrderBy(level => level.Name).ToList();
        PopulateGrid(item => item.IsOwner);
    }

    public void SearchPressed()
    {
        AudioManager.Instance.Play2DSoundFx("menu", "button", false, false);

        Debug.Log("Search button pressed: to be implemented.");
    }

    public void CreatePressed()
    {
        AudioManager.Instance.Play2DSoundFx("menu", "button", false, false);

        Debug.Log("Create button pressed: to be implemented.");
    }

    private void LevelPressed(UserLevelItem sender, LevelPressedEventArgs eventArgs)
    {
        AudioManager.Instance.Play2DSoundFx("menu", "button", false, false);

        if (UIManager == null)
        {
            return;
        }

        // The level info is set only when the shown view is a UserLevelInfoView; this view hides
        // either way.
        var userLevelInfo = UIManager.ShowUIView("UserLevelInfo") as UserLevelInfoView;
        if (userLevelInfo != null)
        {
            userLevelInfo.UserLevelInfo = sender.LevelInfo;
        }
        UIManager.HideUIView(Name, true);
    }

    private void ClearGrid()
    {
        foreach (var levelItem in _displayedLevels)
        {
            levelItem.LevelPressedEvent -= LevelPressed;
            // DestroyImmediate removes the old items at once, before any new ones are added to the
            // grid.
            DestroyImmediate(levelItem.gameObject);
        }
        _displayedLevels.Clear();
    }

    private void PopulateGrid(Func<FennoRo.UserLevelInfo, bool> predicate)
    {
        // Adapts a filter that looks only at the entry by ignoring the index.
        StartCoroutine(CoPopulateGrid(((item, index) => predicate(item))));
    }

    private void PopulateGrid(Func<FennoRo.UserLevelInfo, int, bool> predicate)
    {
        StartCoroutine(CoPopulateGrid(predicate));
    }

    /// <summary>
    /// The index passed to the predicate is the position in the sorted list, not among the matches.
    /// If any item fails to build, the coroutine stops with the items made so far and skips both
    /// Reposition and the scroll reset.
    /// </summary>
    private IEnumerator CoPopulateGrid(Func<FennoRo.UserLevelInfo, int, bool> predicate)
    {
        // Clear the grid
        ClearGrid();

        yield return new WaitForEndOfFrame();

        // Populate the grid
        foreach (var levelInfo in _userLevelItems.Where(predicate))
        {
            var go = Instantiate(UserLevelItemPrefab) as GameObject;
            if (go == null)
            {
                Debug.LogError("Error in UserLevelView: could not instantiate level item prefab.", gameObject);
                yield break;
            }
            var item = go.GetComponent<UserLevelItem>();
            if (item == null)
            {
                Debug.LogError("Error in UserLevelView: prefab does not have a UserLevelItem script attached to it.", gameObject);
                yield break;
            }
            var dragContents = item.GetComponent<UIDragPanelContents>();
            if (dragContents == null)
            {
                Debug.LogError("Error in UserLevelView: prefab does not have a UI drag panel contents script attached to it.", gameObject);
                yield break;
            }

            var itemTrans = item.transform;
            itemTrans.parent = _gridTransform;
            itemTrans.localScale = Vector3.one;
            // Setting the parent keeps world scale and position, so both are reset to suit the
            // grid's local layout.
            itemTrans.localPosition = Vector3.zero;

            item.LevelInfo = levelInfo;
            item.LevelPressedEvent += LevelPressed;
            dragContents.draggablePanel = _dragPanel;

            _displayedLevels.Add(item);
        }

        // Reposition lays the items out; the drag panel is reset a frame later so it works from
        // the new layout.
        GridList.Reposition();

        // reposition the dragpanel
        yield return new WaitForEndOfFrame();
        _dragPanel.ResetPosition();
    }
}
