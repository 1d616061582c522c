// Stand-in for NGUI 2's UICamera (NGUI not available here): holds the last touch's camera and hit;
// no touch input is processed here.
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public static Camera currentCamera;

    public static RaycastHit lastHit;
}
