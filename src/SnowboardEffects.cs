/*
 * Drives the snowboard's particle emitters and sounds for snow contact, rail grinding and water,
 * based on which surfaces the board's nose and tail triggers report each frame. Three private bool
 * properties act as switches: their setters start or stop an emitter and its audio only when the
 * value changes. The audio sources are created lazily by their getters through AudioManager. The
 * grind and water sources are reset to null on stop, so the next start requests a fresh sound.
 * Start must finish before Update runs, because it resolves the Yeti and both triggers. Rewind
 * events from PlayerDataRecorder suspend Update and clear all particles until the rewind ends.
 */
using UnityEngine;
using RalviTra.Library.Audio;
using FennoRo;
using FennoRo.GamePlay;

public class SnowboardEffects : MonoBehaviour
{
    public ParticleSystem SnowPuffEmitter;
    public ParticleSystem GrindMetalEmitter;
    public ParticleSystem GrindWoodEmitter;
    public ParticleSystem GrindStoneEmitter;
    public ParticleSystem GrindIceEmitter;
    public ParticleSystem WaterTrailEmitter;
    public float MinimumPlayerSpeed = 2f;
    public float ParticleStartSpeed;
    public float ParticleEffectSpeedMultiplier = 0.13f;
    public float ParticleStartLifetime;
    public float ParticleStartSize;
    public float ParticleEmissionRate;
    public float LiquidParticleStartSpeed;
    public float LiquidParticleStartLifetime;
    public float LiquidParticleStartSize;
    public float LiquidParticleEmissionRate;
    /// <summary>
    /// Resolved in Start from the parent's Yeti component; Update depends on it.
    /// </summary>
    private Yeti _yeti;
    private SurfaceTrigger _noseSurface;
    private SurfaceTrigger _tailSurface;
    /// <summary>
    /// Null until the first grind on a recognised surface; afterwards it always points at one of
    /// the four grind emitters.
    /// </summary>
    private ParticleSystem _currentGrindEffect;
    private bool _groundEffectsEnabled;
    private bool _grindEffectsEnabled;
    private bool _waterEffectsEnabled;
    /// <summary>
    /// Shared by UpdateGrindEffects and UpdateLiquidEffects, so whichever runs first in a frame
    /// handles a facing change and mirrors only its own emitter.
    /// </summary>
    private bool _previousFacingRight;
    private AudioSource _snowTouchAudioSource;
    private AudioSource _grindAudioSource;
    private AudioSource _waterTrailAudioSource;
    private bool _isRewinding;

    /// <summary>
    /// The first read asks AudioManager for the sound and caches the returned source. This property
    /// has no setter and the field is never cleared, so the same source is paused and resumed for
    /// the life of the component.
    /// </summary>
    public AudioSource SnowTouchAudioSource
    {
        get
        {
            if (this._snowTouchAudioSource == null)
            {
                this._snowTouchAudioSource = AudioManager.Instance.Play2DSoundFx("game", "snowboard", true, true);
            }
            return this._snowTouchAudioSource;
        }
    }
    public AudioSource GrindAudioSource
    {
        get
        {
            // The clip follows _currentGrindEffect, so DetermineGrindEffect must run before the
            // first read. If no grind emitter matches, the source stays null and a later read
            // tries again.
            if (this._grindAudioSource == null)
            {
                if (this._currentGrindEffect == this.GrindMetalEmitter)
                {
                    // The land_ sound is requested first; only the source returned by the second
                    // call is kept and controlled.
                    AudioManager.Instance.Play2DSoundFx("game", "land_grind_metal", false, true);
                    this._grindAudioSource = AudioManager.Instance.Play2DSoundFx("game", "grind_metal", true, true);
                }
                else if (this._currentGrindEffect == this.GrindWoodEmitter)
                {
                    AudioManager.Instance.Play2DSoundFx("game", "land_grind_wood", false, true);
                    this._grindAudioSource = AudioManager.Instance.Play2DSoundFx("game", "grind_wood", true, true);
                }
                else if (this._currentGrindEffect == this.GrindStoneEmitter)
                {
                    AudioManager.Instance.Play2DSoundFx("game", "land_grind_stone", false, true);
                    this._grindAudioSource = AudioManager.Instance.Play2DSoundFx("game", "grind_stone", true, true);
                }
                else if (this._currentGrindEffect == this.GrindIceEmitter)
                {
                    AudioManager.Instance.Play2DSoundFx("game", "land_grind_ice", false, true);
                    this._grindAudioSource = AudioManager.Instance.Play2DSoundFx("game", "grind_ice", true, true);
                }
            }
            return this._grindAudioSource;
        }
        set
        {
            this._grindAudioSource = value;
        }
    }
    public AudioSource WaterAudioSource
    {
        get
        {
            if (this._waterTrailAudioSource == null)
            {
                // As with grinding, the land_ sound is requested first and only the surf_water
                // source is kept.
                AudioManager.Instance.Play2DSoundFx("game", "land_surf_water", false, true);
                this._waterTrailAudioSource = AudioManager.Instance.Play2DSoundFx("game", "surf_water", true, true);
            }
            return this._waterTrailAudioSource;
        }
        set
        {
            this._waterTrailAudioSource = value;
        }
    }
    private bool GroundEffectsEnabled
    {
        get
        {
            return this._groundEffectsEnabled;
        }
        set
        {
            // Returning on an unchanged value keeps Play from restarting the emitter every frame
            // while the board stays on snow.
            if (value == this._groundEffectsEnabled)
            {
                return;
            }
            this._groundEffectsEnabled = value;
            if (value)
            {
                this.SnowPuffEmitter.Play();
                if (this.SnowTouchAudioSource != null)
                {
                    this.SnowTouchAudioSource.Play();
                    return;
                }
            }
            else
            {
                this.SnowPuffEmitter.Stop();
                if (this.SnowTouchAudioSource != null)
                {
                    // Pause rather than Stop, because this source is reused and never recreated.
                    this.SnowTouchAudioSource.Pause();
                }
            }
        }
    }
    private bool GrindEffectsEnabled
    {
        get
        {
            return this._grindEffectsEnabled;
        }
        // When the value changes, _currentGrindEffect must be non-null, since both branches call
        // into it.
        set
        {
            if (value == this._grindEffectsEnabled)
            {
                return;
            }
            this._grindEffectsEnabled = value;
            if (value)
            {
                this._currentGrindEffect.Play();
                if (this.GrindAudioSource != null)
                {
                    this.GrindAudioSource.Play();
                    return;
                }
            }
            else
            {
                this._currentGrindEffect.Stop();
                if (this.GrindAudioSource != null)
                {
                    this.GrindAudioSource.Stop();
                    // Clearing the source means the next enable requests a new sound matching
                    // whatever surface is current then.
                    this.GrindAudioSource = null;
                }
            }
        }
    }
    private bool WaterEffectsEnabled
    {
        get
        {
            return this._waterEffectsEnabled;
        }
        set
        {
            if (value == this._waterEffectsEnabled)
            {
                return;
            }
            this._waterEffectsEnabled = value;
            if (value)
            {
                this.WaterTrailEmitter.Play();
                if (this.WaterAudioSource != null)
                {
                    this.WaterAudioSource.Play();
                    return;
                }
            }
            else
            {
                this.WaterTrailEmitter.Stop();
                if (this.WaterAudioSource != null)
                {
                    this.WaterAudioSource.Stop();
                    // Dropped for the same reason as the grind source: the next water contact
                    // requests a new surf sound.
                    this.WaterAudioSource = null;
                }
            }
        }
    }
    public void Start()
    {
        // A missing emitter logs an error and ends setup early, leaving _yeti unassigned and the
        // rewind handlers unsubscribed.
        if (this.SnowPuffEmitter == null)
        {
            Debug.LogError("Editor field SnowPuffEmitter not set on SnowboardEffects component.", this.gameObject);
            return;
        }
        if (this.GrindMetalEmitter == null)
        {
            Debug.LogError("Editor field GrindSparkEmitter not set on SnowboardEffects component.", this.gameObject);
            return;
        }
        if (this.GrindStoneEmitter == null)
        {
            Debug.LogError("Editor field GrindStoneEmitter not set on SnowboardEffects component.", this.gameObject);
            return;
        }
        if (this.GrindIceEmitter == null)
        {
            Debug.LogError("Editor field GrindIceEmitter not set on SnowboardEffects component.", this.gameObject);
            return;
        }
        if (this.WaterTrailEmitter == null)
        {
            Debug.LogError("Editor field WaterTrailEmitter not set on SnowboardEffects component.", this.gameObject);
            return;
        }
        // The Yeti must sit on this object's parent.
        this._yeti = this.transform.parent.GetComponent<Yeti>();
        this._noseSurface = this._yeti.Snowboard.NoseSurface;
        this._tailSurface = this._yeti.Snowboard.TailSurface;
        this._previousFacingRight = this._yeti.FacingRight;
        // The backing fields already default to false, so these assignments return early and start
        // nothing; they only fix the starting state.
        this.GroundEffectsEnabled = false;
        this.GrindEffectsEnabled = false;
        this.WaterEffectsEnabled = false;
        GameManager.Instance.LevelManager.PlayerDataRecorder.RewindStarted += new RecordData.RewindEventDelegate(this.RewindStarted);
        GameManager.Instance.LevelManager.PlayerDataRecorder.RewindEnded += new RecordData.RewindEventDelegate(this.RewindEnded);
    }
    public void OnDestroy()
    {
        // LevelManager can be null during teardown, and then there is nothing to unsubscribe from.
        if (GameManager.Instance.LevelManager == null)
        {
            return;
        }
        // Removing with a new delegate works because delegates compare equal when target and
        // method match.
        GameManager.Instance.LevelManager.PlayerDataRecorder.RewindStarted -= new RecordData.RewindEventDelegate(this.RewindStarted);
        GameManager.Instance.LevelManager.PlayerDataRecorder.RewindEnded -= new RecordData.RewindEventDelegate(this.RewindEnded);
    }
    public void Update()
    {
        // While rewinding, the states set by RewindStarted stay off and nothing re-enables them.
        if (this._isRewinding)
        {
            return;
        }
        if (this._yeti.IsCrashing)
        {
            this.GrindEffectsEnabled = false;
            this.GroundEffectsEnabled = false;
            this.WaterEffectsEnabled = false;
            return;
        }
        float yetiSpeed = Mathf.Abs(this._yeti.MainRigidbody.velocity.magnitude);
        // Below the minimum speed the method returns without touching any switch, so effects stay
        // on or off as they were in the last frame above the threshold.
        if (yetiSpeed < this.MinimumPlayerSpeed)
        {
            return;
        }
        this.GroundEffectsEnabled = (this._noseSurface.Surface == SurfaceType.Ground || this._tailSurface.Surface == SurfaceType.Ground);
        if (this.GroundEffectsEnabled)
        {
            this.UpdateGroundEffects(yetiSpeed);
        }
        // With both ends grinding, the nose surface picks the effect, which is placed midway
        // between the ends and 5 units toward the camera on z, e.g. nose (2, 1, 0) and tail (0, 1,
        // 0) give (1, 1, -5).
        if (this._noseSurface.IsOnGrindableSurface() && this._tailSurface.IsOnGrindableSurface())
        {
            this.DetermineGrindEffect(this._noseSurface.Surface);
            this._currentGrindEffect.transform.position = (this._noseSurface.transform.position + this._tailSurface.transform.position) / 2f + new Vector3(0f, 0f, -5f);
            this.GrindEffectsEnabled = true;
        }
        else if (this._noseSurface.IsOnGrindableSurface() && !this._tailSurface.IsOnGrindableSurface())
        {
            this.DetermineGrindEffect(this._noseSurface.Surface);
            // With only one end grinding, the effect sits on that end, raised by 0.1 and pulled to
            // z - 5.
            this._currentGrindEffect.transform.position = this._noseSurface.transform.position + new Vector3(0f, 0.1f, -5f);
            this.GrindEffectsEnabled = true;
        }
        else if (this._tailSurface.IsOnGrindableSurface() && !this._noseSurface.IsOnGrindableSurface())
        {
            this.DetermineGrindEffect(this._tailSurface.Surface);
            this._currentGrindEffect.transform.position = this._tailSurface.transform.position + new Vector3(0f, 0.1f, -5f);
            this.GrindEffectsEnabled = true;
        }
        else
        {
            this.GrindEffectsEnabled = false;
        }
        if (this.GrindEffectsEnabled)
        {
            this.UpdateGrindEffects(yetiSpeed);
        }
        this.WaterEffectsEnabled = (this._noseSurface.Surface == SurfaceType.Water || this._tailSurface.Surface == SurfaceType.Water);
        if (this.WaterEffectsEnabled)
        {
            this.UpdateLiquidEffects(yetiSpeed);
        }
    }
    private void UpdateGroundEffects(float yetiSpeed)
    {
        // With the default multiplier 0.13 and speed 10, intensity is 1.3, giving an emission rate
        // of 26, a lifetime of 1.3 and a size between 0.05 and 1.35. The level's YetiPlayer
        // crashing halves all of these.
        float intensity = yetiSpeed * this.ParticleEffectSpeedMultiplier * (GameManager.Instance.LevelManager.YetiPlayer.IsCrashing ? 0.5f : 1f);
        this.SnowPuffEmitter.emissionRate = intensity * 20f;
        this.SnowPuffEmitter.startLifetime = intensity;
        this.SnowPuffEmitter.startSize = 0.05f + Random.value * intensity;
        AudioSource snowTouchAudioSource = this.SnowTouchAudioSource;
        if (snowTouchAudioSource != null)
        {
            // At speed 10, pitch is 0.25 + 0.7 = 0.95 and volume is 0.4 times the settings'
            // SoundVolume; both keep rising with speed.
            snowTouchAudioSource.pitch = 0.25f + yetiSpeed * 0.07f;
            snowTouchAudioSource.volume = (0.1f + yetiSpeed * 0.03f) * GameManager.Instance.Settings.SoundVolume;
        }
    }
    private void DetermineGrindEffect(SurfaceType surfaceType)
    {
        ParticleSystem previousGrindEffect = this._currentGrindEffect;
        // Any other surface type returns early and leaves the current emitter and its sound
        // unchanged.
        switch (surfaceType)
        {
        case SurfaceType.GrindMetal:
            this._currentGrindEffect = this.GrindMetalEmitter;
            break;
        case SurfaceType.GrindRock:
            this._currentGrindEffect = this.GrindStoneEmitter;
            break;
        case SurfaceType.GrindWood:
            this._currentGrindEffect = this.GrindWoodEmitter;
            break;
        case SurfaceType.GrindIce:
            this._currentGrindEffect = this.GrindIceEmitter;
            break;
        default:
            return;
        }
        // GrindEffectsEnabled only stops whatever _currentGrindEffect points at, so the old
        // emitter is put back briefly to stop it and drop its audio source. Switching metal to
        // wood therefore leaves the switch false, and Update's following assignment of true plays
        // the wood emitter and requests the wood sounds.
        if (this._grindEffectsEnabled && previousGrindEffect != this._currentGrindEffect)
        {
            // Stop the old emitter and its loop; the caller enables the new one afterwards.
            ParticleSystem nextGrindEffect = this._currentGrindEffect;
            this._currentGrindEffect = previousGrindEffect;
            this.GrindEffectsEnabled = false;
            this._currentGrindEffect = nextGrindEffect;
        }
    }
    private void UpdateGrindEffects(float yetiSpeed)
    {
        AudioSource grindAudioSource = this.GrindAudioSource;
        if (grindAudioSource != null)
        {
            // At speed 10, pitch is (0.5 + 0.7) × 0.6 = 0.72.
            grindAudioSource.pitch = (0.5f + yetiSpeed * 0.07f) * 0.6f;
        }
        bool facingRight = this._yeti.FacingRight;
        if (facingRight != this._previousFacingRight)
        {
            this._previousFacingRight = facingRight;
            // Flips the y scale sign to mirror the effect when the rider turns; Mathf.Abs keeps it
            // correct however often the facing changes.
            Vector3 localScale = this._currentGrindEffect.transform.localScale;
            if (!facingRight)
            {
                localScale.y = -Mathf.Abs(localScale.y);
            }
            else
            {
                localScale.y = Mathf.Abs(localScale.y);
            }
            this._currentGrindEffect.transform.localScale = localScale;
        }
        // Speed is jittered by up to ±1 and then clamped to 0..1, so the inspector values are
        // upper limits. At speed 5, intensity falls between 0.52 and 0.78; at speed 10 it is
        // always 1.
        float intensity = (yetiSpeed + Random.Range(-1f, 1f)) * this.ParticleEffectSpeedMultiplier;
        intensity = Mathf.Clamp(intensity, 0f, 1f);
        this._currentGrindEffect.startSpeed = this.ParticleStartSpeed * intensity;
        this._currentGrindEffect.startLifetime = this.ParticleStartLifetime * intensity;
        this._currentGrindEffect.startSize = this.ParticleStartSize * intensity;
        this._currentGrindEffect.emissionRate = this.ParticleEmissionRate * intensity;
    }
    private void UpdateLiquidEffects(float yetiSpeed)
    {
        AudioSource waterAudioSource = this.WaterAudioSource;
        if (waterAudioSource != null && !this._yeti.IsCrashing)
        {
            waterAudioSource.pitch = (0.5f + yetiSpeed * 0.07f) * 0.6f;
        }
        bool facingRight = this._yeti.FacingRight;
        if (facingRight != this._previousFacingRight)
        {
            this._previousFacingRight = facingRight;
            Vector3 localScale = this.WaterTrailEmitter.transform.localScale;
            if (!facingRight)
            {
                localScale.y = -Mathf.Abs(localScale.y);
            }
            else
            {
                localScale.y = Mathf.Abs(localScale.y);
            }
            this.WaterTrailEmitter.transform.localScale = localScale;
        }
        // Uses the same jitter and clamp as grinding, but scales the Liquid inspector values.
        float intensity = (yetiSpeed + Random.Range(-1f, 1f)) * this.ParticleEffectSpeedMultiplier;
        intensity = Mathf.Clamp(intensity, 0f, 1f);
        this.WaterTrailEmitter.startSpeed = this.LiquidParticleStartSpeed * intensity;
        this.WaterTrailEmitter.startLifetime = this.LiquidParticleStartLifetime * intensity;
        this.WaterTrailEmitter.startSize = this.LiquidParticleStartSize * intensity;
        this.WaterTrailEmitter.emissionRate = this.LiquidParticleEmissionRate * intensity;
    }
    private void RewindStarted(RecordData data, RewindEventArgs args)
    {
        // The flag is set first so Update cannot turn effects back on. Disabling before Clear both
        // stops emission and removes particles already alive, so none remain from the later
        // timeline.
        this._isRewinding = true;
        this.GroundEffectsEnabled = false;
        this.SnowPuffEmitter.Clear();
        this.GrindEffectsEnabled = false;
        // The grind emitter is null until the first grind, so Clear is guarded here.
        if (this._currentGrindEffect != null)
        {
            this._currentGrindEffect.Clear();
        }
        this.WaterEffectsEnabled = false;
        this.WaterTrailEmitter.Clear();
    }
    private void RewindEnded(RecordData data, RewindEventArgs args)
    {
        // Nothing is restarted here; the next Update compares the surfaces again and switches
        // effects on as needed.
        this._isRewinding = false;
    }
    public void StopSnowboardSounds()
    {
        // Each getter creates its source when none is cached, so these checks can request a sound
        // before stopping it. Sources stopped here stay cached, unlike in the setters.
        if (this.GrindAudioSource != null)
        {
            this.GrindAudioSource.Stop();
        }
        if (this.SnowTouchAudioSource != null)
        {
            this.SnowTouchAudioSource.Stop();
        }
        if (this.WaterAudioSource != null)
        {
            this.WaterAudioSource.Stop();
        }
    }
}
