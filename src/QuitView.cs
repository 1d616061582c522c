/*
 * A confirmation view: yes quits the application, and no only hides this view.
 */
using UnityEngine;

public class QuitView : NGUIView
{
    public void YesClicked()
    {
        Application.Quit();
    }

    public void NoClicked()
    {
        UIManager.HideUIView(Name);
    }
}
