/*
 * Adds an empty constructor and two empty handlers to the partial settings class; nothing here
 * attaches them to any event.
 */
namespace FReportLibrary.Properties {
    
    internal sealed partial class Settings {
        
        public Settings() {
        }
        
        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
        }
        
        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
        }
    }
}
