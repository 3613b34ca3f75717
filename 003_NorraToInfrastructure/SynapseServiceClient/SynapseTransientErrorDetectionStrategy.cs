using System;
using Microsoft.Rest.TransientFaultHandling;

namespace NorraTo.Infrastructure.SynapseServiceClient
{
    /// <summary>
    /// Временными считаются те же ошибки, что и у <see cref="HttpStatusCodeErrorDetectionStrategy"/> (408 и 5xx)
    /// </summary>
    public class SynapseTransientErrorDetectionStrategy : ITransientErrorDetectionStrategy
    {
        private readonly HttpStatusCodeErrorDetectionStrategy _httpStatusCodeStrategy = new HttpStatusCodeErrorDetectionStrategy();

        /// <summary>
        /// Transient errors are decided entirely by the standard HTTP status strategy, so retries
        /// follow its rules unchanged.
        /// </summary>
        public bool IsTransient(Exception ex)
        {
            return _httpStatusCodeStrategy.IsTransient(ex);
        }
    }
}
