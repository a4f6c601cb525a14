using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace SpellBrigadeHealthBars.Game;

/// <summary>
/// The game's own player health bar art, reused for enemy bars.
///
/// The player's bar is found once, then cloned under a new parent. The clone
/// keeps only the parts listed in OwnParts (the slot background, the fill area,
/// the fill and its two wings); everything else is destroyed. Animators,
/// texts and mouse hits are switched off on what remains.
/// </summary>
static partial class GameBarStyle
{
    static Slider _template;
    static float _nextTry;
    static bool _described;
    /// <summary>
    /// A failed lookup waits this long before the next one, so the scene search does not run every
    /// frame.
    /// </summary>
    const float RetrySeconds = 2f;

    /// <summary>
    /// Every part that stays in the clone, by path below the bar; anything else is destroyed.
    /// </summary>
    static readonly HashSet<string> OwnParts = new()
    {
        "Background", "Fill Area", "Fill Area/Fill",
        "Fill Area/Fill/L", "Fill Area/Fill/R"
    };

    public static bool TryFind(float now)
    {
        // A destroyed Unity object compares equal to null, so a template lost with its scene is
        // looked up again.
        if (_template != null)
        {
            return true;
        }
        if (now < _nextTry)
        {
            return false;
        }
        // The next try is scheduled before the lookup, so a lookup that returns nothing or throws
        // still waits RetrySeconds.
        _nextTry = now + RetrySeconds;

        try
        {
            // FindObjectOfType, not FindObjectsOfTypeAll: only a live bar in the
            // scene is used as the template.
            ModLog.StepOnce("style", "GameBarStyle: first PlayerHealthDisplay lookup");
            var display = Object.FindObjectOfType<PlayerHealthDisplay>();
            if (display == null)
            {
                return false;
            }
            var bar = display.bar;
            if (bar == null)
            {
                return false;
            }
            _template = bar;

            // The art is logged at most once, even if the template is later found again.
            if (ModConfig.LogBarArt.Value && !_described)
            {
                _described = true;
                Describe("Player health bar", bar.transform);
                DescribeBossBar();
            }
            return true;
        }
        catch (Exception ex)
        {
            ModLog.WarnOnce("style", "Could not find the game's health bar; using the plain look. " + ex.Message);
            return false;
        }
    }

    /// <summary>The game's bar under a new parent, reduced to its art and ready for values.</summary>
    public static Slider Clone(Transform parent)
    {
        if (_template == null)
        {
            return null;
        }
        try
        {
            // worldPositionStays is false, so the clone keeps its local layout under the new
            // parent.
            var go = Object.Instantiate(_template.gameObject, parent, false);
            go.name = "Bar";
            var slider = go.GetComponent<Slider>();
            if (slider == null)
            {
                // A clone without a Slider is discarded, so nothing half-built is left under the
                // parent.
                Object.Destroy(go);
                return null;
            }

            Prune(go.transform, "");

            // Display only: no interaction and no transition.
            slider.interactable = false;
            slider.transition = Selectable.Transition.None;

            // Animators stop and texts are hidden on the clone.
            var animators = go.GetComponentsInChildren<Animator>(true);
            for (int i = 0; i < animators.Length; i++)
            {
                animators[i].enabled = false;
            }
            var texts = go.GetComponentsInChildren<TMP_Text>(true);
            for (int i = 0; i < texts.Length; i++)
            {
                texts[i].gameObject.SetActive(false);
            }

            // The surviving art must not catch the mouse: it would cover the card body.
            var graphics = go.GetComponentsInChildren<Graphic>(true);
            for (int i = 0; i < graphics.Length; i++)
            {
                graphics[i].raycastTarget = false;
            }
            return slider;
        }
        catch (Exception ex)
        {
            ModLog.WarnOnce("clone", "Could not copy the game's health bar; using the plain look. " + ex.Message);
            // Clearing the template makes the next TryFind look the bar up again after the retry
            // wait.
            _template = null;
            return null;
        }
    }

    /// <summary>
    /// Removes every child not in OwnParts, walking the hierarchy by path
    /// and descending into the parts that stay.
    /// </summary>
    static void Prune(Transform parent, string parentPath)
    {
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            var child = parent.GetChild(i);
            // For example, a child "Fill" under "Fill Area" gives "Fill Area/Fill". Only kept
            // parts are descended into, so a part survives only if every ancestor is also in
            // OwnParts.
            string path = parentPath.Length == 0 ? child.name : parentPath + "/" + child.name;
            if (OwnParts.Contains(path))
            {
                Prune(child, path);
            }
            else
            {
                // Destroy takes effect at the end of the frame; deactivating first hides the part
                // right away.
                child.gameObject.SetActive(false);
                Object.Destroy(child.gameObject);
            }
        }
    }

    /// <summary>The boss health panel's art; diagnostic, config-gated.</summary>
    static void DescribeBossBar()
    {
        try
        {
            // FindObjectsOfTypeAll also returns inactive objects, so a hidden panel is still
            // found.
            var panels = Resources.FindObjectsOfTypeAll<ObjectiveDetailPanel_BossHealth>();
            if (panels == null || panels.Length == 0)
            {
                ModLog.Info("Bar art: no boss health panel loaded.");
                return;
            }
            // Only the first panel found is described.
            Describe("Boss health panel", panels[0].transform);
        }
        catch (Exception ex)
        {
            ModLog.Warn("Bar art: could not read the boss health panel. " + ex.Message);
        }
    }

    /// <summary>Every Image under a health bar, enough to rebuild it by hand.</summary>
    static void Describe(string title, Transform root)
    {
        var sb = new StringBuilder();
        sb.Append($"Bar art: {title} '{root.name}'");
        var rect = root.GetComponent<RectTransform>();
        if (rect != null)
        {
            sb.Append($" size={rect.rect.width:0.#}x{rect.rect.height:0.#}");
        }

        // Passing true includes inactive images, which then show in the log with active=false.
        var images = root.GetComponentsInChildren<Image>(true);
        for (int i = 0; i < images.Length; i++)
        {
            var image = images[i];
            var r = image.rectTransform;
            var c = image.color;
            var s = image.sprite;
            var m = image.material;
            sb.Append($"\n  {PathFrom(root, image.transform)}: active={image.gameObject.activeSelf} enabled={image.enabled} " +
                      $"size={r.rect.width:0.#}x{r.rect.height:0.#} type={image.type} fill={image.fillMethod}/{image.fillAmount:0.##} " +
                      $"color=({c.r:0.##},{c.g:0.##},{c.b:0.##},{c.a:0.##}) " +
                      $"sprite={(s == null ? "none" : $"'{s.name}' {s.rect.width:0}x{s.rect.height:0} border=({s.border.x:0},{s.border.y:0},{s.border.z:0},{s.border.w:0})")} " +
                      $"material={(m == null ? "none" : "'" + m.name + "'")}");
        }
        ModLog.Info(sb.ToString());
    }

    /// <summary>t's path below root, as OwnParts writes it ("Fill Area/Fill/L"); empty for root itself.</summary>
    static string PathFrom(Transform root, Transform t)
    {
        string path = "";
        for (; t != null && t != root; t = t.parent)
        {
            path = path.Length == 0 ? t.name : t.name + "/" + path;
        }
        return path;
    }
}
