/*
 * Declares an empty internal class with no members or behaviour.
 */
namespace DormeLix.Operation
{
	class PlotMediaDictionary
	{
	}
}
