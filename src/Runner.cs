using System;
using System.Collections.Generic;
using StorageVision.Core;
using StorageVision.Handlers;
using UnityEngine;

namespace StorageVision
{
    // One driver per frame. Tick() is a small orchestrator: it gathers what the frame is
    // looking at, lets the handlers fill a LookContext, then pushes that into the HUD,
    // the panel controller and the highlighter.
    internal sealed class Runner : MonoBehaviour
    {
        /// <summary>
        /// Caps logged errors for the whole session; the counter is never reset.
        /// </summary>
        private const int MaxLoggedErrors = 10;

        private readonly LookAtService _lookAt = new LookAtService();
        private readonly CenterHud _hud = new CenterHud();
        private readonly GamePanelController _gamePanel = new GamePanelController();
        private readonly Highlighter _highlighter = new Highlighter();
        private readonly OrderTargetFinder _orderTarget = new OrderTargetFinder();

        // Order matters: the first handler that handles the view wins.
        private readonly List<ILookHandler> _handlers = new List<ILookHandler>
        {
            new StorageShelfHandler(),
            new WorkTableHandler()
        };

        private int _loggedErrors;

        // LateUpdate, so the game's own updates for this frame are done first.
        private void LateUpdate()
        {
            try
            {
                Tick();
            }
            catch (Exception e)
            {
                LogError("Runner", e);
                // Don't leave stale UI behind on error spam.
                _hud.Hide();
                _highlighter.Clear();
            }
        }

        private void Tick()
        {
            // GameCanvas may be null, e.g. outside a loaded game.
            Transform canvas = GameCanvas.Instance != null ? GameCanvas.Instance.transform : null;

            _gamePanel.LateUpdate(canvas);

            // The look query is skipped without a canvas, which also hides the HUD and clears the
            // outline below.
            LookContext context = canvas != null ? _lookAt.Update() : null;
            if (context == null)
            {
                _hud.Hide();
                _highlighter.Clear();
                return;
            }

            // Set before the handlers run, because StorageShelfHandler leaves out the product name
            // when the game panel already shows it.
            context.GamePanelVisible = _gamePanel.IsCenteredAndVisible;

            string text = null;
            GameObject lookTarget = null;
            foreach (ILookHandler handler in _handlers)
            {
                if (!handler.Enabled) continue;
                try
                {
                    // The out values of the last handler tried are kept even when it returns
                    // false; handlers clear them on entry.
                    if (handler.TryHandle(context, out text, out lookTarget)) break;
                }
                catch (Exception e)
                {
                    LogError($"{handler.Name} handler", e);
                    // A throwing handler's partial output is dropped, and the loop goes on to the
                    // next handler.
                    text = null;
                    lookTarget = null;
                }
            }

            if (ModConfig.HudEnabled.Value)
            {
                bool centered = _gamePanel.IsCenteredAndVisible;
                // When the game panel is centred the text sits under it and is parented to it;
                // otherwise the configured offset applies.
                float y = centered ? _gamePanel.CenteredBottomY : ModConfig.HudOffsetY.Value;
                Transform parent = centered ? _gamePanel.PanelRoot.transform : null;
                _hud.Show(canvas, text, y, parent, _gamePanel.CenteredBounds);
            }
            else
            {
                _hud.Hide();
            }

            // Runs even when the HUD is off, so the outline works without the info text.
            _highlighter.Set(ChooseHighlight(context, lookTarget));
        }

        // Which box gets the outline this frame.
        private GameObject ChooseHighlight(LookContext context, GameObject lookTarget)
        {
            if (!ModConfig.HighlightEnabled.Value) return null;

            switch (ModConfig.HighlightModeEntry.Value)
            {
                case HighlightMode.OrderTarget:
                    // Null when the player is not picking an order, so this mode then shows no
                    // outline.
                    return _orderTarget.Find(context.LocalPlayer, context.Camera.transform.position);

                case HighlightMode.Both:
                    GameObject target = _orderTarget.Find(context.LocalPlayer, context.Camera.transform.position);
                    return target != null ? target : lookTarget;

                default: // LookedAt
                    return lookTarget;
            }
        }

        private void OnDestroy()
        {
            _highlighter.Clear();
            _hud.Destroy();
        }

        private void LogError(string where, Exception e)
        {
            if (_loggedErrors >= MaxLoggedErrors) return; // don't spam 60 lines/second
            _loggedErrors++;
            Plugin.Log.LogError($"{where} failed: {e}" + (_loggedErrors == MaxLoggedErrors ? " (further errors suppressed)" : ""));
        }
    }
}
