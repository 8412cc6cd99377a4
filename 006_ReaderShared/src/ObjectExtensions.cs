using System.Reflection;

namespace Reader.Shared
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Copies the value of every public property that can be read and written from source to
        /// target.
        /// </summary>
        public static void CopyPropertiesFrom<T>(this T target, T source)
        {
            foreach (PropertyInfo property in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                    property.SetValue(target, property.GetValue(source));
            }
        }
    }
}
