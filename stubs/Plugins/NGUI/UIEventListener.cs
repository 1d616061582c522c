// Stand-in for NGUI 2's UIEventListener (NGUI not available here): holds the click handlers; no
// touch input sends OnClick here, so a test taps by calling UIEventListener.Get(go).onClick(go).
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);

    public VoidDelegate onClick;

    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null)
        {
            listener = go.AddComponent<UIEventListener>();
        }
        return listener;
    }
}
