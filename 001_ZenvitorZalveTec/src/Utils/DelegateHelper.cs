using System;

namespace Zenvitor.ZalveTec.Utils
{
    /// <summary>
    /// Notifications passed between parts of the program that do not know each other. Fields
    /// that are invoked without a null check start with an empty handler.
    /// </summary>
    public static class DelegateHelper
    {
        /// <summary>
        /// The main window is closing: stop USB mirroring.
        /// </summary>
        public static Action OnCloseUsb;

        /// <summary>
        /// A device has connected.
        /// </summary>
        public static Action OnDeviceConnected;

        /// <summary>
        /// The list of known devices has changed.
        /// </summary>
        public static Action OnDeviceListChanged;

        /// <summary>
        /// The receiver name has changed.
        /// </summary>
        public static Action OnDeviceNameChanged;

        /// <summary>
        /// A received screen has been drawn.
        /// </summary>
        public static Action OnReceiveRendered;

        /// <summary>
        /// The mirror code of this PC should be fetched again.
        /// </summary>
        public static Action OnRefreshNetCode;

        /// <summary>
        /// An add-on was installed or removed: the module buttons should update their text.
        /// </summary>
        public static Action UpdatePlugBtnName;

        /// <summary>
        /// A received screen changed size: connection id, width, height.
        /// </summary>
        public static Action<int, int, int> OnReportWindowChanged = delegate { };

        /// <summary>
        /// USB control started (true) or stopped (false).
        /// </summary>
        public static Action<bool> OnUsbControlChanged = delegate { };
    }
}
