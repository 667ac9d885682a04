/*
 * Seven states, from no cloud through in sync to either side outdated or present alone, plus
 * Unknown.
 */
using Galvira.Json;
using static Galvira.AppBase.IPlatform;


namespace Galvira.Cloud
{
////////////////////////////////////////////////////////////////////////////
//
// WalletSyncState
//
public enum WalletSyncState
{
NoCloud,
LocalOnly,
InSync,
RemoteOutdated,
LocalOutdated,
RemoteOnly,
Unknown
}
}
