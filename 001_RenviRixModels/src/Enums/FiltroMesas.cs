/*
 * Selects a subset of tables: all, occupied, invoiced or free.
 */
namespace RenviRix.Models.Enums;

public enum FiltroMesas
{
    Todas,
    Ocupadas,
    Facturadas,
    Libre
}
