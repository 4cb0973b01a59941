// Stand-in for Unity IAP: initialisation answers on the next step; billing declines every payment unless a test approves payments.
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
    public static class UnityPurchasing
    {
        // Set by a test only: purchases are paid and reach ProcessPurchase with a Google Play receipt.
        internal static bool ApprovePaymentsForTest; // stand-in only

        // Product ids of every InitiatePurchase, in order.
        internal static readonly List<string> PurchasesForTest = new List<string>(); // stand-in only

        private static int transactionCount;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = new List<Product>();
            foreach (ProductDefinition definition in builder.definitions)
            {
                products.Add(new Product(definition));
            }
            var controller = new StoreController(listener, new ProductCollection(products));
            var extensions = new ExtensionProvider();
            EngineHost.Post(() => listener.OnInitialized(controller, extensions));
        }

        internal static void Purchase(IStoreListener listener, Product product)
        {
            PurchasesForTest.Add(product.definition.id);
            EngineHost.Post(() =>
            {
                if (!ApprovePaymentsForTest)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                product.receipt = BuildReceipt(product.definition.id);
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            });
        }

        // A Unity IAP receipt for Google Play: Store, TransactionID and a Payload string holding
        // the Google purchase json (issued by the PlayFab stand-in) and its signature.
        private static string BuildReceipt(string productId)
        {
            string json = PlayFab.PlayFabTitle.IssueGooglePlayReceipt(productId);
            string signature = PlayFab.PlayFabTitle.SignGooglePlayReceipt(json);
            transactionCount++;
            var options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            string payload = JsonSerializer.Serialize(new Dictionary<string, string>
            {
                { "json", json },
                { "signature", signature }
            }, options);
            return JsonSerializer.Serialize(new Dictionary<string, string>
            {
                { "Store", "GooglePlay" },
                { "TransactionID", "transaction-" + transactionCount },
                { "Payload", payload }
            }, options);
        }

        internal static void ResetStandIn() // stand-in only
        {
            ApprovePaymentsForTest = false;
            PurchasesForTest.Clear();
            transactionCount = 0;
        }
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            definitions.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    internal class StoreController : IStoreController
    {
        private readonly IStoreListener listener;

        public StoreController(IStoreListener listener, ProductCollection products)
        {
            this.listener = listener;
            this.products = products;
        }

        public ProductCollection products { get; }

        public void InitiatePurchase(Product product)
        {
            UnityPurchasing.Purchase(listener, product);
        }
    }

    internal class ExtensionProvider : IExtensionProvider
    {
        public T GetExtension<T>()
        {
            object extension = new AppleExtensions();
            return extension is T found ? found : default;
        }
    }

    // Nothing was bought on an Apple store here: a restore finds nothing and reports success.
    internal class AppleExtensions : IAppleExtensions
    {
        public void RestoreTransactions(System.Action<bool> callback)
        {
            EngineHost.Post(() => callback(true));
        }
    }
}
