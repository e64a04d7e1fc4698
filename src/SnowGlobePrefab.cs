/*
 * Builds the snow globe scrap item at load time from an asset bundle. CreateItem loads the meshes,
 * textures and clips, then assembles a network prefab. The prefab has a Visual child holding the
 * four mesh parts and a snow particle system, plus a collider, a scan node and two 3D audio
 * sources. It then fills in an Item definition and attaches SnowGlobeItem, passing it the geometry
 * it needs: dome centre and radius, floor height, and a height field of the island surface built
 * by BuildHeightField. FindMesh, AddPart and BuildFlakeMesh are helpers that CreateItem calls
 * along the way.
 */
using System;
using System.Linq;
using LethalLib.Modules;
using UnityEngine;
using UnityEngine.Rendering;

namespace SnowGlobe
{
    internal static class SnowGlobePrefab
    {
        /// <summary>
        /// Upper limit on snow particles alive at once; used as the particle system's maxParticles.
        /// </summary>
        internal const int FlakeCount = 600;
        /// <summary>
        /// Cells per side of the island height field, so the array holds 96 × 96 = 9216 heights.
        /// </summary>
        internal const int GroundGrid = 96;

        internal static Item CreateItem(AssetBundle bundle)
        {
            // Resolves a short texture name to its full bundle path, e.g. "Base_Normal" becomes
            // "Assets/Source/Base_Normal.png".
            Texture2D Tex(string name) => bundle.LoadAsset<Texture2D>("Assets/Source/" + name + ".png");

            Mesh baseMesh = FindMesh(bundle, "Base");
            Mesh plaqueMesh = FindMesh(bundle, "Plaque");
            Mesh domeMesh = FindMesh(bundle, "Dome");
            Mesh islandMesh = FindMesh(bundle, "Island");

            AudioClip chimeClip = bundle.LoadAsset<AudioClip>("Assets/Source/ShakeGlobeSound.ogg");
            // A one-sample, one-channel clip at 44100 Hz, later assigned as the item's pocket
            // sound.
            AudioClip pocketClip = AudioClip.Create("SnowGlobeSilence", 1, 1, 44100, false);
            AudioClip musicClip = bundle.LoadAsset<AudioClip>("Assets/Source/MusicBox.ogg");
            Texture2D iconTex = bundle.LoadAsset<Texture2D>("Assets/Source/SnowGlobeIcon.png");

            // Base and plaque share the same tint and scalar settings and differ only in their
            // texture set.
            Material baseMat = Materials.Opaque("SnowGlobe_Base", Tex("Base_BaseMap"), Tex("Base_Normal"), Tex("Base_MaskMap"), new Color(0.85f, 0.85f, 0.85f, 1f), 0.65f, 0.5f, 0.3f, 0f);
            Material plaqueMat = Materials.Opaque("SnowGlobe_Plaque", Tex("Plaque_BaseMap"), Tex("Plaque_Normal"), Tex("Plaque_MaskMap"), new Color(0.85f, 0.85f, 0.85f, 1f), 0.65f, 0.5f, 0.3f, 0f);
            // The island gets a base map only; its normal and mask slots are passed as null.
            Material islandMat = Materials.Opaque("SnowGlobe_Island", Tex("Island_BaseMap"), null, null, Color.white, 0.2f, 1f, 0.12f, 0f);
            Material glassMat = Materials.Glass();
            Material flakeMat = Materials.Flake();

            // Built once here and shared by the particle renderer for every flake.
            Mesh flakeMesh = BuildFlakeMesh();

            // Network prefab root on the props layer.
            GameObject root = NetworkPrefabs.CreateNetworkPrefab("SnowGlobe");
            root.layer = LayerMask.NameToLayer("Props");
            root.tag = "PhysicsProp";

            GameObject visual = new GameObject("Visual");
            visual.transform.SetParent(root.transform, false);
            // Set before the AddPart calls, because each part copies its parent's layer.
            visual.layer = root.layer;

            AddPart(visual.transform, "Base", baseMesh, baseMat);
            AddPart(visual.transform, "Plaque", plaqueMesh, plaqueMat);
            AddPart(visual.transform, "Island", islandMesh, islandMat);
            // The dome is the only part given glassMat, which the shadow loop below relies on.
            AddPart(visual.transform, "Dome", domeMesh, glassMat);

            // Collision box spanning the base, the plaque and the glass.
            BoxCollider col = root.AddComponent<BoxCollider>();
            Bounds baseBounds = baseMesh.bounds;
            Bounds domeBounds = domeMesh.bounds;
            // Bounds is a struct, so overall is a copy and Encapsulate leaves baseBounds unchanged
            // for the later floorY and height-field use. The island is left out of this union.
            Bounds overall = baseBounds;
            overall.Encapsulate(domeBounds);
            overall.Encapsulate(plaqueMesh.bounds);
            col.center = overall.center;
            // Visual and its parts sit at identity local transforms, so mesh-space bounds line up
            // directly with the root's space.
            col.size = overall.size;

            // Scan node trigger.
            GameObject scanGo = new GameObject("ScanNode");
            scanGo.transform.SetParent(root.transform, false);
            scanGo.layer = LayerMask.NameToLayer("ScanNode");
            scanGo.transform.localPosition = overall.center;
            BoxCollider scanCol = scanGo.AddComponent<BoxCollider>();
            scanCol.isTrigger = true;
            // The scan trigger is 10% larger per axis; for example, a 0.2 × 0.3 × 0.2 box becomes
            // 0.22 × 0.33 × 0.22.
            scanCol.size = overall.size * 1.1f;
            ScanNodeProperties scan = scanGo.AddComponent<ScanNodeProperties>();
            scan.maxRange = 13;
            scan.minRange = 1;
            scan.requiresLineOfSight = true;
            scan.headerText = "Snow Globe";
            scan.subText = "Value: ";
            scan.scrapValue = 0;
            scan.creatureScanID = -1;
            scan.nodeType = 2;

            // Shake sound source on the root so it moves with the globe.
            AudioSource audioSource = root.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.spatialBlend = 1f;
            audioSource.rolloffMode = AudioRolloffMode.Linear;
            audioSource.minDistance = 3f;
            audioSource.maxDistance = 45f;
            // Fully spatial sound with linear falloff from full volume at 3 m to silent at 45 m;
            // Doppler pitch shift is off.
            audioSource.dopplerLevel = 0f;

            GameObject musicGo = new GameObject("MusicBox");
            musicGo.transform.SetParent(root.transform, false);
            AudioSource musicSource = musicGo.AddComponent<AudioSource>();
            musicSource.playOnAwake = false;
            musicSource.loop = false;
            musicSource.spatialBlend = 1f;
            musicSource.rolloffMode = AudioRolloffMode.Linear;
            musicSource.minDistance = 2.5f;
            musicSource.maxDistance = 38f;
            musicSource.dopplerLevel = 0f;
            // The music clip is preassigned here, while the shake clip is handed to the item
            // component as chime and not set on audioSource.
            musicSource.clip = musicClip;

            // Snow particle system with a capped particle budget.
            GameObject snowGo = new GameObject("Snow");
            snowGo.transform.SetParent(visual.transform, false);
            snowGo.layer = root.layer;
            ParticleSystem ps = snowGo.AddComponent<ParticleSystem>();
            // Stops and clears the system before the main module is edited, because Unity rejects
            // changing duration while a system is playing.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            ParticleSystem.MainModule main = ps.main;
            main.playOnAwake = false;
            main.loop = true;
            // The very long duration and lifetime keep flakes from expiring. Emission and shape
            // are disabled below, so nothing spawns particles on its own.
            main.duration = 100000f;
            // Local simulation space makes the flakes move with the globe instead of staying
            // behind in world space.
            main.simulationSpace = ParticleSystemSimulationSpace.Local;
            main.maxParticles = FlakeCount;
            main.startLifetime = 100000f;
            main.startSpeed = 0f;
            main.gravityModifier = 0f;
            ParticleSystem.EmissionModule emission = ps.emission;
            emission.enabled = false;
            ParticleSystem.ShapeModule shape = ps.shape;
            shape.enabled = false;
            ParticleSystemRenderer psr = snowGo.GetComponent<ParticleSystemRenderer>();
            psr.renderMode = ParticleSystemRenderMode.Mesh;
            psr.mesh = flakeMesh;
            psr.sharedMaterial = flakeMat;
            psr.shadowCastingMode = ShadowCastingMode.Off;
            psr.receiveShadows = false;
            // Local alignment orients each flake mesh by the system's transform rather than
            // turning it toward the camera.
            psr.alignment = ParticleSystemRenderSpace.Local;

            // The glass shell casts no shadow.
            foreach (MeshRenderer mr in visual.GetComponentsInChildren<MeshRenderer>())
            {
                // Matches by material reference, so only the Dome part is affected.
                if (mr.sharedMaterial == glassMat) mr.shadowCastingMode = ShadowCastingMode.Off;
            }

            // Item definition.
            Item item = ScriptableObject.CreateInstance<Item>();
            item.name = "SnowGlobeItem";
            item.itemName = "Snow Globe";
            item.isScrap = true;
            item.minValue = 60;
            item.maxValue = 130;
            item.weight = 1.05f;
            item.twoHanded = false;
            item.canBeGrabbedBeforeGameStart = true;
            item.itemSpawnsOnGround = true;
            item.isConductiveMetal = false;
            item.requiresBattery = false;
            item.automaticallySetUsingPower = false;
            item.holdButtonUse = false;
            item.itemIsTrigger = false;
            item.syncGrabFunction = true;
            item.syncUseFunction = true;
            item.syncDiscardFunction = true;
            item.syncInteractLRFunction = true;
            item.saveItemVariable = false;
            item.canBeInspected = true;
            item.allowDroppingAheadOfPlayer = true;
            item.restingRotation = Vector3.zero;
            item.verticalOffset = 0f;
            item.floorYOffset = 0;
            // These offsets set how the globe sits in the player's hand.
            item.rotationOffset = new Vector3(0f, 0f, -90f);
            item.positionOffset = new Vector3(-0.01f, 0f, -0.10f);
            item.grabAnim = "";
            item.useAnim = "";
            item.pocketAnim = "";
            item.throwAnim = "";
            item.toolTips = new string[] { "Shake : [LMB]" };
            item.pocketSFX = pocketClip;
            // The sprite covers the whole icon texture, with a centred pivot and 100 pixels per
            // unit.
            item.itemIcon = Sprite.Create(iconTex, new Rect(0f, 0f, iconTex.width, iconTex.height), new Vector2(0.5f, 0.5f), 100f);
            item.spawnPrefab = root;

            SnowGlobeItem comp = root.AddComponent<SnowGlobeItem>();
            comp.itemProperties = item;
            // Returns the first MeshRenderer in hierarchy order, which is the Base part because it
            // was added first; the particle renderer is not a MeshRenderer.
            comp.mainObjectRenderer = visual.GetComponentsInChildren<MeshRenderer>().FirstOrDefault();
            comp.grabbable = true;
            comp.grabbableToEnemies = true;
            // The cooldown is read from settings once, when the prefab is built.
            comp.useCooldown = Settings.ShakeCooldown.Value;
            comp.visual = visual.transform;
            comp.snowSystem = ps;
            comp.snowRenderer = psr;
            comp.audioSource = audioSource;
            comp.chime = chimeClip;
            comp.musicSource = musicSource;
            comp.domeCenter = domeBounds.center;
            // The dome radius is taken as half the dome's x width.
            comp.domeRadius = domeBounds.extents.x;
            comp.floorY = baseBounds.max.y;
            // The grid spans x and z from −radius to +radius around the mesh origin, with the base
            // top as its floor.
            comp.groundHeights = BuildHeightField(islandMesh, baseBounds.max.y, domeBounds.extents.x, GroundGrid);

            return item;
        }

        private static Mesh FindMesh(AssetBundle bundle, string key)
        {
            // Each part is expected as an imported .obj prefab named SnowGlobe plus the key.
            GameObject prefab = bundle.LoadAsset<GameObject>("Assets/Source/SnowGlobe" + key + ".obj");
            MeshFilter mf = prefab != null ? prefab.GetComponentInChildren<MeshFilter>(true) : null;
            if (mf == null || mf.sharedMesh == null) SnowGlobePlugin.Log.LogError("Mesh 'SnowGlobe" + key + "' not found in bundle.");
            // On a missing prefab or mesh this logs an error and returns null rather than
            // throwing.
            return mf != null ? mf.sharedMesh : null;
        }

        private static void AddPart(Transform parent, string name, Mesh mesh, Material mat)
        {
            GameObject part = new GameObject(name);
            // Passing false keeps local identity, so the part shares Visual's space and bounds
            // need no conversion.
            part.transform.SetParent(parent, false);
            part.layer = parent.gameObject.layer;
            MeshFilter mf = part.AddComponent<MeshFilter>();
            mf.sharedMesh = mesh;
            MeshRenderer mr = part.AddComponent<MeshRenderer>();
            // Mesh and material are assigned as shared references, so every part using glassMat
            // holds the same material instance.
            mr.sharedMaterial = mat;
        }

        // Rasterises the island mesh's upward-facing triangles into a height field: each cell keeps the highest island point above it. Cells the island does not touch stay at the base's own floor.
        private static float[] BuildHeightField(Mesh island, float baseTop, float extent, int n)
        {
            float[] h = new float[n * n];
            // The array is flattened row by row, with index k * n + i (k is the z row, i the x
            // column). Every cell starts at baseTop, and later writes only raise values, so no
            // cell ever drops below the base.
            for (int i = 0; i < h.Length; i++) h[i] = baseTop;
            try
            {
                Vector3[] verts = island.vertices;
                Vector3[] normals = island.normals;
                int[] tris = island.triangles;
                // The spacing between n grid points is 2 × extent / (n − 1); for extent 0.1 and n
                // 96 that is 0.2 / 95 ≈ 0.0021.
                float step = (2f * extent) / (n - 1);
                for (int t = 0; t < tris.Length; t += 3)
                {
                    int a = tris[t], b = tris[t + 1], c = tris[t + 2];
                    // Triangles whose average normal has y below 0.05 (steep, vertical or facing
                    // down) are skipped. When the normal count does not match the vertex count,
                    // every triangle is used.
                    if (normals.Length != 0 && normals.Length == verts.Length && (normals[a].y + normals[b].y + normals[c].y) / 3f < 0.05f) continue;
                    Vector3 pa = verts[a], pb = verts[b], pc = verts[c];
                    float xMin = Mathf.Min(pa.x, Mathf.Min(pb.x, pc.x)), xMax = Mathf.Max(pa.x, Mathf.Max(pb.x, pc.x));
                    float zMin = Mathf.Min(pa.z, Mathf.Min(pb.z, pc.z)), zMax = Mathf.Max(pa.z, Mathf.Max(pb.z, pc.z));
                    int i0 = Mathf.Max(0, Mathf.FloorToInt((xMin + extent) / step));
                    // Floor and ceil widen the triangle's x range to whole cells, then clamp to
                    // the grid. For example, xMin −0.05 with extent 0.1 gives 0.05 / 0.0021 ≈
                    // 23.75, which floors to column 23.
                    int i1 = Mathf.Min(n - 1, Mathf.CeilToInt((xMax + extent) / step));
                    int k0 = Mathf.Max(0, Mathf.FloorToInt((zMin + extent) / step));
                    int k1 = Mathf.Min(n - 1, Mathf.CeilToInt((zMax + extent) / step));
                    float den = (pb.z - pc.z) * (pa.x - pc.x) + (pc.x - pb.x) * (pa.z - pc.z);
                    // den is twice the signed area of the triangle projected onto x/z. A near-zero
                    // value means the triangle is edge-on from above, and dividing by it would
                    // blow up.
                    if (Mathf.Abs(den) < 1e-12f) continue;
                    for (int k = k0; k <= k1; k++)
                    {
                        float z = k * step - extent;
                        for (int i = i0; i <= i1; i++)
                        {
                            float x = i * step - extent;
                            float w0 = ((pb.z - pc.z) * (x - pc.x) + (pc.x - pb.x) * (z - pc.z)) / den;
                            float w1 = ((pc.z - pa.z) * (x - pc.x) + (pa.x - pc.x) * (z - pc.z)) / den;
                            // The three barycentric weights of grid point (x, z) sum to 1; all
                            // three are non-negative only inside the triangle.
                            float w2 = 1f - w0 - w1;
                            // The −0.02 tolerance lets points just past an edge count, which
                            // closes hairline gaps along shared edges.
                            if (w0 < -0.02f || w1 < -0.02f || w2 < -0.02f) continue;
                            float y = w0 * pa.y + w1 * pb.y + w2 * pc.y;
                            // Where triangles overlap a cell, the highest interpolated height
                            // wins.
                            if (y > h[k * n + i]) h[k * n + i] = y;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SnowGlobePlugin.Log.LogWarning(
                    "Could not build the island height map, snow will rest on the base only: "
                    + ex.Message);
            }
            // If an exception stopped the loop, cells written before it keep their values and the
            // rest stay at baseTop.
            return h;
        }

        private static Mesh BuildFlakeMesh()
        {
            // The six tips of an octahedron, 0.5 from the centre along each axis, so a flake is
            // one unit across before particle scaling.
            Vector3[] verts = new Vector3[] {
                new Vector3( 0.5f, 0f, 0f), new Vector3(-0.5f, 0f, 0f),
                new Vector3( 0f, 0.5f, 0f), new Vector3( 0f, -0.5f, 0f),
                new Vector3( 0f, 0f, 0.5f), new Vector3( 0f, 0f, -0.5f)
            };
            int[] faces = new int[] { 2,4,0, 2,1,4, 2,5,1, 2,0,5, 3,0,4, 3,4,1, 3,1,5, 3,5,0 };
            Mesh m = new Mesh();
            m.name = "SnowFlake";
            Vector3[] v = new Vector3[faces.Length * 2];
            int[] idx = new int[faces.Length * 2];
            // Each face gets its own three vertices instead of sharing them, so RecalculateNormals
            // yields flat per-face normals.
            for (int i = 0; i < faces.Length; i++) { v[i] = verts[faces[i]]; idx[i] = i; }
            for (int i = 0; i < faces.Length; i += 3)
            {
                v[faces.Length + i] = verts[faces[i]];
                v[faces.Length + i + 1] = verts[faces[i + 2]];
                // The second copy swaps each face's last two vertices to reverse its winding, so
                // the flake shows from both sides. This gives 48 vertices and 16 triangles in
                // total.
                v[faces.Length + i + 2] = verts[faces[i + 1]];
                idx[faces.Length + i] = faces.Length + i;
                idx[faces.Length + i + 1] = faces.Length + i + 1;
                idx[faces.Length + i + 2] = faces.Length + i + 2;
            }
            m.vertices = v;
            m.triangles = idx;
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }
    }
}
