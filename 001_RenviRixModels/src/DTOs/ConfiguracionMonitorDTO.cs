namespace RenviRix.Models.DTOs;

public class ConfiguracionMonitorDTO
{
    // Configuración de sonidos
    public FuenteSonido Fuente { get; set; }
    /// <summary>
    /// Nullable, so code reading it must handle a missing value.
    /// </summary>
    public string? AndroidSystemSoundUri { get; set; }
    public string? CustomSoundPath { get; set; }
    
    // Colores para estados de comanda
    public string ColorNormal { get; set; } = "#D3D3D3"; // Color inicial (fondo normal)
    /// <summary>
    /// Default colours are hex strings in #RRGGBB form. A replacement value needs the same form for
    /// whatever parses it.
    /// </summary>
    public string ColorVerde { get; set; } = "#28a745"; // Verde (menos de 5 minutos)
    public string ColorAmarillo { get; set; } = "#ffc107"; // Amarillo (5-10 minutos)
    public string ColorRojo { get; set; } = "#dc3545"; // Rojo (más de 10 minutos)
    public string ColorProcesando { get; set; } = "#2b29a8"; // Azul (en procesamiento/preparando)
    
    // Umbrales de tiempo para cambio de color (en minutos)
    public int UmbralVerdeMin { get; set; } = 5; // De 1 a 5 minutos = Verde
    /// <summary>
    /// Keep this above UmbralVerdeMin. With the defaults 5 and 10, an order 7 minutes old is yellow
    /// and one 12 minutes old is red.
    /// </summary>
    public int UmbralAmarilloMin { get; set; } = 10; // De 5 a 10 minutos = Amarillo
    // Más de 10 minutos = Rojo
    
    // Configuración de sonido de entrada de nuevas comandas
    public string ModoSonido { get; set; } = "sonido"; // "sonido" o "tts"
    public string WindowsSystemSound { get; set; } = "Notification.Default";
}

// Enumeración para los tipos de fuentes de sonido
public enum FuenteSonido
{
    SistemaPredeterminado, // Usa la configuración del dispositivo
    SistemaElegir, // Permite al usuario elegir un sonido del sistema
    ArchivoPersonalizado,  // Usa un sonido cargado por el usuario
    TTS // Usa síntesis de voz (Text-to-Speech)
}
