// Stand-in for the AutoMapper.Extensions.EnumMapping package: enum-to-enum maps with explicit values, the rest by value.
namespace AutoMapper.Extensions.EnumMapping;

public interface IEnumMappingExpression<TSource, TDestination>
    where TSource : struct, Enum
    where TDestination : struct, Enum
{
    /// <summary>
    /// This stub's options offer only MapValue. The library also offers MapByName and MapByValue,
    /// and maps by value by default.
    /// </summary>
    IEnumMappingExpression<TSource, TDestination> MapValue(TSource source, TDestination destination);
}

public static class EnumMappingExtensions
{
    public static IMappingExpression<TSource, TDestination> ConvertUsingEnumMapping<TSource, TDestination>(
        this IMappingExpression<TSource, TDestination> mappingExpression,
        Action<IEnumMappingExpression<TSource, TDestination>>? options = null)
        where TSource : struct, Enum
        where TDestination : struct, Enum
    {
        var mapping = new EnumMappingExpression<TSource, TDestination>();
        options?.Invoke(mapping);
        mappingExpression.ConvertUsing((source, _) => mapping.Map(source));
        return mappingExpression;
    }

    private sealed class EnumMappingExpression<TSource, TDestination> : IEnumMappingExpression<TSource, TDestination>
        where TSource : struct, Enum
        where TDestination : struct, Enum
    {
        private readonly Dictionary<TSource, TDestination> _values = new();

        public IEnumMappingExpression<TSource, TDestination> MapValue(TSource source, TDestination destination)
        {
            _values[source] = destination;
            return this;
        }

        public TDestination Map(TSource source)
        {
            if (_values.TryGetValue(source, out var destination))
                return destination;

            var value = Enum.ToObject(typeof(TDestination), Convert.ToInt64(source));
            if (!Enum.IsDefined(typeof(TDestination), value))
                throw new AutoMapperMappingException($"Value {source} of {typeof(TSource).Name} has no mapping to {typeof(TDestination).Name}.");
            return (TDestination)value;
        }
    }
}
