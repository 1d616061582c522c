/*
 * Plays the level-end star sound through the shared audio manager.
 */
using RalviTra.Library.Audio;

public class LevelCompleteStar : UnityEngine.MonoBehaviour
{
    private void PlayStarSound()
    {
        AudioManager.Instance.Play2DSoundFx("ingamemenu", "levelend_star_in", false, false);
    }
}
