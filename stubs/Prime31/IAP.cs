// Stand-in for Prime31 in-app billing (Google IAB / IAP combo): no billing service here, so no purchase is ever paid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Prime31
{
    public class IAPProduct
    {
        public string productId;
        public string description;
        public string price;
        public string currencySymbol;
        public string currencyCode;
    }

    public class GooglePurchase
    {
        public enum GooglePurchaseState { Purchased, Canceled, Refunded }

        public string productId;
        public GooglePurchaseState purchaseState;
    }

    public static class GoogleIABManager
    {
        public static event Action billingSupportedEvent;
        public static event Action<string> billingNotSupportedEvent;

        internal static void RaiseBillingSupported()
        {
            if (billingSupportedEvent != null)
                billingSupportedEvent();
        }
    }

    public static class IAP
    {
        private static readonly List<GooglePurchase> _purchased = new List<GooglePurchase>();
        private static bool _payNext;

        /// <summary>What the account owns; only a purchase a test let be paid (non-consumable) ever shows up here.</summary>
        public static List<GooglePurchase> androidPurchasedItems { get { return new List<GooglePurchase>(_purchased); } }

        /// <summary>For tests only: the next purchase is answered as paid (once). Nothing else makes a purchase succeed.</summary>
        public static void SetNextPurchasePaidForTests()
        {
            _payNext = true;
        }

        /// <summary>Connects to billing; the service answers a frame later that billing is supported.</summary>
        public static void init(string androidPublicKey)
        {
            Answer(GoogleIABManager.RaiseBillingSupported);
        }

        /// <summary>Answers with one product per id asked for; the store here knows no descriptions or prices.</summary>
        public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
        {
            var products = androidSkus.Select(id => new IAPProduct
            {
                productId = id, description = "", price = "", currencySymbol = "", currencyCode = ""
            }).ToList();
            Answer(() => completionHandler(products));
        }

        public static void purchaseConsumableProduct(string productId, Action<bool, string> completionHandler)
        {
            Purchase(productId, false, completionHandler);
        }

        public static void purchaseNonconsumableProduct(string productId, Action<bool, string> completionHandler)
        {
            Purchase(productId, true, completionHandler);
        }

        private static void Purchase(string productId, bool keep, Action<bool, string> completionHandler)
        {
            bool paid = _payNext;
            _payNext = false;
            Answer(() =>
            {
                if (paid && keep)
                    _purchased.Add(new GooglePurchase { productId = productId, purchaseState = GooglePurchase.GooglePurchaseState.Purchased });
                completionHandler(paid, paid ? null : "Purchase canceled: no billing service");
            });
        }

        /// <summary>The billing service answers asynchronously, on the next frame.</summary>
        private static void Answer(Action answer)
        {
            TaskManager.StartTask(AnswerRoutine(answer));
        }

        private static IEnumerator AnswerRoutine(Action answer)
        {
            yield return null;
            answer();
        }
    }
}
