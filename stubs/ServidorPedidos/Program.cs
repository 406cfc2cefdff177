// Sustituto del servidor de pedidos (la API que consultan MonitorService y MainLayout): una API
// mínima que guarda los locales y las líneas en un archivo JSON, lo lee en cada petición (así las
// líneas que se añadan al archivo aparecen en el monitor) y escribe en él los cambios de estado.
//   --Datos <ruta>     archivo de datos (por defecto pedidos.json junto al ejecutable); si no existe
//                      se crea desde pedidos-ejemplo.json, con sus fechas y horas puestas a hoy.
//   --Version <x.y.z>  versión que responde api/version (por defecto RenviRix.Utils.AppInfo.Version).
//   --urls <url>       dirección de escucha (por defecto http://127.0.0.1:5000).
using System.Globalization;
using System.Text.Json;
using RenviRix.Models.DTOs;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5000");

var app = builder.Build();

var datos = new ArchivoPedidos(app.Configuration["Datos"] ?? Path.Combine(AppContext.BaseDirectory, "pedidos.json"));
var version = app.Configuration["Version"] ?? RenviRix.Utils.AppInfo.Version;

app.MapGet("api/Inicio/ping", () => Results.Ok());

app.MapGet("api/version", () => Results.Text(version));

app.MapGet("api/monitor/locales", () => datos.Leer().Locales);

// Las líneas del local cuya Cocina lleva un 1 en la posición del monitor (1 = primer carácter).
// Sin fecha, las vivas (todas menos Finalizado); con fecha, todas las de ese día.
app.MapGet("api/monitor/{nrTienda:int}/monitor/{numeroMonitor:int}", (int nrTienda, int numeroMonitor, DateTime? fecha) =>
    datos.Leer().Lineas
        .Where(l => l.NrTienda == nrTienda
                    && numeroMonitor >= 1 && numeroMonitor <= l.Cocina.Length && l.Cocina[numeroMonitor - 1] == '1'
                    && (fecha.HasValue
                        ? l.Fecha == fecha.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                        : l.Estado != "Finalizado"))
        .ToList());

app.MapPost("api/monitor/cambiarestado", (CambioEstado cambio) =>
{
    var encontrada = datos.Modificar(d =>
    {
        var linea = d.Lineas.FirstOrDefault(l => l.NrTienda == cambio.Pedido.NrTienda
                                                 && l.NrPedido == cambio.Pedido.NrPedido
                                                 && l.Linea == cambio.Pedido.Linea);
        if (linea is null) return false;

        linea.EstadoOriginal = linea.Estado;
        linea.Estado = cambio.NuevoEstado;
        return true;
    });

    return encontrada ? Results.Ok() : Results.NotFound($"No existe la línea {cambio.Pedido.Linea} del pedido {cambio.Pedido.NrPedido}.");
});

app.MapPost("api/monitor/{nrTienda:int}/turno/iniciar", (int nrTienda) =>
{
    datos.Modificar(d =>
    {
        foreach (var linea in d.Lineas.Where(l => l.NrTienda == nrTienda && l.Estado != "Finalizado"))
        {
            linea.EstadoOriginal = linea.Estado;
            linea.Estado = "Finalizado";
        }
        return true;
    });
    return OperacionResultado.Ok();
});

app.Run();

record CambioEstado(MonitorCocinaDTO Pedido, string NuevoEstado);

class DatosPedidos
{
    public List<LocalDTO> Locales { get; set; } = new();
    public List<MonitorCocinaDTO> Lineas { get; set; } = new();
}

/// <summary>El archivo de datos: se lee en cada petición y se reescribe al cambiar algo.</summary>
class ArchivoPedidos
{
    private static readonly JsonSerializerOptions Opciones = new() { PropertyNameCaseInsensitive = true, WriteIndented = true };
    private readonly object _lock = new();
    private readonly string _ruta;

    public ArchivoPedidos(string ruta)
    {
        _ruta = Path.GetFullPath(ruta);
        if (!File.Exists(_ruta))
            CrearDesdeEjemplo();
        Console.WriteLine($"Datos de pedidos: {_ruta}");
    }

    public DatosPedidos Leer()
    {
        lock (_lock)
            return JsonSerializer.Deserialize<DatosPedidos>(File.ReadAllText(_ruta), Opciones) ?? new();
    }

    public bool Modificar(Func<DatosPedidos, bool> cambio)
    {
        lock (_lock)
        {
            var d = Leer();
            if (!cambio(d)) return false;
            File.WriteAllText(_ruta, JsonSerializer.Serialize(d, Opciones));
            return true;
        }
    }

    /// <summary>
    /// En el ejemplo, Fecha "hoy" o "ayer" y Hora "-N" (hace N minutos) se vuelven fechas y horas reales.
    /// </summary>
    private void CrearDesdeEjemplo()
    {
        var ejemplo = JsonSerializer.Deserialize<DatosPedidos>(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "pedidos-ejemplo.json")), Opciones) ?? new();
        var ahora = DateTime.Now;
        foreach (var l in ejemplo.Lineas)
        {
            var dia = l.Fecha == "ayer" ? ahora.AddDays(-1) : ahora;
            var momento = l.Hora.StartsWith('-') ? dia.AddMinutes(int.Parse(l.Hora, CultureInfo.InvariantCulture)) : dia;
            l.Fecha = momento.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            l.Hora = l.Hora.StartsWith('-') ? momento.ToString("HH:mm:ss", CultureInfo.InvariantCulture) : l.Hora;
        }
        Directory.CreateDirectory(Path.GetDirectoryName(_ruta)!);
        File.WriteAllText(_ruta, JsonSerializer.Serialize(ejemplo, Opciones));
    }
}
