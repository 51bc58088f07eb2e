/*
 * Exercises BrivoLin.SimpleServices. ServiceProvider is a string-keyed registry of IService
 * objects. TemporaryServices registers services on construction and removes them on Dispose.
 * RelayService wraps an execute delegate and an optional condition delegate.
 */
using System;
using BrivoLin.SimpleServices;
using Xunit;

namespace Plugins.Tests.BrivoLin
{
    public class SimpleServicesTests
    {
        private static IService Doubler()
        {
            return new RelayService<int, int, int>(i => i * 2);
        }

        [Fact]
        public void ServiceProvider_FindsRegisteredServiceUntilRemoved()
        {
            var provider = new ServiceProvider();
            IService service = Doubler();
            provider.Add("double", service);

            Assert.Same(service, provider.GetService("double"));
            // Execute(4) runs i * 2, giving 8.
            Assert.Equal(8, provider.GetService("double").Execute(4));
            // An unknown id yields null rather than an exception.
            Assert.Null(provider.GetService("unknown"));

            provider.Remove("double");
            Assert.False(provider.Contains("double"));
            Assert.Null(provider.GetService("double"));
        }

        [Fact]
        public void ServiceProvider_RejectsDuplicateAndEmptyIds()
        {
            var provider = new ServiceProvider();
            provider.Add("a", Doubler());

            // A duplicate id is refused through both Add overloads with InvalidOperationException,
            // while an empty or null id gives ArgumentException.
            Assert.Throws<InvalidOperationException>(() => provider.Add("a", Doubler()));
            Assert.Throws<InvalidOperationException>(() => provider.Add(new ServiceInfo("a", Doubler())));
            Assert.Throws<ArgumentException>(() => provider.Add("", Doubler()));
            Assert.Throws<ArgumentException>(() => provider.Add(new ServiceInfo(null, Doubler())));
        }

        [Fact]
        public void TemporaryServices_RemovesOnlyItsOwnServicesOnce()
        {
            var provider = new ServiceProvider();
            provider.Add("kept", Doubler());

            // The array overload registers every listed service at once, as the next assertion
            // checks.
            var scope = new TemporaryServices(provider, new[] { new ServiceInfo("t1", Doubler()), new ServiceInfo("t2", Doubler()) });
            Assert.True(provider.Contains("t1") && provider.Contains("t2"));
            scope.Dispose();
            Assert.False(provider.Contains("t1") || provider.Contains("t2"));
            Assert.True(provider.Contains("kept"));

            // The single-id overload works with using, so removal happens at the end of the block.
            using (new TemporaryServices(provider, "single", Doubler()))
            {
                Assert.True(provider.Contains("single"));
            }
            Assert.False(provider.Contains("single"));

            // A second Dispose must not remove a service registered again under the same id.
            provider.Add("t1", Doubler());
            scope.Dispose();
            Assert.True(provider.Contains("t1"));
        }

        [Fact]
        public void RelayService_AsksConditionWithTypedContext()
        {
            var service = new RelayService<string, int, int>(s => s.Length, limit => limit > 3);

            // The condition is limit > 3: 4 passes, 3 fails.
            Assert.True(service.CanExecute(4));
            Assert.False(service.CanExecute(3));
            Assert.Equal(5, service.Execute("hello"));
            // The context arrives as object; a string where an int is expected throws
            // InvalidCastException instead of returning false.
            Assert.Throws<InvalidCastException>(() => service.CanExecute("4"));
            // Without a condition, CanExecute is true for any context, even one of the wrong type.
            Assert.True(new RelayService<string, int, int>(s => s.Length).CanExecute("anything"));
            // A null execute delegate is rejected at construction.
            Assert.Throws<ArgumentException>(() => new RelayService<string, int, int>(null));
        }
    }
}
