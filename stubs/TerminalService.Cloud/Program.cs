// Stand-in for the cloud terminal service: serves the routes that TerminalService.Sdk's TerminalClient calls,
// keeps everything in memory (CloudState) and pushes tasks and configs to the terminals over RabbitMQ.
// The same app is the Sentry stand-in (SentryEndpoint.cs).
// Start: dotnet stubs/TerminalService.Cloud/bin/Debug/net10.0/TerminalService.Cloud.dll --urls http://localhost:5195
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using TerminalService.Cloud;

// Maps HTTP routes under /api/v1 onto one CloudState created at startup, whose RabbitMQ host comes
// from the RabbitHost setting or defaults to localhost. Routes under /terminals/current find the
// caller by the X-Device-Guid header through Current, which writes a 404 itself and returns null
// so the handler just stops. Where a route gets no key, the X-Component-Key header picks the
// component. An empty body is read as null JSON, and replies and errors alike are written as JSON.
var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var state = new CloudState(app.Configuration["RabbitHost"] ?? "localhost");
var api = app.MapGroup("/api/v1");
app.MapSentry();

api.MapPost("/terminals/connect", async context =>
{
    var deviceGuid = DeviceGuid(context);
    if (deviceGuid == Guid.Empty)
    {
        await Error(context, 400, "Device GUID is empty");
        return;
    }

    var componentKey = ComponentKey(context);
    var body = await ReadJson(context.Request.Body);
    var terminal = state.Connect(deviceGuid, componentKey, Pairs(body?["attributes"], "Key", "Value"));
    var tasks = state.TasksOf(terminal, componentKey).Where(task => task.Status == CloudState.InProcess).Select(state.TaskJson);
    await Json(context, new JsonObject
    {
        ["id"] = terminal.Id, ["number"] = terminal.Number, ["rabbit_mq_config"] = state.RabbitMqConfig(),
        ["config"] = state.ConfigJson(terminal, componentKey), ["tasks"] = new JsonArray(tasks.ToArray<JsonNode>())
    });
});

api.MapGet("/terminals/current", async context =>
{
    var terminal = await Current(context);
    if (terminal == null) return;

    await Json(context, new JsonObject
    {
        ["id"] = terminal.Id, ["number"] = terminal.Number, ["is_deactivated"] = false,
        ["configs"] = new JsonArray(terminal.Configs.Keys.Select(key => (JsonNode)state.ConfigJson(terminal, key)).ToArray()),
        ["actions"] = new JsonArray(),
        ["attributes"] = new JsonArray(terminal.Attributes.Select(item => (JsonNode)new JsonObject
        {
            ["key"] = item.Key, ["value"] = item.Value.Value, ["terminal_id"] = terminal.Id, ["updated_at"] = item.Value.UpdatedAt
        }).ToArray()),
        ["tasks"] = new JsonArray(state.TasksOf(terminal, null).Select(task => (JsonNode)state.TaskJson(task)).ToArray())
    });
});

api.MapPut("/terminals/current/attributes", async context =>
{
    var terminal = await Current(context);
    if (terminal == null) return;

    state.SetAttributes(terminal, Pairs(await ReadJson(context.Request.Body), "key", "value"));
    await Json(context, new JsonObject());
});

api.MapPut("/terminals/current/config", async context =>
{
    var terminal = await Current(context);
    if (terminal == null) return;

    var body = await ReadJson(context.Request.Body);
    await Json(context, state.SetConfig(terminal, (string)body?["key"] ?? ComponentKey(context), body?["data"]));
});

api.MapGet("/terminals/current/tasks", async context =>
{
    var terminal = await Current(context);
    if (terminal == null) return;

    int.TryParse(context.Request.Query["count"], out var count);
    var search = (string)context.Request.Query["search"] ?? string.Empty;
    var tasks = state.TasksOf(terminal, ComponentKey(context))
        .Select(state.TaskJson)
        .Where(task => search.Length == 0 || (string)task["method"] == search || (task["payload"]?.ToJsonString() ?? string.Empty).Contains(search))
        .Take(count);
    await Json(context, new JsonArray(tasks.ToArray<JsonNode>()));
});

api.MapPost("/terminals/{terminalId:guid}/tasks", async (HttpContext context, Guid terminalId) =>
{
    var terminal = state.FindById(terminalId);
    if (terminal == null)
    {
        await Error(context, 404, $"Terminal {terminalId} not found");
        return;
    }

    var task = state.CreateTask(terminal, context.Request.Query["component_key"], await ReadJson(context.Request.Body));
    if (context.Request.Query["sync"] == "true")
    {
        // Синхронная задача: ждём её завершения, но не дольше срока жизни и не дольше 30 с
        var deadline = DateTimeOffset.UtcNow.AddSeconds(Math.Min(task.RelativeExpiration, 30));
        while (task.Status == CloudState.InProcess && DateTimeOffset.UtcNow < deadline)
        {
            await Task.Delay(100);
        }
    }

    await Json(context, state.TaskJson(task));
});

api.MapPost("/tasks/bulk", async context =>
{
    var componentKey = (string)context.Request.Query["component_key"];
    var body = await ReadJson(context.Request.Body);
    var filters = (body?["filters"]?["attributes"] as JsonObject)?.ToDictionary(item => item.Key, item => (string)item.Value)
        ?? new Dictionary<string, string>();
    var terminals = state.Filter(filters, componentKey, context.Request.Query["include_offline_component"] == "true");
    foreach (var terminal in terminals)
    {
        foreach (var task in body?["tasks"] as JsonArray ?? new JsonArray())
        {
            state.CreateTask(terminal, componentKey, task);
        }
    }

    await Json(context, new JsonObject { ["terminal_ids"] = new JsonArray(terminals.Select(item => (JsonNode)item.Id).ToArray()) });
});

api.MapGet("/tasks/{taskId:guid}", async (HttpContext context, Guid taskId) =>
{
    var task = state.FindTask(taskId);
    if (task == null)
    {
        await Error(context, 404, $"Task {taskId} not found");
        return;
    }

    await Json(context, state.TaskJson(task));
});

api.MapPut("/tasks/{taskId:guid}", async (HttpContext context, Guid taskId) =>
{
    var task = state.FindTask(taskId);
    if (task == null)
    {
        await Error(context, 404, $"Task {taskId} not found");
        return;
    }

    JsonNode body;
    string fileName = null;
    byte[] file = null;
    if (context.Request.HasFormContentType)
    {
        // Результат с файлом: часть "task" — JSON статуса и результата, часть "file" — сам файл
        var form = await context.Request.ReadFormAsync();
        body = JsonNode.Parse(form["task"].ToString());
        var formFile = form.Files["file"];
        if (formFile != null)
        {
            using var stream = new MemoryStream();
            await formFile.CopyToAsync(stream);
            fileName = formFile.FileName;
            file = stream.ToArray();
        }
    }
    else
    {
        body = await ReadJson(context.Request.Body);
    }

    state.UpdateTask(task, (string)body?["status"] ?? task.Status, body?["result"], fileName, file);
    await Json(context, state.TaskJson(task));
});

app.Run();

static Guid DeviceGuid(HttpContext context) =>
    Guid.TryParse(context.Request.Headers["X-Device-Guid"], out var guid) ? guid : Guid.Empty;

static string ComponentKey(HttpContext context) => context.Request.Headers["X-Component-Key"].ToString();

async Task<TerminalRecord> Current(HttpContext context)
{
    var terminal = state.FindByDevice(DeviceGuid(context));
    if (terminal == null)
    {
        await Error(context, 404, "Terminal is not connected");
    }

    return terminal;
}

static async Task<JsonNode> ReadJson(Stream body)
{
    var text = await new StreamReader(body).ReadToEndAsync();
    return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
}

static IEnumerable<KeyValuePair<string, string>> Pairs(JsonNode list, string keyName, string valueName) =>
    (list as JsonArray ?? new JsonArray())
    .Where(item => item?[keyName] != null)
    .Select(item => new KeyValuePair<string, string>((string)item[keyName], item[valueName]?.ToString()))
    .ToList();

static Task Json(HttpContext context, JsonNode node)
{
    context.Response.ContentType = "application/json";
    return context.Response.WriteAsync(node?.ToJsonString() ?? "null");
}

static Task Error(HttpContext context, int status, string message)
{
    context.Response.StatusCode = status;
    return Json(context, new JsonObject
    {
        ["status"] = status, ["title"] = message, ["errors"] = new JsonObject { ["message"] = new JsonArray(message) }
    });
}
