/*
 * Declares one read-only IsMet flag that a condition reports.
 */
namespace Meltavio.CompletionistMap.MapIcon;

public interface ICustomUserCondition
{
    bool IsMet { get; }
}
