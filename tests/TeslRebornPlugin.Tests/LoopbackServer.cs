/*
 * Serves HTTP on the loopback address for tests. The constructor finds a free port by briefly
 * binding a TcpListener to port 0, starts an HttpListener on that port, and runs a background
 * thread that answers each request with the supplied function. Every request is queued before it
 * is answered, so tests can count and inspect requests afterwards. Dispose closes the listener,
 * which makes the blocked GetContext throw and ends the loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TeslRebornPlugin.Tests;

/// <summary>A server on 127.0.0.1 at a free port, standing in for the game's servers.</summary>
public sealed class LoopbackServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly Func<HttpListenerRequest, (int status, string body)> _answer;
    /// <summary>
    /// Concurrent because the serving thread adds to it while tests read it.
    /// </summary>
    public readonly ConcurrentQueue<HttpListenerRequest> Requests = new();

    public LoopbackServer(Func<HttpListenerRequest, (int status, string body)> answer)
    {
        _answer = answer;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
        probe.Stop();
        _listener.Prefixes.Add(Url + "/");
        _listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    /// <summary>
    /// Maps a request's absolute path to a body with status 200. Any other path gets 404 with an
    /// empty body.
    /// </summary>
    public LoopbackServer(Dictionary<string, string> bodies)
        : this(request => bodies.TryGetValue(request.Url!.AbsolutePath, out var body) ? (200, body) : (404, "")) { }

    public string Url { get; }

    private void Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            // GetContext throws once the listener is closed, and that ends the thread.
            try { context = _listener.GetContext(); }
            catch (Exception) { return; }
            Requests.Enqueue(context.Request);
            var (status, body) = _answer(context.Request);
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(bytes);
            // Closing the response sends it and frees the connection before the next request.
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}
