/*
 * Turns a physics collision with world-collision or world-element layers into a crash of the
 * level's yeti player. Nothing happens if the yeti is already crashing, and a protection item
 * absorbs the hit instead when one is held.
 */
using UnityEngine;
using FennoRo.GamePlay;

[RequireComponent(typeof(Collider))]
public class YetiCrash : MonoBehaviour
{
    public static Vector3 CollisionNormal { get; private set; }

    public void OnCollisionEnter(Collision collision)
    {
        YetiPlayer yeti = GameManager.Instance.LevelManager.YetiPlayer;
        if (yeti.IsCrashing) { return; }

        int layer = collision.gameObject.layer;
        if (layer == SurfaceTrigger.LayerWorldcollision || layer == SurfaceTrigger.LayerWorldElements)
        {
            if (yeti.HasProtection)
            {
                yeti.UseProtection();
            }
            else
            {
                // The first contact normal is stored in the static property, so it holds the
                // latest crash from any instance.
                CollisionNormal = collision.contacts[0].normal;
                if (collision.gameObject.tag == "Ground")
                {
                    yeti.CrashWithEffect();
                }
                else
                {
                    yeti.Crash();
                }
            }
        }
    }
}
