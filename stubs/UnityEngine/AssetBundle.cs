// Stand-in for the Unity engine's asset bundles. Here a bundle is a folder that
// holds each asset at its asset path: Wavefront .obj meshes, .png textures and
// Ogg Vorbis .ogg clips, read from the files themselves.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private string _folder;

        /// <summary>
        /// Any existing folder counts as a bundle here, while Unity reads a bundle file.
        /// </summary>
        public static AssetBundle LoadFromFile(string path) =>
            Directory.Exists(path) ? new AssetBundle { _folder = path, name = Path.GetFileName(path) } : null;

        public T LoadAsset<T>(string assetPath) where T : Object
        {
            string file = Path.Combine(_folder, assetPath);
            if (!File.Exists(file)) return null;
            Object asset = Path.GetExtension(file) switch
            {
                ".obj" => LoadModel(file),
                ".png" => LoadTexture(file),
                ".ogg" => LoadClip(file),
                _ => null,
            };
            if (asset != null) asset.name = Path.GetFileNameWithoutExtension(file);
            return asset as T;
        }

        // A model: a GameObject whose child holds the mesh (v, vn and f lines; faces fanned into triangles).
        private static GameObject LoadModel(string file)
        {
            var positions = new List<Vector3>();
            var normalsRead = new List<Vector3>();
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var triangles = new List<int>();
            var corners = new Dictionary<string, int>();
            foreach (string line in File.ReadLines(file))
            {
                string[] f = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 0) continue;
                if (f[0] == "v" || f[0] == "vn")
                {
                    float[] xyz = f.Skip(1).Take(3).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                    (f[0] == "v" ? positions : normalsRead).Add(new Vector3(xyz[0], xyz[1], xyz[2]));
                }
                else if (f[0] == "f")
                {
                    var face = new List<int>();
                    foreach (string corner in f.Skip(1))
                    {
                        if (!corners.TryGetValue(corner, out int index))
                        {
                            string[] refs = corner.Split('/');
                            corners[corner] = index = vertices.Count;
                            vertices.Add(positions[int.Parse(refs[0]) - 1]);
                            if (refs.Length > 2) normals.Add(normalsRead[int.Parse(refs[2]) - 1]);
                        }
                        face.Add(index);
                    }
                    for (int k = 2; k < face.Count; k++) triangles.AddRange(new[] { face[0], face[k - 1], face[k] });
                }
            }
            var mesh = new Mesh { vertices = vertices.ToArray(), triangles = triangles.ToArray() };
            if (normals.Count == vertices.Count) mesh.normals = normals.ToArray(); else mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            var model = new GameObject();
            var child = new GameObject("Mesh");
            child.transform.SetParent(model.transform, false);
            child.AddComponent<MeshFilter>().sharedMesh = mesh;
            return model;
        }

        // The size from the PNG header's IHDR chunk.
        private static Texture2D LoadTexture(string file)
        {
            byte[] png = File.ReadAllBytes(file);
            return new Texture2D(BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20)));
        }

        // The length is the last page's granule position (samples) over the rate in the Vorbis identification header.
        private static AudioClip LoadClip(string file)
        {
            byte[] ogg = File.ReadAllBytes(file);
            int packet = 27 + ogg[26];
            int rate = BinaryPrimitives.ReadInt32LittleEndian(ogg.AsSpan(packet + 12));
            int last = ogg.AsSpan().LastIndexOf(Encoding.ASCII.GetBytes("OggS"));
            long samples = BinaryPrimitives.ReadInt64LittleEndian(ogg.AsSpan(last + 6));
            return new AudioClip { length = (float)samples / rate };
        }
    }
}
