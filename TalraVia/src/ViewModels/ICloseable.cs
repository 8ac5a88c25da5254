/*
 * Declares CloseRequest, which LoginViewModel raises after a successful login.
 */
namespace TalraVia.ViewModels
{
    public interface ICloseable
    {
        event EventHandler CloseRequest;
    }
}
