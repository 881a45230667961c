// Stand-in for the maker's SDK Zenvitor.CommUtilities (not available): sign-in, licence and billing.
// Always answers not signed in, not activated, Free licence, no purchase; its windows return at once
// without buying, and no event ever reports a sign-in, an activation or a purchase.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zenvitor.CommUtilities.Native.Passport
{
    public delegate void PassportPurchasedHandler(OrderInfo orderInfo, string sourceFrom);

    public delegate void PassportStatusChangedHandler(Passport sender, EventArgs e);

    public class Passport
    {
        public static Passport Instance { get; } = new Passport();

        private Passport()
        {
        }

        public static void UIInit(IntPtr ownerHwnd, bool show)
        {
        }

        public bool IsActive => false;

        public bool IsLogin => false;

        /// <summary>Numeric, as telemetry writes it unquoted; 0 when not signed in.</summary>
        public string UserId => "0";

        public string Email => "";

        public string AvatarUrl => "";

        public PassportInfo.ProductLicenseType ProductLicenseType => PassportInfo.ProductLicenseType.Free;

        public PassportInfo.PassportLicenseType PassportLicenseType => PassportInfo.PassportLicenseType.None;

        public event PassportPurchasedHandler OnPassportPurchased;

        public event Action OnPassportInfoLoaded;

        public event PassportStatusChangedHandler OnPassportActivatedStatusChanged;

        public event PassportStatusChangedHandler OnPassportLoginedStatusChanged;

        /// <summary>No sign-in service: returns at once, still signed out.</summary>
        public void ShowAccountWindow(bool modal)
        {
        }

        /// <summary>No billing service: returns at once without buying.</summary>
        public void ShowInternalPurchaseWindow(int index, string source, string couponCode, bool modal)
        {
        }

        public void OpenPurchaseDiscountWindow(bool modal)
        {
        }

        public void OpenPromoteWindow(bool modal, bool local)
        {
        }

        /// <summary>No promotion service: null, so no promotion image is fetched.</summary>
        public PromoteInfo GetPromoteInfo(bool refresh, bool local)
        {
            return null;
        }

        /// <summary>Nothing is signed in, so there is no licence to copy.</summary>
        public bool CopyLicence(string destPath)
        {
            return false;
        }
    }

    public class PassportInfo
    {
        public enum ProductLicenseType
        {
            Free,
            Pro,
            Business
        }

        public enum PassportLicenseType
        {
            None,
            VipMonth,
            VipYear
        }
    }

    public class OrderInfo
    {
    }

    public class PromoteInfo
    {
        public string image_url_default { get; set; }
    }

    public class Tab
    {
    }

    public class Products
    {
        public List<PurchaseInfo> personal { get; set; }

        public List<PurchaseInfo> commercial { get; set; }
    }

    public class PurchaseInfo
    {
        public string currency_unit_befor { get; set; }

        public string avg_price { get; set; }

        public string currency_unit_after { get; set; }

        public string price_detail { get; set; }

        public string product_desc { get; set; }

        public string period_type { get; set; }
    }

    public class PurchaseService
    {
        public PurchaseService(CommAppNativeInfo info)
        {
        }

        /// <summary>No price server: always calls back, on a worker thread, with a failure result (0).</summary>
        public void GetOrderItemsInfoServerAsync(Action<Products, Tab, List<int>, int> callback)
        {
            Task.Run(() => callback?.Invoke(null, null, new List<int>(), 0));
        }
    }
}
