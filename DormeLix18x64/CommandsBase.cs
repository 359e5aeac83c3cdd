/*
 * Empty base type from which the command classes here derive.
 */
namespace DormeLix
{
    public class CommandsBase
    {
    }
}
