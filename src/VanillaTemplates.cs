/*
 * Holds fixed material settings as tables: one set for an opaque steel surface and one for a
 * transparent glass surface. Each set lists float properties, colours, shader keywords (glass
 * only) and shader passes to switch off.
 */
namespace SnowGlobe
{
    // HDRP/Lit values of the game's own surfaces that the runtime materials copy:
    // an opaque metal (Steel) and an alpha-blended transparent surface (Glass).
    internal static class VanillaTemplates
    {
        /// <summary>
        /// Each pair is a shader property name and the float to set on it.
        /// </summary>
        internal static readonly (string, float)[] SteelFloats =
        {
            ("_SurfaceType", 0f), ("_BlendMode", 0f), ("_AlphaCutoffEnable", 0f), ("_ZWrite", 1f),
            ("_CullMode", 2f), ("_SrcBlend", 1f), ("_DstBlend", 0f), ("_Metallic", 1f), ("_Smoothness", 0.5f),
        };

        /// <summary>
        /// Each entry is a property name followed by red, green, blue and alpha.
        /// </summary>
        internal static readonly (string, float, float, float, float)[] SteelColors =
        {
            ("_BaseColor", 0.7f, 0.7f, 0.7f, 1f), ("_EmissiveColor", 0f, 0f, 0f, 1f),
        };

        /// <summary>
        /// The passes named here are switched off on the steel material.
        /// </summary>
        internal static readonly string[] SteelDisabledPasses =
        {
            "DistortionVectors", "MOTIONVECTORS", "TransparentDepthPrepass", "TransparentDepthPostpass",
            "TransparentBackface", "RayTracingPrepass",
        };

        // Transparency is the alpha of _BaseColor, blended over what lies behind.
        internal static readonly (string, float)[] GlassFloats =
        {
            ("_SurfaceType", 1f), ("_BlendMode", 0f), ("_AlphaCutoffEnable", 0f), ("_ZWrite", 0f),
            ("_TransparentZWrite", 0f), ("_CullMode", 0f), ("_DoubleSidedEnable", 1f), ("_SrcBlend", 1f),
            ("_DstBlend", 10f), ("_EnableFogOnTransparent", 1f), ("_Metallic", 0f), ("_Smoothness", 0.9f),
        };

        /// <summary>
        /// An alpha of 0.1 leaves the glass mostly see-through.
        /// </summary>
        internal static readonly (string, float, float, float, float)[] GlassColors =
        {
            ("_BaseColor", 1f, 1f, 1f, 0.1f), ("_EmissiveColor", 0f, 0f, 0f, 1f),
        };

        internal static readonly string[] GlassKeywords =
        {
            "_SURFACE_TYPE_TRANSPARENT", "_BLENDMODE_ALPHA", "_ENABLE_FOG_ON_TRANSPARENT",
            "_DOUBLESIDED_ON", "_NORMALMAP_TANGENT_SPACE",
        };

        /// <summary>
        /// Unlike the steel list, this one does not name TransparentBackface, so that pass stays on
        /// for glass.
        /// </summary>
        internal static readonly string[] GlassDisabledPasses =
        {
            "DistortionVectors", "MOTIONVECTORS", "TransparentDepthPrepass", "TransparentDepthPostpass",
            "RayTracingPrepass",
        };
    }
}
