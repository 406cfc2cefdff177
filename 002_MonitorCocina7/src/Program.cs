// Arranque de la app. En el dispositivo, MauiProgram.CreateMauiApp() registra los servicios y una
// BlazorWebView muestra los componentes Razor; aquí esta app ASP.NET Core registra los mismos
// servicios (un dispositivo, un usuario: todos únicos) y sirve los componentes con renderizado
// interactivo en el servidor, sin prerenderizado, en lugar de la BlazorWebView.
using MonitorCocina7.Components;
using MonitorCocina7.Platforms.Android;
using MonitorCocina7.Services;

var builder = WebApplication.CreateBuilder(args);
// Los archivos de wwwroot y de los paquetes (blazor.web.js) se sirven desde la salida de la compilación.
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();

Program.RegistrarServicios(builder.Services);

var app = builder.Build();

app.Services.GetRequiredService<IThemeService>().LoadInitial();

app.MapStaticAssets();
app.UseAntiforgery();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();

public partial class Program
{
    /// <summary>Los servicios de la app, como los registraría MauiProgram.</summary>
    public static void RegistrarServicios(IServiceCollection services)
    {
        services.AddSingleton<IConfiguracionService, ConfiguracionService>();
        services.AddSingleton(sp =>
        {
            // MainLayout fija BaseAddress al arrancar; una URL guardada después (diálogo del servidor)
            // llega por OnUrlChanged.
            var config = sp.GetRequiredService<IConfiguracionService>();
            var http = new HttpClient(new ServidorActualHandler(config));
            config.OnUrlChanged += url =>
            {
                try { http.BaseAddress = new Uri(url); }
                catch (InvalidOperationException) { /* ya envió peticiones: ServidorActualHandler las redirige */ }
            };
            return http;
        });
        services.AddSingleton<IEstadoGlobalService, EstadoGlobalService>();
        services.AddSingleton<IMonitorService, MonitorService>();
        services.AddSingleton<IRegistroService, RegistroService>();
        services.AddSingleton<IThemeService, ThemeService>();
        services.AddSingleton<ISoundService, SoundService>();
        services.AddSingleton<IPlatformSound, AndroidSound>();
        services.AddSingleton<IAppCloser, AppCloser>();
    }
}
