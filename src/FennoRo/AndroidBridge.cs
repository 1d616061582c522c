/*
 * Android side of the native bridge: each call goes through static members of a shared Java
 * library object, and a URL request does nothing on this platform.
 */
using UnityEngine;

namespace FennoRo
{
    public class AndroidBridge : NativeBridge
    {
        public override void ShowIntroVideo()
        {
            RalviTraLibrary.Instance.AndroidLibrary.CallStatic("PlayLogoIntro", "com.RalviTra.FennoRo/raw/ralvitra_logo");
        }

        public override void RequestOpenUrl()
        {
        }

        public override void LaunchedWithNotification()
        {
            RalviTraLibrary.Instance.AndroidLibrary.GetStatic<AndroidJavaObject>("NotificationHelper").Call("GetStartupNotification");
        }
    }
}
