/*
 * Outlines one game object at a time through a HighlightEffect component, tracking whether that
 * component was found on the target or added here. Set either refreshes the style of the current
 * target or restores the previous target before taking a new one, saving the existing effect
 * fields when the component was already present. Clear undoes exactly that: an added component is
 * destroyed, and a found one gets its saved fields back. Style values come from ModConfig and
 * reach the material only when they differ from the last ones applied.
 */
using System;
using HighlightPlus;
using UnityEngine;

namespace StorageVision.Core
{
    /// <summary>
    /// Игровой аутлайн. Если у цели нет HighlightEffect, добавляется временный, а после убирания
    /// удаляется целиком. Если HighlightEffect уже был, его выключение возвращает то состояние,
    /// которое было до нашего вмешательства.
    /// </summary>
    internal sealed class Highlighter
    {
        private GameObject _target;
        private HighlightEffect _effect;
        /// <summary>
        /// True only when AddComponent created the effect; Clear uses it to choose between
        /// destroying the component and restoring it.
        /// </summary>
        private bool _addedByUs;
        private SavedSettings _saved;
        /// <summary>
        /// Last style pushed to the effect, compared against config to skip needless material
        /// updates; Forget does not reset these, which is why a new target is styled with force.
        /// </summary>
        private Color _appliedColor;
        private float _appliedWidth;
        private bool _appliedOnTop;

        public GameObject Current => _target;

        public void Set(GameObject target)
        {
            try
            {
                // Unity's overloaded == reports a destroyed object as null while the reference is
                // still set; the references are then dropped without touching the vanished effect.
                if (_target == null && !ReferenceEquals(_target, null)) Forget();
                if (target == _target)
                {
                    // For the same target, style is re-pushed only if config changed; repeating a
                    // null target also lands here and returns.
                    if (_effect != null) ApplyStyleIfChanged(false);
                    return;
                }

                // The previous target is restored first, so only one object is outlined at a time.
                Clear();
                if (target == null) return;

                _target = target;
                _effect = target.GetComponent<HighlightEffect>();
                if (_effect != null)
                {
                    _addedByUs = false;
                    _saved = new SavedSettings
                    {
                        Enabled = _effect.enabled,
                        Highlighted = _effect.highlighted,
                        Outline = _effect.outline,
                        OutlineColor = _effect.outlineColor,
                        OutlineWidth = _effect.outlineWidth,
                        OutlineVisibility = _effect.outlineVisibility,
                        Glow = _effect.glow,
                        Overlay = _effect.overlay,
                        InnerGlow = _effect.innerGlow
                    };
                    // Полезная подсветка объекта не должна смешиваться со встроенным эффектом.
                    _effect.glow = 0;
                    _effect.overlay = 0;
                    _effect.innerGlow = 0;
                }
                else
                {
                    _addedByUs = true;
                    _effect = target.AddComponent<HighlightEffect>();
                    _effect.outlineQuality = QualityLevel.High;
                }

                _effect.enabled = true;
                _effect.outline = 1;
                // Force is needed because the cached applied values may belong to the previous
                // target.
                ApplyStyleIfChanged(true);
                _effect.highlighted = true;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"Highlighter.Set failed: {ex}");
                // Clear undoes whatever part of the setup had already run.
                Clear();
            }
        }

        public void Clear()
        {
            try
            {
                if (_effect != null)
                {
                    if (_addedByUs)
                    {
                        _effect.highlighted = false;
                        UnityEngine.Object.Destroy(_effect);
                    }
                    else
                    {
                        _effect.outline = _saved.Outline;
                        _effect.outlineColor = _saved.OutlineColor;
                        _effect.outlineWidth = _saved.OutlineWidth;
                        _effect.outlineVisibility = _saved.OutlineVisibility;
                        _effect.glow = _saved.Glow;
                        _effect.overlay = _saved.Overlay;
                        _effect.innerGlow = _saved.InnerGlow;
                        // Highlighted and enabled go back after the outline fields, and
                        // UpdateMaterialProperties then pushes the restored values.
                        _effect.highlighted = _saved.Highlighted;
                        _effect.enabled = _saved.Enabled;
                        _effect.UpdateMaterialProperties();
                    }
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"Highlighter.Clear failed: {ex}");
            }

            // Runs even when restoring threw, so a failed restore never leaves stale references.
            Forget();
        }

        private void Forget()
        {
            _target = null;
            _effect = null;
            _addedByUs = false;
        }

        private void ApplyStyleIfChanged(bool force)
        {
            Color color = ModConfig.HighlightColor.Value;
            float width = ModConfig.HighlightWidth.Value;
            bool onTop = ModConfig.HighlightAlwaysOnTop.Value;
            // For example, with width 2.0 both in config and applied, and the same color and
            // on-top flag, this returns without any material update.
            if (!force && color == _appliedColor && Mathf.Approximately(width, _appliedWidth) && onTop == _appliedOnTop)
                return;

            _effect.outlineColor = color;
            _effect.outlineWidth = width;
            _effect.outlineVisibility = onTop ? Visibility.AlwaysOnTop : Visibility.Normal;
            _effect.UpdateMaterialProperties();
            _appliedColor = color;
            _appliedWidth = width;
            _appliedOnTop = onTop;
        }

        private struct SavedSettings
        {
            public bool Enabled, Highlighted;
            public float Outline;
            public Color OutlineColor;
            public float OutlineWidth;
            public Visibility OutlineVisibility;
            public float Glow, Overlay, InnerGlow;
        }
    }
}
