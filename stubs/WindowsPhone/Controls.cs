// Stand-in for the Windows Phone platform: Silverlight's controls, shapes, input and media types.
// Plain holders of values; no drawing, no layout.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement { }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class UserControl : Control
    {
        public UIElement Content { get; set; }
    }

    public class Button : ButtonBase { }

    public class ScrollViewer : ContentControl { }

    public class Panel : FrameworkElement
    {
        /// <summary>
        /// A plain list: an element can be added to two panels and gets no parent, whereas
        /// Silverlight throws when an element that already has a parent is added.
        /// </summary>
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class StackPanel : Panel { }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = new DependencyProperty(typeof(int));

        public bool ShowGridLines { get; set; }
    }

    public class Border : FrameworkElement
    {
        public UIElement Child { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public Brush Background { get; set; }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = string.Empty;
        public Brush Foreground { get; set; }
        public double FontSize { get; set; }
    }

    public class TextBox : Control
    {
        public string Text { get; set; } = string.Empty;
        public Input.InputScope InputScope { get; set; }
    }

    public class Image : FrameworkElement { }

    public class Slider : RangeBase { }

    public class ProgressBar : RangeBase { }

    public class ListBox : Control
    {
        IEnumerable itemsSource;

        public ListBox() { Items = new ItemCollection(this); }

        public ItemCollection Items { get; }

        public IEnumerable ItemsSource
        {
            get => itemsSource;
            set
            {
                // Items are copied once; unlike Silverlight, later changes to an observable source
                // are not followed, and Items stays writable while ItemsSource is set.
                itemsSource = value;
                Items.Clear();
                foreach (var item in value)
                    Items.Add(item);
            }
        }

        /// <summary>
        /// Setting this raises no SelectionChanged here, unlike Silverlight's ListBox.
        /// </summary>
        public object SelectedItem { get; set; }

        public int SelectedIndex => Items.IndexOf(SelectedItem);
    }

    public class ItemCollection : Collection<object>
    {
        readonly ListBox owner;

        internal ItemCollection(ListBox owner) { this.owner = owner; }

        // Removing the selected item clears the selection, as on the phone.
        protected override void RemoveItem(int index)
        {
            if (Equals(this[index], owner.SelectedItem))
                owner.SelectedItem = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            owner.SelectedItem = null;
            base.ClearItems();
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        internal virtual void OnClick() => Click?.Invoke(this, new RoutedEventArgs());
    }

    public class ToggleButton : ButtonBase
    {
        public bool? IsChecked { get; set; } = false;

        internal override void OnClick()
        {
            IsChecked = IsChecked != true;
            base.OnClick();
        }
    }

    public class RangeBase : Control
    {
        double value;

        public double Minimum { get; set; }
        /// <summary>
        /// Changing Minimum or Maximum leaves Value as it is; Silverlight coerces Value into the
        /// new range.
        /// </summary>
        public double Maximum { get; set; } = 1;

        public double Value
        {
            get => value;
            set
            {
                double old = this.value;
                this.value = Math.Max(Minimum, Math.Min(Maximum, value));
                if (old != this.value)
                    ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<double>(old, this.value));
            }
        }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement { }
}

namespace System.Windows.Input
{
    public class MouseButtonEventArgs : RoutedEventArgs { }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public enum InputScopeNameValue { TimeMinorSec }

    public class InputScopeName
    {
        public InputScopeNameValue NameValue { get; set; }
    }

    public class InputScope
    {
        public List<InputScopeName> Names { get; } = new List<InputScopeName>();
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A, R, G, B;

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
    }

    public static class Colors
    {
        public static Color Black => Color.FromArgb(255, 0, 0, 0);
        public static Color DarkGray => Color.FromArgb(255, 169, 169, 169);
        public static Color LightGray => Color.FromArgb(255, 211, 211, 211);
        public static Color Yellow => Color.FromArgb(255, 255, 255, 0);
    }

    public class Brush { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }

        public Color Color { get; }
    }
}

namespace System.Windows.Ink
{
    // Imported by the pages; nothing of it is used.
    public class Stroke { }
}
