/*
 * Shared static state for both forms: the folder, executable and settings paths, the chosen
 * language and two property codes, the text, key, item and choice tables, and a flag that the
 * language dialog sets to 1.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace s
{
    public static class App
    {
        /// <summary>
        /// settings is built by plain concatenation, which relies on BaseDirectory ending in a
        /// directory separator.
        /// </summary>
        public static string dir = AppDomain.CurrentDomain.BaseDirectory, exe = Assembly.GetEntryAssembly().Location, settings = dir + "propertyhell.0ph", lang, code1, code2, o3;
        public static List<string> langs = new List<string>();
        public static string[] langLines;
        public static Dictionary<string, string> text = new Dictionary<string, string>(), keys = new Dictionary<string, string>();
        public static Dictionary<string, string[]> items = new Dictionary<string, string[]>();
        public static List<string[]> choices = new List<string[]>();
        public static char o5, o6;
        public static int writeSettings;
        // The settings file: a header line, then value i on line i + 1.
        public static string save(string[] v) { return "propertyhell\r\n" + String.Join("\r\n", v); }
    }
}
