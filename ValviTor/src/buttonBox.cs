using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ValviTor
{
    /// <summary>
    /// A toggle button beside a number box: checked, the number is in force; unchecked, it is not.
    /// </summary>
    public class buttonBox : UserControl
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(buttonBox),
            new PropertyMetadata(false, (d, e) => ((buttonBox)d).ShowState()));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int), typeof(buttonBox),
            new PropertyMetadata(0, (d, e) => ((buttonBox)d).ShowState(), (d, v) => Math.Max(0, (int)v)));

        /// <summary>
        /// Raised when the button is pressed, before the state changes.
        /// </summary>
        public class ButtonPressedArgs : EventArgs
        {
            /// <summary>
            /// Set to keep the state as it is.
            /// </summary>
            public bool Cancel;

            /// <summary>
            /// Set when a handler showed a message box, which took the focus from the button.
            /// </summary>
            public bool MessageBoxShown;
        }

        public event EventHandler<ButtonPressedArgs> ButtonPressed;

        /// <summary>
        /// Raised when the state or the number changes.
        /// </summary>
        public event EventHandler InputValueChanged;

        private ToggleButton m_button;
        private NumberTextBox m_box;

        public buttonBox()
        {
            m_button = new ToggleButton();
            m_button.Width = 60;
            m_button.Click += m_button_Click;
            m_box = new NumberTextBox();
            m_box.Width = 60;
            m_box.TextChanged += m_box_TextChanged;

            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;
            panel.Children.Add(m_button);
            panel.Children.Add(m_box);
            Content = panel;
            ShowState();
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private void ShowState()
        {
            m_button.IsChecked = IsChecked;
            m_button.Content = IsChecked ? "Limit" : "No limit";
            m_box.IsEnabled = IsChecked;
            if (m_box.Text != Value.ToString())
                m_box.Text = Value.ToString();
        }

        private void m_button_Click(object sender, RoutedEventArgs e)
        {
            ButtonPressedArgs args = new ButtonPressedArgs();
            if (ButtonPressed != null)
                ButtonPressed(this, args);

            if (args.MessageBoxShown)
                m_button.Focus();

            if (args.Cancel)
            {
                ShowState();
                return;
            }

            SetCurrentValue(IsCheckedProperty, !IsChecked);
            if (InputValueChanged != null)
                InputValueChanged(this, EventArgs.Empty);
        }

        private void m_box_TextChanged(object sender, TextChangedEventArgs e)
        {
            int value;
            if (!Int32.TryParse(m_box.Text, out value) || value == Value)
                return;

            SetCurrentValue(ValueProperty, value);
            if (InputValueChanged != null)
                InputValueChanged(this, EventArgs.Empty);
        }
    }
}
