/*
 * Moves a background layer by a fraction of the camera's per-frame movement to create parallax.
 * Awake caches the camera transform and position, can pre-shift each direct child, and can merge
 * child sprite meshes into one mesh per texture. LateUpdate then translates the layer by the
 * camera's movement since the last call, scaled and limited to the enabled axes.
 */
using System.Collections.Generic;
using UnityEngine;
using FennoRo.GamePlay;

public class BackgroundLayer : MonoBehaviour
{
    /// <summary>
    /// How much of the camera's movement the layer follows: 0 leaves it still in the world, 1 makes
    /// it travel with the camera along the enabled axes.
    /// </summary>
    public float MovementMultiplier = 1.0f;

    public bool XAxis = true;

    public bool YAxis = true;

    public bool CombineSprites;

    public Material Material;

    public bool AutoOffset;

    private Transform _transform;
    private Transform _cameraTransform;
    /// <summary>
    /// Camera position from the previous LateUpdate; the difference from the current position is
    /// the movement to follow.
    /// </summary>
    private Vector3 _previousCameraPosition;

    public void Awake()
    {
        _transform = transform;
        _cameraTransform = GameManager.Instance.LevelManager.GameCamera.transform;
        _previousCameraPosition = _cameraTransform.position;

        if (AutoOffset)
        {
            foreach (Transform background in _transform)
            {
                OffsetStartingPosition(background.transform);
            }
        }

        if (!CombineSprites)
        {
            return;
        }

        List<GameObject> objectsToDestroy = new List<GameObject>();
        Dictionary<Texture, List<CombineInstance>> combiners = new Dictionary<Texture, List<CombineInstance>>();
        // GetComponentsInChildren includes this object itself. Only renderers that have a
        // LevelSprite and no collider are merged, so sprites with colliders keep their own
        // objects.
        Transform[] allChildren = GetComponentsInChildren<Transform>();
        foreach (var t in allChildren)
        {
            if (t.renderer == null)
            {
                continue;
            }
            if (t.collider != null)
            {
                continue;
            }
            if (t.GetComponent<LevelSprite>() == null)
            {
                continue;
            }
            Material mat = t.renderer.material;
            Texture tex = mat.GetTexture("_MainTex");
            MeshFilter f = t.GetComponent<MeshFilter>();
            if (!combiners.ContainsKey(tex))
            {
                combiners.Add(tex, new List<CombineInstance>());
            }

            // The sprite's tint is copied into every vertex color, because the merged object uses
            // the single Material field instead of each sprite's own material.
            Color col = mat.GetColor("_TintColor");
            Color[] colors = new Color[f.sharedMesh.vertexCount];
            for (int meshIndex = 0; meshIndex < f.sharedMesh.vertexCount; meshIndex++)
            {
                colors[meshIndex] = col;
            }
            f.mesh.colors = colors;

            // Vertices are baked in world space. The merged object is created at the world origin
            // and parenting keeps its world pose, so the sprites stay where they were and then
            // move with the layer.
            CombineInstance i = new CombineInstance
            {
                mesh = f.sharedMesh,
                transform = f.transform.localToWorldMatrix
            };
            combiners[tex].Add(i);
            objectsToDestroy.Add(t.gameObject);
        }

        foreach (KeyValuePair<Texture, List<CombineInstance>> combiner in combiners)
        {
            Mesh m = new Mesh();
            m.CombineMeshes(combiner.Value.ToArray(), true);

            GameObject combinedGameObject = new GameObject(combiner.Key.name + " merged object");
            combinedGameObject.AddComponent<MeshFilter>().mesh = m;
            combinedGameObject.AddComponent<MeshRenderer>().material = Material;
            combinedGameObject.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", combiner.Key);
            combinedGameObject.transform.parent = _transform;
        }

        foreach (GameObject g in objectsToDestroy)
        {
            Destroy(g);
        }
    }

    public void LateUpdate()
    {
        if (!XAxis && !YAxis)
        {
            return;
        }

        Vector3 cameraPosition = _cameraTransform.position;

        Vector3 movementVector = (cameraPosition - _previousCameraPosition) * MovementMultiplier;


        if (!XAxis)
        {
            movementVector.x = 0;
        }
        if (!YAxis)
        {
            movementVector.y = 0;
        }

        _transform.Translate(movementVector, _transform.parent);

        _previousCameraPosition = cameraPosition;
    }

    private void OffsetStartingPosition(Transform obj)
    {
        // When the camera reaches the child's x, the layer has moved (childX - cameraX) *
        // MovementMultiplier, so the child returns to its authored spot. For example, a child at
        // 10 with the camera at 2 and a multiplier of 0.5 gets its local x reduced by 4.
        Vector3 especialOffset = new Vector3(
            obj.position.x - _cameraTransform.position.x,
            obj.position.y - _cameraTransform.position.y,
            0);
        especialOffset *= MovementMultiplier;
        obj.localPosition -= especialOffset;
    }
}
