/*
 * Queries and adds cloud IDs on a list; AddToList returns a bool.
 */
using System.Threading;

namespace IXVEVO.JamServices.Libraries.Wpp
{
    internal interface IWppInvalidCloudIdCache
    {
        bool IsOnList(string cloudId);
        bool AddToList(string cloudId, IWppAuthSettings authSettings, CancellationToken cancellationToken);
    }
}
