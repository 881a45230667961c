/*
 * Value converters that turn status codes, client types, flags and option strings from bindings
 * into localized text, colors, images, styles and visibility values. Most of them pick their
 * output from the binding's ConverterParameter string, so one class serves many bindings.
 * Localized text comes from LangEx.Get by key, images come from ImageResFileHelper, and colors and
 * styles come from application resources. Only VisibilityConverter gives a real reverse
 * conversion; MutiVisibilityConverter returns null from ConvertBack and the rest throw.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;
using Zenvitor.ZalveTec.Localization;

namespace Zenvitor.ZalveTec.Converter
{
    /// <summary>
    /// Turns a numeric check status into a caption, color, visibility, enabled flag or icon,
    /// depending on which screen element the parameter names.
    /// </summary>
    class CheckConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            // Parsing the text form as a double and truncating lets both int and double sources
            // work, so 2.7 becomes 2. A null value returns null above, but text that is not a
            // number throws FormatException.
            int status = (int)(double.Parse(value.ToString()));
            // The parameter must be a string or the cast throws. A null parameter matches no label
            // and takes the default branch.
            switch ((string)parameter)
            {
                // The service checks share one convention: 1 gives the "Normal" text and 2 gives
                // that item's error text. Any other code breaks out and ends in null.
                case "AirServ":
                    if (status == 1)
                    {
                        return LangEx.Get("Normal");
                    }
                    if (status == 2)
                    {
                        return LangEx.Get("AirServErr");
                    }
                    break;
                // The button variants only give a caption when the item has failed (status 2).
                // Every other status returns null, which leaves the button text empty.
                case "AirServBtn":
                    if (status == 2)
                    {
                        return LangEx.Get("CheckStart");
                    }
                    break;
                case "AirPort":
                    if (status == 1)
                    {
                        return LangEx.Get("Normal");
                    }
                    if (status == 2)
                    {
                        return LangEx.Get("AirPortErr");
                    }
                    break;
                case "AirPortBtn":
                    if (status == 2)
                    {
                        return LangEx.Get("CheckResume");
                    }
                    break;
                case "BonJ":
                    if (status == 1)
                    {
                        return LangEx.Get("Normal");
                    }
                    if (status == 2)
                    {
                        return LangEx.Get("BonJErr");
                    }

                    break;

                case "AmcastP":
                    if (status == 1)
                    {
                        return LangEx.Get("Normal");
                    }
                    if (status == 2)
                    {
                        return LangEx.Get("AmcastPortErr");
                    }
                    break;
                case "AmcastPBtn":
                    if (status == 2)
                    {
                        return LangEx.Get("CheckResume");
                    }

                    break;

                case "DLNA":
                    if (status == 1)
                    {
                        return LangEx.Get("Normal");
                    }
                    if (status == 2)
                    {
                        return LangEx.Get("DlnaServErr");
                    }
                    break;
                case "DLNABtn":
                    if (status == 2)
                    {
                        return LangEx.Get("CheckStart");
                    }
                    break;
                case "Mira":
                    if (status == 1)
                    {
                        return LangEx.Get("Normal");
                    }
                    if (status == 2)
                    {
                        return LangEx.Get("MiraServErr");
                    }
                    break;
                // Any positive status returns a literal hex color string. Zero or a negative
                // status returns the errorText application resource instead.
                case "ForeG":
                    if (status > 0)
                    {
                        return "#EB4C31";
                    }
                    return Application.Current.Resources["errorText"];
                case "FireWall":
                    if (status == 1)
                    {
                        return LangEx.Get("Normal");
                    }
                    if (status == 2)
                    {
                        return LangEx.Get("FireWallOn");
                    }
                    break;
                // Unlike ForeG, only 1 and 2 are mapped here. Status 3, for example, breaks out
                // and returns null.
                case "TextColor":
                    if (status == 1)
                    {
                        return "Black";
                    }
                    if (status == 2)
                    {
                        return Application.Current.Resources["errorText"];
                    }
                    break;
                // Status 1 returns null on purpose, so the help link has no text when the item is
                // normal.
                case "Hyper":
                    if (status == 1)
                    {
                        return null;
                    }
                    if (status == 2)
                    {
                        return LangEx.Get("CheckHelp");
                    }
                    break;

                // Hidden is used rather than Collapsed, so the element keeps its layout space at
                // status 0 and the layout does not shift.
                case "bpb":
                    if (status > 0)
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Hidden;
                // Only statuses 1 through 9 show the tip. Status 10 hides it, and under "Btn" it
                // is the only value that returns true.
                case "CheckTip":
                    if (status > 0 && status < 10)
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Hidden;
                case "Btn":
                    if (status == 10)
                    {
                        return true;
                    }
                    return false;
                // Returns Visible only for status 1. Every other value, including 2, gives Hidden.
                case "NetHelp":
                    if (status == 1)
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Hidden;
                // Picks between two application resources: "header" for status 1 and "header2" for
                // anything else.
                case "NetAndIP":
                    if (status == 1)
                    {
                        return Application.Current.Resources["header"];
                    }
                    return Application.Current.Resources["header2"];

                // The status is read as a ClientType code to choose a history icon.
                case "ImageConverter":
                    switch (status)
                    {
                        case (int)ClientType.WINDOWS:
                            {
                                return ImageResFileHelper.GetMulianSvgImage("winIcon");
                            }
                        case (int)ClientType.MAC:
                            {
                                return ImageResFileHelper.GetMulianSvgImage("macIcon");
                            }
                        // iOS and Windows Phone share the same icon.
                        case (int)ClientType.IOS:
                        case (int)ClientType.WIN_PHONE:  
                            {
                                return ImageResFileHelper.GetMulianSvgImage("iosHisIcon");
                            }
                        case (int)ClientType.ANDROID:
                            {
                                return ImageResFileHelper.GetMulianSvgImage("androidHisIcon");
                            }
                        case (int)ClientType.LINUX:
                            {
                                return ImageResFileHelper.GetMulianSvgImage("tvIcon");
                            }
                        // Codes with no case of their own, UNKNOWN among them, fall back to the
                        // Android icon.
                        default:
                            {
                                return ImageResFileHelper.GetMulianSvgImage("androidHisIcon");
                            }
                    }
                // Handles both unrecognized parameters and a null parameter: status 2 shows the
                // element and anything else hides it.
                default:
                    if (status == 2)
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Hidden;
            }
            // Reached only from the cases that break, when their status has no mapping.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }


    /// <summary>
    /// Maps a combo box item's text to the tip text shown for that option.
    /// </summary>
    class ComboxItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            // The decoding options are matched against their localized names, so the check follows
            // the current language. A value in another language falls through to the literal
            // cases.
            if (LangEx.Get("SoftDecoding").Equals(value))
            {
                return LangEx.Get("CompatibleModeTip");
            }
            if (LangEx.Get("StiffDecode").Equals(value))
            {
                return LangEx.Get("FastModeTip");
            }
            // The value must be a string from here on; any other type throws InvalidCastException.
            switch ((string)value)
            {
                case "D3DX":
                    return LangEx.Get("D3DXRender");
                case "D3D":
                    return LangEx.Get("D3DRender");
                case "GDI":
                    return LangEx.Get("GDIRender");
                // The resolution option is matched by its exact literal text, including the space
                // and the asterisk.
                case "720P 1280*720":
                    return LangEx.Get("AirResolutionTip");
            }
            // An item that matches none of the entries gets no tip.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Chooses a connection image and shows or hides the sender and receiver parts from a
    /// ClientType code.
    /// </summary>
    class ConnectImgConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // The unboxing only accepts a boxed int (or an int-based enum). A boxed long or double
            // throws.
            int type = (int)value;
            switch ((string)parameter)
            {
                case "Image":
                    switch (type)
                    {
                        case (int)ClientType.WINDOWS:
                        case (int)ClientType.MAC:
                        case (int)ClientType.IOS:
                        case (int)ClientType.WIN_PHONE:
                            {
                                return ImageResFileHelper.GetPngImage("connectPhone", true);
                            }
                        // Linux clients get the screen-sending image. Android and UNKNOWN get the
                        // PC image, and every other code falls back to the phone image.
                        case (int)ClientType.LINUX:
                            {
                                return ImageResFileHelper.GetPngImage("sendscreen", true);
                            }
                        case (int)ClientType.ANDROID:
                        case (int)ClientType.UNKNOWN:
                            {
                                return ImageResFileHelper.GetPngImage("connectPC", true);
                            }
                        default:
                            {
                                return ImageResFileHelper.GetPngImage("connectPhone", true);
                            }
                    }
                // Sender and Receiver cover separate sets of types. WIN_PHONE and UNKNOWN show
                // only the receiver part, the five listed types show only the sender part, and a
                // code outside all of these collapses both.
                case "Sender":
                    switch (type)
                    {
                        case (int)ClientType.WINDOWS:
                        case (int)ClientType.MAC:
                        case (int)ClientType.IOS:
                        case (int)ClientType.ANDROID:
                        case (int)ClientType.LINUX:
                            {
                                return Visibility.Visible;
                            }
                        default:
                            {
                                return System.Windows.Visibility.Collapsed;
                            }
                    }
                case "Receiver":
                    switch (type)
                    {
                        case (int)ClientType.WIN_PHONE:
                        case (int)ClientType.UNKNOWN:
                            {
                                return Visibility.Visible;
                            }
                        default:
                            {
                                return System.Windows.Visibility.Collapsed;
                            }
                    }
                // Any other parameter returns null, which leaves the target at its default.
                default:
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Combines several boolean bindings into one Visibility, using the rule named by the
    /// parameter.
    /// </summary>
    class MutiVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Every value is cast straight to bool. A value that is not a bool, such as the unset
            // placeholder a multi-binding passes before its sources resolve, throws. The empty
            // catch at the end then turns that into Visible.
            string para = parameter as string;
            try
            {
                if (para == "Or")
                {
                    // The Or, And, No, FirstTrue and VisibilityReverse rules need at least two
                    // values. With a single value they skip their block and return Visible at the
                    // end.
                    if (values.Length > 1)
                    {
                        bool result = ((bool)values[0]);
                        // The loop starts at 0, so the first value is counted twice; this does not
                        // change the result. Any true value gives Visible.
                        for (int i = 0; i < values.Length; i++)
                        {
                            result = result || ((bool)values[i]);
                        }
                        if (result)
                        {
                            return System.Windows.Visibility.Visible;
                        }
                        return System.Windows.Visibility.Collapsed;
                    }
                }
                else if (para == "And")
                {
                    // Visible only when every value is true. For example, [true, true, false]
                    // gives Collapsed.
                    if (values.Length > 1)
                    {
                        bool result = ((bool)values[0]);
                        for (int i = 0; i < values.Length; i++)
                        {
                            result = result && ((bool)values[i]);
                        }
                        if (result)
                        {
                            return System.Windows.Visibility.Visible;
                        }
                        return System.Windows.Visibility.Collapsed;
                    }
                }
                else if (para == "No")
                {
                    // Visible only when every value is false. [false, false] gives Visible, and
                    // [false, true] gives Collapsed.
                    if (values.Length > 1)
                    {
                        bool result = !((bool)values[0]);
                        for (int i = 0; i < values.Length; i++)
                        {
                            result = result && !((bool)values[i]);
                        }
                        if (result)
                        {
                            return System.Windows.Visibility.Visible;
                        }
                        return System.Windows.Visibility.Collapsed;
                    }
                }
                else if (para == "FirstTrue")
                {
                    // Only the first two values count: Visible when the first is true and the
                    // second is false. Any further values are ignored.
                    if (values.Length > 1)
                    {
                        bool result = ((bool)values[0]);
                        bool result2 = ((bool)values[1]);
                        if (result && (!result2))
                        {
                            return System.Windows.Visibility.Visible;
                        }
                        return System.Windows.Visibility.Collapsed;
                    }
                }
                else if(para == "Cloud")
                {
                    // Needs at least four values, and fewer throw IndexOutOfRangeException, which
                    // returns Visible. Values 1 and 2 are only cast; the outcome depends on values
                    // 0 and 3. The element collapses when value 0 is true and value 3 is false.
                    bool result = ((bool)values[0]);
                    bool result1 = ((bool)values[1]);
                    bool result2 = ((bool)values[2]);
                    bool result3 = ((bool)values[3]);
                    if (result && (!result3))
                    {
                        return System.Windows.Visibility.Collapsed;
                    }
                    return System.Windows.Visibility.Visible;
                }
                else if (para == "MirrorReverse")
                {
                    // Same test as "Cloud" with the outcomes swapped. [true, x, y, false] is
                    // Visible here and Collapsed there.
                    bool result = ((bool)values[0]);
                    bool result1 = ((bool)values[1]);
                    bool result2 = ((bool)values[2]);
                    bool result3 = ((bool)values[3]);
                    if (result && (!result3))
                    {
                        return System.Windows.Visibility.Visible;
                    }
                    return System.Windows.Visibility.Collapsed;
                }
                else if (para == "CloudRelative")
                {
                    // "CloudRelative" and "CloudVIP" apply the FirstTrue rule without its length
                    // check. A single value therefore throws and returns Visible through the
                    // catch.
                    bool result = ((bool)values[0]);

                    bool result1 = ((bool)values[1]);
                    if (result && (!result1))
                    {
                        return System.Windows.Visibility.Visible;
                    }
                    return System.Windows.Visibility.Collapsed;
                }
                else if (para == "CloudVIP")
                {
                    bool result = ((bool)values[0]);

                    bool result1 = ((bool)values[1]);
                    if (result && (!result1))
                    {
                        return System.Windows.Visibility.Visible;
                    }
                    return System.Windows.Visibility.Collapsed;
                }
                else if (para == "ExpendAnd")
                {
                    // Visible only when both of the first two values are false. This is the same
                    // outcome as "No" limited to two values, but with no length check.
                    bool result = ((bool)values[0]);
                    bool result1 = ((bool)values[1]);

                    if (!result && !result1)
                    {
                        return System.Windows.Visibility.Visible;
                    }
                    return System.Windows.Visibility.Collapsed;
                }
                else if(para == "VisibilityReverse")
                {
                    // Collapsed when either of the first two values is true. [false, false] is the
                    // only pair that shows the element.
                    if (values.Length > 1)
                    {
                        bool result = ((bool)values[0]);
                        bool result1 = ((bool)values[1]);
                        if (result || result1)
                        {
                            return Visibility.Collapsed;
                        }
                        return System.Windows.Visibility.Visible;
                    }
                }
                
            }
            catch { }
            // Unknown parameters, too few values and any cast failure all end here as Visible, so
            // a bad binding shows the element rather than hiding it.
            return System.Windows.Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Gives the checked or unchecked style to the month and year price options, based on whether
    /// the yearly plan is selected.
    /// </summary>
    class PricePlanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value, a null parameter or any parameter other than "month" or "year" falls
            // through to the unchecked style. A missing style key makes FindResource throw.
            if (value != null && parameter != null)
            {
                // The value must be a boxed bool; any other type throws InvalidCastException.
                bool isYearly = (bool)value;
                switch ((string)parameter)
                {
                    // The month option is checked when the yearly flag is false. The year option
                    // is checked when the flag is true, so exactly one of the two gets the checked
                    // style.
                    case "month":
                        if (isYearly)
                        {
                            return (System.Windows.Style)System.Windows.Application.Current.FindResource("pricePlanUnChecked");
                        }
                        else
                        {
                            return (System.Windows.Style)System.Windows.Application.Current.FindResource("pricePlanChecked");
                        }
                    case "year":
                        if (isYearly)
                        {
                            return (System.Windows.Style)System.Windows.Application.Current.FindResource("pricePlanChecked");
                        }
                        else
                        {
                            return (System.Windows.Style)System.Windows.Application.Current.FindResource("pricePlanUnChecked");
                        }
                }
            }
            return (System.Windows.Style)System.Windows.Application.Current.FindResource("pricePlanUnChecked");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Inverts or passes through a Visibility, with the parameter choosing how "not visible" is
    /// expressed.
    /// </summary>
    class VisibilityConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Input that is not a Visibility, null included, gives Hidden.
            if (value != null && value is System.Windows.Visibility)
            {
                // Under "Collapsed", Visible becomes Collapsed, and both Hidden and Collapsed
                // become Visible.
                if (parameter?.ToString() == "Collapsed")
                {
                    return (System.Windows.Visibility)value == System.Windows.Visibility.Visible ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                }
                else if (parameter?.ToString() == "CollapsedTest")
                {
                    // "CollapsedTest" returns the input unchanged.
                    return (System.Windows.Visibility)value;
                }
                else if (parameter?.ToString() == "Hidden")
                {
                    // Under "Hidden", Visible becomes Hidden, which keeps the element's layout
                    // space. Hidden or Collapsed input becomes Visible.
                    return (System.Windows.Visibility)value == System.Windows.Visibility.Visible ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
                }
                else
                {
                    // Any other parameter, or none, behaves like "Collapsed".
                    return (System.Windows.Visibility)value == System.Windows.Visibility.Visible ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                }
            }
            return System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// The reverse ignores the parameter and always applies the Collapsed inversion. Under
        /// "Hidden", a Hidden target value comes back as Visible.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value is System.Windows.Visibility)
            {
                if ((System.Windows.Visibility)value == System.Windows.Visibility.Visible)
                    return System.Windows.Visibility.Collapsed;
                else
                    return System.Windows.Visibility.Visible;
            }
            return System.Windows.Visibility.Hidden;
        }
    }
    /// <summary>
    /// Derives the volume icon, percentage text, player volume and full-screen caption from one
    /// bound value. The parameter picks which one is produced.
    /// </summary>
    class VolumeIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            // Most branches unbox the value as double, so a bound int throws InvalidCastException.
            // "MaxOrBack" expects a bool instead.
            switch ((string)parameter)
            {
                case "HoverImage":
                    // Only an exact 0 counts as muted. A volume of 0.4 shows the sound icon, even
                    // though "VolumeText" shows it as "0%".
                    if ((double)value == 0)
                    {
                        return ImageResFileHelper.GetSvgImage("Mute_Hover");
                    }
                    else
                    {
                        return ImageResFileHelper.GetSvgImage("Voice_Hover");
                    }
                case "PressedImage":
                    if ((double)value == 0)
                    {
                        return ImageResFileHelper.GetSvgImage("Mute_Press");
                    }
                    else
                    {
                        return ImageResFileHelper.GetSvgImage("Voice_Press");
                    }
                case "VolumeText":
                    // Truncates toward zero and caps the text at 100. For example, 57.8 gives
                    // "57%" and 120 gives "100%". Values below zero are not clamped, so -3.2 gives
                    // "-3%".
                    if ((int)(double)value >= 100)
                    {
                        return "100%";
                    }
                    else
                    {
                        return ((int)(double)value).ToString() + "%";
                    }
                // Scales a 0–100 slider value to the 0–1 range a media volume uses, so 75 becomes
                // 0.75. Out-of-range inputs are passed through unclamped.
                case "MediaVolume":
                    {
                        return ((double)value) / 100;
                    }
                // A true flag means the window is already full screen, so the caption offers to
                // exit full screen.
                case "MaxOrBack":
                    {
                        if ((bool)value)
                        {
                            return LangEx.Get("ExitFull");
                        }
                        else
                        {
                            return LangEx.Get("Full");
                        }
                    }
                // A null or unrecognized parameter shows the normal mute or sound icon, using the
                // same exact-zero test as the hover and pressed icons.
                default:
                    if ((double)value == 0)
                    {
                        return ImageResFileHelper.GetSvgImage("Mute_Normal");
                    }
                    else
                    {
                        return ImageResFileHelper.GetSvgImage("Voice_Normal");
                    }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }


}
