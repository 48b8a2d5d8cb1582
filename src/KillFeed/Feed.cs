using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SFQoL;

namespace KillFeed
{
    /// <summary>
    /// The overlay. Kills queued by the tracker are described here and drawn with one text element each,
    /// slid in from the right, faded and slid out after a few seconds, and kept down to a handful at a time.
    /// The panel moves down out of the way while the win counter shows in the corner.
    /// </summary>
    class Feed : MonoBehaviour
    {
        /// <summary>
        /// Lines at index MaxLines or beyond are destroyed in the same frame, so at most five are
        /// ever shown.
        /// </summary>
        const int MaxLines = 5;
        /// <summary>How long each one lasts on the screen. Measured from when it shows, not from its event.</summary>
        const float Life = 5f, Fade = 0.6f;
        const float LineHeight = 46f;

        Canvas canvas;
        RectTransform root;

        class Line
        {
            public RectTransform Rt;
            public CanvasGroup Group;
            public float Born;
            public float Y;
            public RectTransform Accent;
        }
        readonly List<Line> lines = new List<Line>();

        void LateUpdate()
        {
            // Built lazily on the first frame.
            if (canvas == null) Build();
            Ui.Attach(canvas);

            if (!Plugin.Enabled.Value)
            {
                // Nothing surfaces the events while this is off, so drop them rather than letting a stale
                // backlog appear all at once when it is switched back on.
                Tracker.Pending.Clear();
                foreach (var l in lines) Destroy(l.Rt.gameObject);
                lines.Clear();
                return;
            }

            if (Tracker.Pending.Count > 0)
            {
                // Take a copy of the queue and clear it before describing the entries.
                var batch = new List<Pending>(Tracker.Pending);
                // Cleared before describing, so an entry that throws in Describe is logged once
                // and dropped rather than retried every frame.
                Tracker.Pending.Clear();
                foreach (var p in batch)
                {
                    try
                    {
                        string line = Describe(p);
                        Add(line, p);
                        // Tags stripped so the log reads as plain text.
                        Plugin.Log.LogDebug("Feed: " + Regex.Replace(line, "<[^>]*>", ""));
                    }
                    catch (Exception e)
                    {
                        Plugin.Log.LogWarning("Couldn't describe a kill: " + e.Message);
                    }
                }
            }

            // Move the panel down while the win counter owns the corner. Glide rather than jump, both ways.
            float targetY = CornerCounterShowing() ? -190f : -34f;
            // Frame-rate independent smoothing: at 60 fps, dt ≈ 0.0167 and gap ≈ 0.15, so about
            // 15% of the remaining distance is covered each frame whatever the frame rate.
            // Unscaled time keeps it moving while the game is slowed or paused.
            float gap = 1f - Mathf.Exp(-Time.unscaledDeltaTime * 10f);
            root.anchoredPosition = new Vector2(-34f, Mathf.Lerp(root.anchoredPosition.y, targetY, gap));

            float now = Time.unscaledTime;
            for (int i = lines.Count - 1; i >= 0; i--)
            {
                var l = lines[i];
                // Walks backwards so RemoveAt does not skip entries. Because the newest line is at
                // index 0, the cap removes the oldest ones.
                if (now - l.Born > Life || i >= MaxLines)
                {
                    Destroy(l.Rt.gameObject);
                    lines.RemoveAt(i);
                }
            }

            // Ease towards a target rather than snapping, so the stack slides instead of popping.
            bool paused = PauseManager.isPaused;
            for (int i = 0; i < lines.Count; i++)
            {
                var l = lines[i];
                float age = now - l.Born;
                float target = -i * LineHeight;
                l.Y = Mathf.Lerp(l.Y, target, 1f - Mathf.Exp(-Time.unscaledDeltaTime * 14f));
                // Slide in from the right, and right off the edge on the way out. Ease-out on both, so the
                // arrivals settle rather than stop dead.
                float inT = Mathf.Clamp01(age / 0.18f), outT = Mathf.Clamp01((Life - age) / Fade);
                // Both eases are quadratic. At age 0 the line sits 120 px to the right; once age
                // passes Life − Fade it drifts up to 40 px right as it fades. For example, at age
                // 0.09 inT is 0.5, giving a 30 px offset.
                l.Rt.anchoredPosition = new Vector2((1 - inT) * (1 - inT) * 120f + (1 - outT) * (1 - outT) * 40f, l.Y);
                // Alpha follows whichever of the fade-in and fade-out is further along; every line
                // is hidden while the game is paused.
                l.Group.alpha = paused ? 0f : Mathf.Min(inT, outT);
                // The accent bar lands after the text does.
                if (l.Accent != null) l.Accent.localScale = new Vector3(1f, Mathf.Clamp01((age - 0.08f) / 0.2f), 1f);
            }
        }

        // The win counter's per-player texts.
        static readonly FieldInfo winTexts = AccessTools.Field(typeof(WinCounterUI), "mPlayerWinTexts");

        WinCounterUI counter;
        TextMeshProUGUI[] counterTexts;
        float counterSearchAt;

        bool CornerCounterShowing()
        {
            // Looked up at most once a second while missing, since FindObjectOfType is costly;
            // once found it is cached.
            if (counter == null && Time.unscaledTime >= counterSearchAt)
            {
                counterSearchAt = Time.unscaledTime + 1f;
                counter = FindObjectOfType<WinCounterUI>();
                counterTexts = counter != null && winTexts != null ? winTexts.GetValue(counter) as TextMeshProUGUI[] : null;
            }
            if (counter == null) return false;
            // The counter is up when its second text is active.
            // Only index 1 is checked, and arrays with fewer than two texts count as not showing.
            return counterTexts != null && counterTexts.Length > 1 && counterTexts[1] != null && counterTexts[1].gameObject.activeInHierarchy;
        }

        static string Name(Controller c)
        {
            if (c == null) return "?";
            // Tags are one-based: playerID 0 shows as "P1".
            var tag = "P" + (c.playerID + 1);
            // In an overlay only that player's tag is visible and the rest stays transparent. Otherwise the
            // tag takes the player's colour.
            if (overlay) return c == only ? "<alpha=#FF>" + tag + "<alpha=#00>" : tag;
            return Ui.Colored(tag, Ui.PlayerColor(c));
        }

        static string Red(string s) => overlay ? s : "<color=#FF6B5E>" + s + "</color>";

        static bool overlay;
        static Controller only;

        // PaintCan's patterned text material for a player, if that plugin is loaded.
        static Func<Controller, Material, Material> paintText;
        static bool paintLooked;
        /// <summary>
        /// The plugin lookup runs once; if PaintCan or its method is absent, this always returns
        /// null from then on.
        /// </summary>
        static Material PatternedText(Controller player, Material font)
        {
            if (!paintLooked)
            {
                paintLooked = true;
                PluginInfo p;
                if (Chainloader.PluginInfos.TryGetValue("stickfight.paintcan", out p) && p.Instance != null)
                {
                    var type = p.Instance.GetType().Assembly.GetType("PaintCan.PaintCanApi");
                    var m = type != null ? type.GetMethod("PatternedText", BindingFlags.Public | BindingFlags.Static) : null;
                    if (m != null)
                        paintText = (Func<Controller, Material, Material>)Delegate.CreateDelegate(
                            typeof(Func<Controller, Material, Material>), m);
                }
            }
            return paintText != null && player != null && font != null ? paintText(player, font) : null;
        }

        // For each patterned player in the line, lay a copy of the line over `head`, drawn with that
        // player's patterned material, in which only that player's name is visible.
        static void Patterns(Pending p, TextMeshProUGUI head)
        {
            var who = new[] { p.Killer, p.Victim };
            for (int i = 0; i < 2; i++)
            {
                var player = who[i];
                if (player == null || (i == 1 && player == p.Killer)) continue; // a self kill has one pattern
                // Returns null when PaintCan is not loaded, so no copy is made at all.
                var material = PatternedText(player, head.fontSharedMaterial);
                if (material == null) continue;

                // Describe reads these statics, so they must be set before the call and reset in
                // finally even if it throws. The copy starts transparent, so text before the
                // player's name stays hidden too.
                overlay = true; only = player;
                string line;
                try { line = "<alpha=#00>" + Describe(p); } finally { overlay = false; only = null; }

                // Parented to head, so it is destroyed with the line and follows its slide and
                // fade.
                var copy = Ui.Text(head.rectTransform, "Pattern", line, head.fontSize, Color.white, head.alignment);
                Ui.Fill(copy.rectTransform, 0);
                copy.margin = head.margin;
                copy.alignment = head.alignment;
                copy.fontSharedMaterial = material;
                copy.color = Color.white; // keep the material's texture colours
                copy.ForceMeshUpdate();
            }
        }

        // Enhanced Bots decides whether a bot duel ended in a stalemate; ask it, if it is loaded.
        static MethodInfo conceded;
        static bool concededLooked;

        /// <summary>
        /// Any failure in the other plugin, a missing method or a null victim all read as "not a
        /// stalemate".
        /// </summary>
        static bool BotStalemate(Controller victim)
        {
            if (victim == null) return false;
            if (!concededLooked)
            {
                concededLooked = true;
                PluginInfo p;
                if (Chainloader.PluginInfos.TryGetValue("stickfight.enhancedbots", out p) && p.Instance != null)
                {
                    var type = p.Instance.GetType().Assembly.GetType("EnhancedBots.Stalemate");
                    if (type != null) conceded = type.GetMethod("Conceded", new[] { typeof(Controller) });
                }
            }
            if (conceded == null) return false;
            try { return (bool)conceded.Invoke(null, new object[] { victim }); }
            catch { return false; }
        }

        // The tag kept small, nested in the line rather than a third block of text, since it is read at a
        // glance beside the players' names.
        static string Tag(string s)
        {
            return overlay ? "<size=80%>" + s + "</size>" : "<color=#B0B0B0><size=80%>" + s + "</size></color>";
        }

        static string Describe(Pending p)
        {
            var victim = p.Victim;
            var killer = p.Killer;
            var hit = p.Last;

            // Checked before any killer logic, so a stalemate line replaces the usual kill
            // description.
            if (BotStalemate(victim)) return Name(victim) + "  " + Tag("BOT STALEMATE");
            if (killer == null || killer == victim)
            {
                // A self-kill from the victim's own hit reads as an own goal, naming the weapon if known.
                if (killer == victim && hit != null && !hit.Environment)
                    return Name(victim) + "  " + Tag((hit.Weapon != null ? hit.Weapon + "  " : "") + "OWN GOAL");
                return Name(victim) + "  " + Tag(p.Fell ? "FELL" : "DIED");
            }

            string how;
            // Credit for weapon, punch or headshot goes only when the last hit came from the named
            // killer and was not environmental; otherwise the kill is put down to the stage.
            if (hit == null || hit.Environment || hit.By != killer)
                how = p.Fell ? "RING OUT" : "HAZARD";
            else
            {
                how = hit.Weapon ?? (hit.Punch ? "PUNCH" : "KILLED");
                // A bare headshot replaces "KILLED"; otherwise it is appended, as in "PUNCH
                // HEADSHOT".
                if (hit.Head) how = how == "KILLED" ? Red("HEADSHOT") : how + "  " + Red("HEADSHOT");
            }
            return Name(killer) + "  " + Tag(how) + "  " + Name(victim);
        }

        void Add(string text, Pending p)
        {
            var rt = Ui.Rect(root, "Line");
            rt.anchorMin = rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(1f, 1f);
            var group = rt.gameObject.AddComponent<CanvasGroup>();
            group.alpha = 0;
            group.blocksRaycasts = false;
            group.interactable = false;

            var t = Ui.Text(rt, "Text", text, 30f, Color.white, TextAlignmentOptions.Right);
            t.ForceMeshUpdate();
            // At least 60 px of text plus 28 px, which covers the 14 px margin on each side set
            // below.
            float width = Mathf.Max(60f, t.preferredWidth) + 28f;
            rt.sizeDelta = new Vector2(width, 40f);
            // The width is measured before the text is made to fill the plate, since
            // preferredWidth is read from the unsized text.
            Ui.Fill(t.rectTransform, 0);
            // A little breathing room at the edges.
            t.margin = new Vector4(14f, 0, 14f, 0);
            // Centre the text on the line's midline.
            t.alignment = TextAlignmentOptions.Midline;

            // Must run after the margin and alignment are set, since the copies take both from t.
            Patterns(p, t);

            // A line of colour down the plate's own edge, in the colour of the side that did the thing, so
            // the eye reads whose line it is. A self-kill has one side to speak of. The bar grows out of the
            // middle.
            var owner = p.Killer != null ? p.Killer : p.Victim;
            RectTransform edge = null;
            if (owner != null)
            {
                edge = Ui.Box(rt, "Accent", Ui.PlayerColor(owner), Vector2.zero, new Vector2(4f, 28f), false).rectTransform;
                edge.anchorMin = edge.anchorMax = new Vector2(1f, 0.5f);
                edge.pivot = new Vector2(1f, 0.5f);
                edge.anchoredPosition = Vector2.zero;
                // Zero height at first; LateUpdate grows it from 0.08 s to 0.28 s of age.
                edge.localScale = new Vector3(1f, 0f, 1f);
            }

            // The newest line starts above the stack and eases down into place, so nothing pops.
            lines.Insert(0, new Line { Rt = rt, Group = group, Born = Time.unscaledTime, Y = LineHeight, Accent = edge });
        }

        void Build()
        {
            // Drawn in order 6 among the overlay canvases.
            canvas = Ui.MakeCanvas("KillFeedCanvas", 6);
            // Top-right.
            root = Ui.Rect(canvas.transform, "Root");
            root.anchorMin = root.anchorMax = new Vector2(1f, 1f);
            root.pivot = new Vector2(1f, 1f);
            root.anchoredPosition = new Vector2(-34f, -34f);
            root.sizeDelta = new Vector2(10f, 10f);
        }
    }
}
