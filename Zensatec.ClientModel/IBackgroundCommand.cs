using System.Threading.Tasks;

namespace Zensatec.ClientModel
{
    /// <summary>
    /// A job the command manager runs in the background at start, when CanExecute holds.
    /// </summary>
    public interface IBackgroundCommand
    {
        Task Execute(object parameter);

        Task<bool> CanExecute(object parameter);
    }
}
