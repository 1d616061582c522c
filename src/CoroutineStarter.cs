using UnityEngine;

/// <summary>
/// Runs coroutines for classes that are not MonoBehaviours. Lives on its own GameObject, made on
/// first use of Instance and kept across scene loads.
/// </summary>
public class CoroutineStarter : MonoBehaviour
{
    private static CoroutineStarter _instance;

    public static CoroutineStarter Instance
    {
        get
        {
            if (_instance == null)
            {
                var starterObject = new GameObject("CoroutineStarter");
                DontDestroyOnLoad(starterObject);
                _instance = starterObject.AddComponent<CoroutineStarter>();
            }
            return _instance;
        }
    }
}
