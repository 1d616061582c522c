/*
 * Registers each named UIView under this GameObject and keeps the visible views in a list ordered
 * back to front, where the last entry has focus. Showing, focusing and hiding a view each reorder
 * that list, renumber the depths of the orthogonal views and raise UIViewReceivedFocusEvent for
 * the new top view. A modal view on top blocks showing non-modal views, explicit focus changes and
 * click-to-focus in Update. Views can also be loaded from Resources at run time and destroyed
 * later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class UIManager : MonoBehaviour
{
	#region delegates
	
	public delegate void UIViewReceivedFocusEventHandler (UIManager uiManager, UIViewReceivedFocusEventArgs uiViewReceivedFocusEventArgs);
	
	#endregion

	#region events
	
	public event UIViewReceivedFocusEventHandler UIViewReceivedFocusEvent;
	
	#endregion
	
	#region variables
	
	public Camera UICamera2D;
	public Camera UICamera3D;
	public bool CheckForUIViewFocus = true;
	
	private Dictionary<string, UIView> _uiViews = new Dictionary<string, UIView>();
	/// <summary>
	/// Index 0 is the back view; the last entry is the focused one. Both ModalViewActive and
	/// FocusedUIView read only that last entry.
	/// </summary>
	private List<UIView> _visibleUIViews = new List<UIView>();
	
	#endregion
	
	#region properties
	
	public bool ModalViewActive
	{
		get
		{
			return _visibleUIViews != null && _visibleUIViews.Count > 0 && _visibleUIViews.Last().IsModal;
		}
	}
	
	public UIView FocusedUIView
	{
		get
		{
			return _visibleUIViews.Count > 0 ? _visibleUIViews.Last() : null;
		}
	}
	
	#endregion
	
	#region methods
	
	private void OnUIViewReceivedFocus (UIViewReceivedFocusEventArgs uiViewReceivedFocusEventArgs)
	{
		if (UIViewReceivedFocusEvent != null)
		{
			UIViewReceivedFocusEvent(this, uiViewReceivedFocusEventArgs);
		}
	}
	
	public void Awake ()
	{
		UIView[] uiViews = gameObject.GetComponentsInChildren<UIView>(true);
		if (uiViews == null)
		{
			return;
		}
		bool containsOrthogonalUIView = false;
		bool containsProspectiveUIView = false;
		// Views without a name are skipped. When two views share a name, the first one found is
		// kept and the later ones are ignored.
		foreach (UIView uiView in uiViews.Where(uiView => !string.IsNullOrEmpty(uiView.Name)))
		{
			if (_uiViews.ContainsKey(uiView.Name))
			{
				continue;
			}
			_uiViews.Add(uiView.Name, uiView);
			// These flags only decide which camera references must be set.
			containsOrthogonalUIView |= uiView.IsOrthogonal;
			containsProspectiveUIView |= !uiView.IsOrthogonal;
		}
		if (containsOrthogonalUIView && UICamera2D == null)
		{
			Debug.LogError("No 2D UI camera set!");
		}
		if (containsProspectiveUIView && UICamera3D == null)
		{
			Debug.LogError("No 3D UI camera set!");
		}
	}

	/// <summary>
	/// Runs after Awake has registered every view. If a modal view is shown earlier in this loop,
	/// later non-modal views that are VisibleAtStart are refused by ShowUIView.
	/// </summary>
	public void Start ()
	{
		foreach (UIView uiView in _uiViews.Values)
		{
			SetInitialVisibility(uiView);
		}
	}
	
	private void SetInitialVisibility (UIView uiView)
	{
		if (uiView.VisibleAtStart)
		{
			ShowUIView(uiView.Name);
		}
		else
		{
			uiView.Hide(false);
		}
	}

	public void OnDestroy()
	{
		UICamera2D = null;
		UICamera3D = null;
		_uiViews.Clear();
		// GetUIView checks for a null dictionary, so name lookups return null after destruction.
		_uiViews = null;
		_visibleUIViews.Clear();
		_visibleUIViews = null;
	}

	public UIView ToggleUIView (string uiViewName)
	{
		return IsUIViewVisible(uiViewName) ? HideUIView(uiViewName, true) : ShowUIView(uiViewName);
	}
	
	public UIView ShowUIView (string uiViewName)
	{
		UIView uiView = GetUIView(uiViewName);
		if (uiView == null)
		{
			return null;
		}
		// While a modal view is on top, non-modal views are refused with null. Another modal view
		// can still be stacked above it.
		if (ModalViewActive && !uiView.IsModal)
		{
			return null;
		}
		if (IsUIViewVisible(uiView))
		{
			// An already visible view is moved to the front instead. This returns null if a modal
			// view is on top.
			return FocusUIView(uiViewName);
		}
		ShowUIView(uiView);
		return uiView;
	}
	
	private void ShowUIView (UIView uiView)
	{
		_visibleUIViews.Add(uiView);
		uiView.Show();
		UpdateUIViewDepths();
		OnUIViewReceivedFocus(new UIViewReceivedFocusEventArgs(uiView));
	}
	
	public UIView HideUIView (string uiViewName, bool playTransition = true)
	{
		UIView uiView = GetUIView(uiViewName);
		if (uiView == null)
		{
			return null;
		}
		if (!IsUIViewVisible(uiView))
		{
			return null;
		}
		// AlwaysVisible views can never be hidden by name. HideAllUIViews skips them as well.
		if (uiView.AlwaysVisible)
		{
			return null;
		}
		HideUIView(uiView, playTransition);
		return uiView;
	}
	
	private void HideUIView (UIView uiView, bool playTransition)
	{
		_visibleUIViews.Remove(uiView);
		uiView.Hide(playTransition);
		UpdateUIViewDepths();
		// The view that is now on top receives focus, but only if any views remain.
		if (_visibleUIViews.Count > 0)
		{
			OnUIViewReceivedFocus(new UIViewReceivedFocusEventArgs(_visibleUIViews.Last()));
		}
	}
	
	public void HideAllUIViews (bool playTransition = true)
	{
		// A copy is made first because HideUIView removes entries from _visibleUIViews while the
		// loop runs.
		var visibleUIViews = _visibleUIViews.Where(uiView => !uiView.AlwaysVisible).ToList();
		visibleUIViews.ForEach(uiView => HideUIView(uiView, playTransition));
	}
	
	public UIView FocusUIView (string uiViewName)
	{
		UIView uiView = GetUIView(uiViewName);
		if (uiView == null)
		{
			return null;
		}
		if (ModalViewActive)
		{
			return null;
		}
		if (!IsUIViewVisible(uiView))
		{
			return null;
		}
		FocusUIView(uiView);
		return uiView;
	}
	
	private void FocusUIView (UIView uiView)
	{
		// Removing and then adding the view moves it to the end of the list, which makes it the
		// focused view.
		_visibleUIViews.Remove(uiView);
		_visibleUIViews.Add(uiView);
		UpdateUIViewDepths();
		OnUIViewReceivedFocus(new UIViewReceivedFocusEventArgs(uiView));
	}
	
	private void UpdateUIViewDepths ()
	{
		// Only orthogonal views are numbered. For example, with visible views [A orthogonal, B 3D,
		// C orthogonal], A gets 0 and C gets 1, and B's depth is left untouched.
		float nextDepth = 0;
		foreach (UIView uiView in _visibleUIViews.Where(uiView => uiView.IsOrthogonal))
		{
			uiView.UpdateDepth(nextDepth);
			nextDepth++;
		}
	}
	
	public UIView InstantiateUIView (string uiViewName, bool visibleAtStart, string path = "UI/Views")
	{
		// Returns null for an empty name or a name that is already registered, so a name maps to
		// only one view.
		if (string.IsNullOrEmpty(uiViewName) || _uiViews.ContainsKey(uiViewName))
		{
			return null;
		}
		GameObject uiViewPrefab = Instantiate(Resources.Load(path + "/" + uiViewName)) as GameObject;
		if (uiViewPrefab == null)
		{
			return null;
		}
		UIView uiView = uiViewPrefab.GetComponent<UIView>();
		if (uiView == null)
		{
			return null;
		}
		// Parents the view under the camera that matches its kind and resets its local transform.
		// If that camera is not set, the view stays where it was instantiated.
		Camera camera = uiView.IsOrthogonal ? UICamera2D : UICamera3D;
		if (camera != null)
		{
			uiView.transform.parent = camera.transform;
			uiView.transform.localPosition = Vector3.zero;
			uiView.transform.localRotation = Quaternion.identity;
			uiView.transform.localScale = Vector3.one;
		}
		// The name is overwritten so the dictionary key and the view's Name match the requested
		// name.
		uiView.Name = uiViewName;
		_uiViews.Add(uiView.Name, uiView);
		uiView.VisibleAtStart = visibleAtStart;
		SetInitialVisibility(uiView);
		
		return uiView;
	}
	
	public bool DestroyUIView (string uiViewName)
	{
		UIView uiView = GetUIView(uiViewName);
		if (uiView == null)
		{
			return false;
		}
		if (IsUIViewVisible(uiView))
		{
			HideUIView(uiView, false);
		}
		_uiViews.Remove(uiView.Name);
		Destroy(uiView.gameObject);
		return true;
	}
	
	public UIView GetUIView (string uiViewName)
	{
		return string.IsNullOrEmpty(uiViewName) || _uiViews == null || !_uiViews.ContainsKey(uiViewName) ? null : _uiViews[uiViewName];
	}

	public bool IsUIViewVisible (string uiViewName)
	{
		UIView uiView = GetUIView(uiViewName);
		return uiView != null && IsUIViewVisible(uiView);
	}
	
	public bool IsUIViewVisible (UIView uiView)
	{
		return _visibleUIViews.Contains(uiView);
	}
	
	/// <summary>
	/// Returns true if a ray from either camera hits any physics collider, not just colliders that
	/// belong to views.
	/// </summary>
	public bool UIClicked ()
	{
		if (UICamera2D != null)
		{
			Ray ray2D = UICamera2D.ScreenPointToRay(Input.mousePosition);
		
			if (Physics.Raycast(ray2D))
			{
				return true;
			}
		}
		if (UICamera3D != null)
		{
			Ray ray3D = UICamera3D.ScreenPointToRay(Input.mousePosition);
		
			if (Physics.Raycast(ray3D))
			{
				return true;
			}
		}
		return false;
	}
	
	public void Update ()
	{
		if (ModalViewActive || !CheckForUIViewFocus)
		{
			return;
		}
		if (Input.GetMouseButtonDown(0) && UICamera2D != null)
		{
			UIView clickedUIView = null;
			float distance = float.PositiveInfinity;
			Ray ray2D = UICamera2D.ScreenPointToRay(Input.mousePosition);
			RaycastHit[] hits = Physics.RaycastAll(ray2D);
			foreach (RaycastHit hit in hits)
			{
				// Finds the registered view whose bounds include the hit collider. Across all
				// hits, the nearest eligible view wins.
				UIView candidateUIView = _uiViews.Values.FirstOrDefault(uiView => uiView.BoundsColliders.Contains(hit.collider));
				if (candidateUIView != null && candidateUIView.InputEnabled && !candidateUIView.CanNotStealFocus && hit.distance < distance)
				{
					clickedUIView = candidateUIView;
					distance = hit.distance;
				}
			}
			if (clickedUIView != null && clickedUIView != FocusedUIView)
			{
				// This calls the private overload, which skips the modal check. Update has already
				// returned if a modal view is active.
				FocusUIView(clickedUIView);
			}
		}
	}
	
	#endregion
}
