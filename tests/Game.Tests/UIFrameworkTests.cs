/*
 * Tests UIManager and its views in isolation from the booted game. Each test first adds view
 * objects under an inactive root with AddView, then calls StartUI, which adds the manager and a
 * camera, activates the root and runs one frame. After that the test drives shows, focus changes
 * and hides, stepping the engine with EngineLoop.RunFrame or GameFixture.RunUntil. Views must be
 * added before StartUI, because activating the root is what wakes the manager and the views
 * together. Dispose destroys the root, so no view from one test is left in the scene for the next.
 */
using System;
using System.Collections.Generic;
using RalviTra.Library.UI;
using UnityEngine;
using Xunit;
using static GameFixture;
using Object = UnityEngine.Object;

/// <summary>
/// UIManager and its views on their own: each test builds what a loaded UI prefab amounts to (a root
/// with the UIManager and the views under it, woken together) and drives it over frames.
/// </summary>
[Collection("Game")]
public class UIFrameworkTests : IDisposable
{
    private readonly GameObject _root;

    public UIFrameworkTests(GameFixture fixture)
    {
        _root = new GameObject("Test UI");
        // The root stays inactive until StartUI, so Unity runs no Awake on the components added to
        // it before then.
        _root.SetActive(false);
    }

    public void Dispose()
    {
        // Destroying the root also destroys every view and panel under it.
        Object.DestroyImmediate(_root);
    }

    [Fact]
    public void ManagerShowsFocusesAndHidesViewsThroughTheirTransitions()
    {
        var menu = AddView<TestView>("Menu");
        // The tween scales the menu panel from zero to one over 0.2 seconds. The test reads that
        // scale as zero after Start hides the view, as one once the view is Visible, and as zero
        // again after it is hidden.
        var menuTween = Panel(menu).AddComponent<TweenScale>();
        menuTween.from = Vector3.zero;
        menuTween.to = Vector3.one;
        menuTween.duration = 0.2f;
        var store = AddView<TestView>("Store");
        // Store gets an animation-based transition instead: an Animation plus a UIAnimation marked
        // UsedAsViewTransition on a child of its panel.
        var storeAnimation = Child(Panel(store), "Slide In");
        storeAnimation.AddComponent<Animation>();
        var slideIn = storeAnimation.AddComponent<UIAnimation>();
        slideIn.Name = "Slide In";
        slideIn.Clip = new AnimationClip { name = "StoreSlideIn" };
        slideIn.UsedAsViewTransition = true;
        var manager = StartUI();
        var focused = new List<string>();
        // The focus order expected below: Menu when shown, Store when shown, Menu through
        // FocusUIView, then Store again once Menu is hidden.
        manager.UIViewReceivedFocusEvent += (uiManager, eventArgs) => focused.Add(eventArgs.UIView.Name);
        Assert.Equal(Vector3.zero, menuTween.transform.localScale);

        Assert.Same(menu, manager.ShowUIView("Menu"));
        // One frame after ShowUIView, the view is Appearing and its panel is already on.
        EngineLoop.RunFrame();
        Assert.Equal(UIViewVisibilityState.Appearing, menu.State);
        Assert.True(Panel(menu).activeSelf);
        GameFixture.RunUntil(() => menu.State == UIViewVisibilityState.Visible);
        Assert.Equal(Vector3.one, menuTween.transform.localScale);

        Assert.Same(store, manager.ShowUIView("Store"));
        Assert.Equal(UIViewVisibilityState.Appearing, store.State);
        GameFixture.RunUntil(() => store.State == UIViewVisibilityState.Visible);
        Assert.Same(store, manager.FocusedUIView);
        Assert.Same(menu, manager.FocusUIView("Menu"));
        Assert.Same(menu, manager.FocusedUIView);

        // While the view is Disappearing, its panel stays on. The wait ends when the panel turns
        // off, and the view is then Hidden.
        Assert.Same(menu, manager.HideUIView("Menu"));
        EngineLoop.RunFrame();
        Assert.Equal(UIViewVisibilityState.Disappearing, menu.State);
        Assert.True(Panel(menu).activeSelf);
        GameFixture.RunUntil(() => !Panel(menu).activeSelf);
        Assert.Equal(UIViewVisibilityState.Hidden, menu.State);
        Assert.Equal(Vector3.zero, menuTween.transform.localScale);
        Assert.False(manager.IsUIViewVisible("Menu"));
        Assert.Same(store, manager.FocusedUIView);
        Assert.Equal(new[] { "Menu", "Store", "Menu", "Store" }, focused);
    }

    [Fact]
    public void ModalViewKeepsOtherViewsFromOpeningAndTakesTheirInput()
    {
        var menu = AddView<TestView>("Menu");
        var playButton = Child(Panel(menu), "Play").AddComponent<UIButton>();
        AddView<TestView>("Store");
        var quit = AddView<TestView>("Quit");
        // With Quit modal and visible, ShowUIView and FocusUIView return null for other views, and
        // the button under Menu is disabled.
        quit.IsModal = true;
        var manager = StartUI();

        manager.ShowUIView("Menu");
        Assert.Same(quit, manager.ShowUIView("Quit"));
        EngineLoop.RunFrame();
        Assert.True(manager.ModalViewActive);
        Assert.Null(manager.ShowUIView("Store"));
        Assert.False(manager.IsUIViewVisible("Store"));
        Assert.Null(manager.FocusUIView("Menu"));
        Assert.False(playButton.isEnabled);
        Assert.True(quit.InputEnabled);

        // Hiding the modal lifts these limits at once: the checks that follow run without stepping
        // a frame.
        manager.HideUIView("Quit");
        Assert.False(manager.ModalViewActive);
        Assert.True(playButton.isEnabled);
        Assert.NotNull(manager.ShowUIView("Store"));
    }

    [Fact]
    public void MessageBoxButtonHidesTheBoxAndCallsBackWithItsResult()
    {
        var messageBox = AddView<NGUIMessageBox>("MessageBox (2D)");
        var panel = Panel(messageBox);
        messageBox.MessageLabel = Child(panel, "Message").AddComponent<UILabel>();
        messageBox.OkButton = Child(panel, "Ok");
        messageBox.CancelButton = Child(panel, "Cancel");
        messageBox.YesButton = Child(panel, "Yes");
        messageBox.NoButton = Child(panel, "No");
        messageBox.AbortButton = Child(panel, "Abort");
        messageBox.RetryButton = Child(panel, "Retry");
        messageBox.IgnoreButton = Child(panel, "Ignore");
        var manager = StartUI();
        var results = new List<DialogResult>();

        // What NGUIMessageBox.ShowMessageBox does once it has found the scene's UIManager (with the
        // game booted by other tests, the menu's manager comes first in the scene).
        messageBox.Buttons = MessageBoxButtons.YesNo;
        messageBox.Message = "Quit the game?";
        messageBox.DialogResultEvent += (box, eventArgs) => results.Add(eventArgs.DialogResult);
        Assert.Same(messageBox, manager.ShowUIView("MessageBox (2D)"));
        EngineLoop.RunFrame();
        Assert.True(panel.activeSelf);
        Assert.Equal("Quit the game?", messageBox.MessageLabel.text);
        Assert.True(messageBox.YesButton.activeSelf && messageBox.NoButton.activeSelf);
        Assert.False(messageBox.OkButton.activeSelf || messageBox.CancelButton.activeSelf);
        // With YesNo, the two shown buttons sit symmetrically at -55 and 55 on x.
        Assert.Equal(-55f, messageBox.YesButton.transform.localPosition.x);
        Assert.Equal(55f, messageBox.NoButton.transform.localPosition.x);

        // The click reports No once and takes the view out of the visible set at once. Its panel
        // only turns off after the next frame.
        messageBox.OnNoButtonClicked();
        Assert.Equal(new[] { DialogResult.No }, results);
        Assert.False(manager.IsUIViewVisible("MessageBox (2D)"));
        EngineLoop.RunFrame();
        Assert.False(panel.activeSelf);
    }

    /// <summary>
    /// A view object under the root with its NGUI panel, as the views of a UI prefab are made.
    /// </summary>
    private T AddView<T>(string name) where T : UIView
    {
        var viewObject = Child(_root, name);
        // The panel is a child named after the view, and Panel finds it.
        Child(viewObject, name + " Panel").AddComponent<UIPanel>();
        var view = viewObject.AddComponent<T>();
        view.Name = name;
        return view;
    }

    /// <summary>
    /// Activates the root (Awake of the manager and views) and runs the first frame (Start hides
    /// every view that is not visible at start).
    /// </summary>
    private UIManager StartUI()
    {
        var manager = _root.AddComponent<UIManager>();
        // The camera on the root serves as the manager's 2D UI camera.
        manager.UICamera2D = _root.AddComponent<Camera>();
        _root.SetActive(true);
        EngineLoop.RunFrame();
        return manager;
    }

    private static GameObject Panel(UIView view)
    {
        // Passing true includes inactive objects, so the panel is still found after a hide has
        // turned it off.
        return view.gameObject.GetComponentsInChildren<UIPanel>(true)[0].gameObject;
    }

    private class TestView : NGUIView
    {
        /// <summary>
        /// Exposes the non-public VisibilityState directly, so these tests can read a view's state
        /// without reflection.
        /// </summary>
        public UIViewVisibilityState State
        {
            get { return VisibilityState; }
        }
    }
}
