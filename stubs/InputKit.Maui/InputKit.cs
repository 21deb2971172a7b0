// Stand-in for the InputKit.Maui package (Plugin.InputKit): an entry that checks its text against
// its validations and shows the first failing message, and a form that is validated while every
// entry in it passes. The platform handlers it registers on a device are not needed here.
using System.Text.RegularExpressions;
using InputKit.Shared.Validations;

namespace InputKit.Handlers
{
    public static class MauiHandlersCollectionExtensions
    {
        public static IMauiHandlersCollection AddInputKitHandlers(this IMauiHandlersCollection handlers) => handlers;
    }

    public static class FormHandler
    {
        /// <summary>
        /// This does nothing here, where the package removes the native borders of entries.
        /// </summary>
        public static void RemoveBorders()
        {
        }
    }
}

namespace InputKit.Shared.Validations
{
    public interface IValidation
    {
        string Message { get; }

        bool Validate(object value);
    }

    public class RequiredValidation : BindableObject, IValidation
    {
        public static readonly BindableProperty MessageProperty =
            BindableProperty.Create(nameof(Message), typeof(string), typeof(RequiredValidation));

        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        public bool Validate(object value) => !string.IsNullOrWhiteSpace(value?.ToString());
    }

    public class RegexValidation : BindableObject, IValidation
    {
        public static readonly BindableProperty MessageProperty =
            BindableProperty.Create(nameof(Message), typeof(string), typeof(RegexValidation));

        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        public string Pattern { get; set; }

        public bool Validate(object value) => Regex.IsMatch(value?.ToString() ?? string.Empty, Pattern);
    }
}

namespace InputKit.Shared.Controls
{
    public enum ValidationPosition
    {
        Before,
        After
    }

    public class AdvancedEntry : ContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string),
            typeof(AdvancedEntry), null, BindingMode.TwoWay, propertyChanged: OnTextChanged);

        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(AdvancedEntry));

        public static readonly BindableProperty MaxLengthProperty =
            BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(AdvancedEntry), int.MaxValue);

        public static readonly BindableProperty IconImageProperty =
            BindableProperty.Create(nameof(IconImage), typeof(ImageSource), typeof(AdvancedEntry));

        public static readonly BindableProperty ValidationColorProperty =
            BindableProperty.Create(nameof(ValidationColor), typeof(Color), typeof(AdvancedEntry), Colors.Red);

        public static readonly BindableProperty PlaceholderColorProperty =
            BindableProperty.Create(nameof(PlaceholderColor), typeof(Color), typeof(AdvancedEntry));

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(AdvancedEntry));

        public static readonly BindableProperty TitleColorProperty =
            BindableProperty.Create(nameof(TitleColor), typeof(Color), typeof(AdvancedEntry));

        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(AdvancedEntry));

        public static readonly BindableProperty TextFontSizeProperty =
            BindableProperty.Create(nameof(TextFontSize), typeof(double), typeof(AdvancedEntry), 14d);

        public static readonly BindableProperty ValidationPositionProperty = BindableProperty.Create(
            nameof(ValidationPosition), typeof(ValidationPosition), typeof(AdvancedEntry), ValidationPosition.After);

        private readonly Label _validationLabel = new() { IsVisible = false };

        public AdvancedEntry()
        {
            var icon = new Image { WidthRequest = 25, HeightRequest = 25 };
            icon.SetBinding(Image.SourceProperty, new Binding(nameof(IconImage), source: this));
            var entry = new Entry();
            entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            entry.SetBinding(Entry.PlaceholderProperty, new Binding(nameof(Placeholder), source: this));
            entry.SetBinding(Entry.MaxLengthProperty, new Binding(nameof(MaxLength), source: this));
            entry.SetBinding(Entry.TextColorProperty, new Binding(nameof(TextColor), source: this));
            entry.SetBinding(Entry.PlaceholderColorProperty, new Binding(nameof(PlaceholderColor), source: this));
            entry.SetBinding(Entry.FontSizeProperty, new Binding(nameof(TextFontSize), source: this));
            _validationLabel.SetBinding(Label.TextColorProperty, new Binding(nameof(ValidationColor), source: this));
            // The validation label always comes after the entry here, and ValidationPosition,
            // CornerRadius and TitleColor are stored without changing the layout, unlike the
            // package, where ValidationPosition puts the message before or after the entry.
            Content = new VerticalStackLayout
            {
                new HorizontalStackLayout { icon, entry },
                _validationLabel
            };
            var validations = new System.Collections.ObjectModel.ObservableCollection<IValidation>();
            validations.CollectionChanged += (_, _) => Validated?.Invoke(this, EventArgs.Empty);
            Validations = validations;
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        /// <summary>
        /// Raised when the text is checked again, so that a form can check itself.
        /// </summary>
        internal event EventHandler Validated;

        public IList<IValidation> Validations { get; }

        public bool IsValidated => Validations.All(v => v.Validate(Text));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public int MaxLength
        {
            get => (int)GetValue(MaxLengthProperty);
            set => SetValue(MaxLengthProperty, value);
        }

        public ImageSource IconImage
        {
            get => (ImageSource)GetValue(IconImageProperty);
            set => SetValue(IconImageProperty, value);
        }

        public Color ValidationColor
        {
            get => (Color)GetValue(ValidationColorProperty);
            set => SetValue(ValidationColorProperty, value);
        }

        public Color PlaceholderColor
        {
            get => (Color)GetValue(PlaceholderColorProperty);
            set => SetValue(PlaceholderColorProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public Color TitleColor
        {
            get => (Color)GetValue(TitleColorProperty);
            set => SetValue(TitleColorProperty, value);
        }

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        [System.ComponentModel.TypeConverter(typeof(FontSizeConverter))]
        public double TextFontSize
        {
            get => (double)GetValue(TextFontSizeProperty);
            set => SetValue(TextFontSizeProperty, value);
        }

        public ValidationPosition ValidationPosition
        {
            get => (ValidationPosition)GetValue(ValidationPositionProperty);
            set => SetValue(ValidationPositionProperty, value);
        }

        private static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var entry = (AdvancedEntry)bindable;
            var failed = entry.Validations.FirstOrDefault(v => !v.Validate(newValue));
            entry._validationLabel.Text = failed?.Message;
            entry._validationLabel.IsVisible = failed != null;
            entry.TextChanged?.Invoke(entry, new TextChangedEventArgs((string)oldValue, (string)newValue));
            entry.Validated?.Invoke(entry, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Its IsValidated goes out to its binding whenever an entry in it is checked again.
    /// </summary>
    public class FormView : StackLayout
    {
        public static readonly BindableProperty IsValidatedProperty = BindableProperty.Create(nameof(IsValidated),
            typeof(bool), typeof(FormView), true, BindingMode.OneWayToSource);

        public FormView()
        {
            DescendantAdded += (_, e) =>
            {
                if (e.Element is AdvancedEntry entry)
                {
                    entry.Validated += (_, _) => Validate();
                    Validate();
                }
            };
        }

        public bool IsValidated
        {
            get => (bool)GetValue(IsValidatedProperty);
            set => SetValue(IsValidatedProperty, value);
        }

        private void Validate() =>
            IsValidated = this.GetVisualTreeDescendants().OfType<AdvancedEntry>().All(e => e.IsValidated);
    }
}
