using Plugin.Settings;

namespace SolteNo.Helpers
{
    /// <summary>
    /// Ajustes guardados en el dispositivo (sesión, usuario, filtros, imágenes...).
    /// </summary>
    public static class Settings
    {
        /// <summary>El valor guardado, o null si no hay.</summary>
        public static string GetGeneralSettings(string key)
        {
            return CrossSettings.Current.GetValueOrDefault(key, null);
        }

        /// <summary>Guarda el valor; null lo borra.</summary>
        public static void SetGeneralSettings(string key, string value)
        {
            if (value == null)
                CrossSettings.Current.Remove(key);
            else
                CrossSettings.Current.AddOrUpdateValue(key, value);
        }
    }
}
