/*
 * Holds a cookie's name and value and splits a Cookie request header into cookies keyed by name.
 */
using System;
using System.Collections.Generic;
using SolvoVia.Common;

namespace SolvoVia.Web
{
    public class HttpRequestCookie
    {
        public readonly string name;
        public string value;

        public HttpRequestCookie(string name)
        {
            this.name = name;
        }

        public HttpRequestCookie(string name, string value)
        {
            this.name = name;
            this.value = value;
        }

        public static Dictionary<string, HttpRequestCookie> Parse(string cookieHeader)
        {
            // Keys use the default case-sensitive ordinal comparer, so "A" and "a" are separate
            // cookies.
            var result = new Dictionary<string, HttpRequestCookie>();
            // Null, empty or whitespace-only headers give an empty dictionary.
            if (string.IsNullOrWhiteSpace(cookieHeader)) return result;

            // Splits only on ';', so every ';' in the header starts a new piece.
            var kvpStrings = cookieHeader.Trim().Split(';');
            foreach (var kvpString in kvpStrings)
            {
                var name = kvpString.Substring("", "=").Trim();
                var value = kvpString.Substring("=", "").Trim();
                // A repeated cookie name keeps its first value, and a trailing ";" gives an empty piece.
                if (!result.ContainsKey(name)) result.Add(name, new HttpRequestCookie(name, value));
            }
            return result;
        }
    }
}
