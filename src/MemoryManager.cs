/*
 * Broadcasts a memory-clean request to subscribers, then unloads unused assets and forces a
 * garbage collection; the instance method lets a platform memory warning trigger a deep clean.
 */
using System;
using UnityEngine;
using GameObject = UnityEngine.GameObject;
using SystemInfo = UnityEngine.SystemInfo;
using Input = UnityEngine.Input;

public class MemoryManager : MonoBehaviour
{
    public delegate void FreeMemoryDelegate(FreeMemorygArgs eventArgs);

    public enum MemoryCleanType
    {
        CleanDeep,
        CleanShallow
    }

    public static event FreeMemoryDelegate FreeMemoryEvent;

    /// <summary>
    /// Raising the event with no subscribers does nothing.
    /// </summary>
    private static void OnFreeMemory(FreeMemorygArgs eventArgs)
    {
        if(FreeMemoryEvent != null)
            FreeMemoryEvent(eventArgs);
    }

    // iOS only
    public void IOSMemoryWarning()
    {
        FreeMemory(MemoryCleanType.CleanDeep);
    }

    /// <summary>
    /// Handlers run first, so any references they drop can be reclaimed by the asset unload and
    /// GC.Collect that follow.
    /// </summary>
    public static void FreeMemory(MemoryCleanType memoryClean)
    {
        // dispatch event
        OnFreeMemory(new FreeMemorygArgs(memoryClean));

        // manual asset cleanup
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }
}
