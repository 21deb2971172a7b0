using System.Windows.Input;

namespace MasterLink.Helpers;

/// <summary>
/// Runs its function once at a time: a call made while one is running, or within the given
/// milliseconds after it ended, is ignored, so a double tap does not run it twice.
/// </summary>
public class SingleExecutionCommand : ICommand
{
    private readonly Func<Task> _function;
    private readonly int _delayMilliseconds;
    private bool _isExecuting;

    private SingleExecutionCommand(Func<Task> function, int delayMilliseconds)
    {
        _function = function;
        _delayMilliseconds = delayMilliseconds;
    }

    public event EventHandler CanExecuteChanged;

    public static SingleExecutionCommand FromFunc(Func<Task> function, int delayMilliseconds) => new(function, delayMilliseconds);

    public bool CanExecute(object parameter) => !_isExecuting;

    public async void Execute(object parameter)
    {
        if (_isExecuting)
        {
            return;
        }

        _isExecuting = true;
        try
        {
            await _function();
            await Task.Delay(_delayMilliseconds);
        }
        finally
        {
            _isExecuting = false;
        }
    }
}
