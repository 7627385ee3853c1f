using System.Reflection;

namespace PrisaZo.Tests
{
    /// <summary>
    /// Reads a private field of a form or control, as the tests look into what the program built.
    /// </summary>
    static class Helpers
    {
        public static T Field<T>(object iOwner, string iName)
        {
            FieldInfo lField = iOwner.GetType().GetField(iName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            return (T)lField.GetValue(iOwner);
        }
    }
}
