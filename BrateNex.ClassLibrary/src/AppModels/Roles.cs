/*
 * Roles wraps a single role value, and SoftwareSettingsModel holds string mode flags, a last-login
 * time, an operator name and a language code.
 */
namespace BrateNex.ClassLibrary.AppModels
{
    public class Roles
    {
        public IonRoles Role { get; set; }
        public Roles() { }
    }

    public class SoftwareSettingsModel
    {
        public string TestMode { get; set; }
        public string AdminMode { get; set; }
        public string PantherServiceMode { get; set; }
        public string GastableMode { get; set; }
        public string RoleString { get; set; }
        public DateTime LastLogin { get; set; }
        /// <summary>
        /// The setter is private and nothing in this class calls it, so the property is null after
        /// construction.
        /// </summary>
        public Roles Role { get; private set; }
        public string Operator { get; set; }

        public string LanguageCode { get; set; }
    }
}
