/*
 * Hides or destroys the GameObject at startup when the running platform matches a ticked flag.
 * Awake tests the flags in a fixed order and acts on the first match only. PlatformAction chooses
 * between deactivating the object and destroying it.
 */
using UnityEngine;

public class HideOnPlatform : MonoBehaviour
{
    public bool Android;
    public bool IPhone;
    public bool WebPlayer;
    public bool StandaloneWindows;
    public bool StandAloneOSX;
    public bool Editor;

    public Action PlatformAction = Action.Hide;

    public enum Action
    {
        /// <summary>
        /// Removes the whole GameObject, not just this component.
        /// </summary>
        Destroy,
        /// <summary>
        /// Deactivates the GameObject, so other code can activate it again later.
        /// </summary>
        Hide,
    }

    public void Awake()
    {
        if(Android && Application.platform == RuntimePlatform.Android)
        {
			if(PlatformAction == Action.Hide) { gameObject.SetActive(false); }
			else { Destroy(gameObject); }
        }
        
		else if(IPhone && Application.platform == RuntimePlatform.IPhonePlayer)
        {
			if(PlatformAction == Action.Hide) { gameObject.SetActive(false); }
			else { Destroy(gameObject); }
        }

        else if(WebPlayer && (Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXWebPlayer))
        {
			// The web player flag matches both the Windows and the OSX web player.
			if(PlatformAction == Action.Hide) { gameObject.SetActive(false); }
			else { Destroy(gameObject); }
        }

        else if(StandaloneWindows && Application.platform == RuntimePlatform.WindowsPlayer)
        {
			if(PlatformAction == Action.Hide) { gameObject.SetActive(false); }
			else { Destroy(gameObject); }
        }

        else if(Editor && (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor))
        {
			// The editor flag matches both the OSX and the Windows editor.
			if(PlatformAction == Action.Hide) { gameObject.SetActive(false); }
			else { Destroy(gameObject); }
        }

        else if(StandAloneOSX && Application.platform == RuntimePlatform.OSXPlayer)
        {
			if(PlatformAction == Action.Hide) { gameObject.SetActive(false); }
			else { Destroy(gameObject); }
        }
    }
}
