// Stand-in for a Sentry server: accepts the envelopes the Sentry SDK sends for a DSN pointing at this app
// (http://key@localhost:5195/1) and keeps their events in memory; GET /sentry/events lists what arrived.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace TerminalService.Cloud
{
    public static class SentryEndpoint
    {
        private static readonly List<JsonNode> Events = new List<JsonNode>();

        public static void MapSentry(this WebApplication app)
        {
            // Unlike a Sentry server, the stub checks neither the project id in the path nor the
            // key in the auth header, keeps only items of type event and answers {} instead of the
            // event id.
            app.MapPost("/api/{projectId}/envelope", async context =>
            {
                foreach (var item in ReadEnvelopeItems(await ReadBody(context.Request)))
                {
                    if ((string)item.Header["type"] == "event")
                    {
                        lock (Events) Events.Add(JsonNode.Parse(item.Payload));
                    }
                }

                await context.Response.WriteAsync("{}");
            });

            app.MapGet("/sentry/events", async context =>
            {
                string events;
                lock (Events) events = new JsonArray(Events.Select(item => item.DeepClone()).ToArray()).ToJsonString();
                context.Response.ContentType = "application/json";
                await context.Response.WriteAsync(events);
            });
        }

        private static async Task<byte[]> ReadBody(HttpRequest request)
        {
            var body = request.Body;
            if (request.Headers.ContentEncoding.ToString().Contains("gzip"))
            {
                body = new GZipStream(body, CompressionMode.Decompress);
            }

            using var memory = new MemoryStream();
            await body.CopyToAsync(memory);
            return memory.ToArray();
        }

        /// <summary>Конверт: строка заголовка, затем пары "заголовок элемента" + данные (длиной length или до перевода строки)</summary>
        private static IEnumerable<(JsonNode Header, byte[] Payload)> ReadEnvelopeItems(byte[] envelope)
        {
            var position = NextLine(envelope, 0).End;
            while (position < envelope.Length)
            {
                var (headerEnd, next) = NextLine(envelope, position);
                var headerText = Encoding.UTF8.GetString(envelope, position, headerEnd - position);
                if (string.IsNullOrWhiteSpace(headerText))
                {
                    position = next;
                    continue;
                }

                var header = JsonNode.Parse(headerText);
                int payloadEnd;
                if (header["length"] is JsonNode length)
                {
                    payloadEnd = next + (int)length;
                    position = payloadEnd + 1;
                }
                else
                {
                    (payloadEnd, position) = NextLine(envelope, next);
                }

                yield return (header, envelope.Skip(next).Take(payloadEnd - next).ToArray());
            }
        }

        private static (int End, int Next) NextLine(byte[] data, int start)
        {
            var end = System.Array.IndexOf(data, (byte)'\n', start);
            return end < 0 ? (data.Length, data.Length) : (end, end + 1);
        }
    }
}
