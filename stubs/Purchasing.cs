// Stand-in for Unity IAP (UnityEngine.Purchasing), a billing service that is not rebuilt here: a plain stand-in
// that initializes with the products the builder named and answers every purchase unpaid (OnPurchaseFailed on a
// later frame). Only a test's own call, PurchasingStandIn.Approve, can approve one, and then ProcessPurchase runs.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Test controls and records for the Unity IAP stand-in. Reset by EngineHost.Reset (Resetting), except the stores
/// already handed to listeners: the game keeps them in statics, so they keep working.
/// </summary>
public static class PurchasingStandIn
{
    /// <summary>Product ids passed to IStoreController.InitiatePurchase, in order.</summary>
    public static readonly List<string> PurchasesStarted = new List<string>();

    /// <summary>Non-consumable product ids approved so far; an Apple restore delivers them again.</summary>
    public static readonly HashSet<string> Owned = new HashSet<string>();

    /// <summary>Calls of IAppleExtensions.RestoreTransactions.</summary>
    public static int Restores;

    internal static StandInStore lastStore;

    static PurchasingStandIn()
    {
        EngineHost.Resetting += ResetControls;
    }

    static void ResetControls()
    {
        PurchasesStarted.Clear();
        Owned.Clear();
        Restores = 0;
        if (lastStore != null) lastStore.pending = null;
    }

    /// <summary>The purchase of productId is paid: its pending decline (if any) is withdrawn and the listener's
    /// ProcessPurchase runs now, through the store that most recently initialized or started a purchase.
    /// Throws when no store has been initialized or it doesn't sell the product.</summary>
    public static PurchaseProcessingResult Approve(string productId)
    {
        StandInStore store = lastStore;
        if (store == null)
            throw new InvalidOperationException("Unity IAP stand-in: no store has been initialized");
        Product product = store.products.WithID(productId);
        if (product == null)
            throw new InvalidOperationException("Unity IAP stand-in: the store has no product '" + productId + "'");
        if (store.pending == product) store.pending = null;
        if (product.definition.type == ProductType.NonConsumable) Owned.Add(productId);
        return store.Deliver(product);
    }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public enum InitializationFailureReason
    {
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static StandardPurchasingModule instance;

        private StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            if (instance == null) instance = new StandardPurchasingModule();
            return instance;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.RemoveAll(p => p.id == id);
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }

        internal ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            storeSpecificId = id;
            this.type = type;
        }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; private set; }
        public string isoCurrencyCode { get; private set; }

        internal ProductMetadata(string localizedPriceString, string isoCurrencyCode)
        {
            this.localizedPriceString = localizedPriceString;
            this.isoCurrencyCode = isoCurrencyCode;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get; private set; }

        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
            availableToPurchase = true;
        }
    }

    public class ProductCollection
    {
        private readonly List<Product> all = new List<Product>();

        internal ProductCollection(IEnumerable<Product> products)
        {
            all.AddRange(products);
        }

        public Product WithID(string id)
        {
            foreach (Product p in all)
            {
                if (p.definition.id == id) return p;
            }
            return null;
        }

        internal IEnumerable<Product> allProducts
        {
            get { return all; }
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }

        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension
    {
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            List<Product> products = new List<Product>();
            foreach (ProductDefinition definition in builder.products)
            {
                products.Add(new Product(definition, new ProductMetadata("$0.99", "USD")));
            }
            StandInStore store = new StandInStore(listener, new ProductCollection(products));
            EngineHost.Later(() =>
            {
                PurchasingStandIn.lastStore = store;
                listener.OnInitialized(store, store);
            });
        }
    }

    // The store handed to the listener: controller, extension provider and Apple extensions in one.
    internal class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        private readonly IStoreListener listener;
        internal Product pending;

        internal StandInStore(IStoreListener listener, ProductCollection products)
        {
            this.listener = listener;
            this.products = products;
        }

        public ProductCollection products { get; private set; }

        public void InitiatePurchase(Product product)
        {
            PurchasingStandIn.PurchasesStarted.Add(product.definition.id);
            PurchasingStandIn.lastStore = this;
            // Nobody pays here: unless a test approves it first, the purchase is declined on the next frame.
            pending = product;
            EngineHost.Later(() =>
            {
                if (pending != product) return;
                pending = null;
                Debug.Log("[Unity IAP stand-in] purchase of '" + product.definition.id + "' declined (unpaid)");
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            });
        }

        internal PurchaseProcessingResult Deliver(Product product)
        {
            return listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            if (this is T) return (T)(object)this;
            return default(T);
        }

        public void RestoreTransactions(Action<bool> callback)
        {
            PurchasingStandIn.Restores++;
            EngineHost.Later(() =>
            {
                foreach (Product product in products.allProducts)
                {
                    if (PurchasingStandIn.Owned.Contains(product.definition.id)) Deliver(product);
                }
                if (callback != null) callback(true);
            });
        }
    }
}
