/*
 * Builds display names in the form "Prefix[name]". GetProductName picks its prefix from an
 * AppSettings flag and removes spaces. UserName falls back from the configured device name to the
 * OS user name and then to a fixed word. Both read AppSettings on every call.
 */
using System;

namespace Zenvitor.ZalveTec.Helper
{
    public static class ProductNameHelper
    {

        public static string GetProductName(string name)
        {
            string productName = "";

            if (AppSettings.IsTestOem)
            {
                productName = string.Format("{0}[{1}]", AppSettings.CommonProductNameLoacl, name);
            }
            else
            {
                productName = string.Format("{0}[{1}]", "LetsView", name);
            }

            // Removes every space, including those inside name, so "My PC" yields "LetsView[MyPC]"
            // when not in test OEM mode.
            productName = productName.Replace(" ", "");

            return productName;
        }

        public static string UserName
        {
            get
            {
                string userName = AppSettings.DeviceName;
                if (string.IsNullOrEmpty(userName))
                {
                    try
                    {
                        userName = Environment.UserName;
                        if (string.IsNullOrEmpty(userName))
                        {
                            userName = "AirPlay";
                        }
                    }
                    catch
                    {
                        // Environment.UserName can throw, so this gets the same fallback as an
                        // empty result.
                        userName = "AirPlay";
                    }
                }

                // Unlike GetProductName, the prefix here is always fixed and spaces are kept.
                return string.Format("{0}[{1}]", "LetsView", userName);
            }
        }

    }
}
