/*
 * Encases the player in a physics ice block when the player crashes, and keeps that block in step
 * with the rewind system. On the player's crash event it records a snapshot, spawns the block from
 * IceBlockPrefab, parents this object to it and launches it with a reflected, halved velocity. As
 * an IRewindable registered with PlayerDataRecorder, it reports the block's pose, velocities and
 * active flag in TakeSnapshot. It applies them in SetSnapshot while the body is kinematic between
 * RewindStarted and RewindEnded, and destroys the block when a rewind ends with the flag off. The
 * active flag and velocity backups are static, so all instances share them.
 */
using UnityEngine;
using FennoRo.GamePlay;
using System.Collections.Generic;

public class IceBlock : MonoBehaviour, IRewindable
{
    /// <summary>
    /// Caches the spawned block's components so later calls need no lookups; it keeps no GameObject
    /// reference, so RewindEnded reaches the object through Rigidbody.gameObject.
    /// </summary>
    private class IceBlockObject
    {
        public readonly Transform Transform;
        public readonly Rigidbody Rigidbody;
        public readonly Renderer Renderer;
        public IceBlockObject(GameObject go)
        {
            this.Transform = go.transform;
            this.Rigidbody = go.rigidbody;
            this.Renderer = go.renderer;
        }
    }
    public GameObject IceBlockPrefab;
    private IceBlock.IceBlockObject _iceBlock;
    /// <summary>
    /// Static, so once any instance runs Start, every instance reacts to crashes.
    /// </summary>
    private static bool _isUsingIceBlock;
    public static bool IsIceBlockActive { get; set; }
    public bool LoggingEnabled { get; private set; }
    public bool WillRecordContinuously { get; private set; }
    /// <summary>
    /// The backups hold the velocities from the most recent SetSnapshot and are applied to the
    /// block only in RewindEnded, after it becomes non-kinematic again.
    /// </summary>
    private static Vector3 _velocityBackup = Vector3.zero;
    private static float _angularVelocityBackup;
    private static Vector3 _newVelocityForIceBlock = Vector3.zero;
    private RaycastHit _hit;
    private readonly List<Vector3> _hitSpheres = new List<Vector3>();

    public void OnDestroy()
    {
        GameManager.Instance.LevelManager.YetiPlayer.CrashEvent -= this.OnPlayerCrashed;
    }
    public void Start()
    {
        this.WillRecordContinuously = false;
        GameManager.Instance.LevelManager.PlayerDataRecorder.AddToRecorder(this);
        if (this.IceBlockPrefab == null)
        {
            Debug.LogError("IceBlockPrefab is not set in the editor Iceblock.cs on " + this.gameObject);
        }
        GameManager.Instance.LevelManager.YetiPlayer.CrashEvent += this.OnPlayerCrashed;
        IceBlock._isUsingIceBlock = true;
    }
    public void Update()
    {
        // Casts a sphere of radius 1.3 from the player's position along its up axis with zero
        // distance, then stores the hit point every frame so OnDrawGizmos can draw all of them.
        Physics.SphereCast(GameManager.Instance.LevelManager.YetiPlayer.Transform.position,1.3f , GameManager.Instance.LevelManager.YetiPlayer.Transform.up, out this._hit, 0f);
        this._hitSpheres.Add(this._hit.point);
        Debug.Log(this._hitSpheres.Count);
    }
        
    public void OnDrawGizmos()
    {
        if(Application.isPlaying) {
            foreach(Vector3 v in _hitSpheres) {
                Gizmos.DrawWireSphere(v, .3f);
            }
            Gizmos.DrawWireSphere(GameManager.Instance.LevelManager.YetiPlayer.transform.position,1.3f);
            Gizmos.color=Color.green;
            Gizmos.DrawRay(GameManager.Instance.LevelManager.YetiPlayer.transform.position,GameManager.Instance.LevelManager.YetiPlayer.transform.right);
            Gizmos.color=Color.blue;
            Gizmos.DrawRay(GameManager.Instance.LevelManager.YetiPlayer.transform.position,GameManager.Instance.LevelManager.YetiPlayer.transform.up);
        }
    }
        
    private void OnPlayerCrashed(Yeti yeti, CrashEventArgs eventArgs)
    {
        if (!IceBlock._isUsingIceBlock)
        {
            return;
        }
        // The snapshot is taken before the player is frozen and before this object moves, so a
        // rewind can return to the moment of impact.
        GameManager.Instance.LevelManager.PlayerDataRecorder.TakeSnapshot(this);
        // The velocity is read before Freeze runs, because it drives the block's launch velocity
        // below.
        Vector3 velocity = yeti.rigidbody.velocity;
        yeti.Freeze();
        // Shifts this object one unit along the crash's collision normal.
        this.transform.position = this.transform.position + YetiCrash.CollisionNormal;
        // A second crash while a block exists spawns nothing; only the freeze and the shift above
        // happen again.
        if (!IceBlock.IsIceBlockActive && this._iceBlock == null)
        {
            Vector3 position = this.transform.position;
            // The block is pinned at z = 0.5, the same depth SetSnapshot restores.
            position.z = 0.5f;
            this._iceBlock = new IceBlock.IceBlockObject(UnityEngine.Object.Instantiate(this.IceBlockPrefab, position, Quaternion.identity) as GameObject);
            IceBlock.IsIceBlockActive = true;
            if (this._iceBlock != null)
            {
                // Parenting makes this object ride along with the block's physics.
                this.transform.parent = this._iceBlock.Transform;
                // Mirrors the impact velocity about the collision normal and halves it, e.g.
                // velocity (10, -4, 0) with normal (0, 1, 0) reflects to (10, 4, 0), and the block
                // launches at (5, 2, 0).
                IceBlock._newVelocityForIceBlock = Vector3.Reflect(velocity, YetiCrash.CollisionNormal);
                IceBlock._newVelocityForIceBlock /= 2f;
                this._iceBlock.Rigidbody.velocity = IceBlock._newVelocityForIceBlock;
            }
        }
        this.LoggingEnabled = true;
    }
    public ObjectSnapshot TakeSnapshot()
    {
        ObjectSnapshot objectSnapshot = new ObjectSnapshot(1);
        if (IceBlock.IsIceBlockActive && this._iceBlock != null)
        {
            // Only x and y are recorded, and the Vector3 velocity is stored as a Vector2, so z is
            // dropped.
            objectSnapshot.Position = new Vector2(this._iceBlock.Transform.position.x, this._iceBlock.Transform.position.y);
            objectSnapshot.ZRotation = this._iceBlock.Transform.rotation.eulerAngles.z;
            objectSnapshot.Velocities = new List<Vector2>
            {
                this._iceBlock.Rigidbody.velocity
            };
            objectSnapshot.AngularVelocities = new List<float>
            {
                this._iceBlock.Rigidbody.angularVelocity.z
            };
        }
        // Extra[0] is always the active flag, even when no pose was recorded; SetSnapshot reads it
        // from that index.
        objectSnapshot.Extra.Add(IceBlock.IsIceBlockActive);
        return objectSnapshot;
    }
    public void RewindStarted()
    {
        if (IceBlock.IsIceBlockActive && this._iceBlock != null)
        {
            // Kinematic while rewinding, so physics does not move the block while SetSnapshot
            // places it.
            this._iceBlock.Rigidbody.isKinematic = true;
        }
    }
    public void SetSnapshot(ObjectSnapshot snapshot)
    {
        try
        {
            // If this read fails, IsIceBlockActive keeps its previous value.
            IceBlock.IsIceBlockActive = (bool)snapshot.Extra[0];
        }
        catch
        {
            Debug.LogError("Could not read data snapshot.Extra from snapshot in Iceblock.cs on " + this.gameObject);
        }
        if (IceBlock.IsIceBlockActive && this._iceBlock != null)
        {
            Vector3 position;
            if (snapshot.Get3DPosition(out position))
            {
                position.z = 0.5f;
                this._iceBlock.Transform.position = position;
            }
            Quaternion rotation;
            if (snapshot.Get3DRotation(out rotation))
            {
                this._iceBlock.Rigidbody.rotation = rotation;
            }
            IceBlock._velocityBackup = snapshot.Velocities[0];
            IceBlock._angularVelocityBackup = snapshot.AngularVelocities[0];
            // During a rewind the block is only hidden or shown, not destroyed, so scrubbing back
            // across the crash can show it again.
            if (!this._iceBlock.Renderer.enabled)
            {
                this._iceBlock.Renderer.enabled = true;
            }
            return;
        }
        if (this._iceBlock != null && this._iceBlock.Renderer.enabled)
        {
            this._iceBlock.Renderer.enabled = false;
        }
    }
    public void RewindEnded()
    {
        if (IceBlock.IsIceBlockActive && this._iceBlock != null)
        {
            this._iceBlock.Rigidbody.isKinematic = false;
            this._iceBlock.Rigidbody.velocity = IceBlock._velocityBackup;
            Vector3 angularVelocity = Vector3.zero;
            angularVelocity.z = IceBlock._angularVelocityBackup;
            this._iceBlock.Rigidbody.angularVelocity = angularVelocity;
            GameManager.Instance.LevelManager.YetiPlayer.Freeze();
            return;
        }
        if (!IceBlock.IsIceBlockActive && this._iceBlock != null)
        {
            // Unparents before destroying, because Unity destroys children along with their
            // parent.
            base.transform.parent = null;
            UnityEngine.Object.Destroy(this._iceBlock.Rigidbody.gameObject);
            this._iceBlock = null;
            this.LoggingEnabled = false;
        }
    }
}
