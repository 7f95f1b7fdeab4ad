/*
 * Builds a list of active graves while the local player's team has someone dead, and exposes the
 * current boss mob with its display name. GraveTracker.Tick rescans the scene for GraveInteract
 * objects when marked dirty or every three seconds. Between scans, each call only prunes destroyed
 * or inactive entries and refreshes their position and countdown. Property reads go through
 * reflection with fallbacks. BossTracker reads BossUI's private currentBoss field and treats a
 * missing, inactive or zero-health mob as no boss.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace HUDAddons
{
    /// The game already instantiates one GraveInteract per death, holding the dead
    /// player's id, username and a countdown — we just read them. Scanning is the
    /// costly part; do it only while somebody on the team is actually down.
    internal static class GraveTracker
    {
        /// <summary>
        /// AccessTools.Property yields null if the property is missing; Get then returns its
        /// fallback instead of throwing.
        /// </summary>
        private static readonly PropertyInfo PlayerIdProp = AccessTools.Property(typeof(GraveInteract), "playerId");
        private static readonly PropertyInfo TimeLeftProp = AccessTools.Property(typeof(GraveInteract), "timeLeft");
        private static readonly PropertyInfo UsernameProp = AccessTools.Property(typeof(GraveInteract), "username");

        private static float _nextScan;
        /// <summary>
        /// Starts true so the first in-game Tick scans at once rather than waiting out the
        /// three-second timer.
        /// </summary>
        private static bool _dirty = true;

        public sealed class Grave
        {
            public GraveInteract Interact;
            public int PlayerId;
            public string Name;
            public Vector3 Position;
            public float TimeLeft;
        }

        public static readonly List<Grave> Graves = new List<Grave>();

        public static void MarkDirty()
        {
            _dirty = true;
        }

        public static void Tick()
        {
            if (!Hud.InGame())
            {
                Graves.Clear();
                return;
            }

            bool teammateDown = false;
            foreach (PlayerManager pm in Hud.Teammates())
                if (pm.dead)
                {
                    teammateDown = true;
                    break;
                }

            // With nobody down and no pending MarkDirty, the list is emptied and the costly scene
            // search is skipped.
            if (!teammateDown && !_dirty)
            {
                Graves.Clear();
                return;
            }

            if (_dirty || Time.unscaledTime >= _nextScan)
            {
                _dirty = false;
                // Between rescans only the cheap per-grave refresh below runs, so new graves can
                // appear up to three seconds late unless MarkDirty is called.
                _nextScan = Time.unscaledTime + 3f;
                Graves.Clear();
                foreach (GraveInteract gi in UnityEngine.Object.FindObjectsOfType<GraveInteract>())
                {
                    if (gi == null || !gi.gameObject.activeInHierarchy)
                        continue;
                    // Name and id are read once per scan; position and TimeLeft are refreshed
                    // every tick below.
                    Graves.Add(new Grave
                    {
                        Interact = gi,
                        PlayerId = Get<int>(PlayerIdProp, gi, -1),
                        Name = Get<string>(UsernameProp, gi, "Teammate"),
                    });
                }
            }

            // Iterates backwards so RemoveAt does not shift the entries still to be visited.
            for (int i = Graves.Count - 1; i >= 0; i--)
            {
                Grave g = Graves[i];
                if (g.Interact == null || !g.Interact.gameObject.activeInHierarchy)
                {
                    Graves.RemoveAt(i);
                    continue;
                }
                g.Position = g.Interact.transform.position;
                g.TimeLeft = Get<float>(TimeLeftProp, g.Interact, 0f);
            }
        }

        /// <summary>
        /// Returns the first match or null; graves whose id read failed carry -1 and match only a
        /// request for -1.
        /// </summary>
        public static Grave ForPlayer(int playerId)
        {
            foreach (Grave g in Graves)
                if (g.PlayerId == playerId)
                    return g;
            return null;
        }

        /// <summary>
        /// Any reflection failure or bad cast returns the fallback; a null value cast to a value
        /// type throws and is caught the same way.
        /// </summary>
        private static T Get<T>(PropertyInfo p, object target, T fallback)
        {
            try { return p != null ? (T)p.GetValue(target, null) : fallback; }
            catch (Exception) { return fallback; }
        }
    }

    /// Boss health. BossUI keeps `currentBoss` private, so reach it through a
    /// cached AccessTools FieldRef instead of shipping a publicized Assembly-CSharp.
    internal static class BossTracker
    {
        private static readonly AccessTools.FieldRef<BossUI, Mob> CurrentBossRef =
            AccessTools.FieldRefAccess<BossUI, Mob>("currentBoss");

        /// Live boss mob, or null.
        public static Mob Current
        {
            get
            {
                BossUI ui = BossUI.Instance;
                if (ui == null)
                    return null;
                Mob m = CurrentBossRef(ui);
                if (m == null || !m.gameObject.activeInHierarchy)
                    return null;
                // A boss with no health left counts as gone.
                Hitable h = m.GetComponent<Hitable>();
                // A mob without a Hitable is still returned, since only a present component with
                // hp at or below zero rejects it.
                if (h != null && h.hp <= 0)
                    return null;
                return m;
            }
        }

        public static string NameOf(Mob m)
        {
            if (m == null)
                return "Boss";
            Hitable h = m.GetComponent<Hitable>();
            if (h != null && !string.IsNullOrEmpty(h.entityName))
                return h.entityName;
            // Prefers the Hitable's entityName, then the mob type's asset name, then "Boss".
            return m.mobType != null ? m.mobType.name : "Boss";
        }
    }
}
