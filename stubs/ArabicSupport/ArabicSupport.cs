// Stand-in for the ArabicSupport plug-in: the scripts only name the namespace (using ArabicSupport;).
namespace ArabicSupport
{
	internal static class ArabicSupportNamespace
	{
	}
}
