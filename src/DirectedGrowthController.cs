/*
 * Tracks one directed-growth aim while the local character holds a magic bean. A select-key press
 * raycasts the crosshair to fix a root point. Each later frame recomputes the direction, uncapped
 * distance, capped reachable length, status flags and colour from the current crosshair and pushes
 * them to VinePreview. The throw hook calls TryCommitThrow, which passes the stored root,
 * direction and length to VineSpawner and can remove the bean from its slot. Disabling the mod,
 * losing the bean, a second select press, a successful spawn and destruction all end the aim
 * through Cancel, and HintOverlay reads the public properties on every GUI pass.
 */
using System;
using UnityEngine;
using Zorro.Core;

namespace MagicBeanDirectedGrowth
{
    /// <summary>
    /// Owns the whole-vine selection state machine. While a magic bean is held:
    ///   - Plugin.SelectKey sets the root point (or cancels a running aim).
    ///   - The throw key, once a target is set, spawns the vine and consumes the bean.
    /// </summary>
    public class DirectedGrowthController : MonoBehaviour
    {
        /// <summary>
        /// Cancel resets only the flags, lengths and bean reference, so _dir, _end, _spawnPos and
        /// the readout fields keep their last values while this is false; HintOverlay reads them
        /// only while IsSelecting is true.
        /// </summary>
        bool _selecting;
        MagicBean _bean;
        /// <summary>
        /// _start is the raw surface hit, and direction, distance, horizontal distance and height
        /// difference are all measured from it, while _spawnPos adds the 0.1 m normal offset.
        /// </summary>
        Vector3 _start;
        Vector3 _startNormal;
        Vector3 _spawnPos;   // offset root used for the preview and the spawn
        Vector3 _dir = Vector3.forward;
        Vector3 _end;
        float _distance;
        float _reachable;
        float _maxLength;
        bool _overflow;
        bool _blocked;
        float _horizontalDistance;
        float _heightDiff;
        float _pitchDeg;
        Color _color = Color.green;

        public static DirectedGrowthController Instance { get; private set; }

        /// <summary>True while a root point is committed and a target is being aimed.</summary>
        public bool IsSelecting { get { return _selecting; } }

        /// <summary>Root point / effective start used for the preview and the spawn.</summary>
        public Vector3 StartPos { get { return _spawnPos; } }

        /// <summary>True target point (where the crosshair hit).</summary>
        public Vector3 EndPos { get { return _end; } }

        /// <summary>Effective vine length, clamped to <see cref="MaxLength"/>.</summary>
        public float Reachable { get { return _reachable; } }

        /// <summary>Straight-line distance from root to target (uncapped).</summary>
        public float Distance { get { return _distance; } }

        /// <summary>Effective maximum vine length (never below 0.5 m).</summary>
        public float MaxLength { get { return _maxLength; } }

        /// <summary>True when the target exceeds <see cref="MaxLength"/> and was capped.</summary>
        public bool Overflow { get { return _overflow; } }

        /// <summary>True when terrain blocks the path to the target.</summary>
        public bool Blocked { get { return _blocked; } }

        /// <summary>Reachable end point (root + direction * Reachable) used for overlay markers.</summary>
        public Vector3 ReachableEndPos { get { return _spawnPos + _dir * _reachable; } }

        /// <summary>Unit growth direction.</summary>
        public Vector3 Direction { get { return _dir; } }

        /// <summary>Horizontal distance between root and target.</summary>
        public float HorizontalDistance { get { return _horizontalDistance; } }

        /// <summary>Vertical height difference (target y - root y).</summary>
        public float HeightDiff { get { return _heightDiff; } }

        /// <summary>Pitch above horizontal in degrees.</summary>
        public float PitchDeg { get { return _pitchDeg; } }

        /// <summary>Current preview color (normal / overflow / blocked).</summary>
        public Color CurrentColor { get { return _color; } }

        /// <summary>Human-readable status (bilingual via L10n).</summary>
        public string StatusText
        {
            get
            {
                // Blocked is tested before overflow, so a target that is both beyond the maximum
                // length and behind terrain reports Blocked, which matches the colour choice in
                // UpdateSelection.
                if (_blocked) return L10n.T("被地形挡住", "Blocked");
                if (_overflow) return L10n.T("超过最大长度", "Over max length");
                return L10n.T("正常", "OK");
            }
        }

        void Awake()
        {
            Instance = this;
        }

        void OnDestroy()
        {
            // Instance is cleared only if it still refers to this component, so destroying an
            // older controller does not wipe a newer one's registration.
            if (Instance == this) Instance = null;
            Cancel();
        }

        void Update()
        {
            // Runtime language switch (independent of the master enable so it always works).
            KeyCode langKey = Plugin.LanguageKey.Value;
            // KeyCode.None disables the hotkey; ToggleLanguage also writes the new language back
            // to the config file.
            if (langKey != KeyCode.None && Input.GetKeyDown(langKey))
            {
                Plugin.ToggleLanguage();
            }

            if (!Plugin.Enabled.Value)
            {
                if (_selecting) Cancel();
                return;
            }

            Character character = Character.localCharacter;
            MagicBean bean = GetHeldBean(character);
            // Being alive only gates the select key; an aim that is already running keeps updating
            // for as long as the bean is held.
            bool alive = character != null && character.data != null && !character.data.dead;

            if (_selecting && bean == null)
            {
                // Stop adjusting once the bean is no longer in hand (slot actions, etc.).
                Cancel();
            }

            // --- root-point / cancel key ---
            if (alive && Input.GetKeyDown(Plugin.SelectKey.Value))
            {
                // A second press while aiming cancels. Otherwise a press with a bean in hand tries
                // to fix a root, and nothing happens if the bean has no plant prefab or the
                // crosshair hits no terrain within MaxSelectDistance.
                if (_selecting)
                {
                    Cancel();
                }
                else if (bean != null && TryStartSelection(bean))
                {
                    // Refreshing at once gives the preview a direction on the press frame; the
                    // block below then runs again in the same frame because _selecting is now
                    // true.
                    UpdateSelection(bean);
                }
            }

            if (_selecting)
            {
                UpdateSelection(bean);
            }
        }

        /// <summary>Throw hook: when a target is aimed, spawn the vine and consume the bean.</summary>
        /// <returns>True if the vine was spawned (the caller should skip calling Throw()).</returns>
        public bool TryCommitThrow(Character character, CharacterItems items)
        {
            // Returning false leaves the aim untouched so the caller goes on with its own
            // handling; this happens with no aim, no stored bean or a bean without a plant prefab.
            if (!_selecting || _bean == null || _bean.plantPrefab == null)
            {
                return false;
            }

            // A failed spawn also returns false, keeps the aim and preview alive and does not
            // consume the bean.
            if (!VineSpawner.TrySpawn(_bean, _spawnPos, _dir, _reachable))
            {
                return false;
            }

            if (Plugin.ConsumeBean.Value)
            {
                ConsumeHeld(character, items);
            }

            Cancel();
            return true;
        }

        /// <summary>Abort the whole aim without spawning anything.</summary>
        public void Cancel()
        {
            _selecting = false;
            _bean = null;
            _overflow = false;
            _blocked = false;
            _reachable = 0f;
            _distance = 0f;
            _maxLength = 0f;
            VinePreview.Clear();
        }

        bool TryStartSelection(MagicBean bean)
        {
            if (bean.plantPrefab == null)
            {
                return false;
            }

            RaycastHit hit;
            if (!PointPicker.TryPickCrosshair(Plugin.MaxSelectDistance.Value, out hit))
            {
                return false;
            }

            _bean = bean;
            _start = hit.point;
            // A degenerate normal falls back to world up, since normalizing a near-zero vector
            // would leave no direction for the root offset.
            _startNormal = hit.normal.sqrMagnitude > 1e-6f ? hit.normal.normalized : Vector3.up;
            // The 0.5 m floor turns a prefab maxLength of 0.2 into 0.5 and leaves one of 12 as 12.
            _maxLength = Mathf.Max(0.5f, bean.plantPrefab.maxLength);
            _selecting = true;
            return true;
        }

        void UpdateSelection(MagicBean bean)
        {
            if (bean == null || bean.plantPrefab == null)
            {
                Cancel();
                return;
            }
            _bean = bean;

            Vector3 endPoint;
            Vector3 dir;
            RaycastHit hit;

            // Direction is taken from root toward the aim target. When nothing is hit,
            // aim along the camera direction out to the maximum length.
            if (PointPicker.TryPickCrosshair(Plugin.MaxSelectDistance.Value, out hit))
            {
                endPoint = hit.point;
                // The direction is measured from the raw surface point, so aiming back at the
                // root's own surface can give a near-zero vector, which is handled below.
                dir = endPoint - _start;
            }
            else
            {
                dir = PointPicker.CrosshairForward();
                // With no terrain hit, the target is placed exactly maxLength away along the view,
                // so the distance equals the cap and the preview shows full length.
                endPoint = _start + dir * _maxLength;
            }

            // The camera's forward vector replaces an unusable direction; the tiny distance then
            // makes ReachableLength return its 0.1 m minimum.
            if (dir.sqrMagnitude < 1e-6f)
            {
                dir = PointPicker.CrosshairForward();
            }
            _dir = dir.normalized;
            _end = endPoint;
            _distance = Vector3.Distance(_start, endPoint);

            // Effective length: cap the straight distance at the maximum length, then
            // against the terrain path.
            _reachable = PointPicker.ReachableLength(_start, _startNormal, _dir, _distance, _maxLength, out _overflow, out _blocked);

            // Spawn / preview root is offset slightly along the surface normal.
            _spawnPos = _start + _startNormal * 0.1f;

            // The readouts describe the true target even when the vine is capped; for example, a
            // toEnd of (3, 4, 4) gives a horizontal distance of 5 (from x 3 and z 4) and a height
            // difference of +4.
            Vector3 toEnd = endPoint - _start;
            _horizontalDistance = new Vector2(toEnd.x, toEnd.z).magnitude;
            _heightDiff = toEnd.y;
            // Pitch comes from the y of the unit direction: a y of 0.5 gives asin 0.5 = 30
            // degrees, and the clamp keeps asin valid if rounding pushes y just past ±1.
            _pitchDeg = Mathf.Asin(Mathf.Clamp(_dir.y, -1f, 1f)) * Mathf.Rad2Deg;

            Color fallback = new Color(0.2f, 0.8f, 0.4f, 1f);
            // Blocked wins over overflow, which wins over normal; an empty or unparsable config
            // string falls back to the colour above.
            string raw = _blocked ? Plugin.BlockedColor.Value
                : _overflow ? Plugin.OverflowColor.Value
                : Plugin.NormalColor.Value;
            _color = Plugin.ParseColor(raw, fallback);

            // The preview uses the offset root and the capped length, the same values
            // TryCommitThrow later passes to VineSpawner, so the preview matches the spawned vine.
            VinePreview.Show(bean, _spawnPos, _dir, _reachable, _color);
        }

        static void ConsumeHeld(Character character, CharacterItems items)
        {
            try
            {
                // Remove the held bean from its slot and unequip.
                Optionable<byte> slot = items.currentSelectedSlot;
                // The slot is read before the held item is destroyed and EquipSlot clears the
                // selection, so EmptySlot receives the slot that the bean occupied.
                items.DestroyHeldItemRpc();
                character.player.EmptySlot(slot, character.photonView.IsMine);
                items.EquipSlot(Optionable<byte>.None);
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so TryCommitThrow still returns true and the
                // vine stays spawned even if the bean was not removed.
                Plugin.LogError("消耗魔豆失败：" + e.Message);
            }
        }

        static MagicBean GetHeldBean(Character character)
        {
            // Returns null when there is no character, no data, nothing held, or a held item
            // without a MagicBean component; any of these ends a running aim in Update.
            if (character == null || character.data == null) return null;
            Item item = character.data.currentItem;
            if (item == null) return null;
            return item.GetComponent<MagicBean>();
        }
    }
}
