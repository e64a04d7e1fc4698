using UnityEngine;

namespace SnowGlobe
{
    // Materials are built at runtime on HDRP/Lit and configured from the vanilla
    // templates, so they match the look of the game's own props.
    internal static class Materials
    {
        private static Shader _lit;
        private static Shader Lit
        {
            get
            {
                // The lookup is cached, but while the shader is missing, Shader.Find runs again on
                // every access.
                if (_lit == null) _lit = Shader.Find("HDRP/Lit");
                // This logs on every access while the shader is missing, so once per material
                // built.
                if (_lit == null) SnowGlobePlugin.Log.LogError("HDRP/Lit shader not found - the snow globe will render pink.");
                return _lit;
            }
        }

        private static void ApplyFloats(Material m, (string, float)[] floats)
        {
            // Properties the shader does not have are skipped, so a template entry unknown to
            // HDRP/Lit is ignored rather than set.
            foreach (var (n, v) in floats) if (m.HasProperty(n)) m.SetFloat(n, v);
        }

        private static void ApplyColors(Material m, (string, float, float, float, float)[] colors)
        {
            foreach (var (n, r, g, b, a) in colors) if (m.HasProperty(n)) m.SetColor(n, new Color(r, g, b, a));
        }

        private static void SetTex(Material m, string prop, Texture2D tex)
        {
            // A null texture leaves the template's value in place instead of clearing the slot.
            if (tex != null && m.HasProperty(prop)) m.SetTexture(prop, tex);
        }

        // Keyword sets for opaque materials: the normal + mask set is used only when
        // both maps are supplied, otherwise the plain set.
        private static readonly string[] OpaqueNormalMask =
            { "_DISABLE_SSR_TRANSPARENT", "_MASKMAP", "_NORMALMAP", "_NORMALMAP_TANGENT_SPACE" };
        private static readonly string[] OpaquePlain =
            { "_DISABLE_SSR_TRANSPARENT", "_NORMALMAP_TANGENT_SPACE" };

        /// <summary>Opaque material configured from the vanilla Steel template. Normal and
        /// mask keywords are switched on together only when the bundle supplies both maps.</summary>
        internal static Material Opaque(string name, Texture2D baseMap, Texture2D normal,
            Texture2D mask, Color tint, float smoothnessMax,
            float normalScale = 0.5f, float smoothness = 0.3f, float metallic = 0f)
        {
            var m = new Material(Lit);
            m.name = name;
            ApplyFloats(m, VanillaTemplates.SteelFloats);
            ApplyColors(m, VanillaTemplates.SteelColors);
            // No displacement.
            m.SetFloat("_DisplacementMode", 0f);
            bool hasNormal = normal != null, hasMask = mask != null;
            // One map without the other falls back to the plain set, so neither _NORMALMAP nor
            // _MASKMAP is enabled.
            foreach (var kw in (hasNormal && hasMask) ? OpaqueNormalMask : OpaquePlain) m.EnableKeyword(kw);
            foreach (var pass in VanillaTemplates.SteelDisabledPasses) m.SetShaderPassEnabled(pass, false);
            // 2225 lies in Unity's opaque range, below the 2500 boundary, matching the Steel
            // template's queue.
            m.renderQueue = 2225;
            m.SetColor("_BaseColor", tint);
            SetTex(m, "_BaseColorMap", baseMap);
            // _MainTex is set as well, so code reading Material.mainTexture still finds the base
            // map.
            SetTex(m, "_MainTex", baseMap);
            SetTex(m, "_NormalMap", normal);
            SetTex(m, "_MaskMap", mask);
            // Without a normal map the scale falls back to 1.
            m.SetFloat("_NormalScale", hasNormal ? normalScale : 1f);
            m.SetFloat("_Metallic", metallic);
            m.SetFloat("_Smoothness", smoothness);
            m.SetFloat("_SmoothnessRemapMin", 0f);
            // Mask-map smoothness is remapped into 0..smoothnessMax.
            m.SetFloat("_SmoothnessRemapMax", smoothnessMax);
            return m;
        }

        /// <summary>Dome material configured from the vanilla glass template: faintly tinted,
        /// low alpha, smooth and non-metallic.</summary>
        internal static Material Glass()
        {
            var m = new Material(Lit);
            m.name = "SnowGlobe_Glass";
            ApplyFloats(m, VanillaTemplates.GlassFloats);
            ApplyColors(m, VanillaTemplates.GlassColors);
            foreach (var kw in VanillaTemplates.GlassKeywords) m.EnableKeyword(kw);
            foreach (var pass in VanillaTemplates.GlassDisabledPasses) m.SetShaderPassEnabled(pass, false);
            // 3000 is Unity's Transparent queue, so the dome draws after the opaque contents.
            m.renderQueue = 3000;
            m.SetColor("_BaseColor", new Color(0.82f, 0.92f, 1f, 0.11f)); // transparency is the alpha (11%)
            m.SetFloat("_Metallic", 0f);
            m.SetFloat("_Smoothness", 0.85f);
            return m;
        }

        /// <summary>Snow flake material: opaque, configured from the vanilla Steel template,
        /// with a realtime emissive color.</summary>
        internal static Material Flake()
        {
            var m = new Material(Lit);
            m.name = "SnowGlobe_Flake";
            ApplyFloats(m, VanillaTemplates.SteelFloats);
            ApplyColors(m, VanillaTemplates.SteelColors);
            m.SetFloat("_DisplacementMode", 0f); // no displacement
            // Flakes always take the plain keyword set, because they get no normal or mask map.
            foreach (var kw in OpaquePlain) m.EnableKeyword(kw);
            foreach (var pass in VanillaTemplates.SteelDisabledPasses) m.SetShaderPassEnabled(pass, false);
            m.renderQueue = 2225;
            m.SetColor("_BaseColor", new Color(0.95f, 0.97f, 1f, 1f));
            m.SetFloat("_Metallic", 0f);
            m.SetFloat("_Smoothness", 0.2f);
            m.SetFloat("_UseEmissiveIntensity", 0f);
            // The blue channel above 1 makes this an HDR emissive tint.
            m.SetColor("_EmissiveColor", new Color(0.9f, 1f, 1.15f, 1f));
            m.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
            return m;
        }
    }
}
