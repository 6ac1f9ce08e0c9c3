/*
 * Casts two rays from the main camera on each call. One runs against the player's interactable
 * mask. The other collects up to 16 hits on all default layers, triggers included, sorted nearest
 * first. Results go into one reused LookContext, so each call overwrites what the previous call
 * returned. Null means there is no controller, player component or main camera, or that player
 * input is off while the config menu is closed.
 */
using StarterAssets;
using UnityEngine;

namespace StorageVision.Core
{
    internal sealed class LookContext
    {
        public bool HasInteractableHit;
        public RaycastHit InteractableHit;
        /// <summary>
        /// A fixed buffer of 16; entries past AllHitCount hold stale hits from earlier calls.
        /// </summary>
        public readonly RaycastHit[] AllHits = new RaycastHit[16];
        public int AllHitCount;
        public Camera Camera;
        public PlayerNetwork LocalPlayer;
        public bool GamePanelVisible;
    }

    internal sealed class LookAtService
    {
        public const float MaxDistance = 4f;

        private readonly LookContext _context = new LookContext();
        private PlayerNetwork _cachedPlayer;
        private FirstPersonController _cachedController;

        public LookContext Update()
        {
            var controller = FirstPersonController.Instance;
            if (controller == null)
            {
                _cachedPlayer = null;
                return null;
            }

            // The PlayerNetwork lookup is repeated only when the controller changes or the cached
            // component is gone.
            if (controller != _cachedController || _cachedPlayer == null)
            {
                _cachedController = controller;
                _cachedPlayer = controller.GetComponent<PlayerNetwork>();
            }

            var player = _cachedPlayer;
            var camera = Camera.main;
            if (player == null || camera == null || (!controller.allowPlayerInput && !ConfigMenu.IsOpen))
                return null;

            Transform t = camera.transform;
            Vector3 origin = t.position;
            Vector3 direction = t.forward;

            _context.Camera = camera;
            _context.LocalPlayer = player;
            _context.HasInteractableHit =
                Physics.Raycast(origin, direction, out _context.InteractableHit, MaxDistance, player.interactableMask);

            int count = Physics.RaycastNonAlloc(
                origin, direction, _context.AllHits, MaxDistance,
                Physics.DefaultRaycastLayers, QueryTriggerInteraction.Collide);
            // RaycastNonAlloc returns hits in no set order, so they are sorted before use.
            SortByDistance(_context.AllHits, count);
            _context.AllHitCount = count;
            return _context;
        }

        private static void SortByDistance(RaycastHit[] hits, int count)
        {
            // Пересечений мало, insertion sort без аллокаций.
            for (int i = 1; i < count; i++)
            {
                RaycastHit h = hits[i];
                int j = i - 1;
                // The strict > keeps equal distances in their original order; for example, 3, 1, 2
                // becomes 1, 2, 3.
                while (j >= 0 && hits[j].distance > h.distance)
                {
                    hits[j + 1] = hits[j];
                    j--;
                }
                hits[j + 1] = h;
            }
        }
    }
}
