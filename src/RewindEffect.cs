using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using FennoRo.GamePlay;

/// <summary>
/// Blurs and distorts the camera image while rewinding, with stripes and a moving refresh line
/// drawn over the GUI.
/// </summary>
[RequireComponent(typeof(Camera))]
public class RewindEffect : MonoBehaviour
{
    /// <summary>
    /// The number of multipliers to remember for calculating the effect.
    /// </summary>
    public int MultipliersCount = 10;

    /// <summary>
    /// The shader to use for the effect.
    /// </summary>
    public Shader Shader;

    /// <summary>
    /// A value that simulates how quickly the player is rewinding.
    /// </summary>
    public float RewindSpeedMultiplier = 1;

    /// <summary>
    /// The amount of distortion to add in the vertical blur.
    /// </summary>
    public float DistortionRippleAmount;

    /// <summary>
    /// The width of the distortion to add in the vertical blur.
    /// </summary>
    public float DistortionRippleWidth;

    /// <summary>
    /// The texture to use for the stripes while rewinding.
    /// </summary>
    public Texture StripesTexture;

    /// <summary>
    /// The vertical stretch of the stripes.
    /// </summary>
    public float StripesHeightMultiplier = 0.125f;

    /// <summary>
    /// The texture to use for the vertically moving line in the stripes.
    /// </summary>
    public Texture RefreshLineTexture;

    /// <summary>
    /// The speed into with the refresh line moves downward.
    /// </summary>
    public float RefreshLineSpeed = 400;

    /// <summary>
    /// If true, this effect should be rendered simpler and with fewer effects. Use this if the target platform can't
    /// blur. Is Android compatible.
    /// </summary>
    public bool UseSimplifiedRewindEffect;

    #region Private fields

    private Material _material;
    private float _stripesHeight;
    private Rect _stripesTexturePositioning;
    private Rect _stripesTextureCoordinates;

    /// <summary>
    /// A simple queue that holds the most recently added multipliers, which are then averaged.
    /// </summary>
    private readonly Queue<float> _multipliers = new Queue<float>();

    #endregion

    #region Public methods

    public float Multiplier
    {
        set
        {
            // Stored values are always in 0..1 after scaling by RewindSpeedMultiplier.
            _multipliers.Enqueue(Mathf.Clamp(Mathf.Abs(value) * RewindSpeedMultiplier, 0, 1));
        }
    }

    public void Start()
    {
        // Disable if we don't support image effects
        if (!SystemInfo.supportsImageEffects)
        {
            enabled = false;
            return;
        }

        // Disable if the shaders don't run on the users graphics card
        if (!Shader || !Shader.isSupported)
        {
            enabled = false;
            return;
        }

        if (StripesTexture == null)
        {
            Debug.LogError("Error in RewindEffect: Stripes texture not set in inspector.", gameObject);
            // Returning here leaves the component enabled with no material, so OnRenderImage would
            // fail.
            return;
        }

        if (RefreshLineTexture == null)
        {
            Debug.LogError("Error in RewindEffect: Refresh line texture not set in inspector.", gameObject);
            return;
        }

        // Create the material which will be used to render the effect
        _material = new Material(Shader)
        {
                hideFlags = HideFlags.HideAndDontSave
        };


        _material.SetFloat("_DistortionRippleAmount", DistortionRippleAmount);
        _material.SetFloat("_DistortionRippleWidth", DistortionRippleWidth);
        _material.SetFloat("_ViewportHeight", Screen.height);

        // Integer division rounds the stripes up to whole texture tiles covering the screen: a
        // 1080 px screen and 256 px texture give (4 + 1) * 256 = 1280.
        _stripesHeight = (Screen.height / StripesTexture.height + 1) * StripesTexture.height;

        // Seeds the queue so Average never runs on an empty sequence.
        _multipliers.Enqueue(0.1f);

        _stripesTexturePositioning = new Rect(0, 0, Screen.width, _stripesHeight);
        // The V range is over 1, so the stripes texture repeats vertically at
        // StripesHeightMultiplier scale.
        _stripesTextureCoordinates = new Rect(0, 0, 1, _stripesHeight * StripesHeightMultiplier);

        // Disable until the parent ManagerView tells this effect to enable
        enabled = false;
    }

    public void OnGUI()
    {
        // Place the stripes in front of other GUI elements
        GUI.depth = 0;

        // Draw the stripes texture
        if (UseSimplifiedRewindEffect)
        {
            GUI.DrawTexture(_stripesTexturePositioning, StripesTexture);
        }
        else
        {
            GUI.DrawTextureWithTexCoords(_stripesTexturePositioning, StripesTexture, _stripesTextureCoordinates);
        }

        // Calculate line Y position
        float lineYPosition = (Time.time * RefreshLineSpeed) % Screen.height;

        // Draw the refresh line
        GUI.DrawTexture(new Rect(0, lineYPosition, Screen.width, RefreshLineTexture.height), RefreshLineTexture);
    }

    public void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        float multiplier = GameManager.Instance.LevelManager.PlayerDataRecorder.AddedTime;
        _multipliers.Enqueue(Mathf.Clamp(Mathf.Abs(multiplier) * RewindSpeedMultiplier, 0, 1));
        // Keeps only the latest MultipliersCount values, so the shader gets a moving average that
        // smooths sudden speed changes.
        while (_multipliers.Count > MultipliersCount)
        {
            _multipliers.Dequeue();
        }

        _material.SetFloat("_Multiplier", _multipliers.Average());

        Graphics.Blit(source, destination, _material);
    }

    #endregion
}
