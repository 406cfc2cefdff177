/*
 * Single-method contract, CloseApp, for ending the running application.
 */
namespace MonitorCocina7.Services
{
    public interface IAppCloser
    {
        void CloseApp();
    }
}
