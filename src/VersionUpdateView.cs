/*
 * Opens a fixed store page through Application.OpenURL when UpdateClicked runs.
 */
using UnityEngine;

public class VersionUpdateView : NGUIView {
    public void UpdateClicked() {
        Application.OpenURL("market://details?id=com.example.app");
    }
}
