using System.Windows;

namespace Zenvitor.ZalveTec.Controls
{
    /// <summary>
    /// Message shown over the main window (the panel marked Dialog.DialogParent): an icon, the
    /// text, up to two buttons and a close button. The left button answers Cancel, the right one
    /// OK, the close button Close.
    /// </summary>
    public partial class MessageBoxDiaolog : Dialog
    {
        public enum EnumMessageIcon
        {
            Warning,
            OK
        }

        /// <summary>
        /// A null button text leaves that button out.
        /// </summary>
        public MessageBoxDiaolog(EnumMessageIcon icon, string message, string leftButtonText, string rightButtonText)
        {
            InitializeComponent();
            iconText.Text = icon == EnumMessageIcon.Warning ? "\u26A0" : "\u2714";
            messageText.Text = message;
            btnLeft.Content = leftButtonText;
            btnLeft.Visibility = leftButtonText == null ? Visibility.Collapsed : Visibility.Visible;
            btnRight.Content = rightButtonText;
            btnRight.Visibility = rightButtonText == null ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Blocks until the user answers. Returns Close when another dialog is already open, since
        /// ModalInvoke then shows nothing.
        /// </summary>
        public static DialogResultLocal ShowDialog(EnumMessageIcon icon, string message, string leftButtonText, string rightButtonText)
        {
            var dialog = new MessageBoxDiaolog(icon, message, leftButtonText, rightButtonText);
            dialog.DialogResult = DialogResultLocal.Close;
            ModalInvoke(dialog, () => { });
            return dialog.DialogResult;
        }
    }
}
