/*
 * Lets code resolve a type straight from a provider. GetServiceOrCreateInstance returns a
 * registered service or builds one, and CreateInstance always builds a new one.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Rentenia.Utility.DependencyInjection
{
    /// <summary>
    /// The ActivatorUtilities forms as extension methods of the provider.
    /// </summary>
    public static class ServiceProviderExtensions
    {
        public static T GetServiceOrCreateInstance<T>(this IServiceProvider serviceProvider) =>
            ActivatorUtilities.GetServiceOrCreateInstance<T>(serviceProvider);

        /// <summary>
        /// ActivatorUtilities matches the given parameters to constructor arguments by type and
        /// takes the rest from the provider.
        /// </summary>
        public static T CreateInstance<T>(this IServiceProvider serviceProvider, params object[] parameters) =>
            ActivatorUtilities.CreateInstance<T>(serviceProvider, parameters);
    }
}
