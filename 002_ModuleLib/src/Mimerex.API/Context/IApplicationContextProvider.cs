namespace Mimerex.API.Context;

/// <summary>
/// Tells the API who and what it works for: application, person, database and client
/// </summary>
public interface IApplicationContextProvider
{
    string GetApplicationName();
    int GetCurrentPersonId();
    string GetDatabaseName();
    string GetOrganization();
    string GetUserComputerName();
    string GetUserIPAddress();
    string GetConnectionString();
}
