using System.ComponentModel;
using System.Reflection;

namespace TLauncher.varie
{
    /// <summary>Small extensions on strings and enums used by the windows (combo texts, alias comparisons).</summary>
    public static class CEstensioni
    {
        /// <summary>The text of the value's [Description] attribute; the member name when it has none.</summary>
        public static string GetDescription(this Enum pValore)
        {
            if (pValore == null) return "";
            string nome = pValore.ToString();
            FieldInfo campo = pValore.GetType().GetField(nome);
            var attributo = campo?.GetCustomAttribute<DescriptionAttribute>();
            return attributo?.Description ?? nome;
        }

        /// <summary>Ordinal comparison without case; two nulls are equal.</summary>
        public static bool EqualsIgnoreCase(this string pTesto, string pAltro) =>
            string.Equals(pTesto, pAltro, StringComparison.OrdinalIgnoreCase);
    }
}
