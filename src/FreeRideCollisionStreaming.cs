/*
 * Holds serialized box collider descriptions and turns them into GameObjects under a "Colliders"
 * child. CreateAllColliders builds them all at once, while StartStreaming builds them in a
 * coroutine limited by a per-frame counter. Either path then removes this component and leaves the
 * created colliders in place.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FreeRideCollisionStreaming : MonoBehaviour
{
    private const int StreamColliderInstancesPerFrame = 1;

    public List<CollisionData> Collisions;

    private Transform _colliderTransform;
    /// <summary>
    /// The counter is static, so the per-frame cap covers creations from all streaming instances
    /// together. Any instance's Update resets it to zero.
    /// </summary>
    private static int _numStreamedCollidersThisFrame;

    [System.Serializable]
    public class CollisionData
    {
        public Vector3 Position;
        public Quaternion Rotation;
        public Vector3 Scale;
        public int Layer;
        public string Tag;
        public PhysicMaterial PhysicMaterial;
    }

    public void Awake()
    {
        CreateRootColliderObject();
    }

    private void CreateRootColliderObject()
    {
        // Both Awake and the public entry points call this method, so the guard keeps it from
        // creating a second root.
        if (_colliderTransform != null)
        {
            return;
        }

        GameObject colliderRootMesh = new GameObject("Colliders");
        _colliderTransform = colliderRootMesh.transform;
        _colliderTransform.parent = transform;
        _colliderTransform.localPosition = Vector3.zero;
    }

    public void Update()
    {
        _numStreamedCollidersThisFrame = 0;
    }

    public void StartStreaming()
    {
        CreateRootColliderObject();
        StartCoroutine(StreamColliders());
    }

    public void CreateAllColliders()
    {
        CreateRootColliderObject();

        foreach (CollisionData data in Collisions)
        {
            CreateCollider(data);
        }

        Destroy(this);
    }

    private IEnumerator StreamColliders()
    {
        foreach (CollisionData data in Collisions)
        {
            // WaitForEndOfFrame resumes in the same frame while the counter is still at the cap.
            // The loop therefore waits until the next Update resets the counter, which gives about
            // one collider per frame.
            while (_numStreamedCollidersThisFrame >= StreamColliderInstancesPerFrame)
            {
                yield return new WaitForEndOfFrame();
            }

            CreateCollider(data);

            _numStreamedCollidersThisFrame++;
        }

        Destroy(this);
    }

    private void CreateCollider(CollisionData data)
    {
        GameObject colliderMesh = new GameObject("Collider");
        Transform meshTransform = colliderMesh.transform;
        meshTransform.parent = _colliderTransform;
        meshTransform.localPosition = data.Position;
        // Rotation is set in world space, while position and scale are set relative to the root.
        meshTransform.rotation = data.Rotation;
        meshTransform.localScale = data.Scale;
        colliderMesh.layer = data.Layer;
        colliderMesh.tag = data.Tag;
        colliderMesh.AddComponent<BoxCollider>().sharedMaterial = data.PhysicMaterial;
    }
}
