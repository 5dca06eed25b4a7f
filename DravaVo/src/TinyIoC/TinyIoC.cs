/*
 * Option enums for the container: how duplicates, failed named resolutions and unregistered types
 * are handled.
 */
namespace TinyIoC
{
	public enum DuplicateImplementationActions
	{
		RegisterSingle,
		RegisterMultiple,
		Fail
	}

	public enum NamedResolutionFailureActions
	{
		AttemptUnnamedResolution,
		Fail
	}

	public enum UnregisteredResolutionActions
	{
		AttemptResolve,
		Fail,
		GenericsOnly
	}
}
