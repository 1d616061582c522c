// Stand-in for the RageSpline plug-in's RageSpline (plug-in not available here): the spline is a
// straight line of length 1 along its transform's right axis.
using UnityEngine;

public class RageSpline : MonoBehaviour
{
    public float GetLength()
    {
        return 1f;
    }

    /// <param name="splinePosition">From 0 (start) to 1 (end).</param>
    public Vector3 GetPositionWorldSpace(float splinePosition)
    {
        return transform.TransformPoint(new Vector3(splinePosition, 0f, 0f));
    }

    public Vector3 GetNormal(float splinePosition)
    {
        return transform.up;
    }
}
