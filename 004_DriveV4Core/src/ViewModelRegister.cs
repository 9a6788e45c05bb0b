/*
 * Registers, as a singleton under its own type, every class in the entry assembly marked with
 * ViewModelAttribute; with no entry assembly nothing is registered.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;

namespace DriveV4.Core;

public static class ViewModelRegister
{
    public static void AddViewModels(this IServiceCollection services)
    {
        var list = Assembly.GetEntryAssembly()?.GetTypes()
            .Where(t => t.GetCustomAttribute<ViewModelAttribute>() != null)
            .ToList();

        if (list == null)
        {
            return;
        }

        foreach (var type in list)
        {
            if (type.GetCustomAttribute<ViewModelAttribute>() is { } servicePattern)
            {
                services.AddSingleton(type);
            }
        }
    }
}
