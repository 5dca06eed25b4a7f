// Stand-in for the forms of a page that the phone's web view has loaded, as a browser shows them: each field
// (input) is shown with what is typed into it, and a tap on a form's button sends the form (POST, form-encoded)
// to its address.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace StandInDevice
{
    internal sealed class WebForm
    {
        /// <summary>The forms of the page that a web view has loaded (set by the phone's browser).</summary>
        public static readonly ConditionalWeakTable<WebView, List<WebForm>> Loaded = new ConditionalWeakTable<WebView, List<WebForm>>();

        private readonly string _action;
        private readonly string _body;
        private readonly Action<string, HttpContent> _send;
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        private WebForm(string action, string body, Action<string, HttpContent> send)
        {
            _action = action;
            _body = body;
            _send = send;
            foreach (Match input in Regex.Matches(body, "(?i)<input[^>]*>"))
                _values[Attribute(input.Value, "name")] = Attribute(input.Value, "value");
        }

        /// <summary>The forms of a page loaded from the address; send(address, content) sends one.</summary>
        public static List<WebForm> Read(string url, string html, Action<string, HttpContent> send)
        {
            return Regex.Matches(html, "(?is)<form([^>]*)>(.*?)</form>")
                .Select(m => new WebForm(new Uri(new Uri(url), Attribute(m.Groups[1].Value, "action")).ToString(), m.Groups[2].Value, send))
                .ToList();
        }

        /// <summary>Shows the form's fields (they take typed text) and makes its buttons, which the page's text shows, tappable.</summary>
        public void Draw(Action<string> line, Func<string, Action, string> touch, List<(string Name, Action<string> Type)> fields)
        {
            foreach (Match input in Regex.Matches(_body, "(?i)<input[^>]*>"))
            {
                string name = Attribute(input.Value, "name"), type = Attribute(input.Value, "type").ToLowerInvariant();
                if (type == "hidden")
                    continue;
                var label = Attribute(input.Value, "placeholder");
                label = label.Length > 0 ? label : name;
                line(label + ": [" + (type == "password" ? new string('•', _values[name].Length) : _values[name]) + "]");
                fields.Add((label, value => _values[name] = value));
            }
            foreach (Match button in Regex.Matches(_body, "(?is)<button[^>]*>(.*?)</button>"))
                touch(WebUtility.HtmlDecode(Regex.Replace(button.Groups[1].Value, "<[^>]*>", string.Empty)), () => _send(_action, new FormUrlEncodedContent(_values)));
        }

        private static string Attribute(string tag, string name)
        {
            return WebUtility.HtmlDecode(Regex.Match(tag, "(?i)\\s" + name + "=\"([^\"]*)\"").Groups[1].Value);
        }
    }
}
