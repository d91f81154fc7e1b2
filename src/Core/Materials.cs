using UnityEngine;

namespace AC6Mod.Core
{
    internal static class Materials
    {
        /// <summary>
        /// A material still on the engine's Standard shader is moved to the game's shader; its
        /// colour is kept, so the paint default read from _Color stays the model's.
        /// </summary>
        internal static void ConvertDefaultShaderToHopoo(Material material)
        {
            if (material.shader == null || material.shader.name != "Standard" || VanillaRefs.HGStandard == null) return;
            Color color = material.GetColor("_Color");
            material.shader = VanillaRefs.HGStandard;
            material.SetColor("_Color", color);
        }
    }
}
