/*
 * Makes Json.NET use property names with only the first character lowercased, so "DataCriacao"
 * becomes "dataCriacao" and "ANS" becomes "aNS".
 */
using Newtonsoft.Json.Serialization;

namespace JalleTro.Library.ContractResolvers
{
    public class FirstLetterLowercaseContractResolver : DefaultContractResolver
    {
        protected override string ResolvePropertyName(string propertyName)
        {
            if (propertyName.Length == 1)
                return propertyName.ToLower();
            else
                return propertyName.Substring(0, 1).ToLower() + propertyName.Substring(1, propertyName.Length - 1);
        }
    }
}
