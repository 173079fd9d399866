/*
 * Names where a file comes from: built into the app, the local cache or remote.
 */
namespace RENNOTO
{
	public enum FileType
	{
		BuildIn,
		LocalCache,
		Remote
	}
}
