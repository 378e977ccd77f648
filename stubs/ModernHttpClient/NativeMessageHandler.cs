// Stand-in for ModernHttpClient's NativeMessageHandler, which hands requests to the platform's
// native HTTP stack. No such package is served here, so requests go through .NET's own handler;
// AllowAutoRedirect, Proxy and UseProxy are HttpClientHandler's.
using System.Net.Http;

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler
    {
    }
}
