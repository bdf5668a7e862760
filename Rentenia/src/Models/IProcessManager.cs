/*
 * Declares one call that starts work from an array of server file locations and returns a bool.
 */
namespace Rentenia.Models;

public interface IProcessManager
{
    bool Start(ServerFileLocation[] serverFileLocations);
}
