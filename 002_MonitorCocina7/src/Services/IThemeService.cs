/*
 * Contract for dark mode: read IsDark, set it, load its initial value.
 */
namespace MonitorCocina7.Services
{
    public interface IThemeService
    {
        bool IsDark { get; }
        void SetDark(bool dark);
        void LoadInitial();
    }
}
