// Stand-in for the EverCodo.ChangesMonitoring package: raises Changed for PropertyChanged/CollectionChanged anywhere in a nested object graph.
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;

namespace EverCodo.ChangesMonitoring;

public class MonitoredObjectChangedEventArgs : EventArgs
{
    public MonitoredObjectChangedEventArgs(ChangesMonitor monitor, object changedObject, EventArgs changedEventArgs)
    {
        Monitor = monitor;
        ChangedObject = changedObject;
        ChangedEventArgs = changedEventArgs;
    }

    public ChangesMonitor Monitor { get; }
    public object ChangedObject { get; }
    public EventArgs ChangedEventArgs { get; }
}

public sealed class ChangesMonitor : IDisposable
{
    private readonly ChangesMonitor? _parent;
    private readonly Dictionary<string, ChangesMonitor> _propertyMonitors = new();
    private readonly List<ChangesMonitor> _itemMonitors = new();
    private int _suppressionCount;

    private ChangesMonitor(object root, ChangesMonitor? parent)
    {
        Root = root;
        _parent = parent;
        if (root is INotifyCollectionChanged collection)
        {
            collection.CollectionChanged += OnCollectionChanged;
            AttachItems();
        }
        else if (root is INotifyPropertyChanged notifying)
        {
            notifying.PropertyChanged += OnPropertyChanged;
            foreach (var property in MonitoredProperties(root.GetType()))
                AttachProperty(property);
        }
    }

    public static ChangesMonitor? Create(object root) =>
        root is INotifyCollectionChanged or INotifyPropertyChanged ? new ChangesMonitor(root, null) : null;

    public object Root { get; }

    public event EventHandler<MonitoredObjectChangedEventArgs>? Changed;

    public bool IsNotificationSuppressed => _suppressionCount > 0;

    public void SuppressNotification() => _suppressionCount++;

    public void ResumeNotification() => _suppressionCount--;

    public void Dispose()
    {
        if (Root is INotifyCollectionChanged collection)
            collection.CollectionChanged -= OnCollectionChanged;
        else if (Root is INotifyPropertyChanged notifying)
            notifying.PropertyChanged -= OnPropertyChanged;

        foreach (var monitor in _propertyMonitors.Values.Concat(_itemMonitors))
            monitor.Dispose();
        _propertyMonitors.Clear();
        _itemMonitors.Clear();
    }

    private static IEnumerable<PropertyInfo> MonitoredProperties(Type type) =>
        type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.GetIndexParameters().Length == 0
                        && !p.PropertyType.IsValueType && p.PropertyType != typeof(string));

    private bool IsInHierarchy(object value)
    {
        for (var monitor = this; monitor != null; monitor = monitor._parent)
        {
            if (ReferenceEquals(monitor.Root, value))
                return true;
        }

        return false;
    }

    private ChangesMonitor? CreateChild(object? value) =>
        value is INotifyCollectionChanged or INotifyPropertyChanged && !IsInHierarchy(value)
            ? new ChangesMonitor(value, this)
            : null;

    private void AttachProperty(PropertyInfo property)
    {
        object? value;
        try
        {
            value = property.GetValue(Root);
        }
        catch (TargetInvocationException)
        {
            return;
        }

        var child = CreateChild(value);
        if (child != null)
        {
            child.Changed += OnChildChanged;
            _propertyMonitors[property.Name] = child;
        }
    }

    private void DetachProperty(string name)
    {
        if (_propertyMonitors.Remove(name, out var child))
        {
            child.Changed -= OnChildChanged;
            child.Dispose();
        }
    }

    private void AttachItems()
    {
        foreach (var item in (IEnumerable)Root)
        {
            var child = CreateChild(item);
            if (child != null)
            {
                child.Changed += OnChildChanged;
                _itemMonitors.Add(child);
            }
        }
    }

    private void DetachItems()
    {
        foreach (var child in _itemMonitors)
        {
            child.Changed -= OnChildChanged;
            child.Dispose();
        }

        _itemMonitors.Clear();
    }

    private void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        var properties = MonitoredProperties(Root.GetType());
        if (!string.IsNullOrEmpty(e.PropertyName))
            properties = properties.Where(p => p.Name == e.PropertyName);

        foreach (var property in properties.ToList())
        {
            DetachProperty(property.Name);
            AttachProperty(property);
        }

        RaiseChanged(new MonitoredObjectChangedEventArgs(this, Root, e));
    }

    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        DetachItems();
        AttachItems();
        RaiseChanged(new MonitoredObjectChangedEventArgs(this, Root, e));
    }

    private void OnChildChanged(object? sender, MonitoredObjectChangedEventArgs e) => RaiseChanged(e);

    private void RaiseChanged(MonitoredObjectChangedEventArgs e)
    {
        if (!IsNotificationSuppressed)
            Changed?.Invoke(this, e);
    }
}
