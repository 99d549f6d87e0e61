/*
 * Keeps per-property change callbacks on INotifyPropertyChanged objects and builds property
 * bindings on top of them. Each callback is wrapped in a PropertyChanged handler, and the handler
 * is stored with the property name and callback so the same pair can later find and unsubscribe
 * it. Bind reads property names from lambda expressions and copies values through reflection,
 * converting them to the target type. It relies on SetValue skipping equal values, so a two-way
 * pair settles after one round.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Selrodex.UnifiedClient.Utility.Extensions;

/// <summary>Per-property change callbacks and property bindings between <see cref="INotifyPropertyChanged"/> objects.</summary>
public static class INotifyPropertyChangedEx
{
    private sealed record Registration(string PropertyName, Delegate Callback, PropertyChangedEventHandler Handler);

    /// <summary>
    /// Keyed weakly by source, so a registered list does not keep its source alive; each list is
    /// locked on its own while it changes.
    /// </summary>
    private static readonly ConditionalWeakTable<INotifyPropertyChanged, List<Registration>> registrations = new();

    public static void RegisterPropertyChangedCallback(this INotifyPropertyChanged source, string propertyName, Action callback)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(callback);

        PropertyChangedEventHandler handler = (_, e) =>
        {
            // A null or empty name means every property may have changed, so the callback runs
            // then as well.
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == propertyName)
            {
                callback();
            }
        };

        var list = registrations.GetValue(source, _ => new List<Registration>());
        lock (list)
        {
            list.Add(new Registration(propertyName, callback, handler));
        }

        source.PropertyChanged += handler;
    }

    public static void RegisterPropertyChangedCallback<T, TProperty>(this T source, Expression<Func<T, TProperty>> property, Action callback)
        where T : INotifyPropertyChanged
    {
        RegisterPropertyChangedCallback(source, GetPropertyName(property), callback);
    }

    public static void RemovePropertyChangedCallback(this INotifyPropertyChanged source, string propertyName, Action callback)
    {
        if (source is null || callback is null || !registrations.TryGetValue(source, out var list))
        {
            return;
        }

        Registration? registration;
        lock (list)
        {
            // The callback must equal the registered delegate, so a separately written lambda with
            // the same body is not found; with duplicates, only the latest one is removed per
            // call.
            registration = list.FindLast(r => r.PropertyName == propertyName && r.Callback.Equals(callback));
            if (registration != null)
            {
                list.Remove(registration);
            }
        }

        if (registration != null)
        {
            source.PropertyChanged -= registration.Handler;
        }
    }

    public static void RemovePropertyChangedCallback<T, TProperty>(this T source, Expression<Func<T, TProperty>> property, Action callback)
        where T : INotifyPropertyChanged
    {
        RemovePropertyChangedCallback(source, GetPropertyName(property), callback);
    }

    /// <summary>
    /// Binds a property of <paramref name="target"/> to a property of <paramref name="source"/>: the source's value is
    /// copied once now and then on every change. With <see cref="BindingMode.TwoWay"/> the target's changes go back too,
    /// but only where <typeparamref name="TSource"/> offers a public setter: state that the source owns is never written.
    /// </summary>
    public static void Bind<TTargetProperty, TTarget, TSource, TSourceProperty>(this TTarget target,
                                                                            Expression<Func<TTarget, TTargetProperty>> targetProperty,
                                                                            TSource source,
                                                                            Expression<Func<TSource, TSourceProperty>> sourceProperty,
                                                                            BindingMode mode = BindingMode.TwoWay)
        where TTarget : INotifyPropertyChanged
        where TSource : INotifyPropertyChanged
    {
        ArgumentNullException.ThrowIfNull(target);
        ArgumentNullException.ThrowIfNull(source);

        var targetName = GetPropertyName(targetProperty);
        var sourceName = GetPropertyName(sourceProperty);
        var getTarget = targetProperty.Compile();
        var getSource = sourceProperty.Compile();

        void SourceToTarget() => SetValue(target, targetName, getSource(source));
        void TargetToSource() => SetValue(source, sourceName, getTarget(target));

        // The first copy happens before subscribing, so the target starts with the source's value.
        // Loop example: the source changes to 5, the target is set to 5 and raises its change, and
        // TargetToSource finds 5 already in the source and sets nothing.
        SourceToTarget();
        source.RegisterPropertyChangedCallback(sourceName, SourceToTarget);

        // The public setter is looked up on the declared TSource, not on the runtime type; without
        // one, the target's changes never go back.
        if (mode == BindingMode.TwoWay && typeof(TSource).GetProperty(sourceName)?.SetMethod is { IsPublic: true })
        {
            target.RegisterPropertyChangedCallback(targetName, TargetToSource);
        }
    }

    private static void SetValue(object obj, string propertyName, object? value)
    {
        var property = obj.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        var setter = property?.GetSetMethod(nonPublic: true);
        if (property is null || setter is null)
        {
            return;
        }

        var converted = ConvertValue(value, property.PropertyType);
        // Equal values are skipped, which stops two-way bindings from bouncing changes back and
        // forth.
        if (!Equals(property.GetValue(obj), converted))
        {
            setter.Invoke(obj, new[] { converted });
        }
    }

    private static object? ConvertValue(object? value, Type type)
    {
        if (value is null || type.IsInstanceOfType(value))
        {
            return value;
        }

        var underlying = Nullable.GetUnderlyingType(type) ?? type;
        if (underlying.IsEnum)
        {
            // Enum to enum goes by member name, so a source member named Open sets the target
            // member named Open; a number goes by value.
            return value is Enum ? Enum.Parse(underlying, value.ToString()!) : Enum.ToObject(underlying, value);
        }

        // Other values go through Convert.ChangeType, for example an int 5 becoming a double 5.0
        // for a double? property; types it cannot convert throw.
        return Convert.ChangeType(value, underlying);
    }

    private static string GetPropertyName(LambdaExpression property)
    {
        // A Convert node appears when the lambda's result is boxed or cast, as in x =>
        // (object)x.Count, and is stripped so the member underneath is found; for x => x.A.B the
        // name is B.
        var body = property.Body is UnaryExpression { NodeType: ExpressionType.Convert } convert ? convert.Operand : property.Body;

        return body is MemberExpression member
            ? member.Member.Name
            : throw new ArgumentException("The expression must select a property.", nameof(property));
    }
}
