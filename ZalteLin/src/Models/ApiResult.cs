/*
 * Pairs an HTTP response with its body deserialized as T.
 */
using System.Net.Http;

namespace ZalteLin.Models
{
    public class ApiResult<T>
    {
        public HttpResponseMessage HttpResponseMessage { get; set; }

        public T Result { get; set; }
    }
}
