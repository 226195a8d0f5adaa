/*
 * Lists item kinds, with None first as the default value zero.
 */
namespace Meltavio.CompletionistMap.MapIcon;

public enum ItemType
{
    None,
    Collectable,
    Tool,
    Relic,
    Memento,
    CraftMetal,
    Materium,
    MemoryLocket,
    Geo,
    Mossberry,
    MetalShard,
    ToolPouchUpgrade
}
