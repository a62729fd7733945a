/*
 * Exposes one operation that HTML-encodes a message string.
 */
namespace ZalteLin.Interfaces
{
    public interface IPlatformTool
    {
        string HtmlEncoding(string message);
    }
}
