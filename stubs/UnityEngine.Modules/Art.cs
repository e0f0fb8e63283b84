// Stand-in helpers (namespace StandIn, never seen by the game): placeholder art for hosts, i.e. named blank assets
// that carry only the data the game's code reads (clip lengths, frame counts, colours, feature lists).
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace StandIn
{
    public static class Art
    {
        /// <summary>A blank sprite named <paramref name="name"/>.</summary>
        public static Sprite Sprite(string name)
        {
            var s = UnityEngine.Sprite.Create(new Texture2D(4, 4) { name = name }, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            s.name = name; return s;
        }

        /// <summary>A silent clip <paramref name="seconds"/> long (44.1 kHz stereo).</summary>
        public static AudioClip Clip(string name, float seconds) =>
            AudioClip.Create(name, Mathf.RoundToInt(seconds * 44100f), 2, 44100, false);

        /// <summary>A material whose main colour (and any other colour properties given) is set.</summary>
        public static Material Material(string name, Color color, params (string property, Color value)[] colors)
        {
            var m = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = name, color = color };
            foreach (var (p, v) in colors) m.SetColor(p, v);
            return m;
        }

        /// <summary>A video clip of <paramref name="frameCount"/> frames at <paramref name="frameRate"/> frames per second.</summary>
        public static UnityEngine.Video.VideoClip Video(string name, ulong frameCount, double frameRate = 30) =>
            new UnityEngine.Video.VideoClip { name = name, frameCount = frameCount, frameRate = frameRate };

        /// <summary>A volume profile holding one Bloom, to assign to <c>Volume.sharedProfile</c>.</summary>
        public static VolumeProfile BloomProfile(string name, float intensity = 1f)
        {
            var p = ScriptableObject.CreateInstance<VolumeProfile>(); p.name = name;
            p.Add<Bloom>().intensity.value = intensity;
            return p;
        }

        /// <summary>URP renderer data whose rendererFeatures list holds <paramref name="features"/> in order.</summary>
        public static UniversalRendererData RendererData(string name, params ScriptableRendererFeature[] features)
        {
            var d = ScriptableObject.CreateInstance<UniversalRendererData>(); d.name = name;
            d.rendererFeatures.AddRange(features);
            return d;
        }
    }
}
