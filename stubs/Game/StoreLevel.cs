// Plain stand-in for the game: one small store level that the host (the example or a test) loads and then
// changes. A product table, a storage area of two shelves of boxes, one shop shelf, four online-order
// packing tables with a wall before the first, the player with the main camera, and the HUD canvas with
// the game's product panel at the top right (hidden until the host shows it).
using System.Collections.Generic;
using HighlightPlus;
using Rewired;
using StarterAssets;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class StoreLevel
{
    public const int InteractableLayer = 9;
    public const int TrayItem = 9;
    public const float EyeHeight = 1.6f;
    public static readonly float[] StorageShelfZ = { 2.5f, 5f };

    private static readonly (string name, string brand, int tier, float price, int perBox)[] Products =
    {
        ("Apple Juice", "Orchard Co", 0, 1.20f, 20), ("Corn Flakes", "Sunfield", 1, 2.40f, 20),
        ("Dish Soap", "Clearwave", 0, 1.80f, 16), ("Canned Beans", "Hearty", 1, 0.90f, 24),
        ("Coffee Beans", "Highland", 2, 6.00f, 8), ("Sparkling Water", "Brookline", 0, 0.60f, 30),
        ("Rice", "Paddy Gold", 0, 1.50f, 18), ("Olive Oil", "Verdant", 2, 4.50f, 10),
        ("Pasta", "Nonna", 0, 1.10f, 24), ("Tomato Sauce", "Nonna", 1, 1.30f, 20),
        ("Peanut Butter", "Goldnut", 1, 2.20f, 12), ("Tea Bags", "Kettle Co", 1, 1.90f, 20),
    };

    public GameObject Player { get; private set; }
    public Camera Camera { get; private set; }
    public GameObject ProductShow { get; private set; }
    public ProductListing Listing { get; private set; }
    public LocalizationManager Localization { get; private set; }
    public GameData Data { get; private set; }
    public NPC_Manager Npcs { get; private set; }
    public OrderPackaging Packaging { get; private set; }
    public Transform[] StorageShelves { get; private set; }
    public Transform ShopShelf { get; private set; }

    public static StoreLevel Load()
    {
        var level = new StoreLevel();
        level.Build();
        return level;
    }

    private void Build()
    {
        var managers = new GameObject("Managers");
        Localization = managers.AddComponent<LocalizationManager>();
        Listing = managers.AddComponent<ProductListing>();
        Listing.tierInflation = new[] { 1f, 1.25f, 1.5f };
        Listing.productsData = new Data_Product[Products.Length];
        Listing.productPlayerPricing = new float[Products.Length];
        for (int i = 0; i < Products.Length; i++)
        {
            var p = Products[i];
            Listing.productsData[i] = new Data_Product { productBrand = p.brand, productTier = p.tier, basePricePerUnit = p.price, maxItemsPerBox = p.perBox };
            Listing.productPlayerPricing[i] = Mathf.Round(p.price * Listing.tierInflation[p.tier] * 140f) / 100f;
            Localization.table["product" + i] = p.name;
        }
        Npcs = new GameObject("NPC_Manager").AddComponent<NPC_Manager>();

        var props = new GameObject("LevelProps");
        var dataObject = new GameObject("GameData");
        Data = dataObject.AddComponent<GameData>();
        dataObject.AddComponent<UpgradesManager>();
        dataObject.AddComponent<NetworkSpawner>().levelPropsOBJ = props;

        Transform shopGroup = Child(props.transform, "Shelves", Vector3.zero).transform;
        ShopShelf = Shelf(shopGroup, "ShopShelf", new Vector3(-3.5f, 0f, 1f), "ProductContainer", false,
            new[] { 2, 8, 6, 12, 8, 0, 3, 0 }, i => new Vector3(0f, 1f, i * 0.8f), "Items ");
        Transform storageGroup = Child(props.transform, "StorageShelves", Vector3.zero).transform;
        StorageShelves = new[]
        {
            Shelf(storageGroup, "StorageShelf 0", new Vector3(0f, 0f, StorageShelfZ[0]), "BoxContainer", true,
                new[] { 0, 12, 1, 20, 0, 0, 1, -1, 99, -1 }, i => new Vector3(i - 2f, 1.2f, 0f), "Box 0-"),
            Shelf(storageGroup, "StorageShelf 1", new Vector3(0f, 0f, StorageShelfZ[1]), "BoxContainer", true,
                new[] { 3, 10, 4, 6, 3, 15, 5, 30, 2, 0 }, i => new Vector3(i - 2f, 1.2f, 0f), "Box 1-"),
        };

        BuildPackingTables();
        BuildPlayer();
        BuildCanvas();

        ReInput.isReady = true;
        List<ControllerMap> maps = ReInput.players.GetPlayer(0).controllers.maps.all;
        maps.Clear();
        // The second map is already off, as a game menu leaves it.
        maps.Add(new ControllerMap());
        maps.Add(new ControllerMap { enabled = false });
        maps.Add(new ControllerMap());
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    private void BuildPackingTables()
    {
        var furniture = new GameObject("Furniture");
        var packagingObject = new GameObject("OrderPackaging");
        Packaging = packagingObject.AddComponent<OrderPackaging>();
        Packaging.pinpointerComponent = packagingObject.AddComponent<PinpointShelfFromTray>();
        Packaging.interactableCamerasParentOBJ = Child(packagingObject.transform, "InteractableCameras", Vector3.zero);
        Packaging.boxContainersParentOBJ = Child(packagingObject.transform, "BoxContainers", Vector3.zero);
        Packaging.itemSpawnPivotsParentOBJ = Child(packagingObject.transform, "ItemSpawnPivots", Vector3.zero);
        Packaging.tablesCanvasesParentOBJ = Child(packagingObject.transform, "TableCanvases", Vector3.zero);
        for (int t = 0; t < 4; t++)
        {
            float z = TableZ(t);
            Box(Child(furniture.transform, "PackingTable " + t, new Vector3(5f, 0.85f, z)), new Vector3(1f, 0.1f, 1.6f), false);
            Child(Packaging.interactableCamerasParentOBJ.transform, "TableCamera " + t, new Vector3(5f, 2.5f, z));
            Box(Child(Packaging.boxContainersParentOBJ.transform, "OrderBox " + t, new Vector3(5f, 1.05f, z - 0.5f)), new Vector3(0.5f, 0.3f, 0.4f), false);
            Child(Packaging.itemSpawnPivotsParentOBJ.transform, "ItemSpawnPivot " + t, new Vector3(5f, 1f, z + 0.4f));
            Box(Child(Packaging.tablesCanvasesParentOBJ.transform, "TableCanvas " + t, new Vector3(5.45f, 1.5f, z)), new Vector3(0.05f, 0.5f, 0.8f), true);
        }
        Box(Child(furniture.transform, "Wall", new Vector3(3.4f, 1.25f, TableZ(0))), new Vector3(0.1f, 2.5f, 1.8f), false);
    }

    private void BuildPlayer()
    {
        Player = new GameObject("Player");
        Player.AddComponent<FirstPersonController>();
        Player.AddComponent<PlayerNetwork>().interactableMask = 1 << InteractableLayer;
        BoxCollider body = Player.AddComponent<BoxCollider>();
        body.center = new Vector3(0f, 0.9f, 0f);
        body.size = new Vector3(0.6f, 1.8f, 0.6f);
        Camera = Child(Player.transform, "PlayerCamera", new Vector3(0f, EyeHeight, 0f)).AddComponent<Camera>();
    }

    private void BuildCanvas()
    {
        var canvas = new GameObject("GameCanvas", typeof(RectTransform)) { layer = 5 };
        canvas.AddComponent<GameCanvas>();
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(1920f, 1080f);

        ProductShow = Ui(canvas.transform, "ProductShow", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero, Vector2.zero);
        ProductShow.SetActive(false);
        Transform container = Ui(ProductShow.transform, "Container", Vector2.one, Vector2.one, Vector2.one, new Vector2(-30f, -30f), new Vector2(420f, 140f)).transform;
        var topLeft = new Vector2(0f, 1f);
        Ui(container, "ProductImage", topLeft, topLeft, topLeft, new Vector2(10f, -10f), new Vector2(120f, 120f)).AddComponent<Image>();
        var font = new TMP_FontAsset { name = "GameFont" };
        foreach (var (textName, y, size) in new[] { ("ProductName", -20f, 28f), ("ProductBrand", -75f, 20f) })
        {
            var text = Ui(container, textName, topLeft, topLeft, topLeft, new Vector2(140f, y), new Vector2(270f, 50f)).AddComponent<TextMeshProUGUI>();
            text.font = font;
            text.fontSize = size;
            text.alignment = TextAlignmentOptions.Left;
        }
    }

    public static float TableZ(int table) => -3f + 2f * table;

    public Transform StorageSlot(int shelf, int slot) => StorageShelves[shelf].Find("BoxContainer").GetChild(slot);
    public Transform ShopSlot(int slot) => ShopShelf.Find("ProductContainer").GetChild(slot);
    public Transform TablePart(GameObject parent, int table) => parent.transform.GetChild(table);

    // Puts the player's eye at eye, looking at target.
    public void LookAt(Vector3 eye, Vector3 target)
    {
        Player.transform.position = eye - new Vector3(0f, EyeHeight, 0f);
        Camera.transform.forward = target - eye;
    }

    public void LookAt(Vector3 target) => LookAt(new Vector3(0f, EyeHeight, 0f), target);

    // A storage slot holds a box while its amount is 0 or more.
    public void SetStorage(int shelf, int slot, int productId, int amount) =>
        SetSlot(StorageShelves[shelf], StorageSlot(shelf, slot), slot, productId, amount, amount >= 0, "Box " + shelf + "-" + slot);

    // A shop slot holds items while its amount is above 0.
    public void SetShopSlot(int slot, int productId, int amount) =>
        SetSlot(ShopShelf, ShopSlot(slot), slot, productId, amount, amount > 0, "Items " + slot);

    public void ShowProductPanel(int productId)
    {
        Transform container = ProductShow.transform.Find("Container");
        container.Find("ProductName").GetComponent<TMP_Text>().text = Localization.GetLocalizationString("product" + productId);
        container.Find("ProductBrand").GetComponent<TMP_Text>().text = Listing.productsData[productId].productBrand;
        ProductShow.SetActive(true);
    }

    public void HideProductPanel() => ProductShow.SetActive(false);

    // What the game does when the player picks up the order tray: the arrows for the next product.
    public void PickUpTray(int productId)
    {
        Player.GetComponent<PlayerNetwork>().equippedItem = TrayItem;
        Packaging.pinpointerComponent.currentProductID = productId;
        Packaging.pinpointerComponent.GeneratePinpointers();
    }

    public void PutDownTray()
    {
        Player.GetComponent<PlayerNetwork>().equippedItem = 0;
        Packaging.pinpointerComponent.DeactivatePinpointers();
    }

    // The outlined objects: those whose HighlightEffect is on.
    public static List<GameObject> Outlined()
    {
        var result = new List<GameObject>();
        foreach (HighlightEffect effect in Object.FindObjectsOfType<HighlightEffect>())
            if (effect.enabled && effect.highlighted) result.Add(effect.gameObject);
        return result;
    }

    private static Transform Shelf(Transform group, string name, Vector3 position, string slotsName, bool storage, int[] info,
        System.Func<int, Vector3> slotPosition, string contentName)
    {
        GameObject shelf = Child(group, name, position);
        shelf.AddComponent<Data_Container>().productInfoArray = new int[info.Length];
        Transform slots = Child(shelf.transform, slotsName, position).transform;
        for (int i = 0; i < info.Length / 2; i++)
        {
            GameObject slot = Child(slots, "Slot " + i, position + slotPosition(i));
            slot.layer = InteractableLayer;
            slot.AddComponent<InteractableContainer>().isStorageShelf = storage;
            Box(slot, new Vector3(0.9f, 0.6f, 0.6f), false);
            int amount = info[i * 2 + 1];
            SetSlot(shelf.transform, slot.transform, i, info[i * 2], amount, storage ? amount >= 0 : amount > 0, contentName + i);
        }
        return shelf.transform;
    }

    private static void SetSlot(Transform shelf, Transform slot, int index, int productId, int amount, bool filled, string contentName)
    {
        int[] info = shelf.GetComponent<Data_Container>().productInfoArray;
        info[index * 2] = productId;
        info[index * 2 + 1] = amount;
        if (slot.childCount > 0 && !filled) Object.Destroy(slot.GetChild(0).gameObject);
        if (slot.childCount == 0 && filled) Child(slot, contentName, slot.position);
    }

    private static GameObject Child(Transform parent, string name, Vector3 position)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent, false);
        child.transform.position = position;
        return child;
    }

    private static void Box(GameObject owner, Vector3 size, bool trigger)
    {
        BoxCollider box = owner.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
    }

    private static GameObject Ui(Transform parent, string name, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector2 position, Vector2 size)
    {
        var ui = new GameObject(name, typeof(RectTransform)) { layer = 5 };
        var rt = (RectTransform)ui.transform;
        rt.SetParent(parent, false);
        rt.anchorMin = anchorMin;
        rt.anchorMax = anchorMax;
        rt.pivot = pivot;
        rt.anchoredPosition = position;
        rt.sizeDelta = size;
        return ui;
    }
}
