using System.Reflection;

namespace Renvarix.Utility
{
    public static class ReflectionTools
    {
        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Reads a field, private or not, declared on TOwner.
        /// </summary>
        public static TValue GetFieldValue<TOwner, TValue>(this TOwner owner, string fieldName)
        {
            return (TValue)typeof(TOwner).GetField(fieldName, AnyInstance).GetValue(owner);
        }

        /// <summary>
        /// Copies a field declared on T from one object to the other.
        /// </summary>
        public static void Copy<T>(T from, T to, string fieldName)
        {
            var field = typeof(T).GetField(fieldName, AnyInstance);
            field.SetValue(to, field.GetValue(from));
        }
    }
}
