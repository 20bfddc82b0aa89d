/*
 * Defines the three outcomes Found, NotFound and Failed as enum values.
 */
namespace IXVEVO.JamServices.Libraries.Wpp
{
	public enum EntityUriResponseStatus
	{
		Found,
		NotFound,
		Failed,
	}
}
