using UnityEngine;

namespace StorageVision.Handlers
{
    // Finds the box to highlight while the player is picking an online order.
    // OrderPackaging.pinpointerComponent knows the next product the order needs; the
    // nearest slot holding stock of that product wins, storage boxes before shelf slots.
    internal sealed class OrderTargetFinder
    {
        private const float RescanInterval = 0.25f; // seconds: a few ticks per second, never per frame
        private const int TrayItem = 9;             // equipped item id of the order tray
        private float _nextScan;
        private GameObject _cached;
        private NetworkSpawner _spawner;

        public GameObject Find(PlayerNetwork player, Vector3 viewerPosition)
        {
            if (player == null || player.equippedItem != TrayItem)
            {
                // Dropping the cache ensures a fresh scan next time the tray is equipped.
                _cached = null;
                return null;
            }

            OrderPackaging packaging = OrderPackaging.Instance;
            PinpointShelfFromTray pinpointer = packaging != null ? packaging.pinpointerComponent : null;    // game code: OrderPackaging.pinpointerComponent
            // A negative id means the order needs no further product right now.
            if (pinpointer == null || pinpointer.currentProductID < 0)
            {
                _cached = null;
                return null;
            }
            // A null result is never served from cache, so a missing target is rescanned every
            // frame until one is found.
            if (Time.unscaledTime < _nextScan && _cached != null) return _cached;
            _nextScan = Time.unscaledTime + RescanInterval;

            _cached = Scan(pinpointer.currentProductID, viewerPosition);
            return _cached;
        }

        private GameObject Scan(int productId, Vector3 viewerPosition)
        {
            if (_spawner == null)
            {
                if (GameData.Instance == null) return null;
                _spawner = GameData.Instance.GetComponent<NetworkSpawner>();
            }
            // The level needs at least children 0 and 1, the shelf and storage groups, or both
            // GetChild calls would throw.
            if (_spawner == null || _spawner.levelPropsOBJ == null || _spawner.levelPropsOBJ.transform.childCount < 2) return null;

            Transform level = _spawner.levelPropsOBJ.transform;
            // Storage boxes under child 1 are preferred over the shelf slots under child 0.
            GameObject target = ScanParent(level.GetChild(1), "BoxContainer", productId, viewerPosition, true);
            if (target == null) target = ScanParent(level.GetChild(0), "ProductContainer", productId, viewerPosition, false);
            return target;
        }

        // Scans the shelf rows (storage=false) or the storage shelves, which hold the boxes (storage=true).
        private static GameObject ScanParent(Transform parent, string slotsName, int productId, Vector3 viewer, bool storage)
        {
            GameObject best = null;
            float bestDistance = float.MaxValue;

            foreach (Transform row in parent)
            {
                Data_Container data = row.GetComponent<Data_Container>();
                if (data == null || data.productInfoArray == null) continue;

                Transform slots = row.Find(slotsName);
                if (slots == null) continue;

                int[] info = data.productInfoArray;          // game data: productID at [2g], amount at [2g+1]
                // Bounded by both the data pairs and the slot children, so a mismatch between them
                // cannot index out of range.
                int count = Mathf.Min(info.Length / 2, slots.childCount);
                for (int i = 0; i < count; i++)
                {
                    if (info[i * 2] != productId || info[i * 2 + 1] <= 0) continue; // only slots that hold stock can be grabbed
                    Transform slot = slots.GetChild(i);
                    if (slot.childCount == 0) continue;

                    // For storage the box is the slot's first child and gets the outline; for
                    // shelves the slot itself does.
                    GameObject candidate = storage ? slot.GetChild(0).gameObject : slot.gameObject;
                    // Squared distance is enough for comparing and avoids a square root.
                    float d = (candidate.transform.position - viewer).sqrMagnitude;
                    if (d < bestDistance) { bestDistance = d; best = candidate; }
                }
            }

            return best;
        }
    }
}
