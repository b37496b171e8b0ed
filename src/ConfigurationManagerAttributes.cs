using BepInEx.Configuration;

namespace ModSettings;

/// <summary>
/// The attribute shape ConfigurationManager reads from a setting's tags.
/// </summary>
internal sealed class ConfigurationManagerAttributes
{
    /// <summary>
    /// Label drawn for the setting's row in place of its key name.
    /// </summary>
    public string DispName;

    /// <summary>Where a setting's row draws among its section's rows.</summary>
    public int? Order;
}
