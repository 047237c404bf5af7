// Stand-in for the framework's object mapper (AutoObjectMapper): copies same-named properties between objects.
namespace Torritix.DordeTor.Client.AutoObjectMapper
{
    public static class ObjectMapper
    {
        /// <summary>
        /// Copies every readable property of the source to the target's public settable property of the same name
        /// when the value fits its type.
        /// </summary>
        public static void CopyTo<TSource, TTarget>(this TSource source, TTarget target)
        {
            foreach (var sourceProperty in typeof(TSource).GetProperties().Where(property => property.CanRead))
            {
                var targetProperty = typeof(TTarget).GetProperty(sourceProperty.Name);
                if (targetProperty?.GetSetMethod() != null && targetProperty.PropertyType.IsAssignableFrom(sourceProperty.PropertyType))
                {
                    targetProperty.SetValue(target, sourceProperty.GetValue(source));
                }
            }
        }
    }
}
