// Stand-in for the engine's in-app purchasing library (UnityEngine.Purchasing), plain: a store that knows the
// configured products and answers every purchase UNPAID (OnPurchaseFailed, PaymentDeclined), so nothing is granted.
// Only a test's own call to TestStore.SetPaid(productId) makes the next purchase of that product go through.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ProductUnavailable, PaymentDeclined, UserCancelled, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public interface IPurchasingModule { }
    public interface IExtensionProvider { }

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
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();
        /// <summary>
        /// The module argument is ignored in this stub, and each builder starts with no products.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule module) { return new ConfigurationBuilder(); }
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            definitions.RemoveAll(d => d.id == id);
            definitions.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public class ProductDefinition
    {
        public string id { get; }
        public ProductType type { get; }
        public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; }
        public ProductMetadata(string price) { localizedPriceString = price; }
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        internal Product(ProductDefinition definition, string price) { this.definition = definition; metadata = new ProductMetadata(price); }
    }

    public class ProductCollection
    {
        public Product[] all { get; }
        internal ProductCollection(Product[] all) { this.all = all; }
        internal Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.definitions.Count == 0) { listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable); return; }
            // Every product shows the fixed price text TestStore.Price here, whereas a real store
            // reports the price configured for that product.
            var products = builder.definitions.Select(d => new Product(d, TestStore.Price)).ToArray();
            // OnInitialized runs synchronously inside Initialize in this stub. Unity's purchasing
            // library calls it later, once the store has answered.
            listener.OnInitialized(new StoreController(listener, new ProductCollection(products)), new Extensions());
        }

        class Extensions : IExtensionProvider { }

        class StoreController : IStoreController
        {
            readonly IStoreListener listener;
            public ProductCollection products { get; }
            public StoreController(IStoreListener listener, ProductCollection products) { this.listener = listener; this.products = products; }

            public void InitiatePurchase(string productId)
            {
                Product product = products.WithID(productId);
                if (product == null) { TestStore.attempts.Add(productId + ": unavailable"); listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable); return; }
                if (TestStore.paid.Remove(productId))
                {
                    TestStore.attempts.Add(productId + ": paid");
                    // The result of ProcessPurchase is ignored here, so a Pending answer leaves
                    // nothing pending. In Unity, a pending purchase waits until
                    // ConfirmPendingPurchase is called.
                    listener.ProcessPurchase(new PurchaseEventArgs(product));
                    return;
                }
                TestStore.attempts.Add(productId + ": declined");
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }
        }
    }

    /// <summary>The stand-in store's record and its test-only hook. Nothing but a test's own code may call SetPaid.</summary>
    public static class TestStore
    {
        /// <summary>The price text every product shows.</summary>
        public const string Price = "$0.99";
        internal static readonly List<string> paid = new List<string>();
        internal static readonly List<string> attempts = new List<string>();

        /// <summary>Purchase attempts in order, as "productId: paid|declined|unavailable".</summary>
        public static IReadOnlyList<string> Attempts => attempts;

        /// <summary>TESTS ONLY: the next purchase of this product is paid (once per call).</summary>
        public static void SetPaid(string productId) { paid.Add(productId); }

        /// <summary>Cleared by Engine.Reset.</summary>
        public static void Reset() { paid.Clear(); attempts.Clear(); }
        #pragma warning disable CA2255 // the stand-in hooks its reset into the engine when the assembly loads
        [System.Runtime.CompilerServices.ModuleInitializer] internal static void HookReset() { Engine.ResetHooks += Reset; }
    }
}
