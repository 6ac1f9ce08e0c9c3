// Plain stand-in for the game's own types that the plugin reads: the singletons, the product table, the
// shelves' data, the player and the online-order packing tables. Only what the plugin and the host touch.
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using UnityEngine;

public class GameCanvas : MonoBehaviour
{
    public static GameCanvas Instance;
    private void Awake() { Instance = this; }
}

public class Data_Product
{
    public string productBrand;
    public int productTier;
    public float basePricePerUnit;
    public int maxItemsPerBox;
}

public class ProductListing : MonoBehaviour
{
    public static ProductListing Instance;
    public Data_Product[] productsData;
    public float[] tierInflation;
    public float[] productPlayerPricing;

    private void Awake() { Instance = this; }

    public string ConvertFloatToTextPrice(float price) => "$" + price.ToString("N2", CultureInfo.InvariantCulture);
}

public class LocalizationManager : MonoBehaviour
{
    public static LocalizationManager instance;
    public readonly Dictionary<string, string> table = new Dictionary<string, string>();

    private void Awake() { instance = this; }

    // A key missing from the table comes back as it is.
    public string GetLocalizationString(string key) => table.TryGetValue(key, out string text) ? text : key;
}

// A shelf's contents: [2g] product id, [2g+1] amount (negative = no box) for slot g.
public class Data_Container : MonoBehaviour
{
    public int[] productInfoArray;
}

public class InteractableContainer : MonoBehaviour
{
    public bool isStorageShelf;
    public bool isManufacturing;
}

public class PlayerNetwork : MonoBehaviour
{
    public LayerMask interactableMask;
    // 9 = the order tray.
    public int equippedItem;
}

public class GameData : MonoBehaviour
{
    public static GameData Instance;
    public int weatherIndex;
    private void Awake() { Instance = this; }
}

public class NetworkSpawner : MonoBehaviour
{
    // Child 0: the shop shelves; child 1: the storage shelves.
    public GameObject levelPropsOBJ;
}

public class UpgradesManager : MonoBehaviour
{
    public bool[] extraUpgrades = new bool[64];
}

public class NPC_Manager : MonoBehaviour
{
    public static NPC_Manager Instance;
    public bool orderingExtraCrashOnBadWeather;
    private void Awake() { Instance = this; }
}

public class OrderPackagingReference : MonoBehaviour { }

public class OrderPackaging : MonoBehaviour
{
    public static OrderPackaging Instance;
    // Per table: "index|shop|x|id_id_...".
    public string[] currentOrderIn = { "", "", "", "" };
    // What lies on each table: "id|id|...".
    public string itemsData0 = "", itemsData1 = "", itemsData2 = "", itemsData3 = "";
    public bool isOrderDepartmentActivated = true;
    public List<string> ordersData = new List<string>();
    public PinpointShelfFromTray pinpointerComponent;
    // One child per table under each.
    public GameObject interactableCamerasParentOBJ, boxContainersParentOBJ, itemSpawnPivotsParentOBJ, tablesCanvasesParentOBJ;

    private void Awake() { Instance = this; }
}

// The arrows over the shelves that hold the product the order on the tray needs next.
public class PinpointShelfFromTray : MonoBehaviour
{
    public int currentProductID = -1;
    private readonly List<GameObject> _arrows = new List<GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GeneratePinpointers()
    {
        HideArrows();
        Transform level = GameData.Instance.GetComponent<NetworkSpawner>().levelPropsOBJ.transform;
        int shown = 0;
        for (int group = 0; group < 2 && currentProductID >= 0; group++)
            foreach (Transform shelf in level.GetChild(group))
            {
                int[] info = shelf.GetComponent<Data_Container>().productInfoArray;
                bool holds = false;
                for (int i = 0; i + 1 < info.Length; i += 2) holds |= info[i] == currentProductID && info[i + 1] > 0;
                if (!holds) continue;
                if (shown == _arrows.Count) _arrows.Add(new GameObject("OrderArrow"));
                _arrows[shown].transform.position = shelf.position + Vector3.up * 2.5f;
                _arrows[shown++].SetActive(true);
            }
    }

    public void DeactivatePinpointers()
    {
        HideArrows();
        currentProductID = -1;
    }

    private void HideArrows()
    {
        foreach (GameObject arrow in _arrows) arrow.SetActive(false);
    }
}
