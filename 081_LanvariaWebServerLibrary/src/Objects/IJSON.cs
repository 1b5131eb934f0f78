namespace Lanvaria.WebServerLibrary.Objects
{
    /// <summary>
    /// Implementations return JSON text. identchar and level matter only when useindents is true,
    /// and level sets the starting indent depth.
    /// </summary>
    public interface IJSON
    {
        /// <summary>
        /// Перевод объекта в текстовый формат JSON
        /// </summary>
        /// <param name="useindents">показывать ли отступы для упрощения чтения человеком (true - да, false - красиво не делать)</param>
        /// <param name="useuhex">Использовать подстановку Unicode(\uhhhh, где h hex символы) для не ASCII символов (true - да, false - нет)</param>
        /// <param name="identchar">Символ, которым записывать отступы (если отступов нет, никакой роли не играет)</param>
        /// <param name="level">Начиная с какого уровня делать отступы (если отступов нет, никакой роли не играет)</param>
        /// <returns>Строка в формате JSON</returns>
        string ToJSON(bool useindents, bool useuhex, char identchar, int level);
    }
}
