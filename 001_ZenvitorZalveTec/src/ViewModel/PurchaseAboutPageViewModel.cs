/*
 * Backs a plan-comparison page with three tiers: basic, advanced and enterprise. ChangeLang fills
 * every localized label and benefit list, switches to the yearly view and triggers ChangePrice.
 * ChangePrice reads prices from PurchaseServiceHelper.purchaseInfos by plan key and pushes them to
 * the bound properties on the UI dispatcher. Toggling IsPlanByYear re-runs ChangePrice, so all
 * prices, currencies and durations move between the monthly and yearly keys together. The button
 * commands either open the purchase window with a PaySource name chosen from the current period,
 * or record a behaviour event and open a help page or close the expander.
 */
using Zenvitor.ZalveTec.AppClasses;
using Zenvitor.ZalveTec.Localization;
using Zenvitor.ZalveTec.Models;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Zenvitor.ZalveTec.ViewModel
{
    class PurchaseAboutPageViewModel : ViewModelBase
    {
        /// <summary>
        /// 年、月View显示切换
        /// </summary>
        private bool isPlanByYear = false;

        public bool IsPlanByYear
        {
            get { return this.isPlanByYear; }
            set
            {
                this.Set(ref this.isPlanByYear, value);
                // ChangePrice runs on every assignment, even when Set finds the value unchanged
                // and raises no notification, so assigning true in ChangeLang always re-reads the
                // prices.
                ChangePrice();
            }
        }

        /// <summary>
        /// Left区域，按月
        /// </summary>
        private string leftStr = null;

        public string LeftStr
        {
            get { return this.leftStr; }
            set { this.Set(ref this.leftStr, value); }
        }

        /// <summary>
        /// Right区域，按年
        /// </summary>
        private string rightStr = null;

        public string RightStr
        {
            get { return this.rightStr; }
            set { this.Set(ref this.rightStr, value); }
        }

        /// <summary>
        /// 基础版购买按钮文本
        /// </summary>
        private string basicButtonStr = null;

        public string BasicButtonStr
        {
            get { return this.basicButtonStr; }
            set { this.Set(ref this.basicButtonStr, value); }
        }

        /// <summary>
        /// 货币符号
        /// </summary>
        private string basicCurrency;

        public string BasicCurrency
        {
            get { return basicCurrency; }
            set { Set(ref basicCurrency, value); }
        }

        /// <summary>
        /// Text shown after the price, paired with BasicCurrency shown before it; ChangePrice takes
        /// both from the VIP entry for the current period.
        /// </summary>
        private string basicCurrencySuffix;

        public string BasicCurrencySuffix
        {
            get { return basicCurrencySuffix; }
            set { Set(ref basicCurrencySuffix, value); }
        }

        /// <summary>
        /// 基础版价格（年、月切换）
        /// </summary>
        private string basicPrice = null;

        public string BasicPrice
        {
            get { return this.basicPrice; }
            set { this.Set(ref this.basicPrice, value); }
        }

        /// <summary>
        /// 基础版说明列表
        /// </summary>
        private List<string> basicList = null;

        public List<string> BasicList
        {
            get { return this.basicList; }
            set { this.Set(ref this.basicList, value); }
        }

        /// <summary>
        /// 基本版计划期限
        /// </summary>
        private string basicDuration;

        public string BasicDuration
        {
            get { return basicDuration; }
            set { Set(ref basicDuration, value); }
        }

        /// <summary>
        /// 高级版购买按钮文本
        /// </summary>
        private string advancedButtonStr = null;

        public string AdvancedButtonStr
        {
            get { return this.advancedButtonStr; }
            set { this.Set(ref this.advancedButtonStr, value); }
        }

        /// <summary>
        /// The advanced and basic tiers take their currency parts from the same VIP entry in the
        /// same branch of ChangePrice, so they are always set together.
        /// </summary>
        private string advancedCurrency;

        public string AdvancedCurrency
        {
            get { return advancedCurrency; }
            set { Set(ref advancedCurrency, value); }
        }

        private string advancedCurrencySuffix;

        public string AdvancedCurrencySuffix
        {
            get { return advancedCurrencySuffix; }
            set { Set(ref advancedCurrencySuffix, value); }
        }

        /// <summary>
        /// 高级版价格（年、月切换）
        /// </summary>
        private string advancedPrice = null;

        public string AdvancedPrice
        {
            get { return this.advancedPrice; }
            set { this.Set(ref this.advancedPrice, value); }
        }

        /// <summary>
        /// 高级版计划期限
        /// </summary>
        private string advancedDuration;

        public string AdvancedDuration
        {
            get { return advancedDuration; }
            set { Set(ref advancedDuration, value); }
        }

        /// <summary>
        /// 高级版说明列表
        /// </summary>
        private List<string> advancedList = null;

        public List<string> AdvancedList
        {
            get { return this.advancedList; }
            set { this.Set(ref this.advancedList, value); }
        }

        /// <summary>
        /// 企业版购买按钮文本
        /// </summary>
        private string enterpriseButtonStr = null;

        public string EnterpriseButtonStr
        {
            get { return this.enterpriseButtonStr; }
            set { this.Set(ref this.enterpriseButtonStr, value); }
        }

        /// <summary>
        /// 企业版货币符号前缀
        /// </summary>
        private string enterpriseCurrency;

        public string EnterpriseCurrency
        {
            get { return enterpriseCurrency; }
            set { Set(ref enterpriseCurrency, value); }
        }

        /// <summary>
        /// 企业版货币符号后缀
        /// </summary>
        private string enterpriseCurrencySuffix;

        public string EnterpriseCurrencySuffix
        {
            get { return enterpriseCurrencySuffix; }
            set { Set(ref enterpriseCurrencySuffix, value); }
        }

        /// <summary>
        /// 企业版说明链接HyperLink
        /// </summary>
        private string enterpriseHyper = null;

        /// <summary>
        /// Holds the middle '#'-separated part of the CommercialTips text, and is set only when
        /// that text splits into exactly three parts.
        /// </summary>
        public string EnterpriseHyper
        {
            get { return this.enterpriseHyper; }
            set { this.Set(ref this.enterpriseHyper, value); }
        }

        /// <summary>
        /// 企业版最后一行说明前缀
        /// </summary>
        private string enterpriseDescribePrefix;

        public string EnterpriseDescribePrefix
        {
            get { return enterpriseDescribePrefix; }
            set { Set(ref enterpriseDescribePrefix, value); }
        }

        /// <summary>
        /// 企业版最后一行说明后缀
        /// </summary>
        private string enterpriseDescribeSuffix;

        public string EnterpriseDescribeSuffix
        {
            get { return enterpriseDescribeSuffix; }
            set { Set(ref enterpriseDescribeSuffix, value); }
        }

        /// <summary>
        /// 企业版价格（年、月切换）
        /// </summary>
        private string enterprisePrice = null;

        public string EnterprisePrice
        {
            get { return this.enterprisePrice; }
            set { this.Set(ref this.enterprisePrice, value); }
        }

        /// <summary>
        /// 企业版计划期限
        /// </summary>
        private string enterpriseDuration;

        public string EnterpriseDuration
        {
            get { return enterpriseDuration; }
            set { Set(ref enterpriseDuration, value); }
        }

        /// <summary>
        /// 企业版说明列表
        /// </summary>
        private List<string> enterpriseList = null;

        public List<string> EnterpriseList
        {
            get { return this.enterpriseList; }
            set { this.Set(ref this.enterpriseList, value); }
        }

        /// <summary>
        /// Banner图片
        /// </summary>
        private ImageSource bannerImage = null;

        public ImageSource BannerImage
        {
            get { return this.bannerImage; }
            set { this.Set(ref this.bannerImage, value); }
        }

        /// <summary>
        /// 基础版Button
        /// </summary>
        public RelayCommand BasicBtnCommand { get; private set; }

        /// <summary>
        /// 高级版Button
        /// </summary>
        public RelayCommand AdvancedBtnCommand { get; private set; }

        /// <summary>
        /// 高级版HyperLink
        /// </summary>
        public RelayCommand AdvancedHyperLinkCommand { get; private set; }

        /// <summary>
        /// 企业版Button
        /// </summary>
        public RelayCommand EnterpriseBtnCommand { get; private set; }

        /// <summary>
        /// 企业版HyperLink
        /// </summary>
        public RelayCommand EnterpriseHyperLinkCommand { get; private set; }

        /// <summary>
        /// Banner点击
        /// </summary>
        public RelayCommand BannerCommand { get; private set; }

        /// <summary>
        /// ChangeLang runs before any command is created, so the labels, the yearly default and a
        /// first price request are already in place. The commands are still null while it runs.
        /// ChangePrice is also assigned to PurchaseServiceHelper.GetOrderFromServer, so whatever
        /// invokes that delegate re-runs the pricing and passes its bool flag.
        /// </summary>
        public PurchaseAboutPageViewModel()
        {
            ChangeLang();
            //基础版：免费试用
            BasicBtnCommand = new RelayCommand(this.BasicBtnCommandImp);

            //高级版：按月购买月计划，按年购买年计划
            AdvancedBtnCommand = new RelayCommand(this.AdvancedBtnCommandImp);

            //高级版：更多超级权益
            AdvancedHyperLinkCommand = new RelayCommand(this.AdvancedHyperLinkCommandImp);

            //企业版：按月购买月计划，按年购买年计划
            EnterpriseBtnCommand = new RelayCommand(this.EnterpriseBtnCommandImp);

            //企业版：联系我们（商务合作事宜咨询）
            EnterpriseHyperLinkCommand = new RelayCommand(this.EnterpriseHyperLinkCommandImp);

            //注册从服务器获取信息的回调
            PurchaseServiceHelper.GetOrderFromServer = this.ChangePrice;

            //促销banner点击
            BannerCommand = new RelayCommand(BannerCommandImp);
        }

        private void BannerCommandImp()
        {
            // Banner clicks always use the QYBanner source with 0 as the first argument, whatever
            // IsPlanByYear is.
            var source = PaySource.QYBanner;
            Account.ShowPurchaseWindow(0, source.ToString(), -1);
        }

        private void EnterpriseHyperLinkCommandImp()
        {
            // The event is recorded before the help page is opened, so it is logged even if
            // opening fails.
            BehaviorData.AddEventEX("VipPage", "connectUsBusinessHyper", "1");
            Urls.OpenEnterpriseHelp();
        }

        private void EnterpriseBtnCommandImp()
        {
            // Enterprise purchases pass 1 as the first argument, where the VIP commands pass 0.
            // They pick QYYear or QYMonth from the current toggle, and ShowPurchaseWindow receives
            // the enum member's name as a string.
            var source = IsPlanByYear ? PaySource.QYYear : PaySource.QYMonth;
            Account.ShowPurchaseWindow(1, source.ToString(), -1);
        }

        private void AdvancedHyperLinkCommandImp()
        {
            BehaviorData.AddEventEX("VipPage", "viewMoreBenefitsLink", "1");
            Urls.OpenVipFeatureHelp();
        }

        private void AdvancedBtnCommandImp()
        {
            // VIP counterpart of the enterprise command, choosing VipYear or VipMonth from the
            // same toggle.
            var source = IsPlanByYear ? PaySource.VipYear : PaySource.VipMonth;
            Account.ShowPurchaseWindow(0, source.ToString(), -1);
        }

        private void BasicBtnCommandImp()
        {
            BehaviorData.AddEventEX("VipPage", "freetrialButton", "1");
            // The basic tier has no purchase step: the button only records an event and closes the
            // expander page.
            ExpanderHelper.CloseExpanderPage();
        }

        /// <summary>
        /// A false flag blanks all three prices to '---' and leaves the currencies and durations as
        /// they were. With a true flag but an empty cache, it asks the helper for the data again
        /// and returns without touching any property. Otherwise it reads the cached entries and
        /// updates the properties on the UI thread.
        /// </summary>
        private void ChangePrice(bool flag = true)
        {
            if (!flag)
            {
                BasicPrice = "---";
                AdvancedPrice = "---";
                EnterprisePrice = "---";
                return;
            }

            // A count of zero means nothing is cached, so GetPurchaseInfo is requested again and
            // this call ends with the prices unchanged; a later call has to fill them.
            if (PurchaseServiceHelper.purchaseInfos.Count <= 0)
            {
                //如果获取信息失败，则再次尝试获取
                PurchaseServiceHelper.GetPurchaseInfo();
                return;
            }

            // InvokeAsync queues the updates on the UI dispatcher and returns at once, so
            // ChangePrice may be called from any thread. The properties change only after it has
            // returned, and IsPlanByYear is read when the lambda runs, not when it was queued.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                //基础版价格和高级版价格一样
                PurchaseLocalInfo vipInfo = new PurchaseLocalInfo();
                PurchaseLocalInfo enterpriseInfo = new PurchaseLocalInfo();
                // Keys 1 and 3 are the monthly and yearly VIP entries, and keys 2 and 4 the
                // enterprise ones: the yearly view uses 3 and 4, the monthly view 1 and 2. On a
                // missing key, TryGetValue writes the type's default over the instance created
                // above, and the null checks below then show '---'.
                PurchaseServiceHelper.purchaseInfos.TryGetValue(IsPlanByYear ? 3 : 1, out vipInfo);
                PurchaseServiceHelper.purchaseInfos.TryGetValue(IsPlanByYear ? 4 : 2, out enterpriseInfo);
                if (vipInfo != null)
                {
                    //Basic
                    BasicCurrency = vipInfo.CurrencyPrefix;
                    BasicCurrencySuffix = vipInfo.CurrencySuffix;
                    // The basic tier is free, so its price is the literal '0', while its currency
                    // and duration come from the VIP entry for the same period.
                    BasicPrice = "0";
                    BasicDuration = vipInfo.PriceDetail;

                    //Advanced
                    AdvancedCurrency = vipInfo.CurrencyPrefix;
                    AdvancedCurrencySuffix = vipInfo.CurrencySuffix;
                    AdvancedPrice = vipInfo.AvgPrice;
                    // In the yearly view with a non-empty Preferential, the right-hand label is
                    // rebuilt as the PlanYear text plus ' (Preferential)'. In any other case
                    // RightStr keeps whatever it last held.
                    AdvancedDuration = vipInfo.PriceDetail;

                    //PlanYear
                    if (IsPlanByYear && !string.IsNullOrEmpty(vipInfo.Preferential))
                        RightStr = LangEx.Get("PlanYear") + string.Format(" ({0})", vipInfo.Preferential);
                }
                else
                {
                    // Only the prices are blanked here; the currencies and durations of both tiers
                    // keep their earlier values.
                    BasicPrice = "---";
                    AdvancedPrice = "---";
                }

                if (enterpriseInfo != null)
                {
                    //Enterprise
                    EnterpriseCurrency = enterpriseInfo.CurrencyPrefix;
                    EnterpriseCurrencySuffix = enterpriseInfo.CurrencySuffix;
                    EnterprisePrice = enterpriseInfo.AvgPrice;
                    EnterpriseDuration = enterpriseInfo.PriceDetail;
                }
                else
                {
                    // As with the VIP tiers, only the enterprise price is blanked; its currency
                    // and duration stay as last set.
                    EnterprisePrice = "---";
                }
            });
        }

        /// <summary>
        /// Returns the larger of the VIP and enterprise yearly discounts as whole percents. It
        /// returns 0 when the monthly view is active or dic holds fewer than four entries. The
        /// count is checked on dic, while the prices themselves are read from
        /// PurchaseServiceHelper.purchaseInfos.
        /// </summary>
        private int GetPreferential(Dictionary<int, PurchaseLocalInfo> dic)
        {
            int preferential = 0;
            if (IsPlanByYear && dic.Count >= 4)
            {
                int vipDiscount = 0;
                int enterpriseDiscount = 0;
                PurchaseLocalInfo monthlyInfo = new PurchaseLocalInfo();
                PurchaseLocalInfo yearlyInfo = new PurchaseLocalInfo();

                PurchaseServiceHelper.purchaseInfos.TryGetValue(1, out monthlyInfo);
                PurchaseServiceHelper.purchaseInfos.TryGetValue(3, out yearlyInfo);

                double v1 = 0;
                double v2 = 0;
                // A failed parse leaves the value at 0. A zero on either side skips that tier's
                // discount, which also keeps the division below from dividing by zero.
                double.TryParse(monthlyInfo.AvgPrice, out v1);
                double.TryParse(yearlyInfo.AvgPrice, out v2);

                // Percent saved by the yearly average over the monthly price, rounded up. For
                // example, monthly 30 and yearly average 20 give (10*100/30) = 33.3, which becomes
                // 34. A yearly average above the monthly price gives a negative value.
                if (v1 != 0 && v2 != 0)
                {
                    // vipDiscount compares keys 1 and 3; enterpriseDiscount below compares keys 2
                    // and 4.
                    vipDiscount = (int)Math.Ceiling((v1 - v2) * 100 / v1);
                }

                PurchaseServiceHelper.purchaseInfos.TryGetValue(2, out monthlyInfo);
                PurchaseServiceHelper.purchaseInfos.TryGetValue(4, out yearlyInfo);

                v1 = 0;
                v2 = 0;
                double.TryParse(monthlyInfo.AvgPrice, out v1);
                double.TryParse(yearlyInfo.AvgPrice, out v2);

                if (v1 != 0 && v2 != 0)
                {
                    enterpriseDiscount = (int)Math.Ceiling((v1 - v2) * 100 / v1);
                }

                // On a tie the VIP value is kept. A skipped tier stays at 0, so the result is
                // negative only if both computed discounts are negative.
                preferential = vipDiscount >= enterpriseDiscount ? vipDiscount : enterpriseDiscount;
            }

            return preferential;
        }

        /// <summary>
        /// Runs from the constructor and on each language change. It always switches back to the
        /// yearly view before relabelling, so a monthly selection does not survive a language
        /// change.
        /// </summary>
        protected override void ChangeLang()
        {
            base.ChangeLang();
            // The setter already runs ChangePrice once; the explicit call below runs it again
            // after LeftStr and RightStr are reset.
            IsPlanByYear = true;
            LeftStr = LangEx.Get("PlanMonth");
            // RightStr is reset to the plain yearly label here. Because ChangePrice's updates are
            // queued on the dispatcher, any preferential suffix is added afterwards and rebuilt
            // from LangEx, not appended to this value.
            RightStr = LangEx.Get("PlanYear");
            ChangePrice();

            //基础版
            BasicList = new List<string>
            {
                LangEx.Get("BasicExplain1"),
                LangEx.Get("BasicExplain2"),
                LangEx.Get("BasicExplain3"),
                LangEx.Get("BasicExplain4"),
                LangEx.Get("BasicExplain5")
            };

            BasicButtonStr = LangEx.Get("BasicButton");

            //高级版
            AdvancedList = new List<string>()
            {
                LangEx.Get("AdvancedExplain1"),
                LangEx.Get("AdvancedExplain2"),
                LangEx.Get("AdvancedExplain3"),
                LangEx.Get("AdvancedExplain4"),
                LangEx.Get("AdvancedExplain5"),
                LangEx.Get("AdvancedExplain6")
            };

            AdvancedButtonStr = LangEx.Get("AdvancedButton");

            //企业版
            EnterpriseList = new List<string>()
            {
                LangEx.Get("CommercialExplain1"),
                LangEx.Get("CommercialExplain2"),
                LangEx.Get("CommercialExplain3")
            };
            // CommercialTips is split on '#' into a prefix, link text and suffix; for example,
            // 'A#B#C' gives A, B and C. Any other number of parts leaves all three enterprise
            // description properties unchanged, which means null on first load.
            var tipParts = LangEx.Get("CommercialTips").Split('#');

            if (tipParts.Length == 3)
            {
                EnterpriseDescribePrefix = tipParts[0];
                EnterpriseHyper = tipParts[1];
                EnterpriseDescribeSuffix = tipParts[2];
            }

            EnterpriseButtonStr = LangEx.Get("AdvancedButton"); //为了便于今后修改，重复赋值

            // The banner is rebuilt on every ChangeLang call from 'banner-' plus whatever
            // Urls.GetShort() returns at that moment.
            var bannerName = "banner-"+Urls.GetShort();

            //Banner图片
            BannerImage = ImageResFileHelper.GetPngImage(bannerName , true);
        }
    }
}
