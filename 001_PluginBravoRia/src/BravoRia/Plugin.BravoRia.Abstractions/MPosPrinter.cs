using System.Collections.Generic;

namespace Plugin.BravoRia
{
    internal static class DebugHelper
    {
        static Dictionary<object, uint> d = new Dictionary<object, uint> { };
        static uint gid = 0;

        public static string GetId(this object o)
        {
            uint v = 0;
            if (d.ContainsKey(o))
            {
                v = d[o];
            }
            else
            {
                v = gid++;
                d[o] = v;
            }
            return v.ToString();
        }
    }
}
