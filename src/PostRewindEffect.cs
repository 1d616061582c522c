using UnityEngine;
using FennoRo.GamePlay;

[RequireComponent(typeof(Camera))]
public class PostRewindEffect : MonoBehaviour
{
    public Shader Shader;

    private Material _material;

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

        // Create the material which will be used to render the effect
        _material = new Material(Shader)
        {
                hideFlags = HideFlags.HideAndDontSave
        };
    }

    public void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        float multiplier = 1;
        // Desaturation is 1 minus time scale, so full colour at normal speed, fully grey when time
        // is stopped or Grayscale is set.
        if (GameManager.Instance.LevelManager.Grayscale)
        {
            multiplier = 0;
        }
        else
        {
            multiplier = Time.timeScale;
        }
        _material.SetFloat("_Desaturation", 1.0f - multiplier);

        // _material is null when Start disabled the component, which is why OnRenderImage must not
        // run then.
        Graphics.Blit(source, destination, _material);
    }
}
