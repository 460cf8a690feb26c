using NanoCredentials;
using Xunit;

namespace TalviTo.Tests
{
    public class NanoCredentialsTests
    {
        // The key resource is a deployment secret kept out of the repository.
        [Fact]
        public void WithoutKeyNoPasswordIsGenerated()
        {
            CredentialProvider.Error = null;
            Assert.Null(CredentialProvider.GenerateSystemPassword("INSTRUMENT-1"));
            Assert.False(string.IsNullOrEmpty(CredentialProvider.Error));
        }
    }
}
