using UnityEngine;

/// <summary>
/// Marks a piece of level art that BackgroundLayer may merge into one mesh per texture (only when
/// it has a renderer and no collider).
/// </summary>
public class LevelSprite : MonoBehaviour
{
}
