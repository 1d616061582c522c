/*
 * Screen that lists the user's challenges as ChallengeCard instances inside a UITable. Showing the
 * view subscribes to the challenge manager's load and delete events and requests a load. Each load
 * result tears down the existing cards and builds new ones in ChallengeSort order, and hiding the
 * view unsubscribes and destroys the cards. NoChallengesContainer is shown whenever the manager's
 * list is empty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using FennoRo.GamePlay;
using FennoRo.Network;

public class ChallengesView : NGUIView
{
    public GameObject ChallengeCardPrefab;
    public UITable TableContainer;
    public UIDraggablePanel DraggablePanel;
    public GameObject NoChallengesContainer;

    /// <summary>
    /// Cards currently in the table; cleared on each load and on hide, and trimmed when the manager
    /// reports a deletion.
    /// </summary>
    private readonly List<ChallengeCard> _challenges = new List<ChallengeCard>(); 

    public override void OnDestroy()
    {
        base.OnDestroy();
        NetworkManager.Instance.ChallengeManager.ChallengesLoadedEvent -= OnChallengesLoadedEvent;
    }

    public override void Awake()
    {
        base.Awake();
        if (ChallengeCardPrefab == null)
        {
            Debug.LogError("Error in ChallengeView: Challenge Card Prefab not set in the inspector.", gameObject);
        }
        if (TableContainer == null)
        {
            Debug.LogError("Error in ChallengeView: Table Container not set in the inspector.", gameObject);
        }
        if (DraggablePanel == null)
        {
            Debug.LogError("Error in DraggablePanel: Table Container not set in the inspector.", gameObject);
        }
        if (NoChallengesContainer == null)
        {
            Debug.LogError("Error in ChallengesView: NoChallengesContainer not set in the inspector.", gameObject);
        }
    }

    protected override void Show(UIViewVisibilityState previousVisibilityState)
    {
        base.Show(previousVisibilityState);
        // Subscribing before LoadAllChallenges means a result raised during that call still
        // reaches this view. The empty-state panel set below reflects whatever the manager held
        // before this load.
        NetworkManager.Instance.ChallengeManager.ChallengesLoadedEvent += OnChallengesLoadedEvent;
        NetworkManager.Instance.ChallengeManager.LoadAllChallenges();
        NetworkManager.Instance.ChallengeManager.ChallengeDeletedEvent += ChallengeDeleted;
        NoChallengesContainer.SetActive(NetworkManager.Instance.ChallengeManager.Challenges.Count == 0);
        TableContainer.repositionNow = true;
        // Springs the draggable panel back to position zero each time the view opens.
        SpringPanel.Begin(DraggablePanel.gameObject, Vector3.zero, 20f);
    }

    protected override void Hide(UIViewVisibilityState previousVisibilityState)
    {
        base.Hide(previousVisibilityState);
        NetworkManager.Instance.ChallengeManager.ChallengeDeletedEvent -= ChallengeDeleted;
        NetworkManager.Instance.ChallengeManager.ChallengesLoadedEvent -= OnChallengesLoadedEvent;
        foreach (ChallengeCard challengeCard in _challenges)
        {
            Destroy(challengeCard.gameObject);
        }
        _challenges.Clear();
        TableContainer.Reposition();
    }

    /// <summary>
    /// Only drops the card from the list; the card destroys its own GameObject at the end of its
    /// delete animation. The empty-state panel appears once the manager's list is empty.
    /// </summary>
    private void ChallengeDeleted(ChallengeManager sender, ChallengeDeletedArgs eventArgs)
    {
        ChallengeCard deletedChallenge = _challenges.FirstOrDefault((ChallengeCard cc) => cc.Challenge == eventArgs.DeletedChallenge);
        if (deletedChallenge != null)
        {
            _challenges.Remove(deletedChallenge);
        }

        if(sender.Challenges.Count > 0)
        {
            return;
        }
        NoChallengesContainer.SetActive(true);
    }

    private void OnChallengesLoadedEvent(ChallengeManager manager, ChallengesLoaded eventArgs)
    {
        NoChallengesContainer.SetActive(manager.Challenges.Count == 0);
        // DestroyImmediate, unlike Destroy, removes the old cards before the Reposition below
        // runs, so the table does not lay them out again.
        foreach(ChallengeCard challengeCard in _challenges)
        {
            DestroyImmediate(challengeCard.gameObject);
        }
        _challenges.Clear();
        TableContainer.Reposition();
        // A failed load leaves the table empty.
        if(!eventArgs.Success)
        {
            return;
        }
        Transform tableTransform = TableContainer.transform;
        // Descending order under ChallengeSort puts the challenges it ranks highest first.
        IEnumerable<IChallenge> orderedChallenges = manager.Challenges.OrderByDescending(c => c, new ChallengeSort());
        foreach (IChallenge challenge in orderedChallenges)
        {
            // A failed instantiation stops the whole build; a prefab without a ChallengeCard is
            // destroyed and skipped.
            GameObject card = Instantiate(ChallengeCardPrefab) as GameObject;
            if (card == null)
            {
                Debug.LogError("Error in ChallengeView: could not instatiate challenge card prefab.", gameObject);
                return;
            }
            Transform t = card.transform;
            // Resetting scale and position after parenting keeps the card at its prefab size and
            // lets the table place it.
            t.parent = tableTransform;
            t.localScale = Vector3.one;
            t.localPosition = Vector3.zero;

            ChallengeCard cc = card.GetComponent<ChallengeCard>();
            if(cc == null)
            {
                Debug.LogWarning("Could not locate challenge card script.", card);
                DestroyImmediate(card);
                continue;
            }
            cc.Challenge = challenge;
            _challenges.Add(cc);
        }
        TableContainer.Reposition();
    }

    public override void Update()
    {
        base.Update();
        // Escape, which is also the Android back key, acts like the back button, but only while
        // the view is fully visible.
        if (VisibilityState == UIViewVisibilityState.Visible && Input.GetKeyDown(KeyCode.Escape))
        {
            OnBackButtonClicked();
        }
    }

    public void OnBackButtonClicked()
    {
        UIManager.HideUIView(Name, true);
        UIManager.ShowUIView("Friends");
    }

    /// <summary>
    /// Ranks challenges for the descending sort. A completed a against an open b returns -1, so a
    /// counts as smaller and, in descending order, open challenges come before completed ones.
    /// Among open ones, a challenge started by the current user counts as smaller than one it did
    /// not start.
    /// </summary>
    private class ChallengeSort : IComparer<IChallenge>
    {
        public int Compare(IChallenge a, IChallenge b)
        {
            if (a.Status == ChallengeStatus.Completed)
            {
                if (b.Status == ChallengeStatus.Completed)
                {
                    return 0;
                }
                return -1;
            }
            if (b.Status == ChallengeStatus.Completed)
            {
                return 1;
            }
            long userId = RalviTra.Library.Social.Facebook.FacebookTF.Instance.CurrentUserId;
            if (a.ChallengeStarterId == userId)
            {
                if (b.ChallengeStarterId == userId)
                {
                    return 0;
                }
                return -1;
            }
            if (b.ChallengeTargetId == userId)
            {
                return 0;
            }
            return 1;
        }
    }
}
