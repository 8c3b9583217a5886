/*
 * Builds LINQ expression trees at run time from member names given as strings, so a query can be
 * shaped by data. SelectMembers projects each row into a fresh instance that holds only the named
 * members. Filter turns a dictionary of property names and texts into one equality predicate. It
 * relies on GetConstantExpression to parse each text into the property's type.
 */
using System.Linq.Expressions;
using System.Reflection;


namespace AeosDatabase.Extensions;

static class QueryableExtensions
{
    /// <summary>
    /// For names A and B this builds e =&gt; new T { A = e.A, B = e.B }. T needs a public
    /// parameterless constructor and each name a writable member, or building the expression
    /// throws. Members not named keep their defaults, and an empty list yields new T() for each
    /// row.
    /// </summary>
    public static IQueryable<T> SelectMembers<T>(this IQueryable<T> source, params string[] memberNames)
    {
        var parameter = Expression.Parameter(typeof(T), "e");


        var memberAssignments = memberNames
            .Select(name => Expression.PropertyOrField(parameter, name))
            .Select(member => Expression.Bind(member.Member, member));

        var memberInit = Expression.MemberInit(
            Expression.New(typeof(T)), memberAssignments);

        var lambda = Expression.Lambda<Func<T, T>>(memberInit, parameter);

        return source.Select(lambda);
    }
    
    /// <summary>
    /// For {"NetworkId":"3","LastName":"Smith"} the predicate is x =&gt; x.NetworkId == 3
    /// &amp;&amp; x.LastName == "Smith". Each key must match a public property name exactly,
    /// including case.
    /// </summary>
    public static IQueryable<T> Filter<T>(this IQueryable<T> source, Dictionary<string, string> filters)
    {
        if (filters == null || filters.Count == 0)
        {
            throw new ArgumentException("Filters dictionary cannot be null or empty.", nameof(filters));
        }

        var parameter = Expression.Parameter(typeof(T), "x");
        Expression combinedExpression = null;

        foreach (var filter in filters)
        {
            var propertyInfo = typeof(T).GetProperty(filter.Key);
            if (propertyInfo == null)
            {
                throw new ArgumentException($"Property '{filter.Key}' not found on type '{typeof(T).Name}'.");
            }

            var propertyAccess = Expression.Property(parameter, propertyInfo);
            var constant = GetConstantExpression(propertyInfo.PropertyType, filter.Value);

            var equalsExpression = Expression.Equal(propertyAccess, constant);

            combinedExpression = combinedExpression == null
                ? equalsExpression
                : Expression.AndAlso(combinedExpression, equalsExpression);
        }

        var lambda = Expression.Lambda<Func<T, bool>>(combinedExpression, parameter);
        return source.Where(lambda);
    }

    private static Expression GetConstantExpression(Type propertyType, string value)
    {
        var underlyingType = Nullable.GetUnderlyingType(propertyType);
        if (underlyingType != null)
        {
            // For int? and "5" this gives Convert(5, int?), so Expression.Equal sees matching
            // types. An empty string still fails to parse, so no filter can test for null.
            return Expression.Convert(GetConstantExpression(underlyingType, value), propertyType);
        }
        if (propertyType == typeof(string))
        {
            return Expression.Constant(value);
        }
        if (propertyType == typeof(int))
        {
            if (int.TryParse(value, out int intValue))
            {
                return Expression.Constant(intValue);
            }
            throw new ArgumentException($"Cannot convert '{value}' to int.");
        }
        if (propertyType == typeof(long))
        {
            if (long.TryParse(value, out long longValue))
            {
                return Expression.Constant(longValue);
            }
            throw new ArgumentException($"Cannot convert '{value}' to long.");
        }
        if (propertyType == typeof(bool))
        {
            if (bool.TryParse(value, out bool boolValue))
            {
                return Expression.Constant(boolValue);
            }
            throw new ArgumentException($"Cannot convert '{value}' to bool.");
        }

        // Types such as DateTime or decimal end up here.
        throw new NotSupportedException($"Property type '{propertyType.Name}' is not supported.");
    }
}
