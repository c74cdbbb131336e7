using System.Runtime.CompilerServices;

namespace Plugin.BravoRia
{
    internal static class DebugHelper
    {
        static ConditionalWeakTable<object, object> d = new ConditionalWeakTable<object, object>();
        static uint gid = 0;

        public static string GetId(this object o)
        {
            uint v = 0;
            if (d.TryGetValue(o, out object id))
            {
                v = (uint)id;
            }
            else
            {
                v = gid++;
                d.Add(o, v);
            }
            return v.ToString();
        }
    }
}
