// Stand-in for Unity IAP (UnityEngine.Purchasing): the billing service answers unpaid; only a test sets UnityPurchasing.TestPaid.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable }
    public enum PurchaseProcessingResult { Pending = 1 }
    public enum PurchaseFailureReason { PaymentDeclined = 5 }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public ProductDefinition(string id) { this.id = id; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
        public string localizedTitle { get; internal set; }
        public string localizedDescription { get; internal set; }
        public decimal localizedPrice { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get; internal set; }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        public Product[] all { get; internal set; }
        public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }
        internal PurchaseEventArgs(Product p) { purchasedProduct = p; }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IExtensionProvider { }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }
        public ConfigurationBuilder AddProduct(string id, ProductType type) { products.Add(new ProductDefinition(id)); return this; }
    }

    public static class UnityPurchasing
    {
        public static bool TestPaid;
        static int transactions;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            Store store = new Store(listener, builder);
            // Initialization finishes synchronously inside this call, with every product added to
            // the builder; Unity IAP reports OnInitialized later, asynchronously, after querying
            // the store.
            listener.OnInitialized(store, store);
        }

        class Store : IStoreController, IExtensionProvider
        {
            readonly IStoreListener listener;
            public ProductCollection products { get; private set; }

            public Store(IStoreListener listener, ConfigurationBuilder builder)
            {
                this.listener = listener;
                // Every product gets the same fixed price of 0.99 and its id as title; Unity IAP
                // fills this metadata from the store.
                products = new ProductCollection
                {
                    all = builder.products.Select(d => new Product
                    {
                        definition = d,
                        availableToPurchase = true,
                        metadata = new ProductMetadata { localizedPriceString = "$0.99", localizedPrice = 0.99m, localizedTitle = d.id, localizedDescription = "" }
                    }).ToArray()
                };
            }

            public void InitiatePurchase(Product product)
            {
                if (product == null) return;
                if (!TestPaid) { listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); return; }
                product.transactionID = "test-" + (++transactions);
                product.receipt = "{\"Store\":\"fake\",\"TransactionID\":\"" + product.transactionID + "\"}";
                // The result ProcessPurchase returns is ignored here, and ConfirmPendingPurchase
                // does nothing; in Unity IAP a Pending result keeps the transaction open until it
                // is confirmed.
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            }
            public void ConfirmPendingPurchase(Product product) { }
        }
    }
}
