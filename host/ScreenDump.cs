// The `screen` command: prints what the screen shows as text.
using System.Globalization;
using System.Linq;
using System.Text;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Builds the text for the screen command: a header with unscaled time, the loaded scenes with the
/// active one starred, the display mode, then each active root canvas walked depth-first, then
/// every playing audio source that has a clip. Walk prints a node's visible graphics and enabled
/// slider, indenting two spaces per level, and recurses into its children. Text calls it once per
/// root canvas.
/// </summary>
public static class ScreenDump
{
    public static string Text()
    {
        var sb = new StringBuilder();
        sb.AppendLine(string.Create(CultureInfo.InvariantCulture, $"== screen t={Time.unscaledTime:0.00}s ==="));
        var active = SceneManager.GetActiveScene();
        // Scenes are listed in SceneManager's index order, and the active one gets a trailing
        // asterisk, e.g. "Boot, Game*".
        var names = Enumerable.Range(0, SceneManager.sceneCount).Select(SceneManager.GetSceneAt)
            .Select(s => s == active ? s.name + "*" : s.name);
        sb.AppendLine("scenes: " + string.Join(", ", names));
        sb.AppendLine($"display: {Screen.currentResolution} {Screen.fullScreenMode}");
        foreach (var canvas in Engine.Live<Canvas>())
        {
            if (!canvas.isActiveAndEnabled || canvas.GetComponentInParent<Canvas>() != canvas) continue;
            // Canvases nested under another canvas are skipped here because their root canvas's
            // Walk already reaches them, so each canvas is printed once.
            if (canvas.transform.parent != null && canvas.transform.parent.GetComponentInParent<Canvas>() != null) continue;
            sb.AppendLine($"canvas {canvas.name}");
            Walk(canvas.transform, sb, 1);
        }
        foreach (var source in Engine.Live<AudioSource>())
        {
            if (source.isActiveAndEnabled && source.isPlaying && source.clip != null)
                sb.AppendLine(string.Create(CultureInfo.InvariantCulture, $"audio {source.clip.name} volume={source.volume:0.00}"));
        }
        sb.AppendLine("== end ==");
        return sb.ToString();
    }

    static void Walk(Transform t, StringBuilder sb, int depth)
    {
        // An inactive object ends the walk for its whole subtree, since this return comes before
        // the recursion.
        if (!t.gameObject.activeInHierarchy) return;
        string pad = new string(' ', depth * 2);
        foreach (var graphic in t.GetComponents<Graphic>())
        {
            // Graphics with alpha at or below 0.01 count as invisible and are left out.
            if (!graphic.enabled || graphic.color.a <= 0.01f) continue;
            switch (graphic)
            {
                case TMP_Text tmp when tmp.text.Length > 0: sb.AppendLine($"{pad}text {t.name}: \"{tmp.text}\""); break;
                case UnityEngine.UI.Text txt when !string.IsNullOrEmpty(txt.text): sb.AppendLine($"{pad}text {t.name}: \"{txt.text}\""); break;
                case Image img:
                    // Fill is shown only when partial: 0.5 prints " fill=0.50", while a full 1
                    // prints nothing.
                    string fill = img.fillAmount < 1f ? string.Create(CultureInfo.InvariantCulture, $" fill={img.fillAmount:0.00}") : "";
                    sb.AppendLine($"{pad}image {t.name}: {(img.sprite != null ? img.sprite.name : "-")}{fill}");
                    break;
                case RawImage raw: sb.AppendLine($"{pad}image {t.name}: {(raw.texture != null ? raw.texture.name : "-")}"); break;
            }
        }
        var slider = t.GetComponent<Slider>();
        if (slider != null && slider.enabled)
            sb.AppendLine(string.Create(CultureInfo.InvariantCulture, $"{pad}slider {t.name}: {slider.value:0.##}"));
        for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i), sb, depth + 1);
    }
}
