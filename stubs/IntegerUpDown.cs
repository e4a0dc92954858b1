// Stand-in for Xceed's IntegerUpDown (WPF toolkit), which no package served here provides: a box
// that shows and edits a whole number, with up and down buttons, and raises ValueChanged. Text that
// is not a whole number leaves the value as it was.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A whole number, or none, that the user types or steps by one.
    /// </summary>
    public class IntegerUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int?), typeof(IntegerUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(IntegerUpDown));

        private TextBox m_text;

        public IntegerUpDown()
        {
            m_text = new TextBox();
            m_text.TextChanged += (s, e) =>
            {
                int value;
                if (Int32.TryParse(m_text.Text, out value)) Value = value;
            };

            DockPanel panel = new DockPanel();
            StackPanel buttons = new StackPanel();
            buttons.Children.Add(StepButton("\u25B2", 1));
            buttons.Children.Add(StepButton("\u25BC", -1));
            DockPanel.SetDock(buttons, Dock.Right);
            panel.Children.Add(buttons);
            panel.Children.Add(m_text);
            Content = panel;
        }

        public int? Value
        {
            get { return (int?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private Button StepButton(string text, int step)
        {
            Button button = new Button();
            button.Content = text;
            button.FontSize = 6;
            button.Click += (s, e) => Value = (Value ?? 0) + step;
            return button;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IntegerUpDown box = (IntegerUpDown)d;
            string text = e.NewValue == null ? "" : e.NewValue.ToString();
            if (box.m_text.Text != text) box.m_text.Text = text;
            box.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }
    }
}
