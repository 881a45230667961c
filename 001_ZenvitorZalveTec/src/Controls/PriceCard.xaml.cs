/*
 * Defines a WPF user control for a price card, whose state lives entirely in dependency properties
 * registered on the class. Each property is a static DependencyProperty field paired with a CLR
 * wrapper, so a host can set values directly or through bindings and styles. Text defaults to
 * empty strings, commands, the button style and the server list default to null, the hyperlink
 * visibility defaults to Collapsed, and Currency defaults to "$". The code-behind holds no
 * behaviour beyond loading the markup in the constructor.
 */
namespace Zenvitor.ZalveTec.Controls
{
    using System.Collections;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for PriceCard.xaml
    /// </summary>
    public partial class PriceCard : UserControl
    {
        #region Dependency properties

        /// <summary>
        /// The name passed to Register must match the wrapper property's name, because XAML and
        /// bindings look the property up by that string. A mismatch leaves the wrapper working in
        /// code while markup fails to resolve it. The default is null, so no command is attached
        /// until the host supplies one.
        /// </summary>
        public static readonly DependencyProperty HyperLinkClickCommandProperty =
            DependencyProperty.Register("HyperLinkClickCommand", typeof(ICommand),
                typeof(PriceCard), new PropertyMetadata(null));
        /// <summary>
        /// Bindings, styles and animations set the value through SetValue on the
        /// DependencyProperty, not through this wrapper. Logic added to the setter would therefore
        /// not run for them, so any reaction to changes belongs in a PropertyChangedCallback in the
        /// metadata.
        /// </summary>
        public ICommand HyperLinkClickCommand
        {
            get { return (ICommand)GetValue(HyperLinkClickCommandProperty); }
            set { SetValue(HyperLinkClickCommandProperty, value); }
        }

        public static readonly DependencyProperty DescribeHyperCommandProperty =
            DependencyProperty.Register("DescribeHyperCommand", typeof(ICommand),
                typeof(PriceCard), new PropertyMetadata(null));
        /// <summary>
        /// Kept separate from HyperLinkClickCommand, so the host can give the description link and
        /// the main hyperlink different actions.
        /// </summary>
        public ICommand DescribeHyperCommand
        {
            get { return (ICommand)GetValue(DescribeHyperCommandProperty); }
            set { SetValue(DescribeHyperCommandProperty, value); }
        }

        public static readonly DependencyProperty HyperStrProperty =
            DependencyProperty.Register("HyperStr", typeof(string),
                typeof(PriceCard), new PropertyMetadata(string.Empty));
        public string HyperStr
        {
            get { return (string)GetValue(HyperStrProperty); }
            set { SetValue(HyperStrProperty, value); }
        }

        /// <summary>
        /// Typed as Visibility, not bool, so it can be bound straight to a Visibility property with
        /// no converter. The default Collapsed keeps the hyperlink out of layout until a host sets
        /// Visible.
        /// </summary>
        public static readonly DependencyProperty ShowHyperProperty =
            DependencyProperty.Register("ShowHyper", typeof(Visibility),
                typeof(PriceCard), new PropertyMetadata(Visibility.Collapsed));
        public Visibility ShowHyper
        {
            get { return (Visibility)GetValue(ShowHyperProperty); }
            set { SetValue(ShowHyperProperty, value); }
        }

        /// <summary>
        /// A null default means no explicit style is supplied, and the element falls back to
        /// whatever style it would otherwise resolve.
        /// </summary>
        public static readonly DependencyProperty ButtonStyleProperty =
            DependencyProperty.Register("ButtonStyle", typeof(Style),
                typeof(PriceCard), new PropertyMetadata(null));
        public Style ButtonStyle
        {
            get { return (Style)GetValue(ButtonStyleProperty); }
            set { SetValue(ButtonStyleProperty, value); }
        }

        public static readonly DependencyProperty ButtonStrProperty =
            DependencyProperty.Register("ButtonStr", typeof(string),
                typeof(PriceCard), new PropertyMetadata(string.Empty));
        public string ButtonStr
        {
            get { return (string)GetValue(ButtonStrProperty); }
            set { SetValue(ButtonStrProperty, value); }
        }

        /// <summary>
        /// Typed as the non-generic IEnumerable so any sequence can be assigned. The default is
        /// null, so a host must assign a collection before anything is listed.
        /// </summary>
        public static readonly DependencyProperty ServerListProperty =
            DependencyProperty.Register("ServerList", typeof(IEnumerable),
                typeof(PriceCard), new PropertyMetadata(null));
        public IEnumerable ServerList
        {
            get { return (IEnumerable)GetValue(ServerListProperty); }
            set { SetValue(ServerListProperty, value); }
        }

        /// <summary>
        /// DescribePrefix, DescribeHyperStr and DescribeSuffix hold three separate strings, so the
        /// middle piece can be given its own command (DescribeHyperCommand) while the text around
        /// it stays plain.
        /// </summary>
        public static readonly DependencyProperty DescribePrefixProperty =
            DependencyProperty.Register("DescribePrefix", typeof(string),
                typeof(PriceCard), new PropertyMetadata(string.Empty));
        public string DescribePrefix
        {
            get { return (string)GetValue(DescribePrefixProperty); }
            set { SetValue(DescribePrefixProperty, value); }
        }

        public static readonly DependencyProperty DescribeHyperStrProperty =
            DependencyProperty.Register("DescribeHyperStr", typeof(string),
                typeof(PriceCard), new PropertyMetadata(string.Empty));
        public string DescribeHyperStr
        {
            get { return (string)GetValue(DescribeHyperStrProperty); }
            set { SetValue(DescribeHyperStrProperty, value); }
        }

        public static readonly DependencyProperty DescribeSuffixProperty =
            DependencyProperty.Register("DescribeSuffix", typeof(string),
                typeof(PriceCard), new PropertyMetadata(string.Empty));
        public string DescribeSuffix
        {
            get { return (string)GetValue(DescribeSuffixProperty); }
            set { SetValue(DescribeSuffixProperty, value); }
        }

        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.Register("Duration", typeof(string),
                typeof(PriceCard), new PropertyMetadata(string.Empty));
        public string Duration
        {
            get { return (string)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        public static readonly DependencyProperty ButtonClickCommandProperty =
            DependencyProperty.Register("ButtonClickCommand", typeof(ICommand),
                typeof(PriceCard), new PropertyMetadata(null));
        public ICommand ButtonClickCommand
        {
            get { return (ICommand)GetValue(ButtonClickCommandProperty); }
            set { SetValue(ButtonClickCommandProperty, value); }
        }

        /// <summary>
        /// Price is a string, not a number, so any numeric formatting or rounding is the caller's
        /// job before the value is assigned.
        /// </summary>
        public static readonly DependencyProperty PriceProperty =
            DependencyProperty.Register("Price", typeof(string),
                typeof(PriceCard), new PropertyMetadata(string.Empty));
        public string Price
        {
            get { return (string)GetValue(PriceProperty); }
            set { SetValue(PriceProperty, value); }
        }

        /// <summary>
        /// "" is the same value as the string.Empty used by the other text properties, so
        /// CurrencySuffix also starts blank.
        /// </summary>
        public static readonly DependencyProperty CurrencySuffixProperty =
            DependencyProperty.Register("CurrencySuffix", typeof(string), typeof(PriceCard),
                new PropertyMetadata(""));
        public string CurrencySuffix
        {
            get { return (string)GetValue(CurrencySuffixProperty); }
            set { SetValue(CurrencySuffixProperty, value); }
        }

        /// <summary>
        /// Currency is the only text property with a non-empty default. A card whose host never
        /// sets it still shows "$".
        /// </summary>
        public static readonly DependencyProperty CurrencyProperty =
            DependencyProperty.Register("Currency", typeof(string),
                typeof(PriceCard), new PropertyMetadata("$"));
        public string Currency
        {
            get { return (string)GetValue(CurrencyProperty); }
            set { SetValue(CurrencyProperty, value); }
        }

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string),
                typeof(PriceCard), new PropertyMetadata(string.Empty));
        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        #endregion

        /// <summary>
        /// InitializeComponent loads the control's markup and connects any named elements. It must
        /// run before code touches those elements, so any additional setup belongs after this call.
        /// </summary>
        public PriceCard()
        {
            InitializeComponent();
        }
    }
}
