/*
 * Declares one lookup that returns the list of available languages.
 */
using MasterLink.Entities.Models;

namespace MasterLink.Interfaces
{
    public interface IDataService
    {
        List<Language> GetLanguages();
    }
}
