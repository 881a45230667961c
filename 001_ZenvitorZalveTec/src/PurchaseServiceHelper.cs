/*
 * Fetches membership product prices from PurchaseService and caches them in purchaseInfos, keyed
 * by plan, then tells a listener through GetOrderFromServer whether the fetch worked.
 * GetPurchaseInfo starts the asynchronous request, and LoadedCallBack turns each returned
 * PurchaseInfo into a PurchaseLocalInfo. The dictionary is static, so entries persist across
 * fetches, and a later reply replaces only the keys it supplies.
 */
using ZalveTec;
using Zenvitor.ZalveTec.Models;
using Zenvitor.CommUtilities.Native.Passport;
using System;
using System.Collections.Generic;

namespace Zenvitor.ZalveTec
{
    public static class PurchaseServiceHelper
    {
        /// <summary>
        /// Keys are 1 for personal monthly, 3 for personal yearly, 2 for commercial monthly and 4
        /// for commercial yearly.
        /// </summary>
        public static Dictionary<int, PurchaseLocalInfo> purchaseInfos = new Dictionary<int, PurchaseLocalInfo>();

        /// <summary>
        /// Receives true only when the service reports result 1. It is called on every reply,
        /// including ones that cache nothing, and is skipped while null.
        /// </summary>
        public static Action<bool> GetOrderFromServer = null;

        /// <summary>
        /// 从服务器获取会员产品的价格并保存到本地变量中
        /// </summary>
        public static void GetPurchaseInfo()
        {
            // The reply arrives later in LoadedCallBack, so this method returns before the cache
            // is filled.
            var service = new PurchaseService(App.GetCommAppNativeInfo());
            service.GetOrderItemsInfoServerAsync(LoadedCallBack);
        }

        private static void LoadedCallBack(Products products, Tab tab, List<int> supportProvidePlatforms, int result)
        {
            // Any result other than 1 leaves the cache untouched.
            if (result == 1)
            {
                if (products != null && products.personal != null && products.personal.Count >= 1)
                {
                    foreach (PurchaseInfo info in products.personal)
                    {
                        PurchaseLocalInfo purchaseLocalInfo = new PurchaseLocalInfo()
                        {
                            CurrencyPrefix = info.currency_unit_befor,
                            AvgPrice = info.avg_price,
                            CurrencySuffix = info.currency_unit_after,
                            PriceDetail = info.price_detail,
                            Preferential = info.product_desc
                        };

                        // Items whose period_type is neither monthly nor yearly are dropped, and
                        // when two items share a period, the later one overwrites the earlier. For
                        // example, a personal item with period_type yearly ends up under key 3.
                        if ("monthly".Equals(info.period_type))
                        {
                            if (!purchaseInfos.ContainsKey(1))
                                purchaseInfos.Add(1, purchaseLocalInfo);
                            else
                                purchaseInfos[1] = purchaseLocalInfo;
                        }
                        if ("yearly".Equals(info.period_type))
                        {
                            if (!purchaseInfos.ContainsKey(3))
                                purchaseInfos.Add(3, purchaseLocalInfo);
                            else
                                purchaseInfos[3] = purchaseLocalInfo;
                        }
                    }
                }
                if (products != null && products.commercial != null && products.commercial.Count >= 1)
                {
                    foreach (PurchaseInfo info in products.commercial)
                    {
                        // Commercial entries leave Preferential unset, unlike personal entries,
                        // which copy product_desc into it.
                        PurchaseLocalInfo purchaseLocalInfo = new PurchaseLocalInfo()
                        {
                            CurrencyPrefix = info.currency_unit_befor,
                            AvgPrice = info.avg_price,
                            CurrencySuffix = info.currency_unit_after,
                            PriceDetail = info.price_detail
                        };

                        if ("monthly".Equals(info.period_type))
                        {
                            if (!purchaseInfos.ContainsKey(2))
                                purchaseInfos.Add(2, purchaseLocalInfo);
                            else
                                purchaseInfos[2] = purchaseLocalInfo;
                        }
                        if ("yearly".Equals(info.period_type))
                        {
                            if (!purchaseInfos.ContainsKey(4))
                                purchaseInfos.Add(4, purchaseLocalInfo);
                            else
                                purchaseInfos[4] = purchaseLocalInfo;
                        }
                    }
                }
            }

            GetOrderFromServer?.Invoke(result == 1);
        }
    }
}
