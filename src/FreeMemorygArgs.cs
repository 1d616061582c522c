/*
 * Carries the requested clean type to FreeMemoryEvent handlers; the property can still be set
 * after construction.
 */
using UnityEngine;

public class FreeMemorygArgs
{
    public FreeMemorygArgs(MemoryManager.MemoryCleanType memoryCleanType)
    {
        this.MemoryCleanType =  memoryCleanType;
    }

    public MemoryManager.MemoryCleanType MemoryCleanType { get; set; }
}
