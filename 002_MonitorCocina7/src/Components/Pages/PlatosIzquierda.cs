/*
 * Renders a one-row table whose quantity, dish, customer and elapsed-time cells are fixed text;
 * only the table cell comes from the `Mesa` parameter. The style block emitted with it sets the
 * cell colours and each column's width share.
 */
using RenviRix.Models.DTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MonitorCocina7.Services;
using System.Timers;
 
 
namespace MonitorCocina7.Components.Pages;
public class PlatosIzquierda : ComponentBase
{
    /// <summary>
    /// The only dynamic value; it shows "Mesa" when the parent passes nothing.
    /// </summary>
    [Parameter] public string Mesa { get; set; } = "Mesa";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // This `<style>` block is not scoped, so its rules apply to every `.tablaDerecha` element
        // on the page.
        builder.AddMarkupContent(0, "<style>\r\n    .tablaDerecha td {\r\n        height: 30px;\r\n        padding: 15px 6px;\r\n        line-height: 1.0;\r\n        text-align: left;\r\n        background-color: darkgrey;\r\n        color: black;\r\n    }\r\n\r\n        .tablaDerecha td.mesa {\r\n            width: 10%;\r\n        }\r\n\r\n        .tablaDerecha td.unidadesTbDr {\r\n            width: 10%;\r\n        }\r\n\r\n        .tablaDerecha td.nombreProductoTbDr {\r\n            width: 40%;\r\n        }\r\n\r\n        .tablaDerecha td.tiempoPedidoTbDr {\r\n            width: 20%;\r\n        }\r\n\r\n        .tablaDerecha td.cliente {\r\n            width: 20%\r\n        }\r\n</style>\r\n");
        builder.OpenElement(1, "table");
        builder.AddAttribute(2, "class", "tablaDerecha");
        builder.OpenElement(3, "tr");
        builder.AddMarkupContent(4, "<td class=\"unidadesTbDr\">1</td>\r\n        ");
        builder.AddMarkupContent(5, "<td class=\"nombreProductoTbDr\">Club con especias</td>\r\n        ");
        builder.AddMarkupContent(6, "<td class=\"cliente\"> Tomás </td>\r\n        ");
        builder.OpenElement(7, "td");
        builder.AddAttribute(8, "class", "mesa");
        // `AddContent` writes the value as encoded text, unlike the markup cells around it.
        builder.AddContent(9, Mesa);
        builder.CloseElement();
        builder.AddMarkupContent(10, "\r\n        ");
        builder.AddMarkupContent(11, "<td class=\"tiempoPedidoTbDr\">2d</td>");
        builder.CloseElement();
        builder.CloseElement();
    }
}
