/*
 * Bridge with no native side: the intro step opens the start menu at once, and URL requests do
 * nothing.
 */
namespace FennoRo
{
    public class DummyBridge : NativeBridge
    {
        public override void ShowIntroVideo()
        {
            GamePlay.GameManager.Instance.ShowStartMenu("StartMenu");
        }

        public override void RequestOpenUrl()
        {
        }
    }
}
