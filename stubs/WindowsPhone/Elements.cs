// Stand-in for the Windows Phone platform: Silverlight's element base types in System.Windows.
// Plain holders of values; no drawing, no layout.
using System.Collections.Generic;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }

    public struct Thickness
    {
        public double Left, Top, Right, Bottom;

        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }

        public override string ToString() => FormattableString.Invariant($"{Left},{Top},{Right},{Bottom}");
    }

    public class DependencyProperty
    {
        internal DependencyProperty(Type propertyType) { PropertyType = propertyType; }

        internal Type PropertyType { get; }
    }

    public class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public void SetValue(DependencyProperty dp, object value) => values[dp] = value;

        /// <summary>
        /// An unset property gives null here; Silverlight returns the property's default value,
        /// such as 0 for Grid.Row.
        /// </summary>
        public object GetValue(DependencyProperty dp) => values.TryGetValue(dp, out var value) ? value : null;
    }

    public class RoutedEventArgs : EventArgs { }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue) { OldValue = oldValue; NewValue = newValue; }

        public T OldValue { get; }
        public T NewValue { get; }
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;

        public event Input.MouseButtonEventHandler MouseLeftButtonDown;

        /// <summary>
        /// Only this element's handlers run; in Silverlight the event bubbles up to the element's
        /// parents.
        /// </summary>
        internal void RaiseMouseLeftButtonDown() => MouseLeftButtonDown?.Invoke(this, new Input.MouseButtonEventArgs());
    }

    public class FrameworkElement : UIElement
    {
        public string Name { get; set; }
        public Thickness Margin { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
        public Dictionary<object, object> Resources { get; } = new Dictionary<object, object>();

        // The names that LoadComponent met in this element's XAML.
        internal Dictionary<string, object> NameScope;

        public object FindName(string name) => NameScope != null && NameScope.TryGetValue(name, out var found) ? found : null;
    }
}
