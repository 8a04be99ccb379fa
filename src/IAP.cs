/*
 * A single persistent component that sets up Unity IAP and receives its store callbacks. It also
 * preloads art atlases and reacts to achievement events. Instance creates it on first access.
 * InitInaps builds a consumable product catalogue from the donation and offer tables and registers
 * Instance as the store listener. OnInitialized then stores the controller, and ProcessPurchase
 * pulls a purchase token from each receipt and passes it to CmdPayChecker.
 */
using theGame;
using utils;
using UnityEngine;
using UnityEngine.Purchasing;

internal class DataLoader : MonoBehaviour, IExchangeEventListener, IStoreListener 
{
    /// <summary>
    /// Guards LoadArt so the atlas loads run at most once per instance.
    /// </summary>
    bool _isLoadingArt = false;
    private static DataLoader _instance;

    #region Class IAP
    public static DataLoader Instance
    {
        get
        {
            // Lazy creation; DontDestroyOnLoad keeps the holder object alive across scene loads.
            if (_instance == null)
            {
                GameObject gj = new GameObject("InApps");
                DontDestroyOnLoad(gj);
                _instance = gj.AddComponent<DataLoader>();
            }
            return _instance;
        }
        private set { _instance = value; }
    }

    /// <summary>
    /// Родительский объект. Контролирует платежи, продукты (покупать, не покупать)
    /// </summary>
    public IStoreController InApp { get; private set; }

    public void LoadArt()
    {
        if (_isLoadingArt) return;

        ResStorage.LoadAtlas("farm/buildings-1");
        ResStorage.LoadAtlas("farm/buildings-2");
        ResStorage.LoadAtlas("farm/buildings-3");
        ResStorage.LoadAtlas("farm/buildings-4");
        ResStorage.LoadAtlas("farm/garbage");
        ResStorage.LoadAtlas("farm/ground_details1");
        ResStorage.LoadAtlas("farm/Icon_pack_01");
        ResStorage.LoadAtlas("farm/plants");
        ResStorage.LoadAtlas("farm/road");
        ResStorage.LoadAtlas("farm/Achievement_1");
        ResStorage.LoadAtlas("farm/Location_1");
        ResStorage.LoadAtlas("farm/avatars");
        ResStorage.LoadAtlas("farm/questGiver");
        ResStorage.LoadAtlas("farm/Reward_1");
        ResStorage.LoadAtlas("farm/flags0");

        _isLoadingArt = true;
    }

    /// <summary>
    /// Appends the event tag to "achiv_event " to pick the screen, then plays the achievement
    /// sound.
    /// </summary>
    public void OnEvent(Object sender, int eventParam, string eventTag)
    {
        ScreenManager.CurManager.SwitchScreen("achiv_event " + eventTag);
        transform.PlaySound(string.Empty, "achivment");
    }

    public static void InitInaps()
    {
        // Вносим в конфигурацию все доступные продукты с типом расходуемых продуктов
        ConfigurationBuilder __builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        foreach (DbDonat donat in DataStorage.Donat)
        {
            // A Donat entry is added only when it has an Sku and a null Cost; Offers entries need
            // only an Sku.
            if (!string.IsNullOrEmpty(donat.Sku) && donat.Cost == null)
            {
                __builder.AddProduct(donat.Sku, ProductType.Consumable);
            }
        }

        foreach (DbOffers donat in DataStorage.Offers)
        {
            if (!string.IsNullOrEmpty(donat.Sku))
            {
                __builder.AddProduct(donat.Sku, ProductType.Consumable);
            }
        }

        // Применяем конфигурацию к странице UnityPurchase
        UnityPurchasing.Initialize(Instance, __builder);
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        Product product = e.purchasedProduct;
        // The receipt's Payload field is itself a JSON string, and its "json" field is another
        // JSON string that holds purchaseToken. The token falls back to empty if that inner parse
        // gives null.
        if (product.receipt != null)
        {
            Debug.Log("aaaaaaaaaaa " + product.definition.id);
            JSONNode rec = JSON.Parse(product.receipt);
            JSONNode payload = JSON.Parse(JSON.Parse(rec.GetKey("Payload", string.Empty)).GetKey("json", string.Empty));
            string token = payload != null? payload.GetKey("purchaseToken", string.Empty): string.Empty;

            // При успешной оплате список начисляем
            new CmdPayChecker(product.definition.id, token, product.transactionID, e).DoIt();
            
        }

        // Complete is returned straight after starting the check, and also when the receipt is
        // null.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
        // Hides the waiting screen shown during a payment.
        ScreenManager.CurManager.GetScreen("waiting_payment").Visible = false;
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // InApp stays null until store initialization succeeds.
        InApp = controller;
    }
    #endregion Class IAP
}
