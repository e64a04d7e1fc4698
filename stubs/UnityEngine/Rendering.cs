// Stand-in for the Unity engine's rendering data: shaders, materials, textures,
// meshes, renderers, colliders and a particle system that holds its particles but
// moves none of them (the mod drives their positions). Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Shader : Object
    {
        internal HashSet<string> Properties;

        private static readonly Shader Lit = new Shader
        {
            name = "HDRP/Lit",
            Properties = new HashSet<string>
            {
                "_BaseColor", "_BaseColorMap", "_MainTex", "_NormalMap", "_NormalScale", "_MaskMap",
                "_Metallic", "_Smoothness", "_SmoothnessRemapMin", "_SmoothnessRemapMax",
                "_DisplacementMode", "_EmissiveColor", "_UseEmissiveIntensity", "_SurfaceType",
                "_BlendMode", "_AlphaCutoffEnable", "_ZWrite", "_TransparentZWrite", "_CullMode",
                "_SrcBlend", "_DstBlend", "_EnableFogOnTransparent", "_DoubleSidedEnable",
            },
        };

        /// <summary>
        /// Any name but HDRP/Lit gives null here, while Unity can also find other shaders.
        /// </summary>
        public static Shader Find(string shaderName) => shaderName == Lit.name ? Lit : null;
    }

    public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2 }

    public class Material : Object
    {
        public readonly Shader shader;
        public int renderQueue;
        public MaterialGlobalIlluminationFlags globalIlluminationFlags;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly HashSet<string> _keywords = new HashSet<string>();
        private readonly HashSet<string> _disabledPasses = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; }

        public bool HasProperty(string property) => shader != null && shader.Properties.Contains(property);
        public void SetFloat(string property, float value) => _values[property] = value;
        public void SetColor(string property, Color value) => _values[property] = value;
        public void SetTexture(string property, Texture2D value) => _values[property] = value;
        /// <summary>
        /// An unset property reads as 0 here (a colour as default), where Unity returns the
        /// shader's default value.
        /// </summary>
        public float GetFloat(string property) => _values.TryGetValue(property, out var v) ? (float)v : 0f;
        public Color GetColor(string property) => _values.TryGetValue(property, out var v) ? (Color)v : default;
        public Texture2D GetTexture(string property) => _values.TryGetValue(property, out var v) ? (Texture2D)v : null;
        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public bool IsKeywordEnabled(string keyword) => _keywords.Contains(keyword);

        public void SetShaderPassEnabled(string pass, bool enabled)
        {
            if (enabled) _disabledPasses.Remove(pass); else _disabledPasses.Add(pass);
        }

        public bool GetShaderPassEnabled(string pass) => !_disabledPasses.Contains(pass);
    }

    public class Texture2D : Object
    {
        public readonly int width, height;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect };
    }

    public class Mesh : Object
    {
        /// <summary>
        /// These are plain fields, so changing an element of an array changes the mesh. In Unity
        /// the getters return copies that must be assigned back.
        /// </summary>
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public int[] triangles = new int[0];
        public Bounds bounds;

        // Each vertex gets the area-weighted mean of its triangles' face normals.
        public void RecalculateNormals()
        {
            var sum = new Vector3[vertices.Length];
            for (int t = 0; t + 2 < triangles.Length; t += 3)
            {
                int a = triangles[t], b = triangles[t + 1], c = triangles[t + 2];
                Vector3 n = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
                sum[a] += n; sum[b] += n; sum[c] += n;
            }
            normals = sum.Select(n => n.normalized).ToArray();
        }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            bounds = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) bounds.Encapsulate(new Bounds(v, Vector3.zero));
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;
    }

    public class MeshRenderer : Renderer { }

    public enum ParticleSystemRenderMode { Billboard, Mesh }
    public enum ParticleSystemRenderSpace { View, World, Local }
    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode;
        public Mesh mesh;
        public ParticleSystemRenderSpace alignment;
    }

    public class BoxCollider : Component
    {
        public Vector3 center, size;
        public bool isTrigger;
    }

    public class ParticleSystem : Component
    {
        public class MainModule
        {
            public bool playOnAwake, loop;
            public float duration, startLifetime, startSpeed, gravityModifier;
            public ParticleSystemSimulationSpace simulationSpace;
            public int maxParticles = 1000;
        }

        public class EmissionModule { public bool enabled = true; }
        public class ShapeModule { public bool enabled = true; }

        public struct Particle { public Vector3 position, velocity; }

        public struct EmitParams
        {
            public Vector3 position, velocity, rotation3D;
            public Color startColor;
            public float startSize, startLifetime;
            public bool applyShapeToPosition;
        }

        public MainModule main { get; } = new MainModule();
        public EmissionModule emission { get; } = new EmissionModule();
        public ShapeModule shape { get; } = new ShapeModule();
        private readonly List<Particle> _particles = new List<Particle>();

        public void Play() { } // the stand-in has no emission of its own to start

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            // StopEmitting leaves the particles in place for good, since nothing here ages them.
            // In Unity they live out their lifetimes.
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) _particles.Clear();
        }

        /// <summary>
        /// Only position and velocity are kept. Size, colour, lifetime and rotation are dropped,
        /// and the particle never ages or dies as it would in Unity.
        /// </summary>
        public void Emit(EmitParams emitParams, int count)
        {
            for (int i = 0; i < count && _particles.Count < main.maxParticles; i++)
                _particles.Add(new Particle { position = emitParams.position, velocity = emitParams.velocity });
        }

        public int GetParticles(Particle[] particles, int size)
        {
            int n = Math.Min(size, _particles.Count);
            _particles.CopyTo(0, particles, 0, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            _particles.Clear();
            _particles.AddRange(particles.Take(Math.Min(size, main.maxParticles)));
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}
