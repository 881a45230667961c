/*
 * Gathers the product's web addresses, most of them read from App.ProductInfo on each access,
 * along with helpers that open help, contact and policy pages through Process.Start. GetHelp
 * builds those pages by appending a relative path to the shared product URL, and GetShort turns
 * the language setting into the short code that some addresses use.
 */
using ZalveTec;

namespace Zenvitor.ZalveTec
{
    class Urls
    {
        /// <summary>
        /// HomePage and Product return the same ProductUrl, just as Tutorial and FAQ both return
        /// FAQUrl.
        /// </summary>
        public static string HomePage
        {
            get
            {
                return App.ProductInfo.ProductUrl;
            }
        }

        public static string Tutorial
        {
            get
            {
                return App.ProductInfo.FAQUrl;
            }
        }

        public static string Forum
        {
            get
            {
                return App.ProductInfo.ForumUrl;
            }
        }

        public static string Support
        {
            get
            {
                return App.ProductInfo.SupportUrl;
            }
        }

        public static string Product
        {
            get
            {
                return App.ProductInfo.ProductUrl;
            }
        }

        public static string FAQ
        {
            get
            {
                return App.ProductInfo.FAQUrl;
            }
        }

        /// <summary>
        /// Decided by the language setting alone, unlike OpenEnterpriseHelp, which asks
        /// Account.IsChineseRegion.
        /// </summary>
        public static bool IsChineseRegion
        {
            get
            {
                return "ChineseSimplified".Equals(AppSettings.Language);
            }
        }

        public static string QrCodeUrl
        {
            get
            {
                return "http://r.links.example/4qni";
            }
        }

        public static string Purchase
        {
            get
            {
                string storeUrl = App.ProductInfo.StoreUrl;
                // Without an app type, the version is the only query item, giving store?v=1.2.
                // Otherwise AppType is inserted unencoded as its own query item, giving
                // store?type&v=1.2.
                if (string.IsNullOrEmpty(AppSettings.AppType))
                {
                    return string.Format("{0}?v={1}", storeUrl, App.ShortVersion);
                }
                return string.Format("{0}?{1}&v={2}", storeUrl, AppSettings.AppType, App.ShortVersion);
            }
        }

        public static string GetHelp(string path)
        {
            string url = Zenvitor.CommUtilities.Native.CommNative.CommProductInfo.ProductUrl;
            // A slash is added only when missing, so base plus privacy becomes base/privacy. A
            // path that itself begins with a slash would produce a double slash.
            if (!url.EndsWith("/"))
            {
                url += "/";
            }
            url += path;
            return url;
        }

        public static string GetShort()
        {
            // The default branch covers English and any unlisted or null language.
            switch (AppSettings.Language)
            {
                case "ChineseSimplified":
                    return "zh";
                case "Japanese":
                    return "jp";
                case "ChineseTraditional":
                    return "tw";
                case "Spanish":
                    return "es";
                case "Portuguese":
                    return "pt";
                case "French":
                    return "fr";
                case "German":
                    return "de";
                default:
                    return "en";
            }
        }

        public static void GetHelpUrl(int index = 1)
        {
            // Index 1 selects the #_4-1 anchor and every other value selects #_4-2, so the 2
            // passed by OpenVoiceSettingHelp lands on the second anchor.
            System.Diagnostics.Process.Start(GetHelp("faq/how-to-use-windows-letsview.html" + ((index == 1) ? "#_4-1" : "#_4-2")));
        }

        public static void StartHelpPage()
        {
            System.Diagnostics.Process.Start(GetHelp("faq/how-to-use-windows-letsview.html"));
        }

        public static void OpenDiscord()
        {
            System.Diagnostics.Process.Start("https://discord.gg/JAX4V6keGe");
        }

        public static string ZenvitorStore
        {
            get
            {
                return Zenvitor.CommUtilities.CommProduct.GetHomePage(AppSettings.Language);
            }
        }

        public static void OpenResolutionHelp()
        {
            GetHelpUrl(1);
        }

        public static void OpenVoiceSettingHelp()
        {
            GetHelpUrl(2);
        }

        public static void OpenEnterpriseHelp()
        {
            // Chinese-region users get a fixed short link, and everyone else gets the contact page
            // under the product URL.
            if (Account.IsChineseRegion)
            {
                System.Diagnostics.Process.Start(ShortUrl + "/52hy");
                return;
            }
            System.Diagnostics.Process.Start(GetHelp("contact"));
        }

        public static void OpenContactUsHelp()
        {
            System.Diagnostics.Process.Start(ShortUrl + "/ia4a");
        }

        public static void OpenVipFeatureHelp()
        {
            System.Diagnostics.Process.Start(GetHelp("letsview-membership"));
        }

        public static void OpenPrivacy()
        {
            System.Diagnostics.Process.Start(GetHelp("privacy"));
        }

        public static void OpenHomePage()
        {
            System.Diagnostics.Process.Start(HomePage);
        }

        public static string AndroidDownloadUrl
        {
            get
            {
                if (IsChineseRegion)
                {
                    return "https://dl.downloads.example/letsview.apk";
                }
                return "https://play.google.com/store/apps/details?id=com.zenvitor.letsview";
            }
        }

        public static string ShortUrl
        {
            get
            {
                return "http://r.links.example";
            }
        }

        public static string IOSDownloadUrl
        {
            get
            {
                // Only ChineseSimplified yields "zh", which becomes "cn". The other short codes,
                // such as "tw" or "en", go into the path unchanged.
                return "https://apps.apple.com/" + GetShort().Replace("zh", "cn") + "/app/letsview-easy-screen-cast-tool/id1478202069";
            }
        }
    }
}
