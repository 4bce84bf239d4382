/*
 * Sells two non-consumable skins through in-app purchasing. The store controller is static, so
 * Start initialises it once per process. OnInitialized stores the controller and fills the price
 * labels, and it caches the strings in statics so a reloaded scene's Start can show them at once.
 * CubeHolder calls BuyChessSkin or BuyRubikSkin for a locked skin. ProcessPurchase then clears
 * that skin's lock flag, hides its price label and saves through DataPersistence. The lock flags
 * start true and are overwritten by DataPersistence when a save exists.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UnityEngine.Events;

public class Purchaser : MonoBehaviour, IStoreListener
{
    

    /// <summary>
    /// Static, so a Purchaser in a reloaded scene finds it set and skips initialisation.
    /// </summary>
    private static IStoreController m_StoreController;
    private static IExtensionProvider m_StoreExtensionProvider;

    
    /// <summary>
    /// Internal product IDs; purchase results are matched against these.
    /// </summary>
    private static string kProductIDChessSkinCS = "ChessSkinCS";
    private static string kProductIDRubikSkinCS = "RubikSkinCS";

    
    /// <summary>
    /// Store-specific IDs that the builder maps to each internal ID for Google Play.
    /// </summary>
    private static string kProductNameGooglePlayChessSkinCS = "com.cytetra.services.purchasing.chessskincs";
    private static string kProductNameGooglePlayRubikSkinCS = "com.cytetra.services.purchasing.rubikskincs";

    /// <summary>
    /// True means locked. These become false on purchase or when loaded from the save file.
    /// </summary>
    public static bool chessBlock = true;
    public static bool rubikBlock = true;
    [SerializeField] public Text chessSkinPriceText;
    [SerializeField] public Text rubikSkinPriceText;

    public DataPersistence dataPersistence;

    /// <summary>
    /// Cached localized price strings; they stay null until the first OnInitialized.
    /// </summary>
    public static string chessText;
    public static string rubiksText;

    void Start()
    {
        if (m_StoreController == null)
        {
            InitializePurchasing();
        }

        

        // Owned skins show no price label.
        if (!chessBlock)
        {
            chessSkinPriceText.gameObject.SetActive(false);
        }
        if (!rubikBlock)
        {
            rubikSkinPriceText.gameObject.SetActive(false);
        }
        chessSkinPriceText.text = chessText;
        rubikSkinPriceText.text = rubiksText;
    }


    void ShowChessBlock()
    {
        print("chessBlock: " + chessBlock);
        print("rubikBlock: " + rubikBlock);
    }



    public void InitializePurchasing()
    {
        if (IsInitialized())
        {
            return;
        }
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.AddProduct(kProductIDChessSkinCS, ProductType.NonConsumable, new IDs() { { kProductNameGooglePlayChessSkinCS, GooglePlay.Name } });
        builder.AddProduct(kProductIDRubikSkinCS, ProductType.NonConsumable, new IDs() { { kProductNameGooglePlayRubikSkinCS, GooglePlay.Name } });
        
        // Initialisation is asynchronous; the result arrives at OnInitialized or
        // OnInitializeFailed on this instance.
        UnityPurchasing.Initialize(this, builder);
    }


    private bool IsInitialized()
    {
        // OnInitialized sets both values together.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }
    


    public void BuyChessSkin()
    {
        
        BuyProductID(kProductIDChessSkinCS);
    }


    public void BuyRubikSkin()
    {
        
        BuyProductID(kProductIDRubikSkinCS);
    }


    /// <summary>
    /// Failures are only logged, so the lock flag and the skins panel stay as they were.
    /// </summary>
    void BuyProductID(string productId)
    {
        
        try
        {
            if (IsInitialized())
            {
                Product product = m_StoreController.products.WithID(productId);

                if (product != null && product.availableToPurchase)
                {
                    Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));                   
                    // The outcome arrives later at ProcessPurchase or OnPurchaseFailed.
                    m_StoreController.InitiatePurchase(product);
                }
                else
                {
                    Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                }
            }
            else
            {
                Debug.Log("BuyProductID FAIL. Not initialized.");
            }
        }
        catch (Exception e)
        {
            Debug.Log("BuyProductID: FAIL. Exception during purchase. " + e);
        }
    }
    public void RestorePurchases()
    {
        if (!IsInitialized())
        {
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // Transactions are restored only on Apple platforms; elsewhere this method just logs.
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("RestorePurchases started ...");

            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            apple.RestoreTransactions(result =>
            {
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        else
        {
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }




    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");       
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
        // Prices are assigned by position, not by ID. The first product in products.all fills the
        // chess label, the second fills the rubik label, and any further products are ignored.
        int index = 0;
        
        foreach (Product p in controller.products.all)
        {
            if (index == 0)
            {
                // Concatenating with an empty string turns a null price into "".
                chessText = string.Empty + p.metadata.localizedPriceString;
                chessSkinPriceText.text = chessText;
                index = 1;
            }
            else if(index == 1)
            {
                rubiksText = string.Empty + p.metadata.localizedPriceString;
                rubikSkinPriceText.text = rubiksText;
                index = 2;
            }
        }

        
        
    }


    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }


    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        if (String.Equals(args.purchasedProduct.definition.id, kProductIDChessSkinCS, StringComparison.Ordinal))
        {
            
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            chessBlock = false;
            Time.timeScale = 1;
            // Fetches the label by tag from the current scene rather than using the stored field.
            // Time ends at 0, so the game stays paused behind the open skins panel.
            chessSkinPriceText = GameObject.FindGameObjectWithTag("ChessPriceText").GetComponent<Text>();
            chessSkinPriceText.gameObject.SetActive(false);
            Time.timeScale = 0;
            // Saving here persists the unlock along with the current record.
            dataPersistence.SaveGame();
        }

        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDRubikSkinCS, StringComparison.Ordinal))
        {
            
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            rubikBlock = false;
            Time.timeScale = 1;
            rubikSkinPriceText = GameObject.FindGameObjectWithTag("RubikPriceText").GetComponent<Text>();
            rubikSkinPriceText.gameObject.SetActive(false);
            Time.timeScale = 0;
            dataPersistence.SaveGame();
        }
       else
        {
            Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
        }


        // Complete is also returned for unrecognized products, so the store treats every delivered
        // purchase as finished.
        return PurchaseProcessingResult.Complete;
    }


    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {

        // Failures are only logged; the lock flags stay unchanged.
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
    }
}
