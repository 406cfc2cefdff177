/*
 * Empty component with no markup, parameters or logic.
 */
using Microsoft.AspNetCore.Components;

namespace MonitorCocina7.Components.Pages
{
    public class TablaDerecha : ComponentBase
    {
    }
}
