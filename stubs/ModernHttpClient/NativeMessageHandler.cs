// Stands in for ModernHttpClient's NativeMessageHandler: the platform's native HTTP stack,
// here the framework's own HttpClientHandler.
using System.Net.Http;

namespace ModernHttpClient
{
	public class NativeMessageHandler : HttpClientHandler
	{
	}
}
