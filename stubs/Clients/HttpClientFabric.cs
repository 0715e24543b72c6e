// Stand-in for the maker's Clients.General.HttpClient package: registers the HttpClient fabric with its options.
using System;
using Autofac;

namespace Clients.General.HttpClient.Extensions
{
    public class HttpClientFabricOptions
    {
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(100);
    }

    public static class ContainerBuilderExtension
    {
        public static ContainerBuilder AddHttpClientFabric(ContainerBuilder builder, Action<HttpClientFabricOptions> configure)
        {
            var options = new HttpClientFabricOptions();
            configure(options);
            builder.RegisterInstance(options);
            builder.Register(_ => new System.Net.Http.HttpClient { Timeout = options.Timeout }).AsSelf();
            return builder;
        }
    }
}
