/*
 * Helpers shared by both store handlers for sandbox detection, proceeds and subscription period.
 * ProceedsFor depends on IsSandboxReceipt, and its string overload reads prices from the
 * PurchasingManager catalog.
 */
using System;
using Peldevio.Remoting.Analytics;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace Peldevio.Monetization.Internal
{
    public static class PurchasingUtil
    {
        public static bool IsSandboxReceipt(IPurchaseReceipt purchase)
        {
            // On Apple platforms the receipt object does not include information if a purchase was done in a Sandbox environment.
            // We can track the status of the subscription to provide a solution of this missing information.
            if (purchase is AppleInAppPurchaseReceipt)
            {
                var appleReceipt = purchase as AppleInAppPurchaseReceipt;

                var expirationDate = appleReceipt.subscriptionExpirationDate;
                var purchaseDate = appleReceipt.purchaseDate;
                var testSubscriptionPeriod = expirationDate - purchaseDate;

                // Apple sandbox subscriptions renew within minutes, so a span of 1 to 99 minutes
                // counts as sandbox: a purchase at 10:00 expiring at 10:05 gives 5 minutes and
                // true, while a month gives about 43,200 and false.
                return testSubscriptionPeriod.TotalMinutes > 0 && testSubscriptionPeriod.TotalMinutes < 100;
            }

            if (purchase is GooglePlayReceipt)
            {
                var googleReceipt = purchase as GooglePlayReceipt;
                // On Google Play, every debug build counts as sandbox, and so does a receipt with
                // no transaction id.
                return Debug.isDebugBuild || String.IsNullOrEmpty(googleReceipt.transactionID);
            }


            // Receipts of any other store type are never treated as sandbox.
            return false;
        }

        public static float ProceedsFor(IPurchaseReceipt receipt)
        {
            if (IsSandboxReceipt(receipt))
            {
                return 0.0f;
            }

            if (receipt is AppleInAppPurchaseReceipt)
            {
                var appleReceipt = receipt as AppleInAppPurchaseReceipt;
                var freeTrial = appleReceipt.isFreeTrial;

                // An Apple receipt whose isFreeTrial field is 0 yields zero proceeds.
                if (freeTrial == 0) return 0.0f;
            }

            // Catalog price scaled by the analytics price-to-proceeds factor.
            return ProceedsFor(receipt.productID) * PurchaseAnalytics.PriceToProceedsFactor;
        }

        public static float ProceedsFor(string productId)
        {
            // A null catalog product list, or no matching identifier, gives 0.
            if (PurchasingManager.Catalog.Products != null)
            {
                var products = PurchasingManager.Catalog.Products;

                foreach (var product in products)
                {
                    if (product.Identifier == productId)
                    {
                        return (float) product.Price;
                    }
                }
            }

            return 0.0f;
        }

        public static SubscriptionPeriod GetSubscriptionPeriod(string productId)
        {
            // Checks run in order and the first substring match wins, so "sub_1month" becomes
            // Monthly and "pro_yearly" becomes Yearly.
            if (productId.Contains("1week") || productId.Contains("oneweek") || productId.Contains("weekly"))
            {
                return SubscriptionPeriod.Weekly;
            }

            if (productId.Contains("1month") || productId.Contains("onemonth") || productId.Contains("monthly"))
            {
                return SubscriptionPeriod.Monthly;
            }

            if (productId.Contains("2months") || productId.Contains("twomonths"))
            {
                return SubscriptionPeriod.TwoMonths;
            }

            if (productId.Contains("3months") || productId.Contains("threemonths"))
            {
                return SubscriptionPeriod.ThreeMonths;
            }

            if (productId.Contains("6months") || productId.Contains("sixmonths"))
            {
                return SubscriptionPeriod.SixMonths;
            }

            if (productId.Contains("1year") || productId.Contains("oneyear") || productId.Contains("yearly"))
            {
                return SubscriptionPeriod.Yearly;
            }

            // Ids matching none of the patterns report no period.
            return SubscriptionPeriod.NotAvailable;
        }
    }
}
