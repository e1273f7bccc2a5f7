// Stand-in for Unity IAP (namespace UnityEngine.Purchasing). The store initialises with the
// products it is given, and every purchase ends unpaid (failed): only a test's own call to
// StoreStandIn.CompleteNextPurchase makes the next one complete.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { NonConsumable }
    public enum PurchaseProcessingResult { Complete }
    public enum PurchaseFailureReason { ProductUnavailable, PaymentDeclined }

    public class ProductDefinition
    {
        public string id { get; }
        public ProductType type { get; }
        public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        internal Product(ProductDefinition definition) { this.definition = definition; }
    }

    public class ProductCollection
    {
        internal readonly List<Product> products = new List<Product>();
        public Product WithID(string id) => products.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
        internal PurchaseEventArgs(Product p) { purchasedProduct = p; }
    }

    public interface IPurchasingModule { }
    public interface IExtensionProvider { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();
        public ConfigurationBuilder AddProduct(string id, ProductType type) { products.Add(new ProductDefinition(id, type)); return this; }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// OnInitialized is called synchronously, before Initialize returns, and initialisation
        /// never fails here. Unity IAP reports back later and can call OnInitializeFailed instead.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var controller = new StoreController(listener);
            controller.products.products.AddRange(builder.products.Select(d => new Product(d)));
            listener.OnInitialized(controller, new Extensions());
        }

        class Extensions : IExtensionProvider { }

        class StoreController : IStoreController
        {
            readonly IStoreListener listener;
            public StoreController(IStoreListener listener) { this.listener = listener; }
            public ProductCollection products { get; } = new ProductCollection();

            public void InitiatePurchase(string productId)
            {
                var product = products.WithID(productId);
                if (product == null) { listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable); return; }
                if (StoreStandIn.completeNext)
                {
                    StoreStandIn.completeNext = false;
                    EngineHost.Print("store: purchase of " + productId + " completed");
                    // The value ProcessPurchase returns is ignored. In Unity IAP a Pending result
                    // keeps the transaction open until it is confirmed.
                    listener.ProcessPurchase(new PurchaseEventArgs(product));
                    return;
                }
                EngineHost.Print("store: purchase of " + productId + " declined (unpaid)");
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }
        }
    }

    /// <summary>Stand-in-only: for tests. The host never calls it.</summary>
    public static class StoreStandIn
    {
        internal static bool completeNext;
        public static void CompleteNextPurchase() => completeNext = true;
    }
}
