/*
 * Maps a PushError value bound from the view to localized banner text, fetched through LangEx by
 * resource key. Any other input, null or a non-PushError object, gives null, and the converter
 * only works in one direction.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Zenvitor.ZalveTec.Localization;

namespace Zenvitor.ZalveTec.Converter
{
    /// <summary>
    /// Turns a PushError into the text of the connect error banner; NoError gives no text.
    /// </summary>
    class PushErrorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is PushError))
            {
                return null;
            }
            // A member with no case here falls through to the null return. A PushError value needs
            // both a case and a resource key before it shows any text.
            switch ((PushError)value)
            {
                case PushError.SelfPinCode:
                    return LangEx.Get("pushErrorSelfPinCode");
                case PushError.TimeOut:
                    return LangEx.Get("pushErrorTimeOut");
                case PushError.Refused:
                    return LangEx.Get("shareScreenRefusedNotify");
                case PushError.ErrorCode:
                    return LangEx.Get("pushErrorCode");
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
