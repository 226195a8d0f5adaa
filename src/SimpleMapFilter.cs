namespace Meltavio.CompletionistMap;


/// <summary>
/// Basic filter, mostly meaning "control style and count"
/// </summary>
public class SimpleMapFilter(string NameKey) : IMapFilter
{
   public string NameKey { get; } = NameKey;
   public Stylizer Style { get; set; }

   public bool OverridesTexture { get; set; }
   public FilterCountingFunction CustomCounting { get; set; }


   /// <summary>
   /// Until it is set, the single display name is the NameKey passed to the constructor.
   /// </summary>
   public string DisplayNameSingle { get; set; } = NameKey;
   public string DisplayNameCategory { get; set; }
}
