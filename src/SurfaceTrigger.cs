/*
 * Classifies the surface under this object on each physics step from the trigger colliders it
 * overlaps. OnTriggerStay sets one flag per surface type, chosen from the other collider's layer
 * and tag. FixedUpdate collapses those flags into a single Surface value by a fixed priority, then
 * clears them for the next step. The layer indices are static, shared by all instances and looked
 * up in Start.
 */
using System;
using UnityEngine;
using FennoRo;
using FennoRo.GamePlay;

[RequireComponent(typeof(Collider))]
public class SurfaceTrigger : MonoBehaviour
{
    public SurfaceType Surface { get; private set; }

    public static int LayerWorldcollision { get; private set; }
    public static int LayerWorldElements { get; private set; }
    public static int LayerWater { get; private set; }

    /// <summary>
    /// Holds one flag per SurfaceType value, indexed by the enum's integer value, so those values
    /// must run from zero without gaps.
    /// </summary>
    private readonly bool[] _triggersCount = new bool[Enum.GetValues(typeof(SurfaceType)).Length];

    public void Start()
    {
        LayerWorldcollision = LayerMask.NameToLayer("WorldCollision");
        LayerWorldElements = LayerMask.NameToLayer("WorldElements");
        LayerWater = LayerMask.NameToLayer("Water");
    }

    public void FixedUpdate()
    {
        // Unity runs FixedUpdate before the trigger callbacks of the same step, so this reads the
        // flags gathered during the previous step. The priority is water, then the specific grind
        // kinds, plain grind, ground, and Air when nothing was touched.
        if (_triggersCount[(int) SurfaceType.Water])
        {
            Surface = SurfaceType.Water;
        }
        else if (_triggersCount[(int) SurfaceType.GrindMetal])
        {
            Surface = SurfaceType.GrindMetal;
        }
        else if (_triggersCount[(int) SurfaceType.GrindRock])
        {
            Surface = SurfaceType.GrindRock;
        }
        else if (_triggersCount[(int) SurfaceType.GrindWood])
        {
            Surface = SurfaceType.GrindWood;
        }
        else if (_triggersCount[(int) SurfaceType.GrindIce])
        {
            Surface = SurfaceType.GrindIce;
        }
        else if (_triggersCount[(int) SurfaceType.Grind])
        {
            Surface = SurfaceType.Grind;
        }
        else if (_triggersCount[(int) SurfaceType.Ground])
        {
            Surface = SurfaceType.Ground;
        }
        else
        {
            Surface = SurfaceType.Air;
        }

        // Because the flags are cleared here, a surface counts only while stay callbacks keep
        // reporting it. After leaving a surface, Surface drops to the next priority one step
        // later.
        for (var i = 0; i < _triggersCount.Length; i++)
        {
            _triggersCount[i] = false;
        }
    }

    public void OnTriggerStay(Collider other)
    {
        // Water is detected by layer alone and returns early, so its tag is never examined.
        if (other.gameObject.layer == LayerWater)
        {
            _triggersCount[(int) SurfaceType.Water] = true;
            return;
        }

        // Colliders on other layers are ignored. On the two world layers an unrecognized tag
        // counts as Ground.
        if (other.gameObject.layer != LayerWorldcollision && other.gameObject.layer != LayerWorldElements)
            return;

        switch (other.gameObject.tag)
        {
            case "GrindMetal":
                _triggersCount[(int) SurfaceType.GrindMetal] = true;
                break;
            // The tag GrindStone maps to the GrindRock surface type.
            case "GrindStone":
                _triggersCount[(int) SurfaceType.GrindRock] = true;
                break;
            case "GrindWood":
                _triggersCount[(int) SurfaceType.GrindWood] = true;
                break;
            case "GrindIce":
                _triggersCount[(int) SurfaceType.GrindIce] = true;
                break;
            case "Grind":
                _triggersCount[(int) SurfaceType.Grind] = true;
                break;
            default:
                _triggersCount[(int) SurfaceType.Ground] = true;
                break;
        }
    }

    public bool IsOnGrindableSurface()
    {
        return Surface == SurfaceType.Grind || Surface == SurfaceType.GrindMetal || Surface == SurfaceType.GrindRock ||
               Surface == SurfaceType.GrindWood || Surface == SurfaceType.GrindIce;
    }
}
