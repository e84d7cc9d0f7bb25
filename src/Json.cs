/*
 * Pretty-prints a JSON string in a single pass over its characters, with no parsing or validation.
 * It adds a line break and four-space indentation after opening brackets and commas, a line break
 * before closing brackets, and a space after colons. A flag tracks whether the scan is inside a
 * string literal, so these characters are left alone there. Whitespace already in the input is
 * kept. A small ForEach extension supplies the loop that writes each indent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

internal class JsonHelper {
    
    const string INDENT_STRING = "    ";

    public static string FormatJson(string str) {
        var indent = 0;
        var quoted = false;
        var sb = new StringBuilder();

        for (var i = 0; i < str.Length; i++) {
            var ch = str[i];
            switch (ch) {
                case '{':
                case '[':
                    sb.Append(ch);
                    if(!quoted) {
                        sb.AppendLine();
                        // The depth is raised before the indent is written, so the contents sit
                        // one level deeper than the bracket.
                        Enumerable.Range(0, ++indent).ForEach(item => sb.Append(INDENT_STRING));
                    }
                    break;
                case '}':
                case ']':
                    if(!quoted) {
                        sb.AppendLine();
                        // The indent is written at the reduced depth. An unmatched closer makes
                        // the depth negative, and Enumerable.Range then throws
                        // ArgumentOutOfRangeException.
                        Enumerable.Range(0, --indent).ForEach(item => sb.Append(INDENT_STRING));
                    }
                    sb.Append(ch);
                    break;
                case '"':
                    sb.Append(ch);
                    bool escaped = false;
                    var index = i;
                    // An odd number of backslashes immediately before the quote means it is
                    // escaped. With two backslashes, escaped flips twice back to false, so the
                    // quote does end the string.
                    while(index > 0 && str[--index] == '\\')
                        escaped = !escaped;
                    if(!escaped)
                        quoted = !quoted;
                    break;
                case ',':
                    sb.Append(ch);
                    if(!quoted) {
                        sb.AppendLine();
                        Enumerable.Range(0, indent).ForEach(item => sb.Append(INDENT_STRING));
                    }
                    break;
                case ':':
                    sb.Append(ch);
                    if(!quoted)
                        sb.Append(" ");
                    break;
                default:
                    sb.Append(ch);
                    break;
            }
        }
        return sb.ToString();
    }
}

static class Extensions{
    public static void ForEach<T>(this IEnumerable<T> ie, Action<T> action){
        foreach(var i in ie){
            action(i);
        }
    }
}
