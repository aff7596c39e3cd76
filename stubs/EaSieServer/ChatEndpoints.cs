// The stand-in for the eaSie backend: the chat API that the app's XamarinApiClient calls. Every call needs a bearer
// token this server issued (401 otherwise). The message stream sends back-to-back ###CHUNKLEN###<n>#<json> frames of
// ChatCommandAnswer (SseStreaming), with an answer without text as keep-alive at the start and when nothing was sent
// for EaSieServer:KeepAliveSeconds (default 10).
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;
using Siemens.eaSieClient.Common;
using Siemens.evviMex.ClientServices.Contracts;

namespace EaSieServer
{
    public static class ChatEndpoints
    {
        private const string TokenItem = "EaSieServer.Token";

        public static void Map(WebApplication app)
        {
            var keepAlive = TimeSpan.FromSeconds(app.Configuration.GetValue("EaSieServer:KeepAliveSeconds", 10));
            var sessions = app.MapGroup("/api/chat/sessions/{sessionId:guid}").AddEndpointFilter(async (context, next) =>
            {
                var token = context.HttpContext.RequestServices.GetRequiredService<SignInService>().Authenticate(context.HttpContext.Request);
                if (token == null)
                {
                    context.HttpContext.Response.Headers.WWWAuthenticate = "Bearer";
                    return Results.Unauthorized();
                }

                context.HttpContext.Items[TokenItem] = token;
                return await next(context);
            });

            sessions.MapPost("", (Guid sessionId, HttpContext context, ChatService chat) =>
                Results.Json(new ChatCommandResult { Id = chat.GetOrCreate(sessionId, OwnerOf(context)).Id }));

            sessions.MapDelete("", (Guid sessionId, HttpContext context, ChatService chat) =>
                chat.End(sessionId, OwnerOf(context)) ? Results.Ok() : Results.NotFound());

            sessions.MapPost("/messages", (Guid sessionId, ChatCommand command, HttpContext context, ChatService chat) =>
            {
                var session = chat.Find(sessionId, OwnerOf(context));
                if (session == null)
                {
                    return Results.NotFound();
                }

                var messageId = Guid.NewGuid();
                if (!string.IsNullOrWhiteSpace(command?.ChatText))
                {
                    var request = context.Request;
                    var answer = ChatBot.Reply(session, command, new Uri($"{request.Scheme}://{request.Host}{request.PathBase}/"));
                    var delay = ChatBot.Delay(command);
                    if (delay == TimeSpan.Zero)
                    {
                        session.Answers.Writer.TryWrite(answer);
                    }
                    else
                    {
                        _ = Task.Delay(delay).ContinueWith(_ => session.Answers.Writer.TryWrite(answer), TaskScheduler.Default);
                    }
                }

                return Results.Json(new ChatCommandResult { Id = messageId });
            });

            sessions.MapGet("/stream", async (Guid sessionId, HttpContext context, ChatService chat, ILoggerFactory loggerFactory) =>
            {
                var session = chat.Find(sessionId, OwnerOf(context));
                if (session == null)
                {
                    context.Response.StatusCode = StatusCodes.Status404NotFound;
                    return;
                }

                using var stop = CancellationTokenSource.CreateLinkedTokenSource(session.RestartStream(), context.RequestAborted);
                context.Response.ContentType = "application/octet-stream";
                await using var writer = new StreamWriter(context.Response.Body, new UTF8Encoding(false));
                var sseContext = new SseContext<ChatCommandAnswer>(writer, loggerFactory.CreateLogger("EaSieServer.Stream"));
                try
                {
                    await sseContext.Stream(KeepAlive());
                    while (!stop.IsCancellationRequested)
                    {
                        using var wait = CancellationTokenSource.CreateLinkedTokenSource(stop.Token);
                        wait.CancelAfter(keepAlive);
                        try
                        {
                            if (!await session.Answers.Reader.WaitToReadAsync(wait.Token))
                            {
                                break;
                            }

                            while (session.Answers.Reader.TryRead(out var answer))
                            {
                                await sseContext.Stream(answer);
                            }
                        }
                        catch (OperationCanceledException) when (!stop.IsCancellationRequested)
                        {
                            await sseContext.Stream(KeepAlive());
                        }
                    }
                }
                catch (Exception ex) when (ex is OperationCanceledException or IOException)
                {
                    // The client went away or the stream was stopped.
                }
            });

            sessions.MapDelete("/stream", (Guid sessionId, HttpContext context, ChatService chat) =>
            {
                var session = chat.Find(sessionId, OwnerOf(context));
                session?.StopStream();
                return session == null ? Results.NotFound() : Results.Ok();
            });

            sessions.MapGet("/documents/{documentId:guid}", (Guid sessionId, Guid documentId, HttpContext context, ChatService chat) =>
            {
                var session = chat.Find(sessionId, OwnerOf(context));
                if (session == null || !session.Documents.TryGetValue(documentId, out var document))
                {
                    return Results.NotFound();
                }

                context.Response.Headers.ETag = document.ETag;
                // An If-None-Match of * does not match here, so the file is sent. HTTP instead
                // treats * as matching any existing representation and answers 304.
                if (context.Request.Headers.IfNoneMatch.ToString().Contains(document.ETag, StringComparison.Ordinal))
                {
                    return Results.StatusCode(StatusCodes.Status304NotModified);
                }

                return Results.File(document.Content, document.ContentType, document.FileName);
            });

            app.MapGet("/echo", (string text) => Results.Text(text ?? string.Empty));
        }

        private static ChatCommandAnswer KeepAlive()
        {
            return new ChatCommandAnswer { Timestamp = DateTime.UtcNow };
        }

        private static string OwnerOf(HttpContext context)
        {
            var token = (IssuedToken)context.Items[TokenItem];
            return token.Subject ?? "client:" + token.ClientId;
        }
    }
}
