/*
 * Pairs a local's numeric code with its name, which starts empty.
 */
namespace RenviRix.Models.DTOs;

public class LocalDTO
{
    public int CodLocal { get; set; }
    public string NombreLocal { get; set; } = string.Empty;
}
