/*
 * Connects the no-ads purchase to Unity IAP. Start registers the product and starts
 * initialisation, and OnInitialized stores the controller that BuyNoAds needs. ProcessPurchase
 * then applies the bought product to the player's data.
 */
using MusicRacer.PlayerInfo;
using UnityEngine;
using UnityEngine.Purchasing;

namespace MusicRacer.Managers
{
    /// <summary>
    /// The game's store listener over Unity IAP: it sells the no-ads product. A completed purchase
    /// turns ads off, saves locally and syncs to the cloud; a failed one changes nothing.
    /// </summary>
    public class IAPManager : MonoBehaviour, IStoreListener
    {
        public static IAPManager instance;

        public const string NoAdsProductId = "no_ads";

        /// <summary>
        /// Null until OnInitialized runs; calling BuyNoAds before that only logs an error.
        /// </summary>
        private IStoreController controller;

        public void BuyNoAds()
        {
            if (controller == null)
            {
                Debug.LogError("The store is not initialised");
                return;
            }
            controller.InitiatePurchase(NoAdsProductId);
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            this.controller = controller;
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            if (e.purchasedProduct.definition.id == NoAdsProductId)
            {
                PlayerStorage.CurrData.noAds = true;
                PlayerStorage.SaveLocal();
                GPGAutoCloudSaving.SyncWithCloud();
            }
            // Complete is returned for every product id, so the store finishes each transaction
            // even when nothing here matches it.
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            Debug.Log("Purchase failed: " + failureReason);
        }

        void Awake()
        {
            instance = this;
        }

        void Start()
        {
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            // Registered as non-consumable, so it is owned once rather than bought repeatedly.
            builder.AddProduct(NoAdsProductId, ProductType.NonConsumable);
            // Initialisation is asynchronous; the store calls back on this listener later.
            UnityPurchasing.Initialize(this, builder);
        }
    }
}
