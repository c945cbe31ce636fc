namespace Cyneno.ItemSpawnerTweaks.Data
{
    /// <summary>
    /// The pages that the "Default open page" setting offers, by name in the settings file.
    /// </summary>
    public enum ItemSpawnerDefaultPageDto
    {
        WelcomePage,
        Firearms,
        SaveAndLoad
    }
}
