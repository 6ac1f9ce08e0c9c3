// Plain stand-in for the game's third-party parts the plugin calls: the first-person controller
// (StarterAssets), the outline effect (HighlightPlus, nothing drawn) and the input maps (Rewired).
using System.Collections.Generic;
using UnityEngine;

namespace StarterAssets
{
    public class FirstPersonController : MonoBehaviour
    {
        public static FirstPersonController Instance;
        public bool allowPlayerInput = true;
        private void Awake() { Instance = this; }
    }
}

namespace HighlightPlus
{
    public enum Visibility { Normal, AlwaysOnTop, OnlyWhenOccluded }
    public enum QualityLevel { Fastest, High }

    public class HighlightEffect : MonoBehaviour
    {
        public bool highlighted;
        public float outline = 1f;
        public Color outlineColor = Color.white;
        public float outlineWidth = 0.45f;
        public Visibility outlineVisibility;
        public float glow, overlay, innerGlow;
        public QualityLevel outlineQuality = QualityLevel.Fastest;

        /// <summary>
        /// An empty body in this stub; in HighlightPlus this call applies the changed fields to the
        /// effect's materials.
        /// </summary>
        public void UpdateMaterialProperties() { }
    }
}

namespace Rewired
{
    public static class ReInput
    {
        public static bool isReady { get; set; }
        public static PlayerHelper players { get; } = new PlayerHelper();

        public sealed class PlayerHelper
        {
            private readonly Player _player = new Player();
            // Only player 0 exists here.
            public Player GetPlayer(int playerId) => _player;
        }
    }

    public sealed class Player
    {
        public ControllerHelper controllers { get; } = new ControllerHelper();

        public sealed class ControllerHelper
        {
            public MapHelper maps { get; } = new MapHelper();
        }

        public sealed class MapHelper
        {
            public readonly List<ControllerMap> all = new List<ControllerMap>();
            public void GetAllMaps(List<ControllerMap> results) => results.AddRange(all);
        }
    }

    public class ControllerMap
    {
        public bool enabled = true;
    }
}
