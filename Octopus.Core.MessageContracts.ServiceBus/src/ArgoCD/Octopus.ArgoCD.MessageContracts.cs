/*
 * Case-insensitive string id that links an interruption command to its success event, plus an
 * extension method that wraps a string in that id.
 */
using Octopus.TinyTypes;

namespace Octopus.Core.MessageContracts.ServiceBus.ArgoCD
{
    public class ExternalVerifyArgoCDApplicationHealthyId : CaseInsensitiveStringTinyType
    {
        public ExternalVerifyArgoCDApplicationHealthyId(string value) : base(value)
        {
        }
    }
    
    public static class ExternalVerifyArgoCDApplicationHealthyIdExtensionMethods
    {
        /// <summary>
        /// The string is wrapped as-is, with no trimming or validation in this method.
        /// </summary>
        public static ExternalVerifyArgoCDApplicationHealthyId ToExternalVerifyArgoCDApplicationHealthyId(this string value)
        {
            return new ExternalVerifyArgoCDApplicationHealthyId(value);
        }
    }
}
