/*
 * Wraps fastJSON serialization behind a small static API and adds a helper that escapes text for
 * embedding in a JSON string literal.
 */
using System.Linq.Expressions;
using System.Text;
using fastJSON;
namespace Installer.Core
{
    public static class Json
    {
        /// <summary>
        /// Runs once before Json is first used and changes the library's shared global parameters,
        /// so other fastJSON callers in the process see them too; read-only properties are
        /// serialized and type extension markers are left out.
        /// </summary>
        static Json()
        {
            JSON.Parameters.UseOptimizedDatasetSchema = false;
            JSON.Parameters.UsingGlobalTypes = false;
            JSON.Parameters.UseExtensions = false;
            JSON.Parameters.ShowReadOnlyProperties = true;
        }

        public static T Deserialize<T>(string json)
        {
            return JSON.ToObject<T>(json);
        }

        public static string Serialize<T>(T obj)
        {
            return JSON.ToJSON(obj);
        }

        public static string EscapeJsonString(this string value)
        {
            var escapedString = new StringBuilder(value.Length);

            foreach (var character in value)
            {
                switch (character)
                {
                    case '/':
                        escapedString.AppendFormat("{0}{1}", '\\', '/');
                        break;
                    case '\\':
                        escapedString.AppendFormat("{0}{0}", '\\');
                        break;
                    case '"':
                        escapedString.AppendFormat("{0}{1}", '\\', '"');
                        break;
                    default:
                        if (char.IsControl(character))
                            escapedString.AppendFormat("\\u{0:x4}", (int)character);
                        else
                            escapedString.Append(character);
                        break;
                }
            }

            return escapedString.ToString();
        }
    }
}
