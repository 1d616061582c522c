/*
 * iOS side of the native bridge: each call invokes a native function linked into the app binary,
 * which "__Internal" selects for P/Invoke.
 */
using System.Runtime.InteropServices;

namespace FennoRo
{
    public class IOSBridge : NativeBridge
    {
        [DllImport("__Internal")]
        static extern void _playIntroVideo();

        public override void ShowIntroVideo()
        {
           _playIntroVideo();
        }

        [DllImport("__Internal")]
        static extern void _requestOpenURL();

        public override void RequestOpenUrl()
        {
            _requestOpenURL();
        }

        [DllImport("__Internal")]
        private static extern void _getStartupNotification();

        public override void LaunchedWithNotification()
        {
            _getStartupNotification();
        }
    }
}
