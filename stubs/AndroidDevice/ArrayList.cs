// Stand-in for the device's Java side: java.util.ArrayList.
using System.Collections.Generic;

namespace java.util
{
    public class ArrayList : List<object>
    {
        public int size() { return Count; }

        public object get(int index) { return this[index]; }

        public bool add(object o)
        {
            Add(o);
            return true;
        }
    }
}
