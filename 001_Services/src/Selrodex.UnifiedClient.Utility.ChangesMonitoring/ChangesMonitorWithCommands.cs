/*
 * Turns two sources of change into one Changed event: what the ChangesMonitor finds in the root's
 * object graph is passed on as it is, and each CanExecuteChanged of a command on the root's own
 * public properties becomes a new event args. The commands are collected once, at construction,
 * and the same instances are unsubscribed in Dispose. The two suppression pairs act separately:
 * one goes to the monitor, and the other drives a counter that gates the command events.
 */
using System.Reflection;
using System.Windows.Input;
using EverCodo.ChangesMonitoring;

namespace Selrodex.UnifiedClient.Utility.ChangesMonitoring;

/// <summary>
/// Watches an object graph for property and collection changes, and the commands of the root object for
/// changes of whether they can execute; both are reported through <see cref="Changed"/>.
/// </summary>
public sealed class ChangesMonitorWithCommands : IDisposable
{
    private readonly object root;
    private readonly ChangesMonitor? monitor;
    private readonly List<ICommand> commands = new();
    private int commandSuppressionCount;

    public ChangesMonitorWithCommands(object root)
    {
        this.root = root ?? throw new ArgumentNullException(nameof(root));

        // Create can return null; then only commands are reported, and the notification
        // suppression calls do nothing.
        monitor = ChangesMonitor.Create(root);
        if (monitor != null)
        {
            monitor.Changed += OnMonitorChanged;
        }

        foreach (var property in root.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            // Only non-indexed properties whose value is a command at this moment count; a command
            // assigned later, or one on a nested object, is not watched.
            if (typeof(ICommand).IsAssignableFrom(property.PropertyType) &&
                property.GetIndexParameters().Length == 0 &&
                property.GetValue(root) is ICommand command)
            {
                command.CanExecuteChanged += OnCommandCanExecuteChanged;
                commands.Add(command);
            }
        }
    }

    public event EventHandler<MonitoredObjectChangedEventArgs>? Changed;

    public void SuppressNotifications() => monitor?.SuppressNotification();

    public void ResumeNotifications() => monitor?.ResumeNotification();

    public void SuppressCommandNotifications() => commandSuppressionCount++;

    /// <summary>
    /// Calls nest as a counter: two suppressions need two resumes, and an extra resume stays at
    /// zero instead of going negative.
    /// </summary>
    public void ResumeCommandNotifications() => commandSuppressionCount = Math.Max(0, commandSuppressionCount - 1);

    public void Dispose()
    {
        if (monitor != null)
        {
            monitor.Changed -= OnMonitorChanged;
            monitor.Dispose();
        }

        foreach (var command in commands)
        {
            command.CanExecuteChanged -= OnCommandCanExecuteChanged;
        }

        commands.Clear();
    }

    private void OnMonitorChanged(object? sender, MonitoredObjectChangedEventArgs e) => Changed?.Invoke(this, e);

    private void OnCommandCanExecuteChanged(object? sender, EventArgs e)
    {
        if (commandSuppressionCount == 0)
        {
            Changed?.Invoke(this, new MonitoredObjectChangedEventArgs(monitor!, sender ?? root, e));
        }
    }
}
