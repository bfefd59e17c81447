using System.Linq;
using System.Management;

namespace Vitals.Core.Collectors;

/// <summary>Small WMI helpers: a bounded query and a tolerant typed property read.</summary>
internal static class Wmi
{
    /// <summary>Runs a WQL query in the given scope; the timeout defaults to 20 seconds.</summary>
    public static List<ManagementBaseObject> Query(string scope, string wql, TimeSpan? timeout = null)
    {
        var options = new System.Management.EnumerationOptions
        {
            Timeout = timeout ?? TimeSpan.FromSeconds(20),
            ReturnImmediately = false
        };
        using var searcher = new ManagementObjectSearcher(new ManagementScope(scope), new ObjectQuery(wql), options);
        using var results = searcher.Get();
        // The results are materialised before the using disposes the collection on return.
        return results.Cast<ManagementBaseObject>().ToList();
    }

    /// <summary>The property converted to <typeparamref name="T"/>, or default when missing or not convertible.</summary>
    public static T? Get<T>(this ManagementBaseObject o, string prop)
    {
        try
        {
            object? value = o[prop];
            // A null property yields default, which is 0 for a non-nullable T such as double. A
            // missing property throws ManagementException, also mapped to default.
            if (value is null) return default;
            // ChangeType cannot target Nullable<T>, so for T = double? the value is converted to
            // double and then cast.
            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)Convert.ChangeType(value, target);
        }
        catch (ManagementException) { return default; }
        catch (InvalidCastException) { return default; }
        catch (FormatException) { return default; }
        catch (OverflowException) { return default; }
    }
}
