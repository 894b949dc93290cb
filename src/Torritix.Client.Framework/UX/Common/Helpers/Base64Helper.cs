using System;
using System.Text;

namespace Torritix.Client.Framework.UX.Common.Helpers
{
    public static class Base64Helper
    {
        /// <summary>Base64 of the text's UTF-8 bytes.</summary>
        public static string Base64Encode(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
    }
}
