// Stand-in for Unity's store API, not a store: only the members Purchaser calls. It answers every
// purchase unpaid; only a test's own call (StandInStore.takesPayment) lets it take payment.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing;

public interface IStoreListener
{
    void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    void OnInitializeFailed(InitializationFailureReason error);
    PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
    void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
}

public interface IStoreController
{
    ProductCollection products { get; }
    void InitiatePurchase(Product product);
}

public interface IExtensionProvider { T GetExtension<T>(); }

public interface IAppleExtensions { void RestoreTransactions(Action<bool> callback); }

public enum ProductType { NonConsumable }
public enum InitializationFailureReason { }
public enum PurchaseProcessingResult { Complete }
public enum PurchaseFailureReason { PaymentDeclined }

// Store-specific id -> store name.
public class IDs : Dictionary<string, string> { }

public static class GooglePlay { public const string Name = "GooglePlay"; }

public class StandardPurchasingModule { public static StandardPurchasingModule Instance() => new(); }

public class ConfigurationBuilder
{
    internal readonly List<Product> products = new();

    public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new();

    /// <summary>
    /// Keeps only the Google Play id, and First throws if no entry names Google Play. Unity's
    /// builder records every store id it is given.
    /// </summary>
    public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
    {
        var storeId = storeIDs.First(s => s.Value == GooglePlay.Name).Key;
        products.Add(new Product { definition = new ProductDefinition { id = id, storeSpecificId = storeId } });
        return this;
    }
}

public class ProductDefinition { public string id, storeSpecificId; }

public class ProductMetadata { public string localizedPriceString; }

public class Product
{
    public ProductDefinition definition;
    public ProductMetadata metadata;
    public bool availableToPurchase;
}

public class ProductCollection
{
    public Product[] all;
    public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
}

public class PurchaseEventArgs { public Product purchasedProduct; }

public static class UnityPurchasing
{
    /// <summary>
    /// Calls OnInitialized before returning and marks every product available, whereas Unity's
    /// initialization is asynchronous.
    /// </summary>
    public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
    {
        var store = new StandInStore { listener = listener, products = new() { all = builder.products.ToArray() } };
        foreach (var p in store.products.all)
        {
            p.availableToPurchase = true;
            p.metadata = new() { localizedPriceString = StandInStore.Price(p.definition.storeSpecificId) };
        }
        listener.OnInitialized(store, store);
    }
}

class StandInStore : IStoreController, IExtensionProvider
{
    // Prices by store id (its last part).
    static readonly Dictionary<string, string> prices = new() { ["chessskincs"] = "$0.99", ["rubikskincs"] = "$1.99" };
    internal static bool takesPayment;
    internal IStoreListener listener;
    public ProductCollection products { get; init; }

    internal static string Price(string storeId) => prices.GetValueOrDefault(storeId.Split('.')[^1]);

    public void InitiatePurchase(Product product)
    {
        if (takesPayment) listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
        else listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
    }

    public T GetExtension<T>() => default;
}
