using System;
using System.Collections.Generic;
using System.Reflection;

namespace s
{
    public static class pp
    {
        public static string rj = AppDomain.CurrentDomain.BaseDirectory, p0 = Assembly.GetEntryAssembly().Location, js = rj + "propertyhell.0ph", o0, o1, o2, o3;
        public static List<string> lngfl = new List<string>();
        public static string[] hh;
        public static Dictionary<string, string> x = new Dictionary<string, string>(), il0 = new Dictionary<string, string>();
        public static Dictionary<string, string[]> itlst = new Dictionary<string, string[]>();
        public static List<string[]> il1 = new List<string[]>();
        public static char o5, o6;
        public static int f0jikkou;
        // The settings file: a header line, then value i on line i + 1.
        public static string save(string[] v) { return "propertyhell\r\n" + String.Join("\r\n", v); }
    }
}
