/*
 * Identifies a post image by id only, for reading from api/CustomPostImage; ToPost always throws
 * NotSupportedException, pointing to CustomPostImage for uploads.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;
using System;

namespace ZalteLin.StandardLib.Models.API
{
    public class JS_CustomPostImage : IPostable
    {
        public int id { get; set; }

        public string PostApiRefrence => "api/CustomPostImage";
        [JsonIgnore]
        public static string GetApiRefrence => "api/CustomPostImage";

        public string ToPost()
        {
            throw new NotSupportedException("Not valid opperation, Use CustomPostImage class");
        }
    }
}
