/*
 * Base for REST clients that send authenticated GET, DELETE and POST requests through an
 * HttpClient and a retry invoker supplied by IHttpHelperFactory. Setting BaseApiAddress obtains
 * the HttpClient, so it must be set before any request is made. Each request method resolves its
 * relative path against the client's base address and runs the call inside the retry invoker. It
 * logs non-success responses as critical but still returns them, and it logs and rethrows a Polly
 * BrokenCircuitException.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using IdentityModel.Client;
using Microsoft.Extensions.Logging;
using Polly.CircuitBreaker;
using Siemens.eaSieClient.Interfaces;

namespace Siemens.Welrator.eaSie.Rest;

public class BaseClient : IDisposable
{
    private bool disposed;
    private string? accessToken;
    private string? baseApiAddress;

    //Will be captured in the derrived class.
    protected HttpClient client;

    public IHttpHelperFactory HttpHelperFactory { get; }
    protected readonly ILogger? _logger;

    /// <summary>
    /// This property holds the Token, that is generated after authentication at a token server.
    /// </summary>
    public string? AccessToken
    {
        get { return accessToken; }
        set
        {
            accessToken = value;
            // Before BaseApiAddress is set there is no client, so the token is only stored here
            // and gets applied when a request runs.
            client?.SetBearerToken(accessToken!);
        }
    }

    public string? BaseApiAddress
    {
        get { return baseApiAddress; }
        set
        {
            baseApiAddress = value;
            // A new client is fetched every time the address is set. It receives the stored token
            // at the next request, not here.
            client = HttpHelperFactory.GetHttpClientFactory.GetClient(value);
        }
    }

    public BaseClient(IHttpHelperFactory httpHelperFactory, ILogger log)
    {
        _logger = log;
        HttpHelperFactory = httpHelperFactory;
    }

    protected async Task<HttpResponseMessage> GetAsync(string request)
    {
        try
        {
            HttpResponseMessage? result = null;

            // The response is captured in the closure, so after retries result holds the response
            // from the last attempt the invoker ran.
            await HttpHelperFactory.GetHttpRetryInvoker.ExecuteAsync(async () =>
            {
                // Setting the token inside the lambda makes every attempt use whatever AccessToken
                // holds at that moment.
                client.SetBearerToken(accessToken!);
                // Standard URI resolution applies here. A base of host/api/ with request items
                // gives host/api/items, but a base of host/api without the trailing slash gives
                // host/items.
                Uri requestUrl = new(client.BaseAddress!, request);
                result = await client.GetAsync(requestUrl).ConfigureAwait(false);
                return result!;
            }).ConfigureAwait(false);

            // A failure is only logged here. The caller still receives the response and must check
            // its status code.
            if ((result is null) || !result.IsSuccessStatusCode)
            {
                _logger?.LogCritical(string.Format(CultureInfo.InvariantCulture, "Get operation failed. API: {0}, Status: {1}", request, result?.StatusCode));
            }

            return result!;
        }
        catch (BrokenCircuitException ex)
        {
            // Only an open circuit is logged, and it is rethrown unchanged. Any other exception
            // passes through without logging.
            _logger?.LogCritical(ex, string.Format(CultureInfo.InvariantCulture, "Circuit error while GetAsync: {0}", request));
            throw;
        }
    }

    protected async Task<HttpResponseMessage> DeleteAsync(string request)
    {
        try
        {
            HttpResponseMessage? result = null;

            await HttpHelperFactory.GetHttpRetryInvoker.ExecuteAsync(async () =>
            {
                client.SetBearerToken(accessToken!);
                Uri requestUrl = new(client.BaseAddress!, request);
                result = await client.DeleteAsync(requestUrl).ConfigureAwait(false);
                return result!;
            }).ConfigureAwait(false);

            if ((result is null) || !result.IsSuccessStatusCode)
            {
                _logger?.LogCritical(string.Format(CultureInfo.InvariantCulture, "Delete operation failed. API: {0}, Status: {1}", request, result?.StatusCode));
            }

            return result!;
        }
        catch (BrokenCircuitException ex)
        {
            _logger?.LogCritical(ex, string.Format(CultureInfo.InvariantCulture, "Circuit error while DeleteAsync: {0}", request));
            throw;
        }
    }

    protected async Task<HttpResponseMessage> PostAsync<T>(string request, T requestBody)
    {
        try
        {
            HttpResponseMessage? result = null;

            await HttpHelperFactory.GetHttpRetryInvoker.ExecuteAsync(async () =>
            {
                client.SetBearerToken(accessToken!);

                Uri requestUrl = new(client.BaseAddress!, request);

                // A null body sends a POST with no content. Otherwise JsonContent serializes the
                // body as application/json.
                if (requestBody != null)
                {
                    var jsonContent = JsonContent.Create(requestBody);

                    result = await client.PostAsync(requestUrl, jsonContent).ConfigureAwait(false);
                }
                else
                {
                    result = await client.PostAsync(requestUrl, null).ConfigureAwait(false);
                }

                return result!;
            }).ConfigureAwait(false);

            if ((result is null) || !result.IsSuccessStatusCode)
            {
                _logger?.LogCritical(string.Format(CultureInfo.InvariantCulture, "Post operation failed. API: {0}, Status: {1}", request, result?.StatusCode));
            }

            return result!;
        }
        catch (BrokenCircuitException ex)
        {
            _logger?.LogCritical(ex, string.Format(CultureInfo.InvariantCulture, "Circuit error while PostAsync with body: {0}", request));
            throw;
        }
    }

    protected async Task<HttpResponseMessage> PostAsync(string request)
    {
        try
        {
            HttpResponseMessage? result = null;

            await HttpHelperFactory.GetHttpRetryInvoker.ExecuteAsync(async () =>
            {
                client.SetBearerToken(accessToken!);

                Uri requestUrl = new(client.BaseAddress!, request);

                result = await client.PostAsync(requestUrl, null).ConfigureAwait(false);

                return result!;
            }).ConfigureAwait(false);

            if ((result is null) || !result.IsSuccessStatusCode)
            {
                _logger?.LogCritical(string.Format(CultureInfo.InvariantCulture, "Post operation failed. API: {0}, Status: {1}", request, result?.StatusCode));
            }

            return result!;
        }
        catch (BrokenCircuitException ex)
        {
            _logger?.LogCritical(ex, string.Format(CultureInfo.InvariantCulture, "Circuit error while PostAsync: {0}", request));
            throw;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposed)
        {
            if (disposing)
            {
                // Disposes whichever client the most recent BaseApiAddress assignment produced.
                client?.Dispose();
            }

            disposed = true;
        }
    }
}
