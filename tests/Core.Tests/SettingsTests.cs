/*
 * Checks that AppConfig takes the backend address and app secret from environment variables over
 * its constants, and that the memory token store treats an empty token as none. Every test in the
 * assembly runs one at a time, because these variables are process-wide.
 */
using ObveMex.Core;
using ObveMex.Core.Api;

// Settings tests change environment variables that the other tests read.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObveMex.Core.Tests;

public class SettingsTests
{
    [Fact]
    public void Environment_overrides_the_constants_and_trailing_slash_is_trimmed()
    {
        try
        {
            // Surrounding spaces and the trailing slash are both removed from the address.
            Environment.SetEnvironmentVariable("OBVEMEX_BASE_URL", " http://127.0.0.1:5077/ ");
            Environment.SetEnvironmentVariable("OBVEMEX_APP_SECRET", "s3cret");
            Assert.Equal("http://127.0.0.1:5077", AppConfig.BaseUrl);
            Assert.Equal("s3cret", AppConfig.AppSecret);

            // Blank or empty values fall back to the defaults, and new values are seen at once.
            Environment.SetEnvironmentVariable("OBVEMEX_BASE_URL", "   ");
            Environment.SetEnvironmentVariable("OBVEMEX_APP_SECRET", "");
            Assert.Equal(AppConfig.DefaultBaseUrl, AppConfig.BaseUrl);
            Assert.Equal(AppConfig.DefaultAppSecret, AppConfig.AppSecret);
        }
        finally
        {
            // Setting null removes the variables, so later tests see the defaults again.
            Environment.SetEnvironmentVariable("OBVEMEX_BASE_URL", null);
            Environment.SetEnvironmentVariable("OBVEMEX_APP_SECRET", null);
        }
    }

    [Fact]
    public void Memory_token_store_keeps_the_login_token_and_reads_empty_as_none()
    {
        ITokenStore store = new MemoryTokenStore();
        Assert.Null(store.Read());
        store.Write("token-1");
        Assert.Equal("token-1", store.Read());
        // Writing an empty token reads back as no token.
        store.Write("");
        Assert.Null(store.Read());
    }
}
