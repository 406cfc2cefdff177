using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using MonitorCocina7.Services;

// Las pruebas cambian MONITOR_DISPOSITIVO (el dispositivo es del proceso): una a una.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MonitorCocina7.Tests;

/// <summary>Cada prueba corre en un dispositivo nuevo: una carpeta temporal en MONITOR_DISPOSITIVO.</summary>
public abstract class PruebaConDispositivo : IDisposable
{
    protected string Carpeta { get; } = Directory.CreateTempSubdirectory("mc7-dispositivo-").FullName;

    protected PruebaConDispositivo() => Environment.SetEnvironmentVariable("MONITOR_DISPOSITIVO", Carpeta);

    public virtual void Dispose()
    {
        Environment.SetEnvironmentVariable("MONITOR_DISPOSITIVO", null);
        try { Directory.Delete(Carpeta, true); } catch (IOException) { }
    }

    /// <summary>La app como la une Program.cs, en un contexto de bunit (JS sin respuesta).</summary>
    protected static BunitContext ContextoApp(AppCloserPrueba? closer = null)
    {
        var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        Program.RegistrarServicios(ctx.Services);
        ctx.Services.AddSingleton<IAppCloser>(closer ?? new AppCloserPrueba());
        return ctx;
    }


    /// <summary>Un dispositivo ya configurado contra el servidor: URL, monitor y local guardados.</summary>
    protected static void Configurar(BunitContext ctx, ServidorPedidosPrueba servidor, int monitor = 1, int local = 1)
    {
        ctx.Services.GetRequiredService<HttpClient>(); // como MainLayout, que lo recibe antes de guardar la URL
        var config = ctx.Services.GetRequiredService<IConfiguracionService>();
        config.GuardarConfiguracionAsync(servidor.Url).GetAwaiter().GetResult();
        var estado = ctx.Services.GetRequiredService<IEstadoGlobalService>();
        estado.GuardarNumeroMonitor(monitor);
        estado.GuardarCodLocal(local);
    }
}

/// <summary>
/// El servidor de pedidos sustituto (stubs/ServidorPedidos) en su propio proceso, en un puerto libre
/// de 127.0.0.1 y con un archivo de datos nuevo creado desde su ejemplo.
/// </summary>
public sealed class ServidorPedidosPrueba : IDisposable
{
    private readonly Process _proceso;
    private readonly string _carpeta = Directory.CreateTempSubdirectory("mc7-servidor-").FullName;

    public ServidorPedidosPrueba(string? version = null)
    {
        Url = $"http://127.0.0.1:{PuertoLibre()}/";
        Datos = Path.Combine(_carpeta, "pedidos.json");

        var inicio = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var a in new[] { Path.Combine(AppContext.BaseDirectory, "ServidorPedidos.dll"), "--urls", Url.TrimEnd('/'), "--Datos", Datos })
            inicio.ArgumentList.Add(a);
        if (version != null)
        {
            inicio.ArgumentList.Add("--Version");
            inicio.ArgumentList.Add(version);
        }
        _proceso = Process.Start(inicio)!;
        _proceso.BeginOutputReadLine();
        _proceso.BeginErrorReadLine();

        using var http = new HttpClient();
        for (var i = 0; i < 100; i++)
        {
            try
            {
                if (http.GetAsync(Url + "api/Inicio/ping").Result.IsSuccessStatusCode) return;
            }
            catch (AggregateException) { }
            Thread.Sleep(100);
        }
        throw new InvalidOperationException("El servidor de pedidos no arrancó.");
    }

    public string Url { get; }
    public string Datos { get; }

    /// <summary>Un puerto de 127.0.0.1 donde no escucha nadie.</summary>
    public static int PuertoLibre()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var puerto = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return puerto;
    }

    /// <summary>Las líneas del archivo de datos.</summary>
    public JsonArray Lineas() => (JsonArray)JsonNode.Parse(File.ReadAllText(Datos))!["Lineas"]!;

    /// <summary>Cambia el archivo de datos, como lo haría el TPV mientras la app corre.</summary>
    public void Editar(Action<JsonArray> cambio)
    {
        var raiz = JsonNode.Parse(File.ReadAllText(Datos))!;
        cambio((JsonArray)raiz["Lineas"]!);
        File.WriteAllText(Datos, raiz.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
    }

    public void Dispose()
    {
        try { _proceso.Kill(true); _proceso.WaitForExit(); } catch (InvalidOperationException) { }
        _proceso.Dispose();
        try { Directory.Delete(_carpeta, true); } catch (IOException) { }
    }
}

/// <summary>Cerrar la app mata el proceso; en las pruebas solo se anota.</summary>
public sealed class AppCloserPrueba : IAppCloser
{
    public bool Cerrada { get; private set; }

    public void CloseApp() => Cerrada = true;
}

/// <summary>Lo que el altavoz sustituto escribe en la salida estándar mientras dura.</summary>
public sealed class Altavoz : IDisposable
{
    private readonly TextWriter _anterior = Console.Out;
    private readonly StringWriter _salida = new();

    public Altavoz() => Console.SetOut(TextWriter.Synchronized(_salida));

    public string[] Lineas() => _salida.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    public void Dispose() => Console.SetOut(_anterior);
}

public static class Pulsaciones
{
    /// <summary>Busca y pulsa en el hilo del renderizador, sin que un refresco del sondeo se cuele entre ambos.</summary>
    public static void Pulsar<T>(this IRenderedComponent<T> cut, Func<IRenderedComponent<T>, AngleSharp.Dom.IElement> buscar)
        where T : Microsoft.AspNetCore.Components.IComponent
        => cut.InvokeAsync(() => buscar(cut).Click()).GetAwaiter().GetResult();
}
