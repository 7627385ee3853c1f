using System.Reflection;

namespace PrisaZo.Tests
{
    /// <summary>
    /// Reads a private field of a form or control, as the tests look into what the program built.
    /// </summary>
    static class Helpers
    {
        /// <summary>
        /// Scenes print a warning when they are finalized; at the end of the run Mono finalizes
        /// them after the runner's output is closed, so their warnings go nowhere.
        /// </summary>
        static Helpers()
        {
            System.AppDomain.CurrentDomain.ProcessExit += (s, e) => System.Console.SetOut(System.IO.TextWriter.Null);
        }

        public static T Field<T>(object iOwner, string iName)
        {
            FieldInfo lField = iOwner.GetType().GetField(iName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            return (T)lField.GetValue(iOwner);
        }
    }
}
