/*
 * Checks that the library's embedded-assembly loader serves Newtonsoft.Json from memory once the
 * library is touched, and that it returns null for names it does not embed.
 */
using System;
using System.Reflection;
using Costura;
using Xunit;

namespace CylaLio.Tests
{
    public class AssemblyLoaderTests
    {
        [Fact]
        public void NewtonsoftJsonIsLoadedFromTheEmbeddedCopy()
        {
            // Touching a type of the library runs its module initializer, which attaches the loader.
            new DeviceSearcher();

            Assembly json = Assembly.Load("Newtonsoft.Json, Version=13.0.0.0, Culture=neutral, PublicKeyToken=30ad4fe6b2a6aeed");

            // An assembly loaded from bytes, not from a file on disk, has an empty Location.
            Assert.Equal("", json.Location);
            Assert.NotNull(json.GetType("Newtonsoft.Json.Linq.JObject"));
        }

        [Fact]
        public void ANameThatIsNotEmbeddedResolvesToNull()
        {
            // A null result from the handler leaves the name unresolved.
            Assert.Null(AssemblyLoader.ResolveAssembly(null, new ResolveEventArgs("NotEmbedded, Version=1.0.0.0, Culture=neutral")));
        }
    }
}
