/*
 * Logs a warning and destroys its own GameObject as soon as it wakes, so it never stays in a
 * running scene.
 */
using UnityEngine;

public class EditorEndlessPieceStart : MonoBehaviour
{
    public string PieceName { get; private set; }

    public void Awake()
    {
        Debug.LogWarning("There is an EditorEndlessPieceStart script in endless mode, remove this when making a release build.");
        Destroy(gameObject);
    }
}
