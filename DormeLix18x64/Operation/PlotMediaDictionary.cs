/*
 * Declares an empty class with no fields or methods.
 */
namespace DormeLix.Operation
{
    class PlotMediaDictionary
    {
    }
}
