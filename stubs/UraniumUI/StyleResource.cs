// Stand-in for the UraniumUI (Material) package, which NuGet does not serve here: the Material style dictionary, holding the app's colours and styles.
namespace UraniumUI.Material.Resources;

public class StyleResource : ResourceDictionary
{
    #region Properties
    private ResourceDictionary based_on;
    public ResourceDictionary ColorsOverride { get; set; }
    // The styles it builds on are merged in, so they resolve through it
    public ResourceDictionary BasedOn
    {
        get => based_on;
        set
        {
            if (based_on != null) MergedDictionaries.Remove(based_on);
            based_on = value;
            if (value != null) MergedDictionaries.Add(value);
        }
    }
    #endregion
}
