/*
 * Read-only image record with full and thumbnail paths, fetched from api/SystemImage; its route
 * getter and ToPost both throw.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;
using System;

namespace ZalteLin.StandardLib.Models.API
{
    public class JS_SystemImage : IPostable
    {
        public int id { get; set; }
        public string path { get; set; }
        public string thumbnailPath { get; set; }

        /// <summary>
        /// Throws when read, so callers use the static GetApiRefrence instead.
        /// </summary>
        public string PostApiRefrence => throw new NotSupportedException("You can not post a JS_SystemImage");
        public static string GetApiRefrence => "api/SystemImage";

        public string ToPost()
        {
            throw new NotImplementedException("You can not post a JS_SystemImage");
        }
    }
}
