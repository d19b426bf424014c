namespace EZ_UAQ_Utility_Framework4_7.Properties {
    
    // Mono's Save writes a setting that still holds its default value as empty, so a save by the
    // trial or the schedule would blank DiscoveryAddress: each value is set to itself first.
    internal sealed partial class Settings {
        
        public Settings() {
            SettingsSaving += (sender, e) => {
                foreach (global::System.Configuration.SettingsProperty property in Properties) {
                    this[property.Name] = this[property.Name];
                }
            };
        }
    }
}
