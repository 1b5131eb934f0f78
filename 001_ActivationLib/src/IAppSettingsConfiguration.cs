namespace ActivationLib
{
    /// <summary>
    /// Read-only string settings by name. The indexer and Get(key) return null for a missing key;
    /// Get(key, defaultvalue) substitutes the default only in that case.
    /// </summary>
    public interface IAppSettingsConfiguration
    {
        /// <summary>
        /// <para>Получение значения параметра конфигурации</para>
        /// <para>Если параметр не найден то возвращается null</para>
        /// </summary>
        /// <param name="key">Имя</param>
        /// <returns></returns>
        string this[string key] { get; }

        /// <summary>
        /// <para>Получение значения параметра конфигурации</para>
        /// <para>Если параметр не найден то возвращается null</para>
        /// </summary>
        /// <param name="key">Имя параметра</param>
        /// <returns>Значение параметра</returns>
        string Get(string key);
        
        /// <summary>
        /// <para>Получение значения параметра конфигурации</para>
        /// <para>Если параметр не найден то возвращается значение defaultvalue</para>
        /// </summary>
        /// <param name="key">Имя параметра</param>
        /// <param name="defaultvalue">Если параметр не найден будет возвращаться это значение</param>
        /// <returns>Значение параметра</returns>
        string Get(string key, string defaultvalue);
    }
}
