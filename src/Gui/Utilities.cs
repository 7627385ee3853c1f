/*
 * Editor helpers: resolve a type by name with a fallback to a known type's assembly, combine hash
 * codes, and expose the double-buffer control style.
 */
using System;
using System.Windows.Forms;


namespace PrisaZo.Gui
{
    public class Utilities
    {
        public static Type GetTypeFromName(string typeName, Type valueType)
        {
            if (typeName == null || typeName.Length == 0)
            {
                return null;
            }
            Type type = Type.GetType(typeName);
            if (type != null)
            {
                return type;
            }
            // Strips the assembly part, so "Ns.Foo, Lib" is looked up as "Ns.Foo" in valueType's
            // assembly.
            int index = typeName.IndexOf(',');
            if (index != -1)
            {
                typeName = typeName.Substring(0, index);
            }
            return valueType.Assembly.GetType(typeName);
        }



        public static int GetHashCode(object[] objArray)
        {
            int hashCode = 0;
            foreach (object o in objArray)
            {
                // With XOR, equal hashes cancel each other out, and a null element throws.
                hashCode ^= o.GetHashCode();
            }
            return hashCode;
        }

        public static ControlStyles DoubleBufferStyle
        {
            get { return ControlStyles.DoubleBuffer; }
        }


    }
}
