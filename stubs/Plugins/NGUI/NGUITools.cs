// Stand-in for NGUI 2's NGUITools (NGUI not available here): the helpers the scripts call.
using UnityEngine;

public static class NGUITools
{
    /// <summary>
    /// Adds a child object to go holding a new widget of type T.
    /// </summary>
    public static T AddWidget<T>(GameObject go) where T : UIWidget
    {
        GameObject child = new GameObject(typeof(T).Name);
        Transform childTransform = child.transform;
        childTransform.parent = go.transform;
        childTransform.localPosition = Vector3.zero;
        childTransform.localRotation = Quaternion.identity;
        childTransform.localScale = Vector3.one;
        child.layer = go.layer;
        return child.AddComponent<T>();
    }

    /// <summary>
    /// The T on go or on its nearest parent that has one, else null.
    /// </summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        T component = go.GetComponent<T>();
        Transform parent = go.transform.parent;
        while (component == null && parent != null)
        {
            component = parent.gameObject.GetComponent<T>();
            parent = parent.parent;
        }
        return component;
    }

    public static bool GetActive(GameObject go)
    {
        return go != null && go.activeInHierarchy;
    }
}
