/*
 * Code-behind for a pin code box that accepts letters and digits, strips spaces, and judges the
 * code on every text change. Six or more characters that differ from AppSettings.PinCode make the
 * control Connectable with a blue border. A code equal to it turns the border red and raises
 * SelfCodeError, and shorter input is not connectable. TextStr receives the stripped code. The
 * button, or Enter while Connectable, raises GetConnect. All three routed events are Direct.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Zenvitor.ZalveTec.Controls
{
    /// <summary>
    /// 输入验证码代码隐藏类
    /// </summary>
    public partial class PinCodeEx
    {
        #region PinCodeEx属性

        /// <summary>
        /// 绑定输入值属性
        /// </summary>
        public static readonly DependencyProperty TextStrProperty = DependencyProperty.Register(
            "TextStr", typeof(string), typeof(PinCodeEx), new PropertyMetadata(""));

        /// <summary>
        /// 设置是否可连接属性
        /// </summary>
        public static readonly DependencyProperty ConnectableProperty = DependencyProperty.Register(
            "Connectable", typeof(bool), typeof(PinCodeEx), new PropertyMetadata(false));

        /// <summary>
        /// 清除文本内容属性
        /// </summary>
        public static readonly DependencyProperty NeedClearTextProperty = DependencyProperty.Register(
            "NeedClearText", typeof(bool), typeof(PinCodeEx), new PropertyMetadata(false, OnNeedClearTextChanged));

        /// <summary>
        /// 文本框边框颜色属性
        /// </summary>
        public static readonly DependencyProperty BorderColorProperty = DependencyProperty.Register(
            "BorderColor", typeof(Brush), typeof(PinCodeEx),
            new PropertyMetadata(new SolidColorBrush(Color.FromRgb(214, 214, 214))));

        #endregion PinCodeEx属性

        #region PinCodeEx路由事件

        /// <summary>
        /// 获取用户状态（同意/不同意）路由事件
        /// </summary>
        public static readonly RoutedEvent GetConnectEvent = EventManager.RegisterRoutedEvent("GetConnect",
            RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(PinCodeEx));

        /// <summary>
        /// 清除文本框错误提示路由事件
        /// </summary>
        public static readonly RoutedEvent ClearErrorEvent = EventManager.RegisterRoutedEvent("ClearError",
            RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(PinCodeEx));

        /// <summary>
        /// 用户自己的PC代码错误信息提示
        /// </summary>
        public static readonly RoutedEvent SelfCodeErrorEvent = EventManager.RegisterRoutedEvent("SelfCodeError",
            RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(PinCodeEx));

        #endregion PinCodeEx路由事件

        #region PinCodeEx属性Setter/Getter

        /// <summary>
        /// 绑定输入值属性,设置text字段的值
        /// </summary>
        public string TextStr
        {
            // Holds the code without spaces, as last written by pinCodeTb_TextChanged. Writing it
            // here does not itself change the text box.
            get { return (string)GetValue(TextStrProperty); }
            set { SetValue(TextStrProperty, value); }
        }

        /// <summary>
        /// 是否启用连接按钮属性
        /// </summary>
        public bool Connectable
        {
            // Rewritten on each text change. It gates Enter and decides whether ClearError is
            // raised on the next edit.
            get { return (bool)GetValue(ConnectableProperty); }
            set { SetValue(ConnectableProperty, value); }
        }

        /// <summary>
        /// 是否清除所有text的内容
        /// </summary>
        public bool NeedClearText
        {
            get { return (bool)GetValue(NeedClearTextProperty); }
            set { SetValue(NeedClearTextProperty, value); }
        }

        /// <summary>
        /// 当需要清除text的内容为true的时候，设置text内容为空
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnNeedClearTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback runs only when the value changes, so setting true twice without a false
            // in between clears only once. Setting false clears nothing.
            var control = d as PinCodeEx;
            if ((bool)e.NewValue)
            {
                control.ClearAllText();
            }
        }

        /// <summary>
        /// 清除text文本为空
        /// </summary>
        public void ClearAllText()
        {
            // Only TextStr is emptied; the text box itself is not touched here.
            TextStr = string.Empty;
        }

        /// <summary>
        /// 文本框的边框颜色
        /// </summary>
        public Brush BorderColor
        {
            get { return (Brush)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }
        #endregion PinCodeEx属性Setter/Getter

        /// <summary>
        /// PinCodeEx自定义路由事件“GetConnectEvent”处理
        /// </summary>
        public event RoutedEventHandler GetConnect
        {
            // With Direct routing, only handlers attached on this PinCodeEx receive the event; it
            // does not bubble to parents.
            add { AddHandler(GetConnectEvent, value); }
            remove { RemoveHandler(GetConnectEvent, value); }
        }

        /// <summary>
        /// PinCodeEx自定义路由事件“ClearErrorEvent”处理
        /// </summary>
        public event RoutedEventHandler ClearError
        {
            add { AddHandler(ClearErrorEvent, value); }
            remove { RemoveHandler(ClearErrorEvent, value); }
        }

        /// <summary>
        /// PinCodeEx自定义路由事件“SelfCodeErrorEvent”处理
        /// </summary>
        public event RoutedEventHandler SelfCodeError
        {
            add { AddHandler(SelfCodeErrorEvent, value); }
            remove { RemoveHandler(SelfCodeErrorEvent, value); }
        }

        public PinCodeEx()
        {
            InitializeComponent();
            pinCodeTb.Focus();
        }

        /// <summary>
        /// 设置param当前焦点
        /// </summary>
        public void SetFocus()
        {
            pinCodeTb.Focus();
        }

        /// <summary>
        /// pinCodeTb文本内容变化时，进行代码验证
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pinCodeTb_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Connectable still holds the verdict for the previous text, so ClearError goes out
            // when the code was valid before this edit.
            if (this.Connectable)
            {
                var clearErrorArgs = new RoutedEventArgs(ClearErrorEvent);
                this.RaiseEvent(clearErrorArgs);
            }

            // Spaces can still arrive by paste, since PreviewTextInput and PreviewKeyDown filter
            // typing only, so the checks below use the text without them.
            string code = this.pinCodeTb.Text.Replace(" ", "");
            //大于等于6位可以进行连接
            if (code.Length >= 6)
            {
                // This is an exact, case-sensitive string match. For example, "AB1234" against a
                // stored "ab1234" counts as different and stays connectable.
                if (AppSettings.PinCode == code)
                {
                    // A red border and SelfCodeError mark the match, and connecting is refused.
                    BorderColor = new SolidColorBrush(Color.FromRgb(255, 95, 86));
                    var selfCodeErrorArgs = new RoutedEventArgs(SelfCodeErrorEvent);
                    this.RaiseEvent(selfCodeErrorArgs);
                    this.Connectable = false;
                }
                else
                {
                    BorderColor = new SolidColorBrush(Color.FromRgb(31, 130, 247));
                    this.Connectable = true;
                }
            }
            else
            {
                // Example: "ab 12 3" strips to "ab123", which is five characters, so it lands
                // here. "abc 123" strips to six characters and goes to the comparison above.
                BorderColor = new SolidColorBrush(Color.FromRgb(31, 130, 247));
                this.Connectable = false;
            }

            // TextStr is written last, after Connectable, so anything reacting to a TextStr change
            // already sees the new Connectable value.
            this.TextStr = code;
        }

        /// <summary>
        /// pinCodeTb控件处理预览文本的输入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pinCodeTb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            //仅限制输入数字与字母
            bool available = new Regex("^[A-Za-z0-9]+$").IsMatch(e.Text);

            // Marking the input handled drops it. Any composition with a character outside ASCII
            // letters and digits, such as punctuation or a full-width digit, never reaches the
            // box.
            e.Handled = !available;
        }

        private void pinCodeTb_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Focus resets the border to blue, even after the red self-code mark. The red returns
            // only on the next edit that matches the stored code.
            BorderColor = new SolidColorBrush(Color.FromRgb(31, 130, 247));
        }

        private void pinCodeTb_LostFocus(object sender, RoutedEventArgs e)
        {
            // Losing focus returns the border to the same grey as the BorderColor default.
            BorderColor = new SolidColorBrush(Color.FromRgb(214, 214, 214));
        }

        /// <summary>
        /// 文本框key预览按键处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pinCodeTb_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //输入空格不能输入空格
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }

            // 当按了enter键并且连接PinCode按钮可见的时候，执行Button_Click方法
            if (e.Key == Key.Return && this.Connectable)
            {
                // Enter does the same as the connect button, but only while Connectable is true.
                // The key is not marked handled.
                this.Button_Click(null, null);
            }
        }

        /// <summary>
        /// 触发Button GetConnect的Click事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var getConnectArgs = new RoutedEventArgs(GetConnectEvent);
            // Raised whatever Connectable holds. The Enter path checks it first, but a click on
            // the button does not check it here.
            this.RaiseEvent(getConnectArgs);
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click anywhere on the surrounding border moves focus into the box, which also
            // turns the border blue through GotKeyboardFocus.
            pinCodeTb.Focus();
        }
    }
}
