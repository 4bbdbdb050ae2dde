namespace UIApplication.Models
{
    /// <summary>
    /// Languages a product description can be shown in; Default is the config's plain description.
    /// </summary>
    public enum CurrentLanguage
    {
        Default,
        Czech,
        German,
        Spanish,
        French,
        Hungarian,
        Italian,
        Dutch,
        PortugeseBrazilian
    }
}
