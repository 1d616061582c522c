// Stand-in for UnityEngine's LayerMask (engine not available here).
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        // Unity's built-in layers; the project's own layers (its TagManager is not here) get the
        // user slots from 8 on in the order they are first asked for.
        private static readonly Dictionary<string, int> Layers = new Dictionary<string, int>
        {
            { "Default", 0 },
            { "TransparentFX", 1 },
            { "Ignore Raycast", 2 },
            { "Water", 4 },
            { "UI", 5 }
        };

        private static int _nextUserLayer = 8;

        public static int NameToLayer(string layerName)
        {
            int layer;
            if (!Layers.TryGetValue(layerName, out layer))
            {
                layer = _nextUserLayer++;
                Layers.Add(layerName, layer);
            }
            return layer;
        }
    }
}
