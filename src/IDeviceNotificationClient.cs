/*
 * Declares asynchronous loading of either a single NamedEntry or a list of them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

internal interface IDeviceNotificationClient
{
    Task<List<NamedEntry>> LoadAllAsync();
    Task<NamedEntry> LoadAsync();
}
