using Microsoft.Extensions.DependencyInjection;
using System;

namespace Rentenia.Models.Data
{
    public class RenteniaHttpClientFactory
    {
        private readonly IServiceProvider _serviceProvider;

        public RenteniaHttpClientFactory(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public IRenteniaHttpClient Create()
        {
            // GetRequiredService throws if IRenteniaHttpClient is unregistered; the lifetime set at
            // registration decides whether callers share one instance.
            return _serviceProvider.GetRequiredService<IRenteniaHttpClient>();
        }
    }
}
