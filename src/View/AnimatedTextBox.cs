/*
 * A TextBox with an extra string Label dependency property. Label defaults to null and can be set
 * from XAML, styles or bindings.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelvaRa.View
{
    /// <summary>Анимированный текстбокс</summary>
    public class AnimatedTextBox : TextBox
    {
        /// <summary>Свойство метки</summary>
        public static readonly DependencyProperty LabelProperty;

        static AnimatedTextBox()
        {
            LabelProperty =
                DependencyProperty.Register(
                    nameof(Label),
                    typeof(string),
                    typeof(AnimatedTextBox),
                    new FrameworkPropertyMetadata(null));
            // This makes WPF look up the default style keyed to AnimatedTextBox instead of reusing
            // TextBox's style.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(AnimatedTextBox),
                new FrameworkPropertyMetadata(typeof(AnimatedTextBox)));
        }

        /// <summary>Метка</summary>
        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }
    }
}
