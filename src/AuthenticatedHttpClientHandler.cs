/*
 * Supplies each outgoing request with a fresh token from the getToken delegate. It changes only
 * requests that already carry an Authorization header; every other request is passed to the base
 * handler untouched.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Sledgemapper
{
    /// <summary>
    /// Puts the current token into the Authorization header of each call that declares one.
    /// </summary>
    public class AuthenticatedHttpClientHandler : HttpClientHandler
    {
        private readonly Func<Task<string>> _getToken;

        public AuthenticatedHttpClientHandler(Func<Task<string>> getToken)
        {
            _getToken = getToken;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            AuthenticationHeaderValue auth = request.Headers.Authorization;
            // Only calls that declare the Authorization header, such as the IMapApi methods marked
            // "Authorization: Bearer", have a header here. The delegate is awaited once per such
            // request.
            if (auth != null)
            {
                var token = await _getToken().ConfigureAwait(false);
                // Keeps the declared scheme, for example "Bearer", and sets the token as the
                // header's parameter.
                request.Headers.Authorization = new AuthenticationHeaderValue(auth.Scheme, token);
            }
            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }
}
