/*
 * Draws a screen-space health bar above each tracked enemy that passes BarRules, on one overlay
 * canvas that is kept across scenes. Render runs once per frame with EnemyWatcher's list. It
 * creates the canvas if needed and picks the bar style, rebuilding the pool when the style
 * changes. It then claims pooled bars in order through BarAt, one for each enemy that is drawn,
 * and hides every pooled bar after the last one claimed. A Bar is either a clone of the game's
 * Slider bar or a plain Image bar; whichever of Slider or Fill is set tells Render how to size and
 * fill it.
 */
using System;
using System.Collections.Generic;
using SpellBrigadeHealthBars.Core;
using UnityEngine;
using UnityEngine.UI;

namespace SpellBrigadeHealthBars.Game;

internal static class BarOverlay
{
    /// <summary>
    /// One pooled bar. Slider, NativeHeight and RightCap are set only for a game-style bar, and
    /// Fill only for a plain one. Active mirrors the root's active state so Render can skip
    /// redundant SetActive calls.
    /// </summary>
    private sealed class Bar
    {
        public GameObject Root;
        public RectTransform Rect;
        public RectTransform Fill;
        public Slider Slider;
        public float NativeHeight;
        public GameObject RightCap;
        public bool Active;
    }

    private const int UiLayer = 5;
    private const float Border = 1f;
    /// <summary>How long an enemy must have been active before its first bar appears.</summary>
    private const float SpawnGraceSeconds = 0.5f;
    /// <summary>Below UI canvases at the default sorting order 0.</summary>
    private const int SortingOrder = -10;

    private static GameObject _root;
    /// <summary>
    /// The style the current pool was built for. A game-style pool can still hold plain bars
    /// wherever cloning failed.
    /// </summary>
    private static bool _poolIsGameStyle;

    private static readonly Color BackColor = new Color(0.06f, 0.06f, 0.07f, 0.85f);
    private static readonly Color FillColor = new Color(0.86f, 0.16f, 0.16f, 1f);
    private static readonly List<Bar> Pool = new List<Bar>();

    public static void Render(List<TrackedEnemy> tracked, float now)
    {
        int used = 0;
        // The camera is looked up only when there is something to draw. With no enemies or no
        // camera, used stays 0 and the loop at the end hides every bar.
        var cam = tracked.Count > 0 ? Camera.main : null;
        if (cam != null)
        {
            EnsureCanvas();
            bool wantGameStyle = ModConfig.GameStyle.Value && GameBarStyle.TryFind(now);
            // Switching style destroys every pooled bar, so BarAt builds new ones in the wanted
            // style.
            if (wantGameStyle != _poolIsGameStyle) ClearPool(wantGameStyle);
            int w = Screen.width;
            int h = Screen.height;
            // anchoredPosition is in canvas units, so screen pixel positions are multiplied by
            // this factor taken from the screen height.
            float scale = BarRules.CanvasScale(h);
            float barWidth = ModConfig.BarWidth.Value;
            float barHeight = ModConfig.BarHeight.Value;
            float offset = ModConfig.HeightOffset.Value;

            for (int i = 0; i < tracked.Count; i++)
            {
                var t = tracked[i];
                try
                {
                    // Resetting Since means an enemy that becomes active again waits out the spawn
                    // grace anew.
                    if (t.Enemy == null || !t.Enemy.isActiveAndEnabled || t.Health == null)
                    {
                        t.Shown = false;
                        t.Since = 0;
                        continue;
                    }
                    if (t.Since <= 0) t.Since = now;

                    float cur = t.Health.CurrentHealth;
                    float max = t.Health.MaxHealth;
                    // ShouldShow is passed whether this enemy already has a bar, so the decision
                    // can depend on it.
                    if (!BarRules.ShouldShow(cur, max, t.Shown))
                    {
                        // Only a dead enemy loses its shown state here.
                        if (!(cur > 0f)) t.Shown = false;
                        continue;
                    }
                    // A first bar waits until its enemy has been active for the spawn grace.
                    if (!t.Shown && now - t.Since < SpawnGraceSeconds) continue;
                    t.Shown = true;

                    // Height is measured once, when EnemyWatcher starts tracking the enemy. The
                    // configured offset is added in world units.
                    Vector3 world = t.Enemy.transform.position + Vector3.up * (t.Height + offset);
                    Vector3 screen = cam.WorldToScreenPoint(world);
                    // An enemy whose projected point fails OnScreen is skipped before claiming a
                    // bar, so no pool slot is spent on it.
                    if (!BarRules.OnScreen(screen.x, screen.y, screen.z, w, h)) continue;

                    Bar bar = BarAt(used);
                    used++;
                    float fill = BarRules.Fill(cur, max);
                    bar.Rect.anchoredPosition = new Vector2(screen.x * scale, screen.y * scale);
                    if (bar.Slider != null)
                    {
                        // The game's bar is scaled as a whole to the wanted height; its width is
                        // set before scaling so that it ends up barWidth wide.
                        float sy = bar.NativeHeight > 0f ? barHeight / bar.NativeHeight : 1f;
                        bar.Rect.sizeDelta = new Vector2(barWidth / sy, bar.NativeHeight);
                        bar.Rect.localScale = new Vector3(sy, sy, 1f);
                        bar.Slider.normalizedValue = fill;
                        // The right end cap is shown only for a full bar. The 0.999 threshold lets
                        // a float that is just under 1 still count as full.
                        bool full = fill >= 0.999f;
                        if (bar.RightCap != null && bar.RightCap.activeSelf != full) bar.RightCap.SetActive(full);
                    }
                    else if (bar.Fill != null)
                    {
                        // The dark back grows by Border on each side, so the inset track stays
                        // exactly barWidth by barHeight.
                        bar.Rect.sizeDelta = new Vector2(barWidth + Border * 2f, barHeight + Border * 2f);
                        // The fill is anchored at the track's left edge, so a fill of 0.4 covers
                        // the left 40% of the track.
                        bar.Fill.anchorMax = new Vector2(fill, 1f);
                    }
                    if (!bar.Active)
                    {
                        bar.Root.SetActive(true);
                        bar.Active = true;
                    }
                }
                catch (Exception e)
                {
                    // A failure skips only this enemy. The key "bar" throttles the log, so a fault
                    // that repeats every frame is written at most once per throttle period.
                    ModLog.ErrorThrottled("bar", e, now);
                }
            }
        }
        // Bars past the last one claimed this frame are hidden but kept for later frames.
        for (int i = used; i < Pool.Count; i++)
        {
            var bar = Pool[i];
            if (bar.Active)
            {
                bar.Active = false;
                if (bar.Root != null) bar.Root.SetActive(false);
            }
        }
    }

    /// <summary>UI canvas for the bars, created once per session and kept across scenes.</summary>
    private static void EnsureCanvas()
    {
        // Unity's null check is also true once the canvas object has been destroyed, so a
        // destroyed canvas is rebuilt here.
        if (_root != null) return;
        ModLog.Step("BarOverlay: creating the canvas");
        // Any pooled bars were children of an earlier root and went with it, so the pool restarts
        // empty in plain style.
        Pool.Clear();
        _poolIsGameStyle = false;
        _root = new GameObject("SpellBrigadeHealthBars");
        _root.layer = UiLayer;
        UnityEngine.Object.DontDestroyOnLoad(_root);
        var canvas = _root.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = SortingOrder;
        var scaler = _root.AddComponent<CanvasScaler>();
        // Matching height only (matchWidthOrHeight 1) makes canvas units scale with screen height
        // alone, as the Bar.Width and Bar.Height settings describe.
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920f, BarRules.ReferenceHeight);
        scaler.matchWidthOrHeight = 1f;
        ModLog.Step("BarOverlay: canvas created");
    }

    private static void ClearPool(bool gameStyle)
    {
        for (int i = 0; i < Pool.Count; i++)
            if (Pool[i].Root != null) UnityEngine.Object.Destroy(Pool[i].Root);
        Pool.Clear();
        _poolIsGameStyle = gameStyle;
        ModLog.Info(gameStyle ? "Bars now use the game's own health bar look." : "Bars now use the plain look.");
    }

    private static Bar BarAt(int index)
    {
        // The pool grows up to the requested index. In game style each new bar falls back to a
        // plain one when GameBarStyle.Clone returns null.
        while (Pool.Count <= index)
            Pool.Add(_poolIsGameStyle ? (NewGameBar() ?? NewPlainBar()) : NewPlainBar());
        return Pool[index];
    }

    /// <summary>One bar drawn in the look of the game's own health bar.</summary>
    private static Bar NewGameBar()
    {
        var slider = GameBarStyle.Clone(_root.transform);
        if (slider == null) return null;
        var rect = slider.GetComponent<RectTransform>();
        // The clone's own rect height becomes NativeHeight, which Render uses to compute the scale
        // factor.
        float nativeHeight = rect.rect.height;
        if (!(nativeHeight > 0f)) nativeHeight = 59f; // the native bar's height
        // Zero anchors put anchoredPosition relative to the canvas's bottom-left corner. The
        // bottom-centre pivot centres the bar horizontally on the point and places its lower edge
        // there.
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.zero;
        rect.pivot = new Vector2(0.5f, 0f);
        // The right end cap is looked up by path inside the clone and may be absent.
        var right = slider.transform.Find("Fill Area/Fill/R");
        // New bars start hidden; Render activates a bar only after placing it.
        slider.gameObject.SetActive(false);
        return new Bar
        {
            Root = slider.gameObject,
            Rect = rect,
            Slider = slider,
            NativeHeight = nativeHeight,
            RightCap = right != null ? right.gameObject : null,
        };
    }

    /// <summary>Fallback: a plain dark bar with a red fill, used when the game's bar can't be found.</summary>
    private static Bar NewPlainBar()
    {
        // A plain bar is built in three layers: the dark back, a track inset by Border, and the
        // red fill that stretches across the track until Render narrows it.
        var back = NewImage("Bar", _root.transform, BackColor);
        var rect = back.rectTransform;
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.zero;
        rect.pivot = new Vector2(0.5f, 0f);
        var track = NewRect("Track", rect);
        track.anchorMin = Vector2.zero;
        track.anchorMax = Vector2.one;
        track.offsetMin = new Vector2(Border, Border);
        track.offsetMax = new Vector2(-Border, -Border);
        var img = NewImage("Fill", track, FillColor);
        var fill = img.rectTransform;
        fill.anchorMin = Vector2.zero;
        fill.anchorMax = Vector2.one;
        fill.offsetMin = Vector2.zero;
        fill.offsetMax = Vector2.zero;
        back.gameObject.SetActive(false);
        return new Bar { Root = back.gameObject, Rect = rect, Fill = fill };
    }

    private static RectTransform NewRect(string name, Transform parent)
    {
        var go = new GameObject(name) { layer = UiLayer };
        var rect = go.AddComponent<RectTransform>();
        // Passing false keeps the new rect's local values instead of preserving a world position.
        rect.SetParent(parent, false);
        return rect;
    }

    private static Image NewImage(string name, Transform parent, Color color)
    {
        var img = NewRect(name, parent).gameObject.AddComponent<Image>();
        // A bar with raycastTarget off is never hit by UI raycasts, so it cannot catch clicks
        // meant for the game's UI.
        img.raycastTarget = false;
        img.color = color;
        return img;
    }
}
