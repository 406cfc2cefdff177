/*
 * Unit tests of EstadoGlobalService.AplicarSnapshot that need no server. Each test applies two
 * successive snapshots of lines, identified by pedido and línea number, and records what one event
 * reports: the merged view, the lines announced as new, or the table changes.
 */
using MonitorCocina7.Services;
using RenviRix.Models.DTOs;

namespace MonitorCocina7.Tests;

/// <summary>La caché de líneas de EstadoGlobalService, sobre la que se apoyan todas las vistas.</summary>
public class EstadoGlobalServiceTests : PruebaConDispositivo
{
    /// <summary>
    /// Sets only the fields these tests compare: pedido, línea, estado, mesa and name.
    /// </summary>
    private static MonitorCocinaDTO Linea(int pedido, int linea, string estado = "Nueva", int mesa = 1, string nombre = "PLATO")
        => new() { NrPedido = pedido, Linea = linea, Estado = estado, NrMesa = mesa, Nombre = nombre };

    [Fact]
    public void Snapshot_anade_actualiza_y_quita_lineas()
    {
        var estado = new EstadoGlobalService();
        IReadOnlyList<MonitorCocinaDTO>? vista = null;
        estado.OnPedidosActualizados += v => vista = v;

        // The second snapshot drops line (1,2) and changes (1,1) to Procesando. The view must lose
        // the first and take the new state of the second.
        estado.AplicarSnapshot(new() { Linea(1, 1), Linea(1, 2), Linea(2, 1) });
        estado.AplicarSnapshot(new() { Linea(1, 1, "Procesando"), Linea(2, 1) });

        Assert.Equal(new[] { (1, 1, "Procesando"), (2, 1, "Nueva") }, vista!.Select(l => (l.NrPedido, l.Linea, l.Estado)));
        Assert.Equal(2, estado.ObtenerVistaActual().Count);
    }

    [Fact]
    public void Snapshot_anuncia_una_vez_solo_las_lineas_nuevas_en_estado_anunciable()
    {
        var estado = new EstadoGlobalService();
        var anunciadas = new List<(int, int)>();
        estado.OnNuevosPedidos += altas => anunciadas.AddRange(altas.Select(l => (l.NrPedido, l.Linea)));

        // In the first snapshot, (1,1) "Nueva", (1,2) " sigue " and (3,1) "CONT." are announced.
        // The padded, lower-case " sigue " still counts. (2,1) "Elaborado" is not announced.
        estado.AplicarSnapshot(new() { Linea(1, 1, "Nueva"), Linea(1, 2, " sigue "), Linea(2, 1, "Elaborado"), Linea(3, 1, "CONT.") });
        // Nothing here is announced: (2,1) turning "Nueva" is already known, and (4,1) is new but
        // "Finalizado".
        estado.AplicarSnapshot(new() { Linea(1, 1, "Procesando"), Linea(1, 2, "Sigue"), Linea(2, 1, "Nueva"), Linea(3, 1, "CONT."), Linea(4, 1, "Finalizado") });

        Assert.Equal(new[] { (1, 1), (1, 2), (3, 1) }, anunciadas);
    }

    [Fact]
    public void Snapshot_informa_los_cambios_de_mesa_de_las_lineas_ya_conocidas()
    {
        var estado = new EstadoGlobalService();
        var cambios = new List<(int, int, int)>();
        estado.OnCambiosMesa += c => cambios.AddRange(c.Select(x => (x.nrPedido, x.mesaAntes, x.mesaAhora)));

        estado.AplicarSnapshot(new() { Linea(7, 1, mesa: 4), Linea(7, 2, mesa: 4) });
        // Line (7,1) moves from mesa 4 to mesa 9. Line (7,2) stays at 4, and (8,1) is new, so
        // neither counts as a table change.
        estado.AplicarSnapshot(new() { Linea(7, 1, mesa: 9), Linea(7, 2, mesa: 4), Linea(8, 1, mesa: 2) });

        // One entry for pedido 7, as (pedido, before, after).
        Assert.Equal(new[] { (7, 4, 9) }, cambios);
        Assert.Equal(9, estado.ObtenerVistaActual().Single(l => l.NrPedido == 7 && l.Linea == 1).NrMesa);
    }
}
