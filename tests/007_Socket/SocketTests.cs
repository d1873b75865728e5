using System;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders;
using Xunit;

namespace Tests.P007
{
    public class SocketTests
    {
        [Fact]
        public void PluginStartStopsAtHiddenConstants()
        {
            var error = Assert.ThrowsAny<Exception>(() => ExampleHost.Program.BuildPlugin(typeof(Plugins.Socket.PluginRegistrator), new ServiceRegistry()));
            Assert.IsType<TypeInitializationException>(error);
            Assert.IsType<NotSupportedException>(error.InnerException);
        }
    }
}
