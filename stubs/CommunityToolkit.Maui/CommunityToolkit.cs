// Stand-in for the CommunityToolkit.Maui package: the members the app calls. The platform parts
// are plain stand-ins: a toast is written to the console, and the desktop save dialog saves into
// the Saved folder of the data folder (LocalApplicationData) and says where.
using System.Windows.Input;
using CommunityToolkit.Maui.Core;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>
        /// Returns the builder untouched in this stub, while the toolkit registers its handlers and
        /// services here.
        /// </summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration
    {
        Short,
        Long
    }

    public interface IToast
    {
        Task Show(CancellationToken token = default);
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    public class Toast : IToast
    {
        private string _text;

        /// <summary>
        /// This stub keeps only the message and ignores duration and textSize, which the toolkit
        /// applies to the toast it shows.
        /// </summary>
        public static IToast Make(string message, ToastDuration duration = ToastDuration.Short, double textSize = 14) =>
            new Toast { _text = message };

        public Task Show(CancellationToken token = default)
        {
            Console.WriteLine($"Toast: {_text}");
            return Task.CompletedTask;
        }
    }
}

namespace CommunityToolkit.Maui.Storage
{
    public record FileSaverResult(string FilePath, Exception Exception);

    public interface IFileSaver
    {
        Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default);
    }

    public class FileSaver : IFileSaver
    {
        public static IFileSaver Default { get; } = new FileSaver();

        public async Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Saved");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, fileName);
            await using (var file = File.Create(path))
            {
                await stream.CopyToAsync(file, cancellationToken);
            }

            Console.WriteLine($"Saved: {path}");
            return new FileSaverResult(path, null);
        }
    }
}

namespace CommunityToolkit.Maui.Behaviors
{
    /// <summary>
    /// Runs Command with CommandParameter when the view it is attached to is tapped; it takes the
    /// view's binding context, as the toolkit's behaviors do.
    /// </summary>
    public class TouchBehavior : Behavior<View>
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TouchBehavior));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TouchBehavior));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        protected override void OnAttachedTo(View view)
        {
            base.OnAttachedTo(view);
            BindingContext = view.BindingContext;
            view.BindingContextChanged += (_, _) => BindingContext = view.BindingContext;
            var tap = new TapGestureRecognizer();
            tap.Tapped += (_, _) => Command?.Execute(CommandParameter);
            view.GestureRecognizers.Add(tap);
        }
    }
}
