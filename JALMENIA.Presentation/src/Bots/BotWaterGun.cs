/*
 * Fires a bot's water gun as a single hitscan ray. TryFire gates on a cooldown and on whole units
 * of ammo, which Update refills over time. It casts from chest height, ignores the bot's own
 * hierarchy and soaks a non-friendly IWettable it hits. It then draws a short tracer and splat and
 * raises ShotFired. Soaks go to the remote owner for network proxies, to the network agent's score
 * when one exists, or else to local score and the kill feed. Tracers are static and shared by all
 * guns, with at most eight at once, and are hidden by one lazily created Ticker.
 */
using System.Collections.Generic;
using JALMENIA.Core.Combat;
using JALMENIA.Core.Match;
using JALMENIA.Domain.Bots;
using JALMENIA.Presentation.Combat;
using JALMENIA.Presentation.HUD;
using UnityEngine;

namespace JALMENIA.Presentation.Bots
{
    /// <summary>
    /// Bot'un su tabancası — düz bir ışın atar, isabet edeni ıslatır ve kısa bir iz çizer.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class BotWaterGun : MonoBehaviour
    {
        const float MuzzleHeight = 1.35f;
        BotProfile _profile;
        MatchParticipant _self;
        float _ammo;
        float _nextFire;

        /// <summary>Her atışta başlangıç, bitiş ve yüzey normali ile yayımlanır.</summary>
        public System.Action<Vector3, Vector3, Vector3> ShotFired;

        static Ticker _ticker;

        /// <summary>Elde su var mı.</summary>
        public bool HasAmmo => _ammo >= 1f;

        public void Configure(BotProfile profile, MatchParticipant self)
        {
            _profile = profile;
            _self    = self;
            // Dolu başlar; profil yoksa 20.
            _ammo    = profile != null ? profile.MaxAmmo : 20f;
        }

        void Update()
        {
            if (_profile == null) return;
            // Ammo is a float, so partial units build up between shots. It is capped at MaxAmmo,
            // but firing still needs at least 1.
            if (_ammo < _profile.MaxAmmo)
                _ammo = System.Math.Min(_profile.MaxAmmo, _ammo + _profile.AmmoRegenPerSecond * Time.deltaTime);
        }

        public bool TryFire(Vector3 dir)
        {
            // A null profile disables firing. With FireInterval 0.25, a shot at time 10 blocks the
            // next one until 10.25.
            if (_profile == null || Time.time < _nextFire || _ammo < 1f) return false;
            _nextFire = Time.time + _profile.FireInterval;
            _ammo--;

            Vector3 origin = transform.position + Vector3.up * MuzzleHeight;
            Vector3 end    = origin + dir * _profile.FireRange;
            // Without a hit, the ray ends at full range and the splat faces back toward the
            // shooter.
            Vector3 normal = -dir;

            if (Raycast(origin, dir, out RaycastHit hit))
            {
                end    = hit.point;
                normal = hit.normal;

                var wettable = hit.collider.GetComponentInParent<IWettable>();
                var victimMp = hit.collider.GetComponentInParent<MatchParticipant>();

                // Dost takım ıslatılmaz.
                bool friendly = MatchParticipant.AreFriendly(_self, victimMp);
                // Friendly or non-wettable hits still stop the ray and get a splat; they just deal
                // no soak.
                if (wettable != null && !friendly)
                {
                    // A headshot is any hit above the collider's centre plus 35% of its
                    // half-height. For a centre at y = 1 with extents.y = 1, hits at y ≥ 1.35
                    // count.
                    bool headshot = hit.point.y >= hit.collider.bounds.center.y + hit.collider.bounds.extents.y * 0.35f;
                    ApplySoak(hit.collider, wettable, victimMp, headshot);
                }
            }

            DrawShot(origin, end, normal);
            ShotFired?.Invoke(origin, end, normal);
            return true;
        }

        /// <summary>
        /// Soak + skor, tek yol.
        /// </summary>
        void ApplySoak(UnityEngine.Collider hit, IWettable wettable, MatchParticipant victimMp, bool headshot)
        {
            // Uzak avatar: ıslatma isteği gerçek sahibine gider.
            var netSoak = hit.GetComponentInParent<INetSoakable>();
            // For a remote proxy only the request is sent. The local wettable is not splashed and
            // no score is added here.
            if (netSoak != null && netSoak.IsRemoteProxy)
            {
                netSoak.RequestRemoteSoak(_profile.SoakPerHit, headshot, BotAgentId());
                return;
            }

            bool wasSoaked = wettable.IsSoaked;
            wettable.Splash(_profile.SoakPerHit, headshot);
            // Score comes only from the shot that turns a target from not soaked to soaked.
            // Further hits on an already soaked target add nothing.
            bool becameSoaked = !wasSoaked && wettable.IsSoaked;
            if (!becameSoaked) return;

            var netBot = GetComponent<INetMatchAgent>();
            // In a networked match the agent takes the point, and the local RegisterHit and kill
            // feed are skipped.
            if (netBot != null) { netBot.AddScore(1); return; }

            // Offline — local skor + feed.
            if (_self != null && victimMp != null)
            {
                _self.RegisterHit(victimMp, true);
                GameHUD.PushKillFeed(_self.DisplayName, _self.Team,
                    victimMp.DisplayName, victimMp.Team);
            }
        }

        int BotAgentId()
        {
            var n = GetComponent<INetMatchAgent>();
            // Without a network agent, 0 is sent as the shooter id.
            return n != null ? n.PlayerId : 0;
        }

        /// <summary>
        /// Bot'un kendi gövdesine ait olmayan en yakın isabet.
        /// </summary>
        bool Raycast(Vector3 origin, Vector3 dir, out RaycastHit best)
        {
            best = default;
            bool found = false;
            float bestDist = float.MaxValue;

            int n = Physics.RaycastNonAlloc(origin, dir, _hitBuf, _profile.FireRange,
                Physics.AllLayers, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < n; i++)
            {
                RaycastHit h = _hitBuf[i];
                // Colliders sharing the bot's root transform are skipped, so the ray passes
                // through its own body. RaycastNonAlloc returns up to 16 hits in no set order, so
                // the nearest is chosen by distance.
                if (h.collider.transform.root == transform.root) continue;
                if (h.distance < bestDist)
                {
                    bestDist = h.distance;
                    best     = h;
                    found    = true;
                }
            }
            return found;
        }

        static readonly List<Tracer> Tracers = new List<Tracer>();

        sealed class Tracer
        {
            public LineRenderer Line;
            public float Until;
        }

        public static void DrawShot(Vector3 origin, Vector3 end, Vector3 normal)
        {
            if (_ticker == null)
                _ticker = new GameObject("BotTracerTicker").AddComponent<Ticker>();

            Tracer pooled = null;
            float now = Time.time;
            for (int i = 0; i < Tracers.Count; i++)
            {
                // Entries whose LineRenderer was destroyed are dropped so they no longer count toward
                // the limit of eight.
                if (!Tracers[i].Line) { Tracers.RemoveAt(i--); continue; }
                // The first expired tracer is reused; tracers still showing are left alone.
                if (Tracers[i].Until <= now) { pooled = Tracers[i]; break; }
            }
            if (pooled == null)
            {
                // With eight tracers all still showing, this return skips both the line and the
                // splat for this shot.
                if (Tracers.Count >= 8) return;   // havuz sınırı
                var go = new GameObject("BotWaterTracer");
                var lr = go.AddComponent<LineRenderer>();
                lr.widthMultiplier = 0.05f;
                lr.numCapVertices  = 2;
                lr.positionCount   = 2;
                var sh = Shader.Find("Sprites/Default");
                // If the shader is not found, the renderer keeps its default material.
                if (sh != null) lr.material = new Material(sh);
                lr.startColor = WaterTint;
                lr.endColor   = new Color(WaterTint.r, WaterTint.g, WaterTint.b, 0.15f);
                pooled = new Tracer { Line = lr };
                Tracers.Add(pooled);
            }
            pooled.Line.enabled = true;
            pooled.Line.SetPosition(0, origin);
            pooled.Line.SetPosition(1, end);
            // Each tracer shows for 0.06 s. Ticker's LateUpdate then disables it, which makes it
            // free to reuse.
            pooled.Until = now + 0.06f;

            SplatPool.Splat(end, normal, WaterTint, null, 0.8f);
        }

        static readonly Color WaterTint = new Color(0.45f, 0.78f, 1f, 0.9f);
        readonly RaycastHit[] _hitBuf = new RaycastHit[16];

        sealed class Ticker : MonoBehaviour
        {
            void LateUpdate()
            {
                float now = Time.time;
                for (int i = 0; i < Tracers.Count; i++)
                {
                    var t = Tracers[i];
                    if (t.Line && t.Line.enabled && t.Until <= now) t.Line.enabled = false;
                }
            }
        }
    }
}
