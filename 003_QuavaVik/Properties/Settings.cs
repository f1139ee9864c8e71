namespace QuavaVik.Properties {
    
    internal sealed partial class Settings {
        
        /// <summary>
        /// Mono writes a setting that still holds its default as empty, so a string setting's
        /// default is lost after the first save. Setting each one to its own value keeps it.
        /// </summary>
        public override void Save() {
            foreach (global::System.Configuration.SettingsProperty property in this.Properties) {
                this[property.Name] = this[property.Name];
            }
            base.Save();
        }
    }
}
