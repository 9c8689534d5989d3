// Stand-in for Unity IAP's store (UnityEngine.Purchasing.UnityPurchasing and the controller it hands out): the app
// store's billing can't be reached here, so the store answers like one where nobody pays. Initialize answers
// OnInitialized a frame later with the builder's products, each available to buy; a purchase answers a frame later
// with OnPurchaseFailed(PaymentDeclined), unless a test's own call has set standInPays, then with ProcessPurchase.
// RestoreTransactions answers true a frame later (nothing to restore).
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public static class UnityPurchasing
    {
        /// <summary>Stand-in only: whether purchases are paid. Only a test sets it; false again after EngineHost.Reset.</summary>
        public static bool standInPays;

        // Answers waiting for the next frame.
        private static readonly List<Action> pending = new List<Action>();

        static UnityPurchasing()
        {
            EngineHost.Updated += RunPending;
            EngineHost.Resetting += () =>
            {
                standInPays = false;
                pending.Clear();
            };
        }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = new List<Product>();
            foreach (var definition in builder.products)
            {
                products.Add(new Product(definition, true));
            }
            var store = new StandInStore(listener, new ProductCollection(products));
            Later(() => listener.OnInitialized(store, store));
        }

        internal static void Later(Action answer)
        {
            pending.Add(answer);
        }

        private static void RunPending()
        {
            // Answers queued while these run wait for the next frame.
            var now = pending.ToArray();
            pending.Clear();
            foreach (var answer in now)
            {
                answer();
            }
        }

        private class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
        {
            private readonly IStoreListener listener;

            public ProductCollection products { get; private set; }

            public StandInStore(IStoreListener listener, ProductCollection products)
            {
                this.listener = listener;
                this.products = products;
            }

            public void InitiatePurchase(Product product)
            {
                if (product == null)
                {
                    Debug.Log("UnityPurchasing: trying to purchase a null product");
                }
                else if (!products.Contains(product) || !product.availableToPurchase)
                {
                    Later(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable));
                }
                else if (standInPays)
                {
                    Later(() => listener.ProcessPurchase(new PurchaseEventArgs(product)));
                }
                else
                {
                    Later(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
                }
            }

            public T GetExtension<T>() where T : IStoreExtension
            {
                return this is T extension ? extension : default(T);
            }

            public void RestoreTransactions(Action<bool> callback)
            {
                Later(() => callback(true));
            }
        }
    }
}
