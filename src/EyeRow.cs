using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EyeColor
{
    /// <summary>
    /// Gives the character screen an "Eyes" row, like its hair and beard rows: a title, the name of
    /// the chosen pair, and an arrow on each side to move to the next.
    ///
    /// The row is a copy of the screen's own beard row, made under the same parent, so it has the
    /// same structure, size and look. Its two arrows are taken over here to turn the eyes. Where the
    /// parent has a layout group, the layout places the row. Otherwise, on the first refresh after
    /// the screen opens, the screen is made taller by one row and every row under the beard is moved
    /// down, with the copy put just under the beard's row. If the screen cannot be made taller, the
    /// copy is put one row step from the beard's row, even if it covers another row.
    ///
    /// If the row cannot be added, or stops working, it is left off the screen; the console command
    /// still works.
    /// </summary>
    internal static class EyeRow
    {
        private const string FeminineFigureId = "com.modauthor.valheim.femininefigure";
        private const string FeminineFigureRow = "FeminineFigure_Face";

        // One entry per character screen that got a row. Entries for destroyed screens are dropped
        // the next time a row is added.
        private static readonly Dictionary<PlayerCustomizaton, Row> Rows = new Dictionary<PlayerCustomizaton, Row>();

        // Screens whose row could not be added or placed, so the screen is not tried again.
        private static readonly HashSet<PlayerCustomizaton> GaveUp = new HashSet<PlayerCustomizaton>();

        // False while the row should not be shown.
        internal static bool Enabled = true;

        private sealed class Row
        {
            public GameObject Panel;
            public RectTransform Rect;
            public TMP_Text Selected;

            // True when the rows' parent has a layout group, which then places the row itself.
            public bool InLayout;

            // The distance from the hair's row to the beard's row, or one row height down when the
            // hair's row is not found.
            public Vector2 Step;

            // Set once the row has been placed on this screen; see AfterUpdate.
            public bool Placed;
        }

        internal static void Install(Harmony harmony)
        {
            Patch(harmony, "OnEnable", "AfterOnEnable");
            Patch(harmony, "Update", "AfterUpdate");
        }

        private static void Patch(Harmony harmony, string method, string postfix)
        {
            MethodInfo original = AccessTools.Method(typeof(PlayerCustomizaton), method);
            if (original == null)
            {
                EyeColorPlugin.Log.LogWarning("PlayerCustomizaton." + method + " was not found in this game version, "
                    + "so the character screen has no Eyes row. The 'eyecolor' console command still works.");
                return;
            }

            // Runs before Feminine Figure's own patches on the same methods.
            harmony.Patch(original, postfix: new HarmonyMethod(typeof(EyeRow), postfix) { before = new[] { FeminineFigureId } });
        }

        private static void AfterOnEnable(PlayerCustomizaton __instance)
        {
            if (!Enabled || GaveUp.Contains(__instance)) return;

            try
            {
                Add(__instance);
            }
            catch (Exception error)
            {
                GaveUp.Add(__instance);
                EyeColorPlugin.Log.LogWarning("The Eyes row could not be added to the character screen. "
                    + "The 'eyecolor' console command still works. " + error);
            }
        }

        private static void AfterUpdate(PlayerCustomizaton __instance)
        {
            // Also stops when the copy has been destroyed along with its screen.
            if (!Rows.TryGetValue(__instance, out Row row) || !row.Panel) return;

            try
            {
                Player player = PlayerOf(__instance);
                // Without a player there are no eyes to name or turn, so the row is hidden.
                bool visible = Enabled && player != null;

                // The first refresh where the row is shown is where it is placed; if it cannot be,
                // the row is left off this screen.
                if (visible && !row.Placed && !Place(__instance, row))
                {
                    // The row is dropped and hidden, and the screen is marked so it is not tried
                    // again.
                    Rows.Remove(__instance);
                    GaveUp.Add(__instance);
                    row.Panel.SetActive(false);
                    return;
                }

                // Update runs every frame. The state is changed only when it differs.
                if (row.Panel.activeSelf != visible) row.Panel.SetActive(visible);
                if (!visible) return;

                string name = EyeChoice.NameFor(player);
                // Text is set only when the name has changed, not every frame.
                if (row.Selected.text != name) row.Selected.text = name;
            }
            catch (Exception error)
            {
                Rows.Remove(__instance);
                GaveUp.Add(__instance);
                EyeColorPlugin.Log.LogWarning("The Eyes row stopped working and was left as it is. "
                    + "The 'eyecolor' console command still works. " + error);
            }
        }

        private static void Add(PlayerCustomizaton screen)
        {
            // A screen missing these parts is not marked as given up, so it is checked again the
            // next time it opens.
            if (!screen.m_femaleToggle || !screen.m_beardPanel || !screen.m_selectedBeard) return;
            // OnEnable runs on every opening, and a screen with a live row keeps it.
            if (Rows.TryGetValue(screen, out Row existing) && existing.Panel) return;

            // Screens destroyed since the last time are forgotten.
            foreach (PlayerCustomizaton key in Rows.Keys.Where(key => !key).ToList()) Rows.Remove(key);
            GaveUp.RemoveWhere(key => !key);

            RectTransform beard = screen.m_beardPanel;
            // Found on the original because a fresh copy has the same children at the same
            // indexes.
            List<int> beardAt = PathTo(beard, screen.m_selectedBeard.transform);
            if (beardAt == null)
                throw new InvalidOperationException("the beard row does not hold the beard's name, so the screen "
                    + "is not laid out as expected");

            // A copy under the same parent as the beard's row shows in the same column and looks
            // exactly like the rows around it.
            GameObject panel = UnityEngine.Object.Instantiate(beard.gameObject, beard.parent);
            try
            {
                panel.name = "EyeColor_Eyes";

                // Right after Feminine Figure's Face row if there is one, otherwise right after the
                // beard's row.
                Transform faceRow = beard.parent.Find(FeminineFigureRow);
                // Sibling order is the order a layout group uses, and it also sets what is drawn
                // on top.
                panel.transform.SetSiblingIndex((faceRow ? faceRow.GetSiblingIndex() : beard.GetSiblingIndex()) + 1);

                // The name text sits in the copy where the beard's name sits in the original.
                Transform node = panel.transform;
                foreach (int childIndex in beardAt) node = node.GetChild(childIndex);
                TMP_Text selected = node.GetComponent<TMP_Text>();
                if (selected == null)
                    throw new InvalidOperationException("the copy of the beard row has no text for the chosen name");

                Button[] buttons = panel.GetComponentsInChildren<Button>(true);
                Button left = null, right = null;
                foreach (Button button in buttons)
                {
                    // Only listeners stored on the button are readable by method name. Listeners
                    // added while running are not seen here.
                    for (int index = 0; index < button.onClick.GetPersistentEventCount(); index++)
                    {
                        string method = button.onClick.GetPersistentMethodName(index);
                        if (method == "OnBeardLeft") left = button;
                        else if (method == "OnBeardRight") right = button;
                    }
                }

                // Where the arrows are not wired to the beard's methods by name, the leftmost and
                // rightmost buttons of the row are taken.
                if (left == null || right == null)
                {
                    if (buttons.Length >= 2)
                    {
                        // Ordered by world x, so the first is leftmost and the last rightmost.
                        Button[] sides = buttons.OrderBy(button => button.transform.position.x).ToArray();
                        left = sides[0];
                        right = sides[sides.Length - 1];
                    }
                }
                if (left == null || right == null)
                    throw new InvalidOperationException("the beard row has no pair of arrow buttons");

                // A fresh event drops every listener the copy brought along, so these arrows no
                // longer change the beard.
                left.onClick = new Button.ButtonClickedEvent();
                left.onClick.AddListener(() => Turn(screen, -1));
                right.onClick = new Button.ButtonClickedEvent();
                right.onClick.AddListener(() => Turn(screen, 1));

                // Every text outside the name and the arrows becomes the row's title.
                int renamed = 0;
                foreach (TMP_Text text in panel.GetComponentsInChildren<TMP_Text>(true))
                {
                    if (text == selected) continue;
                    // Text inside a button, such as an arrow's label, keeps its text.
                    if (text.GetComponentInParent<Button>(true) != null) continue;
                    text.text = "Eyes";
                    renamed++;
                }

                // One row step is the distance from the hair's row to the beard's row, or one row
                // height down where the hair's row is not found.
                RectTransform neighbour = (screen.m_selectedHair ? RowOf(screen.m_selectedHair.transform, beard.parent) : null) as RectTransform;
                // When the hair's name lies inside the beard's row, the distance would be zero, so
                // one row height down is used. Hair at y -100 and beard at -150 give (0, -50).
                Vector2 step = neighbour != null && neighbour != beard
                    ? beard.anchoredPosition - neighbour.anchoredPosition : new Vector2(0f, -beard.rect.height);
                Row row = new Row
                {
                    Panel = panel,
                    Rect = (RectTransform)panel.transform,
                    Selected = selected,
                    InLayout = beard.parent.GetComponent<LayoutGroup>() != null,
                    Step = step
                };

                // Hidden until AfterUpdate has placed it and found a player.
                panel.SetActive(false);
                Rows[screen] = row;
                EyeColorPlugin.Log.LogInfo("Added an Eyes row to the character screen: a copy of '" + beard.name
                    + "' under '" + beard.parent.name + "', " + (row.InLayout ? "placed by the screen's own layout"
                        : "placed by this mod") + ", arrows '" + left.name + "' and '" + right.name + "', "
                    + renamed + " title text(s) renamed, " + buttons.Length + " button(s) in the row, one row is "
                    + row.Step + ".");
            }
            catch
            {
                // No half-made copy stays on the screen. The rethrow lets AfterOnEnable mark the
                // screen as given up.
                UnityEngine.Object.Destroy(panel);
                throw;
            }
        }

        // Places the row once. A layout group places it on its own. Where Feminine Figure has
        // already used the room for its Face row, the row is left off. Otherwise the screen is made
        // taller and the rows under the beard moved down; failing that, the row is put one row step
        // from the beard's row.
        private static bool Place(PlayerCustomizaton screen, Row row)
        {
            // Set before anything else so a screen is placed at most once; a false return makes
            // the caller drop the row, so it is never tried again.
            row.Placed = true;

            if (row.InLayout) return true;

            RectTransform beard = screen.m_beardPanel;
            if (!beard) return false;

            RectTransform faceRow = beard.parent.Find(FeminineFigureRow) as RectTransform;
            // Feminine Figure's Face row counts as having taken the room when it is shown or sits
            // more than one unit (a squared distance over 1) from the beard's row.
            if (faceRow != null && (faceRow.gameObject.activeSelf || (faceRow.anchoredPosition - beard.anchoredPosition).sqrMagnitude > 1f))
            {
                EyeColorPlugin.Log.LogWarning("The Eyes row was left off the character screen, because Feminine Figure " +
                    "had already made room for its Face row. Start the game again to get it. " +
                    "The 'eyecolor' console command still works.");
                return false;
            }

            if (!MakeRoom(beard, row))
            {
                row.Rect.anchoredPosition = beard.anchoredPosition + row.Step;
                EyeColorPlugin.Log.LogInfo("The character screen could not be made taller for the Eyes row, " +
                    "so the row sits over whatever is under the beard row.");
            }
            return true;
        }

        // Makes the frames holding the rows taller by one row and moves every row under the beard
        // down by one row, then puts the copy just under the beard's row.
        private static bool MakeRoom(RectTransform beard, Row row)
        {
            RectTransform board = beard.parent as RectTransform;
            if (board == null) return false;

            // One row step, or the beard row's height where the step is too small.
            float rise = Mathf.Abs(row.Step.y) > 1f ? Mathf.Abs(row.Step.y) : beard.rect.height;
            // A beard row with no height leaves nothing to add, so no room is made.
            if (rise < 1f) return false;
            // A world offset: the rise in the board's units times its world scale, along the
            // board's own down. A rise of 40 at scale 0.5 is 20 world units.
            Vector3 down = -board.up * (rise * board.lossyScale.y);

            // The frames to make taller: the rows' parent, and, if it draws nothing, its ancestors
            // below the canvas up to the first one that draws something. If none draws, only the
            // rows' parent.
            List<RectTransform> frames = new List<RectTransform> { board };
            if (board.GetComponent<Graphic>() == null)
            {
                // Stops at a Canvas, so the canvas itself is never resized.
                for (Transform above = board.parent; above != null && above.GetComponent<Canvas>() == null; above = above.parent)
                {
                    // An ancestor without a RectTransform ends the search for frames.
                    if (!(above is RectTransform rect)) break;
                    frames.Add(rect);
                    if (above.GetComponent<Graphic>() != null) break;
                }
                // No drawn ancestor was found, so only the rows' parent is kept.
                if (frames[frames.Count - 1].GetComponent<Graphic>() == null) frames.RemoveRange(1, frames.Count - 1);
            }
            // Outermost frames first. Growing an outer frame can stretch an inner one, and each
            // frame grows only by what it still lacks against its first height, so one row is
            // never added twice.
            frames.Reverse();

            // The rows under the beard's row, with their positions before anything moves.
            List<RectTransform> under = new List<RectTransform>();
            // Resizing the frames below may shift these rows. They are moved from these first
            // positions, so any such shift is undone.
            Dictionary<RectTransform, Vector3> before = new Dictionary<RectTransform, Vector3>();
            FindUnder(board, beard, row.Rect, board, down, under);
            foreach (RectTransform rect in under) before[rect] = rect.position;

            StringBuilder report = new StringBuilder();
            report.AppendLine("The character screen before making room for the Eyes row (one row is " +
                $"{rise:0.#}; heights are up from the middle of '{board.name}'):");
            foreach (RectTransform frame in frames) report.AppendLine("  " + Describe(frame, frames));
            Outline(board, board, row.Rect, 1, report);

            // The frames' heights and the positions of their children with a single vertical anchor,
            // read before any frame is changed.
            Dictionary<RectTransform, Vector3> rowsOf = new Dictionary<RectTransform, Vector3>();
            Dictionary<RectTransform, float> heightsOf = new Dictionary<RectTransform, float>();
            foreach (RectTransform frame in frames)
            {
                heightsOf[frame] = frame.rect.height;
                foreach (Transform child in frame)
                {
                    if (child is RectTransform rect && Mathf.Approximately(rect.anchorMin.y, rect.anchorMax.y))
                        rowsOf[rect] = rect.position;
                }
            }

            foreach (RectTransform frame in frames)
            {
                // The frame's first height plus one row, at this frame's scale.
                float higher = heightsOf[frame] + rise * board.lossyScale.y / Mathf.Max(1e-6f, frame.lossyScale.y);
                float grow = higher - frame.rect.height;
                // No more than half a unit short, as when an outer frame has already stretched
                // this one, means nothing changes.
                if (grow > 0.5f)
                    frame.offsetMin = new Vector2(frame.offsetMin.x, frame.offsetMin.y - grow);

                // Children are put back where they were; backdrops are made taller by one row.
                foreach (Transform child in frame)
                {
                    if (!(child is RectTransform rect) || !rowsOf.ContainsKey(rect)) continue;
                    rect.position = rowsOf[rect];
                    // Frames are resized in their own pass. Only a backdrop of this frame is made
                    // taller along with it.
                    if (frames.Contains(rect) || !IsBackdrop(rect, frame)) continue;
                    rect.offsetMin = new Vector2(rect.offsetMin.x, rect.offsetMin.y
                        - rise * board.lossyScale.y / Mathf.Max(1e-6f, rect.lossyScale.y));
                }
            }

            // Every row under the beard's row goes down by one row; the copy goes one row below the
            // beard's row.
            foreach (RectTransform rect in under) rect.position = before[rect] + down;
            // The copy shares the beard's parent, so their anchored positions are in the same
            // space.
            row.Rect.anchoredPosition = beard.anchoredPosition + new Vector2(0f, -rise);

            string notice = $"Made {frames.Count} taller ({string.Join(", ", frames.Select(frame => "'" + frame.name + "'"))}) "
                + $"and moved {under.Count} down ({string.Join(", ", under.Select(rect => "'" + rect.name + "'"))})";
            EyeColorPlugin.Log.LogInfo("Made room for the Eyes row on the character screen. " + notice + ".");
            report.Append(notice + ".");
            EyeColorPlugin.Log.LogDebug(report.ToString());
            return true;
        }

        // Collects the rows lying more than a quarter row under the beard's row. Children not that
        // far down are searched in turn; backdrops and stretched children are skipped.
        private static void FindUnder(Transform holder, RectTransform beard, RectTransform eyes, RectTransform board,
            Vector3 down, List<RectTransform> under)
        {
            foreach (Transform child in holder)
            {
                if (!(child is RectTransform rect) || rect == beard || rect == eyes) continue;
                if (!Mathf.Approximately(rect.anchorMin.y, rect.anchorMax.y) || IsBackdrop(rect, board)) continue;
                // Measures how far down along the board's own down axis a child lies. With a row
                // of 20 world units, a child 30 below is moved, and one 3 below is searched for
                // rows inside it.
                if (Vector3.Dot(rect.position - beard.position, down.normalized) > 0.25f * down.magnitude) under.Add(rect);
                else FindUnder(child, beard, eyes, board, down, under);
            }
        }

        // Describes the children under a holder, up to three levels deep, for the debug log.
        private static void Outline(Transform holder, RectTransform board, RectTransform eyes, int depth, StringBuilder report)
        {
            foreach (Transform child in holder)
            {
                if (!(child is RectTransform rect) || rect == eyes) continue;
                List<string> kind = new List<string>();
                if (rect.GetComponent<Slider>() != null) kind.Add("slider");
                if (rect.GetComponent<Button>() != null) kind.Add("button");
                if (rect.GetComponent<Toggle>() != null) kind.Add("toggle");
                if (rect.GetComponent<TMP_Text>() is TMP_Text text) kind.Add("text \"" + text.text + "\"");
                else if (rect.GetComponent<Graphic>() != null) kind.Add("drawn");
                float height = board.InverseTransformPoint(rect.position).y;
                report.AppendLine(new string(' ', depth * 2) + "'" + rect.name + "'"
                    + (kind.Count > 0 ? " (" + string.Join(", ", kind) + ")" : "")
                    + (rect.gameObject.activeSelf ? "" : " hidden")
                    + $": at height {height:0.#}, {rect.rect.height:0.#} tall, anchors {rect.anchorMin.y:0.##} to {rect.anchorMax.y:0.##}");
                if (depth < 3) Outline(rect, board, eyes, depth + 1, report);
            }
        }

        private static bool IsBackdrop(RectTransform rect, RectTransform holder)
        {
            // A drawn, non-interactive child covering most of the holder's height.
            return rect.GetComponent<Graphic>() != null && rect.GetComponent<Selectable>() == null
                && rect.rect.height * rect.lossyScale.y > 0.8f * holder.rect.height * holder.lossyScale.y;
        }

        private static string Describe(RectTransform rect, List<RectTransform> frames)
        {
            string where = frames.Contains(rect) ? "frame" : rect.parent ? "in '" + rect.parent.name + "'" : "";
            return $"'{rect.name}' ({where}{(rect.GetComponent<Graphic>() != null ? ", drawn" : "")}" +
                $"{(rect.gameObject.activeSelf ? "" : ", hidden")}): " +
                $"anchors {rect.anchorMin.y:0.##} to {rect.anchorMax.y:0.##}, pivot {rect.pivot.y:0.##}, " +
                $"at {rect.anchoredPosition.x:0.#},{rect.anchoredPosition.y:0.#}, size {rect.rect.width:0.#} x {rect.rect.height:0.#}";
        }

        private static void Turn(PlayerCustomizaton screen, int direction)
        {
            Player player = PlayerOf(screen);
            if (player == null) return;

            string eyes = EyeChoice.Step(player, direction);
            EyeColorPlugin.Log.LogDebug("Character screen: eyes set to " + eyes + ".");
        }

        private static Player PlayerOf(PlayerCustomizaton screen)
        {
            // The player in the game world comes first. Without one, the preview player from a
            // FejdStartup above the screen is used, or null if there is none.
            if (Player.m_localPlayer) return Player.m_localPlayer;

            FejdStartup startup = screen.GetComponentInParent<FejdStartup>();
            return startup ? startup.GetPreviewPlayer() : null;
        }

        // The child indexes that lead from one transform down to another inside it, so that an
        // equivalent place can be found in a copy of the first; or null if the target is not there.
        private static List<int> PathTo(Transform from, Transform to)
        {
            List<int> path = new List<int>();
            for (Transform node = to; node != from; node = node.parent)
            {
                // The root was reached without meeting 'from', so the target is not inside it.
                if (node == null || node.parent == null) return null;

                // Inserted at the front so the path runs from 'from' downward.
                path.Insert(0, node.GetSiblingIndex());
            }
            return path;
        }

        // The row transform a piece of the screen belongs to, directly in the given parent.
        private static Transform RowOf(Transform inside, Transform parent)
        {
            for (Transform node = inside; node != null; node = node.parent)
            {
                // The ancestor of 'inside', or 'inside' itself, whose parent is the given parent.
                // Null if it is not under that parent.
                if (node.parent == parent) return node;
            }
            return null;
        }
    }
}
