// Stand-in for Unity IAP (UnityEngine.Purchasing), the store billing: it knows the products the game registers and
// answers every purchase unpaid (PaymentDeclined). Only a test's own call (PayNextPurchase) makes one purchase go through.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Enums, product classes and a static entry point that builds a store from the configured
    /// products and reports each purchase to the listener that was registered.
    /// </summary>
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        DuplicateTransaction,
        Unknown
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }

    public interface IPurchasingModule
    {
    }

    public interface IExtensionProvider
    {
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

        void InitiatePurchase(string productId);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<Product> Products = new List<Product>();

        public static ConfigurationBuilder Instance(IPurchasingModule module)
        {
            // Unity IAP configures the store from this module; this stub ignores the argument.
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            Products.Add(new Product(id, type));
            return this;
        }
    }

    public class ProductDefinition
    {
        public readonly string id;
        public readonly ProductType type;

        internal ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }
    }

    public class ProductMetadata
    {
        /// <summary>The store's price text; the stand-in store sells every product at one price.</summary>
        public string localizedPriceString = "0.99 $";
    }

    public class Product
    {
        public readonly ProductDefinition definition;
        public readonly ProductMetadata metadata = new ProductMetadata();

        internal Product(string id, ProductType type)
        {
            definition = new ProductDefinition(id, type);
        }

        public string receipt { get; internal set; }

        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        private readonly List<Product> _all;

        internal ProductCollection(List<Product> all)
        {
            _all = all;
        }

        public Product[] all
        {
            get { return _all.ToArray(); }
        }

        public Product WithID(string id)
        {
            return _all.Find(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public readonly Product purchasedProduct;

        internal PurchaseEventArgs(Product product)
        {
            purchasedProduct = product;
        }
    }

    public static class UnityPurchasing
    {
        private static bool _payNext;

        /// <summary>For tests only: the next purchase is paid, with a store receipt that no game server has issued.</summary>
        public static void PayNextPurchase()
        {
            _payNext = true;
        }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            _payNext = false;
            // Unity IAP finishes initialization later and can call OnInitializeFailed; this stub
            // calls OnInitialized at once, before Initialize returns, and never fails.
            listener.OnInitialized(new Store(listener, builder.Products), new Extensions());
        }

        private sealed class Extensions : IExtensionProvider
        {
        }

        private sealed class Store : IStoreController
        {
            private readonly IStoreListener _listener;
            private readonly ProductCollection _products;

            public Store(IStoreListener listener, List<Product> products)
            {
                _listener = listener;
                _products = new ProductCollection(products);
            }

            public ProductCollection products
            {
                get { return _products; }
            }

            public void InitiatePurchase(string productId)
            {
                Product product = _products.WithID(productId);
                if (product == null)
                {
                    _listener.OnPurchaseFailed(new Product(productId, ProductType.Consumable), PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                if (!_payNext)
                {
                    Debug.Log("Purchasing stand-in: " + productId + " unpaid");
                    _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                _payNext = false;
                product.transactionID = System.Guid.NewGuid().ToString("N");
                string token = System.Text.Json.JsonSerializer.Serialize(new Dictionary<string, string> { { "purchaseToken", System.Guid.NewGuid().ToString("N") } });
                string payload = System.Text.Json.JsonSerializer.Serialize(new Dictionary<string, string> { { "json", token } });
                product.receipt = System.Text.Json.JsonSerializer.Serialize(new Dictionary<string, string> { { "Payload", payload } });
                // The listener's result is ignored here, unlike Unity IAP, where Pending leaves
                // the purchase pending so that it is delivered again.
                _listener.ProcessPurchase(new PurchaseEventArgs(product));
            }
        }
    }
}
