// Stands in for the Selrodex cloud backend and the BFF host that serves the WebAssembly client on the same origin.
using Backend;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();
builder.Services.AddSignalR();
builder.Services.AddHostedService<FluidLocalService>();
builder.Services.AddSingleton(new Store(Path.Combine(AppContext.BaseDirectory, "seed.json")));
var app = builder.Build();
var store = app.Services.GetRequiredService<Store>();

app.Use(async (ctx, next) =>
{
    if (ctx.Request.Path.Equals("/appsettings.json", StringComparison.OrdinalIgnoreCase) &&
        app.Environment.WebRootFileProvider.GetFileInfo("appsettings.json") is { Exists: true } file)
    {
        using var reader = new StreamReader(file.CreateReadStream());
        var text = (await reader.ReadToEndAsync()).Replace("http://127.0.0.1:5080", $"{ctx.Request.Scheme}://{ctx.Request.Host}");
        ctx.Response.ContentType = "application/json";
        await ctx.Response.WriteAsync(text);
        return;
    }
    await next();
});
app.UseBlazorFrameworkFiles();
app.UseStaticFiles();

Bff.Map(app, store);
SelrodexApi.Map(app, store);
KnowledgeApi.Map(app, store);
GraphApi.Map(app, store);
ChatApi.Map(app, store);
WorkspaceApi.Map(app, store);
PowerBiApi.Map(app, store);
CallingApi.Map(app);

app.MapFallbackToFile("index.html");
app.Run();

public partial class Program { }
