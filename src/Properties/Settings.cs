/*
 * Gives the program one shared Settings object, wrapped by Synchronized so that several threads
 * can read it. Its one setting, the database connection string, is application-scoped and so
 * read-only, and it has a default value that applies when configuration has none.
 */
namespace solbeBex.Service.Properties
{
    public sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.ConnectionString)]
        [global::System.Configuration.DefaultSettingValueAttribute("Data Source=127.0.0.1,1433;Initial Catalog=dbo;User ID=security;Password=security;Encrypt=false")]
        public string jDatabaseConnectionString1
        {
            get
            {
                return ((string)(this["jDatabaseConnectionString1"]));
            }
        }
    }
}
